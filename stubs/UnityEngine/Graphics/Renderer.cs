// Stand-in for UnityEngine (engine not on this machine): renderers and MeshFilter (state, materials and world bounds; nothing drawn).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        MaterialPropertyBlock m_Block = new MaterialPropertyBlock();

        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        Material Instance(int i)
        {
            Material m = m_Materials[i];
            if (m != null && m.owner != this)
            {
                string n = m.name;
                m = new Material(m);
                m.name = n + " (Instance)";
                m.owner = this;
                m_Materials[i] = m;
            }
            return m;
        }

        public Material material
        {
            get { return m_Materials.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    Instance(i);
                }
                return sharedMaterials;
            }
            set { sharedMaterials = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            // A null block clears the renderer's properties, as in Unity.
            m_Block = properties == null ? null : new MaterialPropertyBlock { values = new Dictionary<int, object>(properties.values) };
        }

        internal virtual Mesh BoundsMesh { get { return null; } }

        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return Transformed(mesh.bounds, transform.localToWorldMatrix);
            }
        }

        static Bounds Transformed(Bounds local, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
            Vector3 ext = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }

        /// <summary>
        /// Computed here at call time from each camera's culling mask and frustum, while Unity
        /// reports whether the renderer was actually rendered, including by the scene view and for
        /// shadows.
        /// </summary>
        public bool isVisible
        {
            get
            {
                // A mesh renderer with no mesh draws nothing, so no camera sees it.
                if (!m_Enabled || !gameObject.activeInHierarchy || (this is MeshRenderer || this is SkinnedMeshRenderer) && BoundsMesh == null)
                {
                    return false;
                }
                Bounds b = bounds;
                foreach (Camera cam in Camera.allCameras)
                {
                    if ((cam.cullingMask & (1 << gameObject.layer)) != 0 && cam.InFrustum(b))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null || m_Mesh.owner != this)
                {
                    string n = m_Mesh == null ? "" : m_Mesh.name + " Instance";
                    m_Mesh = m_Mesh == null ? new Mesh() : m_Mesh.Copy();
                    m_Mesh.name = n;
                    m_Mesh.owner = this;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh BoundsMesh
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return f != null ? f.sharedMesh : null;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        internal override Mesh BoundsMesh { get { return sharedMesh; } }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];

        public int numPositions
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }
    }
}
