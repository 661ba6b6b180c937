/*
 * Each frame, checks whether the object sits over a road piece that allows a crosswalk, and
 * reports the result through two static events: OnValidPlacement carries true or false, and
 * OnRoadPiece carries the matched Piece or null. Update gates the lookup with a downward ray, and
 * check_RoadPiece asks the road singleton for the piece at the current position. Because the
 * events are static, every listener hears every instance, and disabling an instance sends null so
 * listeners drop the last piece.
 */
using Brivenex.City.Infrastructure.Road;
using UnityEngine;

namespace Brivenex.Items
{
    public class CrosswalkItem : MonoBehaviour
    {
        public delegate void CrosswalkItemEvent(bool state);
        public static event CrosswalkItemEvent OnValidPlacement;

        public delegate void CrosswalkEvent(Piece roadPiece);
        public static event CrosswalkEvent OnRoadPiece;

        public CrosswalkItem()
        {
            
        }

        private void OnDisable()
        {
            if (OnRoadPiece != null)
            {
                OnRoadPiece(null);
            }
        }

        private void Update()
        {
            // The ray starts one unit above the object and reaches two units down, so it only
            // finds surfaces within one unit above or below it, and only on layer 17.
            if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, 2f, 1 << 17))
            {
                check_RoadPiece();
            }
            else
            {
                if (OnValidPlacement != null)
                {
                    OnValidPlacement(false);
                }

                if (OnRoadPiece != null)
                {
                    OnRoadPiece(null);
                }
            }
        }

        private void check_RoadPiece()
        {
            //Get Piece
            Piece dataReturn = Brivenex.City.Infrastructure.Road.Road.Instance.get_Piece(transform.position);
            if (dataReturn != null && dataReturn.check_ValidCrosswalk())
            {
                if (OnValidPlacement != null)
                {
                    OnValidPlacement(true);
                }

                if (OnRoadPiece != null)
                {
                    OnRoadPiece(dataReturn);
                }
            }
            else
            {
                if (OnValidPlacement != null)
                {
                    OnValidPlacement(false);
                }

                if (OnRoadPiece != null)
                {
                    OnRoadPiece(null);
                }
            }
        }
    }
}
