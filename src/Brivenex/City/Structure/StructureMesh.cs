/*
 * Connects a scene object to a Structure so that selection, demolition and key lookups made on the
 * object reach that structure. Each call does nothing when no structure has been set.
 * SubmeshTriangles wraps an int array so it can be stored as one serializable value.
 */
using System;
using UnityEngine;

namespace Brivenex.City.Structure
{
    public class StructureMesh : MonoBehaviour
    {
        [SerializeField]
        public Structure Structure;

        public void Initialize(Structure structure)
        {
            this.Structure = structure;
        }

        public void Select(bool state)
        {
            if (this.Structure != null)
            {
                this.Structure.Select(state);
            }
        }

        public void Deselect()
        {
            if (this.Structure != null)
            {
                this.Structure.Deselect();
            }
        }

        public void Demolish()
        {
            if (this.Structure != null)
            {
                this.Structure.Demolish();
            }
        }

        public int GetKey()
        {
            if (this.Structure != null)
            {
                return this.Structure.Key;
            }

            // -1 marks an object with no structure attached.
            return -1;
        }
    }

    [Serializable]
    public class SubmeshTriangles
    {
        [SerializeField]
        public int[] Array;

        public SubmeshTriangles()
        { }

        public SubmeshTriangles(int[] array)
        {
            this.Array = array;
        }
    }
}
