using UnityEngine;

namespace Brivenex.Networking
{
    /// <summary>
    /// Terrain modification interface for a networked session. It applies edits as the local one
    /// does and carries the transform and fixed load position the terrain loads around, copied from
    /// the scene's LocalTerrainObjectServerScript.
    /// </summary>
    public class NetworkTerrainModificationInterface : ITerrainNetworkInterface
    {
        [SerializeField]
        public Transform CTransform;
        [SerializeField]
        public Vector3 FixedPositions;
    }
}
