/*
 * Represents one cell of the padded marching grid. A cell holds its voxel type and volume, state
 * flags, palette entry and position. It also links to its six neighbouring cells and caches the
 * vertex indices already built on it. MarchingVoxelArray creates and links the cells, and the
 * loaders refill them for each chunk. GetIndice lets the mesher reuse a vertex already emitted at
 * the same position.
 */
using UnityEngine;

namespace TerrainEngine
{
    public class MarchingInterpolationInfo
    {
        /// <summary>
        /// The flags combine, and FULL marks a cell whose volume reaches 0.5.
        /// </summary>
        [System.Flags]
        public enum InterpolationState : byte
        {
            NONE = 0,
            BORDER = 1,
            ENCLOSE = 2,
            FULL = 4
        }
        public byte VType;
        public float Volume;
        public InterpolationState State;
        public MarchingInformation Info;
        public VoxelTypes VoxelType;


        /// <summary>
        /// p is the grid index minus 1, so grid cell 0 lies one voxel before the chunk start,
        /// matching the loaders' StartX + X - 1.
        /// </summary>
        public Vector3 p;
        public MarchingInterpolationInfo Left,Right,Top,Bottom,Forward,Backward;


        /// <summary>
        /// There are twelve slots, as many as a cube has edges. A stored index of 0 means the slot
        /// is empty, so index 0 itself can never be cached.
        /// </summary>
        public int[] _tempIndices = new int[12];
        public Vector3[] _tempVertices = new Vector3[12];
        public Color CurrentColor = Color.red;

        public MarchingInterpolationInfo(int x,int y,int z,float volume, byte vtype)
        {
            Volume = volume;
            VType = vtype;
            State = InterpolationState.NONE;
            p.x = x - 1;
            p.y = y - 1;
            p.z = z - 1;
        }

        /// <summary>
        /// These recover the integer grid index from p for use by Link.
        /// </summary>
        private int x { get { return (int)p.x + 1; } }
        private int y { get { return (int)p.y + 1; } }
        private int z { get { return (int)p.z + 1; } }

        public void Init(int x, int y, int z, float volume, byte vtype)
        {
            Volume = volume;
            VType = vtype;
            State = InterpolationState.NONE;
            p.x = x - 1;
            p.y = y - 1;
            p.z = z - 1;


            Left = null;
            Right = null;
            Top = null;
            Bottom = null;
            Forward = null;
            Backward = null;

            // Init also drops the neighbour links, so the cell has to be linked again afterwards.
            ClearIndices();
        }
            

        public void ClearIndices()
        {
            _tempIndices[0] = _tempIndices[1] = _tempIndices[2] = _tempIndices[3] = _tempIndices[4] = _tempIndices[5] = _tempIndices[6] = _tempIndices[7] = _tempIndices[8] = _tempIndices[9] = _tempIndices[10] = _tempIndices[11] = 0;
        }

        public int GetIndice(byte Type,Vector3 Vector)
        {           
            // Vertices are never shared between two different non-zero types, while type 0 on
            // either side matches anything.
            if (VType != 0 && Type != 0 && VType != Type)
                return 0;

            Vector3 V;
            for (int i = 0; i < 12; i++)
            {
                if (_tempIndices[i] != 0)
                {
                    V = _tempVertices[i];
                    // The float comparison is exact, so only a vertex at the very same position is
                    // reused.
                    if (Vector.x == V.x && Vector.y == V.y && Vector.z == V.z)
                        return _tempIndices[i];
                }
            }

            return 0;
        }

        /// <summary>
        /// Each setter only adds its flag, and assigning false leaves State unchanged.
        /// </summary>
        public bool Full { get { return (State & MarchingInterpolationInfo.InterpolationState.FULL) == MarchingInterpolationInfo.InterpolationState.FULL; } set { if(value) State = State | MarchingInterpolationInfo.InterpolationState.FULL; } }
        public bool Enclose { get { return (State & MarchingInterpolationInfo.InterpolationState.ENCLOSE) == MarchingInterpolationInfo.InterpolationState.ENCLOSE; } set { if (value) State = State | MarchingInterpolationInfo.InterpolationState.ENCLOSE; } }
        public bool Border { get { return (State & MarchingInterpolationInfo.InterpolationState.BORDER) == MarchingInterpolationInfo.InterpolationState.BORDER; } set { if (value) State = State | MarchingInterpolationInfo.InterpolationState.BORDER; } }

        public override string ToString()
        {
            return "V=" + Volume + ",T=" + VType + ",B=" + Border + ",E=" + Enclose+",F="+Full;
        }

        public void Link(MarchingVoxelArray Temp)
        {
            // Cells on the grid's edges get null neighbours, and ISizeX is the last index on x.
            // Top and Bottom run along y, and Forward and Backward along z.
            if (x != 0)
                Left = Temp[x - 1, y, z];
            else
                Left = null;

            if (x != Temp.ISizeX)
                Right = Temp[x + 1, y, z];            
            else
                Right = null;

            if (y != Temp.ISizeY)
                Top = Temp[x, y + 1, z];
            else
                Top = null;

            if (y != 0)
                Bottom = Temp[x, y - 1, z];
            else
                Bottom = null;

            if (z != Temp.ISizeZ)
                Forward = Temp[x, y, z + 1];
            else
                Forward = null;

            if (z != 0)
                Backward = Temp[x, y, z - 1];
            else
                Backward = null;
        }


        /// <summary>
        /// Diagonal neighbours are reached through two or three links and are null if any link on
        /// the way is missing.
        /// </summary>
        public MarchingInterpolationInfo TopRight { get { if (Top != null) return Top.Right; return null; } }
        public MarchingInterpolationInfo ForwardRight { get { if (Forward != null) return Forward.Right; return null; } }
        public MarchingInterpolationInfo ForwardTopRight { get { if (Forward != null && Forward.Top != null) return Forward.Top.Right; return null; } }
        public MarchingInterpolationInfo ForwardTop { get { if (Forward != null) return Forward.Top; return null; } }
    }
}
