using System;
using UnityEngine;

namespace Brivenex.City
{
    /// <summary>
    /// The city's vehicles the player owns: the construction trailer. Its place is saved here, so
    /// a loaded city gets its trailer back; the trailer object itself is not saved.
    /// </summary>
    [Serializable]
    public class Vehicles
    {
        [SerializeField]
        public string TrailerPath = "Vehicles/ConstructionTrailer";
        [SerializeField]
        public bool HasTrailer;
        [SerializeField]
        public Vector3 TrailerPosition;
        [SerializeField]
        public Quaternion TrailerRotation = Quaternion.identity;

        [DoNotSerialize]
        public Trailer.Trailer Trailer;

        public void set_TrailerData(Vector3 position, Quaternion rotation)
        {
            HasTrailer = true;
            TrailerPosition = position;
            TrailerRotation = rotation;
        }

        /// <summary>
        /// Creates the trailer on its first summon; later summons go to Trailer.Spawn_Trailer.
        /// </summary>
        public void Spawn_Trailer(Vector3 position, Quaternion rotation)
        {
            if (Trailer != null)
            {
                Trailer.Spawn_Trailer(position, rotation);
                return;
            }

            if (Create(position, rotation))
            {
                set_TrailerData(position, rotation);
                CityControl.Instance.Jobs.JobAction(Jobs.Type.MISCELLANEOUS, Jobs.Component.SUMMON_TRAILER, 1);
            }
        }

        public void OnDeserialized()
        {
            if (HasTrailer && Trailer == null)
            {
                Create(TrailerPosition, TrailerRotation);
            }
        }

        /// <summary>
        /// Instantiates the trailer prefab and plays its arrival, which also clears its Spawning
        /// flag so later summons move it.
        /// </summary>
        private bool Create(Vector3 position, Quaternion rotation)
        {
            GameObject prefab = Resources.Load(TrailerPath, typeof(GameObject)) as GameObject;
            if (prefab == null)
            {
                Debug.Log("<color=red>ERROR</color>: no trailer prefab at " + TrailerPath);
                return false;
            }

            GameObject trailer = UnityEngine.Object.Instantiate(prefab, position, rotation) as GameObject;
            Trailer = trailer.GetComponent(typeof(Brivenex.Trailer.Trailer)) as Brivenex.Trailer.Trailer;
            Trailer.StartCoroutine(Trailer.DoSpawn_Trailer(position, rotation));
            return true;
        }
    }
}
