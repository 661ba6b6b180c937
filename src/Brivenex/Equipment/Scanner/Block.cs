/*
 * A single one-unit cell of a scan grid, holding a center relative to a parent transform and a
 * validity flag. Scan tests the physics world around the cell's world-space center and marks the
 * cell valid only when nothing overlaps it. GetMeshPiece turns the cell into a mesh piece whose
 * style shows that result and whose thickness depends on the scan type. New blocks start invalid,
 * so Scan has to run before the mesh can show a valid cell.
 */
using System;
using UnityEngine;

namespace Brivenex.Equipment.Scanner
{
    [Serializable]
    public class Block
    {
        /// <summary>
        /// Stored in the parent's local space; WorldCenter converts it, so moving the parent moves
        /// every block without changing this value.
        /// </summary>
        [SerializeField] private Vector3 m_Center;
        [SerializeField] Transform m_Parent;
        [SerializeField] private bool m_Valid;

        public Block(Transform parent, Vector3 position)
        {
            Initialize(parent, position);
        }

        /// <summary>
        /// Gets or sets the block center.
        /// </summary>
        /// <value>The center.</value>
        public Vector3 Center
        {
            get
            {
                return m_Center;
            }
            set
            {
                m_Center = value;
            }
        }

        /// <summary>
        /// Gets the block center world position.
        /// </summary>
        /// <value>The center position.</value>
        [DoNotSerialize]
        public Vector3 WorldCenter
        {
            get
            {
                // Needs a non-null Parent. Both Scan and GetMeshPiece work from this world
                // position, not from the local Center.
                return Parent.TransformPoint(m_Center);
            }
        }

        [DoNotSerialize]
        public float CenterX
        {
            get
            {
                return m_Center.x;
            }
            set
            {
                m_Center.x = value;
            }
        }

        [DoNotSerialize]
        public float CenterY
        {
            get
            {
                return m_Center.y;
            }
            set
            {
                m_Center.y = value;
            }
        }

        [DoNotSerialize]
        public float CenterZ
        {
            get
            {
                return m_Center.z;
            }
            set
            {
                m_Center.z = value;
            }
        }

        public Transform Parent
        {
            get
            {
                return m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }

        public bool Valid
        {
            get
            {
                return m_Valid;
            }
            set
            {
                m_Valid = value;
            }
        }

        private void Initialize(Transform parent, Vector3 position)
        {
            Center = position;
            Parent = parent;
            Valid = false;
        }

        public void Scan()
        {
            // The half-extents make a box of just under 1 by 8 by 1 units around the world center,
            // with no rotation and triggers ignored.
            Collider[] colliders = Physics.OverlapBox(WorldCenter, new Vector3(0.49f, 3.99f, 0.49f), Quaternion.identity, -25178888, QueryTriggerInteraction.Ignore);
            // A single overlapping collider is enough to mark the block invalid; only an empty
            // result marks it valid.
            if (colliders.Length > 0)
            {
                Valid = false;
            }
            else
            {
                Valid = true;
            }
        }

        public Brivenex.Mesh.Piece GetMeshPiece(ScanType type)
        {
            // Defaults for any type without a case below; the default thickness of 0.1 is the same
            // value ROAD sets explicitly.
            float height = 0.5f;
            float thickness = 0.1f;
            float padding = 0.5f;

            switch (type)
            {
                case ScanType.SIDEWALK:
                    {
                        thickness = 0.2f;
                        break;
                    }
                case ScanType.ROAD:
                    {
                        thickness = 0.1f;
                        break;
                    }
                case ScanType.DESIGN:
                    {
                        thickness = 0.5f;
                        break;
                    }
                case ScanType.BLUEPRINT:
                    {
                        thickness = 0.5f;
                        break;
                    }
                case ScanType.CLEAR:
                    {
                        thickness = 0.5f;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            // The style reflects the most recent Scan, so a block that was never scanned is drawn
            // with the invalid grid style.
            Brivenex.Mesh.MeshStyle style = Valid ? Brivenex.Mesh.MeshStyle.Grid : Brivenex.Mesh.MeshStyle.GridInvalid;

            byte sides = 63;

            // The piece is built at the world center, so it sits where the block currently is
            // relative to its moved or rotated parent.
            Brivenex.Mesh.Piece pieces = new Brivenex.Mesh.Piece(
                WorldCenter, height, thickness, padding, style, sides);

            return pieces;
        }
    }
}
