/*
 * A city item for a crosswalk placed on a road, linked to the traffic piece of the road piece
 * beneath it. Start loads its TRAFFIC data. Remove turns the underlying road piece back to
 * STRAIGHT, rebuilds the section mesh and starts a city scan before the base removal destroys the
 * object.
 */
using UnityEngine;

using Brivenex.Items;
using Brivenex.Data;
using Brivenex.City.Infrastructure.Road;

namespace Brivenex.Items
{
    public class Crosswalk : Brivenex.Items.City
    {
        [SerializeField]
        public Brivenex.City.Traffic.Piece TrafficPiece;
        #region Unity Member-Functions
        private void Start()
        {
            base.Initialize(DataManager.GetData(this.Key, Brivenex.Items.ItemType.TRAFFIC));
        }

        /// <summary>
        /// The traffic piece is not saved with the crosswalk: the loaded road builds it again, and
        /// it is the one of the road piece under the crosswalk.
        /// </summary>
        private void OnDeserialized()
        {
            this.TrafficPiece = Road.Instance.get_Piece(this.transform.position).TrafficPiece;
        }
        #endregion
        #region Functions
        /// <summary>
        /// Section and piece are looked up by stored key first, and by the traffic piece's position
        /// as a fallback. If no section is found the road is left as is, but the crosswalk is still
        /// removed. base.Remove comes last because it destroys this GameObject.
        /// </summary>
        public override void Remove()
        {
            SectionData section = Road.Instance[this.TrafficPiece.SectionKey];

            if (section == null)
            {
                section = Road.Instance.get_Section(this.TrafficPiece.transform.position);
            }

            if (section != null)
            {
                Brivenex.City.Infrastructure.Road.Piece _piece = section[this.TrafficPiece.PieceKey];
                if (_piece != null)
                {
                    _piece.SetRoadType(RoadType.STRAIGHT);
                }
                else
                {
                    _piece = section[this.TrafficPiece.transform.position];
                    if (_piece != null)
                    {
                        _piece.SetRoadType(RoadType.STRAIGHT);
                    }
                }
                section.UpdateMesh();

                Brivenex.City.CityControl.Instance.BeginScan();
            }

            base.Remove();
        }
        #endregion
    }
}
