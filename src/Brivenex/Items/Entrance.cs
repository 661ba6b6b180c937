/*
 * Holds a path of points given to Initialize; the component has no behaviour of its own.
 */
using UnityEngine;

namespace Brivenex.Items
{
    public class Entrance : MonoBehaviour
    {
        [SerializeField]
        public Vector3[] Path;
        
        public Entrance()
        {

        }

        public void Initialize(Vector3[] path)
        {
            Path = path;
        }
    }
}
