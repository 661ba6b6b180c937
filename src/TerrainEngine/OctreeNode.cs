using System;
using System.Collections;

namespace TerrainEngine
{
    /// <summary>
    /// One node of a block's chunk octree. The tree is stored flat in an OctreeChildsArray: the 8
    /// children of a node are contiguous from StartIndex, and all its descendants lie in
    /// [StartIndex, EndIndex). -1 means no children. Data is set by the subdivision callback (the
    /// chunk id of the node's origin for the terrain).
    /// </summary>
    public struct OctreeNode<T>
    {
        public delegate void OnSubDiviseDelegate(int NodeIndex, int x, int y, int z, int Size);

        public int x, y, z;
        public int Size;
        public int Parent;
        public T Data;
        public int StartIndex;
        public int EndIndex;
        public byte m_level;

        public OctreeNode(int x, int y, int z, int Parent)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.Parent = Parent;
            this.Size = 0;
            this.Data = default(T);
            this.StartIndex = -1;
            this.EndIndex = -1;
            this.m_level = 0;
        }

        /// <summary>
        /// Builds the whole subtree of node Index down to the array's MaxLevel, calling OnNode for
        /// every node (this one included) with its origin and size.
        /// </summary>
        public void SubDivise(byte level, OctreeChildsArray<T> Nodes, int Index, int x, int y, int z, int Size, OnSubDiviseDelegate OnNode)
        {
            Nodes.Build(level, Index, x, y, z, Size, OnNode);
        }

        /// <summary>
        /// True when the node is subdivided in the current cut (its children are shown instead).
        /// </summary>
        public bool HasChilds(OctreeChildsArray<T> Nodes, int Index)
        {
            return StartIndex != -1 && Nodes.Subdivided[Index];
        }

        /// <summary>
        /// The shown node covering this one: the first ancestor (or itself) that is not closed.
        /// </summary>
        public int GetOpenParent(OctreeChildsArray<T> Nodes)
        {
            int Index = Nodes.IndexOf(x, y, z, m_level);
            while (Index > 0 && Nodes.ClosedNodes[Index])
                Index = Nodes.Array[Index].Parent;
            return Index;
        }
    }

    /// <summary>
    /// Flat storage of a full octree. ClosedNodes marks the nodes that are not shown because an
    /// ancestor is collapsed; Subdivided marks the nodes whose children are shown. Initially the
    /// tree is fully subdivided, so every leaf is shown.
    /// </summary>
    public class OctreeChildsArray<T>
    {
        public OctreeNode<T>[] Array;
        public BitArray ClosedNodes;
        public BitArray Subdivided;
        public int MaxLevel;
        private int Next;

        public OctreeChildsArray(OctreeNode<T> Root, int LevelCount)
        {
            MaxLevel = Math.Max(0, LevelCount - 1);
            int Count = 1, LevelNodes = 1;
            for (int i = 1; i < LevelCount; i++)
            {
                LevelNodes *= 8;
                Count += LevelNodes;
            }
            Array = new OctreeNode<T>[Count];
            Array[0] = Root;
            ClosedNodes = new BitArray(Count);
            Subdivided = new BitArray(Count);
            Next = 1;
        }

        public void Build(byte Level, int Index, int x, int y, int z, int Size, OctreeNode<T>.OnSubDiviseDelegate OnNode)
        {
            Array[Index].x = x;
            Array[Index].y = y;
            Array[Index].z = z;
            Array[Index].Size = Size;
            Array[Index].m_level = Level;
            if (OnNode != null)
                OnNode(Index, x, y, z, Size);
            if (Level >= MaxLevel || Size <= 1)
            {
                Array[Index].StartIndex = Array[Index].EndIndex = -1;
                return;
            }
            int Start = Next;
            Next += 8;
            Array[Index].StartIndex = Start;
            Subdivided[Index] = true;
            int Half = Size / 2;
            for (int c = 0; c < 8; c++)
            {
                Array[Start + c] = new OctreeNode<T>(x + ((c >> 2) & 1) * Half, y + ((c >> 1) & 1) * Half, z + (c & 1) * Half, Index);
                Build((byte)(Level + 1), Start + c, Array[Start + c].x, Array[Start + c].y, Array[Start + c].z, Half, OnNode);
            }
            Array[Index].EndIndex = Next;
        }

        /// <summary>
        /// Index of the node of the given level containing chunk (x,y,z), or -1.
        /// </summary>
        public int IndexOf(int x, int y, int z, int Level)
        {
            int Index = 0;
            while (Array[Index].m_level < Level && Array[Index].StartIndex != -1)
            {
                int Half = Array[Index].Size / 2;
                int c = ((x >= Array[Index].x + Half) ? 4 : 0) + ((y >= Array[Index].y + Half) ? 2 : 0) + ((z >= Array[Index].z + Half) ? 1 : 0);
                Index = Array[Index].StartIndex + c;
            }
            return Index;
        }

        /// <summary>
        /// Shows the children of Index instead of it.
        /// </summary>
        public void Open(int Index)
        {
            int Start = Array[Index].StartIndex;
            if (Start == -1)
                return;
            Subdivided[Index] = true;
            for (int c = 0; c < 8; c++)
                ClosedNodes[Start + c] = false;
        }

        /// <summary>
        /// Shows Index instead of its descendants.
        /// </summary>
        public void Collapse(int Index)
        {
            Subdivided[Index] = false;
            int Start = Array[Index].StartIndex, End = Array[Index].EndIndex;
            if (Start == -1)
                return;
            for (int i = Start; i < End; i++)
            {
                ClosedNodes[i] = true;
                Subdivided[i] = false;
            }
        }
    }
}
