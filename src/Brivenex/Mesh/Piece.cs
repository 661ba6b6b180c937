/*
 * Serializable holder for one box: its center, half-extents, MeshStyle and face bitmask, all
 * passed unchanged to Mesh.DrawCube(Piece).
 */
using System;
using UnityEngine;

namespace Brivenex.Mesh
{
    [Serializable]
    public class Piece
    {
        [SerializeField]
        private Vector3 m_Center;
        public  Vector3 Center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        /// <summary>
        /// Half the box's x extent, because DrawCube adds it to the center and subtracts it.
        /// </summary>
        [SerializeField]
        private float m_Width;
        public float Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        [SerializeField]
        private float m_Height;
        public float Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        [SerializeField]
        private float m_Length;
        public float Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        [SerializeField]
        private MeshStyle m_MeshStyle;
        public MeshStyle MeshStyle
        {
            get { return m_MeshStyle; }
            set { m_MeshStyle = value; }
        }

        /// <summary>
        /// Bits 1, 2, 4, 8, 16 and 32 select the +z, -z, -x, +x, top and bottom faces.
        /// DrawCube(Piece) passes this value directly, so 0 draws nothing instead of falling back
        /// to 63.
        /// </summary>
        [SerializeField]
        private byte m_Face;
        public byte Face
        {
            get { return m_Face; }
            set { m_Face = value;}
        }

        public Piece(Vector3 center, float width, float height, float length, MeshStyle style, byte face)
        {
            Center = center;
            Width  = width;
            Height = height;
            Length = length;
            MeshStyle = style;
            Face = face;
        }
    }
}
