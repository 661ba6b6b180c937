/*
 * One line of scan blocks laid side by side, one unit apart, across the facing direction.
 * Initialize builds the row, Stretch adds one block at each end and Skew removes one from each
 * end. SortRow orders the blocks along the row's axis, because Stretch and Skew treat the first
 * and last entries as the row's two ends. The other members read the blocks back as mesh pieces,
 * local positions, validity flags or averaged centers, and IsValid rescans every block against the
 * physics world.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Brivenex.Mesh;

namespace Brivenex.Equipment.Scanner
{
    [Serializable]
    public class Row
    {
        [SerializeField]
        private List<Block> m_Blocks = new List<Block>();

        [SerializeField]
        private bool m_Sorted;

        public List<Block> Blocks
        {
            get
            {
                return m_Blocks;
            }
            set
            {
                m_Blocks = value;
            }
        }

        public bool Sorted
        {
            get
            {
                return m_Sorted;
            }
            set
            {
                m_Sorted = value;
            }
        }

        public int Width
        {
            get
            {
                return Blocks.Count;
            }
        }

        /// <summary>
        /// Appends to any blocks already present instead of replacing them. For example, a width of
        /// 3 adds blocks at offsets 0, 1 and 2 to the right of the half-stepped start.
        /// </summary>
        public void Initialize(Transform parent, Vector3 position, int width, byte unitDirection)
        {
            // Moves the whole row half a unit backward before any blocks are placed.
            position = Brivenexf.Step(Direction.BACKWARD, position, unitDirection, 0.5f);

            for (int i = 0; i < width; i++)
            {
                Block block = new Block(parent, position);
                Blocks.Add(block);
                position = Brivenexf.Step(Direction.RIGHT, position, unitDirection, 1.0f);
            }

            Sorted = false;
            // Sorted is cleared first, because SortRow returns at once when the flag is already
            // set.
            SortRow(unitDirection);
        }

        public void Stretch(Transform parent, byte unitDirection)
        {
            // The ends must be in order before the new blocks are placed beside them.
            SortRow(unitDirection);

            // The right block is added first, so Blocks[0] on the next line is still the old left
            // end. The new blocks break the order, which is why Sorted is cleared afterwards.
            Blocks.Add(new Block(parent, Brivenexf.Step(Direction.RIGHT, Blocks[Blocks.Count - 1].Center, unitDirection, 1.0f)));
            Blocks.Add(new Block(parent, Brivenexf.Step(Direction.LEFT, Blocks[0].Center, unitDirection, 1.0f)));

            Sorted = false;
            SortRow(unitDirection);
        }

        /// <summary>
        /// Needs at least two blocks. Removing from both ends keeps the remaining blocks in order,
        /// so Sorted is left unchanged.
        /// </summary>
        public void Skew(byte unitDirection)
        {
            SortRow(unitDirection);

            Blocks.Remove(Blocks[Blocks.Count - 1]);
            Blocks.Remove(Blocks[0]);
        }

        public Piece[] GetMeshPieces(ScanType type)
        {
            List<Piece> pieces = new List<Piece>();
            for (int i = 0; i < Blocks.Count; i++)
            {
                pieces.Add(Blocks[i].GetMeshPiece(type));
            }
            return pieces.ToArray();
        }

        /// <summary>
        /// Averages the parent-relative centers. With no blocks, count stays 0 and the division
        /// gives NaN components.
        /// </summary>
        public Vector3 GetLocalCenter()
        {
            Vector3 combined = Vector3.zero;
            int count = 0;
            for (int i = 0; i < Blocks.Count; i++)
            {
                if (Blocks[i] != null)
                {
                    combined += Blocks[i].Center;
                    count++;
                }
            }
            combined /= count;

            return combined;
        }

        public Vector3 GetCenter(int index)
        {
            return Blocks[index].WorldCenter;
        }

        /// <summary>
        /// Same averaging as GetLocalCenter, but in world space and with every y replaced by the
        /// given height, so the result lies at that height.
        /// </summary>
        public Vector3 CalculateCenter(float height)
        {
            Vector3 combined = Vector3.zero;
            int count = 0;
            for (int i = 0; i < Blocks.Count; i++)
            {
                if (Blocks[i] != null)
                {
                    Vector3 pos = Blocks[i].WorldCenter;
                    pos.y = height;
                    combined += pos;
                    count++;
                }
            }
            combined /= count;

            return combined;
        }

        public Vector3[] GetPositions()
        {
            Vector3[] positions = new Vector3[Blocks.Count];
            for (int i = 0; i < Blocks.Count; i++)
            {
                positions[i] = Blocks[i].Center;
            }
            return positions;
        }

        public bool[] GetValidPoints()
        {
            bool[] validPoints = new bool[Blocks.Count];
            for (int i = 0; i < Blocks.Count; i++)
            {
                validPoints[i] = Blocks[i].Valid;
            }
            return validPoints;
        }

        /// <summary>
        /// Sorts the Row's Blocks based off the unit rotation.
        /// </summary>
        /// <param name="unitDirection">The rotation</param>
        public void SortRow(byte unitDirection)
        {
            // Exit early if this Grid's Blocks have already been sorted for direcion
            if (Sorted)
            {
                // The flag is reset only by Initialize and Stretch. Assigning a new list through
                // Blocks leaves it as it was.
                return;
            }

            /*
            * 0 = N
            * 1 = E
            * 2 = S
            * 3 = W
            */

            switch (unitDirection)
            {
                case Brivenexf.UNIT_EAST:
                    {
                        // Naming the parameters (b, a) reverses the comparison, so east sorts by
                        // descending z and south by descending x. West and north sort ascending.
                        Blocks.Sort(delegate (Block b, Block a) { return a.Center.z.CompareTo(b.Center.z); });
                        break;
                    }
                case Brivenexf.UNIT_SOUTH:
                    {
                        Blocks.Sort(delegate (Block b, Block a) { return a.Center.x.CompareTo(b.Center.x); });
                        break;
                    }
                case Brivenexf.UNIT_WEST:
                    {
                        Blocks.Sort(delegate (Block a, Block b) { return a.Center.z.CompareTo(b.Center.z); });
                        break;
                    }
                // North default
                default:
                    {
                        // Any rotation value other than east, south or west falls here and sorts
                        // by ascending x.
                        Blocks.Sort(delegate (Block a, Block b) { return a.Center.x.CompareTo(b.Center.x); });
                        break;
                    }
            }

            Sorted = true;
        }

        public bool IsValid()
        {
            // Every block is rescanned even after one fails, so all Valid flags are fresh
            // afterwards. An empty row returns true.
            bool valid = true;
            for (int i = 0; i < Blocks.Count; i++)
            {
                Blocks[i].Scan();

                if (!Blocks[i].Valid)
                {
                    valid = false;
                }
            }

            return valid;
        }
    }
}
