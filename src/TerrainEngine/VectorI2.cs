using System;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Integer 2D vector, e.g. a density "x out of y" or a 2D direction. Converts to Vector2 and
    /// back (truncating toward zero).
    /// </summary>
    [Serializable]
    public struct VectorI2
    {
        public int x;
        public int y;

        public VectorI2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector2(VectorI2 V)
        {
            return new Vector2(V.x, V.y);
        }

        public static implicit operator VectorI2(Vector2 V)
        {
            return new VectorI2((int)V.x, (int)V.y);
        }

        public override string ToString()
        {
            return "[" + x + "," + y + "]";
        }
    }
}
