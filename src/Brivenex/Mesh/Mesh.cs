/*
 * Builds box geometry into a Data buffer and uploads it to a Unity mesh when asked. Initialize
 * finds or adds the MeshFilter, MeshRenderer and, if asked, MeshCollider on the same GameObject,
 * then loads the material and sets shadows; drawing relies on the fields it fills. Each DrawCube
 * call appends four vertices per selected face, then two triangles from AddFaces and four UVs from
 * SetUvs, which keeps the three streams aligned. Nothing reaches the mesh until DrawMesh runs,
 * either directly or from LateUpdate once UpdateRequired is set. Clear empties both the buffer and
 * the mesh.
 */
using System;
using UnityEngine;

namespace Brivenex.Mesh
{
    public class Mesh : MonoBehaviour
    {
        /// <summary>
        /// Filled by Initialize from the MeshFilter; DrawMesh and Clear do nothing while it is
        /// null.
        /// </summary>
        [DoNotSerialize]
        public UnityEngine.Mesh UnityMesh;

        [SerializeField]
        public Renderer     Renderer;

        [SerializeField]
        public MeshCollider Collider;

        [SerializeField]
        public bool UseCollider;

        [SerializeField]
        public bool UseShadows;

        /// <summary>
        /// Callers set this after appending geometry; LateUpdate clears it and rebuilds once, so
        /// several DrawCube calls in one frame cost a single upload.
        /// </summary>
        [SerializeField]
        public bool UpdateRequired;

        [SerializeField]
        public Material Material;

        /// <summary>
        /// Accumulates vertices, triangles and UVs across draw calls until Clear; Initialize
        /// creates it only when the serialized value is null.
        /// </summary>
        [SerializeField]
        public Data Data;

        /// <summary>
        /// Existing components are reused and only missing ones are added, so calling this again on
        /// the same object does not stack duplicates. path is a Resources path; Resources.Load
        /// returns null when no Material is found there, and that null is assigned to the renderer.
        /// </summary>
        public void Initialize(string path, bool useCollider, bool useShadows)
        {
            if (Data == null)
            {
                Data = new Data();
            }

            UseCollider = useCollider;
            UseShadows  = useShadows;

            if (UnityMesh == null)
            {
                MeshFilter filter = gameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;

                if (filter != null)
                {
                    // MeshFilter.mesh hands this filter its own mesh instance, so later edits do
                    // not touch a mesh shared with other objects.
                    UnityMesh = filter.mesh;
                }
                else
                {
                    filter = gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
                    UnityMesh = filter.mesh;
                }
            }

            if (Renderer == null)
            {
                MeshRenderer renderer = gameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;

                if (renderer != null)
                {
                    Renderer  = renderer.GetComponent(typeof(Renderer)) as Renderer;
                }
                else
                {
                    renderer  = gameObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
                    Renderer  = renderer.GetComponent(typeof(Renderer)) as Renderer;
                }
            }

            // The collider is looked up or added only when useCollider is true; otherwise Collider
            // may stay null, and DrawMesh and Clear skip it.
            if (UseCollider)
            {
                if (Collider == null)
                {
                    Collider = gameObject.GetComponent(typeof(MeshCollider)) as MeshCollider;

                    if (Collider == null)
                    {
                        Collider = gameObject.AddComponent(typeof(MeshCollider)) as MeshCollider;
                    }
                }

                // The mesh may still be empty here; DrawMesh assigns sharedMesh again after
                // filling it so the collider gets the geometry.
                Collider.sharedMesh = UnityMesh;
                Collider.enabled = true;
            }

            Data.MaterialPath = path;
            Material = Resources.Load(path, typeof(Material)) as Material;
            Renderer.material = Material;

            // One flag switches receiving and casting together; neither can be set without the
            // other.
            if (useShadows)
            {
                Renderer.receiveShadows = true;
                Renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            }
            else
            {
                Renderer.receiveShadows = false;
                Renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        /// <summary>
        /// Unlike Initialize, this assumes Data and Renderer are already set, either by Initialize
        /// or by serialization.
        /// </summary>
        public void SetMaterial(string path)
        {
            Data.MaterialPath = path;
            Material = Resources.Load(path, typeof(Material)) as Material;
            Renderer.material = Material;
        }

        /// <summary>
        /// LateUpdate runs after every Update in the frame, so geometry appended during Update is
        /// uploaded in that same frame. The flag is cleared before the rebuild.
        /// </summary>
        public void LateUpdate()
        {
            if (UpdateRequired)
            {
                UpdateRequired = false;
                DrawMesh();
            }
        }

        public void DrawCube(Piece piece)
        {
            DrawCube(piece.Center, piece.Width, piece.Height, piece.Length, piece.MeshStyle, piece.Face);
        }

        /// <summary>
        /// width, height and length are half-extents, because each corner is the center plus or
        /// minus them. For example, center (0,0,0) with width 1 spans x from -1 to 1. Only the
        /// center is converted from world to local space; the extents are used as local units and
        /// are not scaled by the transform. face is a bitmask of the six sides, and 63 sets all six
        /// bits.
        /// </summary>
        public void DrawCube(Vector3 center, float width, float height, float length, MeshStyle style = MeshStyle.NONE, byte face = 63)
        {
            // Adjust to local space.
            center = transform.InverseTransformPoint(center);

            // Corners 0 to 3 form the bottom ring (y - height) and 4 to 7 the top ring. Each ring
            // runs -x+z, +x+z, +x-z, -x-z.
            Vector3[] points = new Vector3[8];
            points[0] = new Vector3(center.x - width, center.y - height, center.z + length);
            points[1] = new Vector3(center.x + width, center.y - height, center.z + length);
            points[2] = new Vector3(center.x + width, center.y - height, center.z - length);
            points[3] = new Vector3(center.x - width, center.y - height, center.z - length);
            points[4] = new Vector3(center.x - width, center.y + height, center.z + length);
            points[5] = new Vector3(center.x + width, center.y + height, center.z + length);
            points[6] = new Vector3(center.x + width, center.y + height, center.z - length);
            points[7] = new Vector3(center.x - width, center.y + height, center.z - length);

            // Bit 1 draws the +z side, 2 the -z side, 4 the -x side, 8 the +x side, 16 the top and
            // 32 the bottom. Each quad's first to fourth corners receive SetUvs' first to fourth
            // UVs, which for NONE are (0,1), (1,1), (1,0) and (0,0).
            if ((face & (byte) 1) != (byte) 0)
            {
                Data.Add_Vertex(points[4]);
                Data.Add_Vertex(points[5]);
                Data.Add_Vertex(points[1]);
                Data.Add_Vertex(points[0]);
                AddFaces();
                SetUvs(style);
            }

            if ((face & (byte) 2) != (byte) 0)
            {
                Data.Add_Vertex(points[6]);
                Data.Add_Vertex(points[7]);
                Data.Add_Vertex(points[3]);
                Data.Add_Vertex(points[2]);
                AddFaces();
                SetUvs(style);
            }

            if ((face & (byte) 4) != (byte) 0)
            {
                Data.Add_Vertex(points[7]);
                Data.Add_Vertex(points[4]);
                Data.Add_Vertex(points[0]);
                Data.Add_Vertex(points[3]);
                AddFaces();
                SetUvs(style);
            }

            if ((face & (byte) 8) != (byte) 0)
            {
                Data.Add_Vertex(points[5]);
                Data.Add_Vertex(points[6]);
                Data.Add_Vertex(points[2]);
                Data.Add_Vertex(points[1]);
                AddFaces();
                SetUvs(style);
            }

            if ((face & (byte) 16) != (byte) 0)
            {
                Data.Add_Vertex(points[7]);
                Data.Add_Vertex(points[6]);
                Data.Add_Vertex(points[5]);
                Data.Add_Vertex(points[4]);
                AddFaces();
                SetUvs(style);
            }

            if ((face & (byte) 32) != (byte) 0)
            {
                Data.Add_Vertex(points[0]);
                Data.Add_Vertex(points[1]);
                Data.Add_Vertex(points[2]);
                Data.Add_Vertex(points[3]);
                AddFaces();
                SetUvs(style);
            }
        }

        /// <summary>
        /// Uses the same face layout as the other overload, but the eight corners are taken as
        /// given with no world-to-local conversion. They must already be in this object's local
        /// space and ordered like the generated corners. With fewer than eight, an error is logged
        /// and nothing is appended.
        /// </summary>
        public void DrawCube(Vector3[] points, MeshStyle style = MeshStyle.NONE, byte face = 63)
        {
            if (points.Length < 8)
            {
                Debug.LogError("Insufficient Array Length.");
                return;
            }

            if ((face & (byte) 1) != (byte) 0)
            {
                Data.Add_Vertex(points[4]);
                Data.Add_Vertex(points[5]);
                Data.Add_Vertex(points[1]);
                Data.Add_Vertex(points[0]);
                AddFaces();
                SetUvs(style);
            }

            if ((face & (byte) 2) != (byte) 0)
            {
                Data.Add_Vertex(points[6]);
                Data.Add_Vertex(points[7]);
                Data.Add_Vertex(points[3]);
                Data.Add_Vertex(points[2]);
                AddFaces();
                SetUvs(style);
            }

            if ((face & (byte) 4) != (byte) 0)
            {
                Data.Add_Vertex(points[7]);
                Data.Add_Vertex(points[4]);
                Data.Add_Vertex(points[0]);
                Data.Add_Vertex(points[3]);
                AddFaces();
                SetUvs(style);
            }

            if ((face & (byte) 8) != (byte) 0)
            {
                Data.Add_Vertex(points[5]);
                Data.Add_Vertex(points[6]);
                Data.Add_Vertex(points[2]);
                Data.Add_Vertex(points[1]);
                AddFaces();
                SetUvs(style);
            }

            if ((face & (byte) 16) != (byte) 0)
            {
                Data.Add_Vertex(points[7]);
                Data.Add_Vertex(points[6]);
                Data.Add_Vertex(points[5]);
                Data.Add_Vertex(points[4]);
                AddFaces();
                SetUvs(style);
            }

            if ((face & (byte) 32) != (byte) 0)
            {
                Data.Add_Vertex(points[0]);
                Data.Add_Vertex(points[1]);
                Data.Add_Vertex(points[2]);
                Data.Add_Vertex(points[3]);
                AddFaces();
                SetUvs(style);
            }
        }

        /// <summary>
        /// Merges another Data buffer into this one; the result reaches the mesh only on the next
        /// DrawMesh.
        /// </summary>
        public void AddData(Data data)
        {
            Data.Add(data);
        }

        /// <summary>
        /// Expects the four vertices of one quad to have just been added starting at index
        /// FaceCount, so FaceCount counts vertices, not faces. Example: with FaceCount 8 it adds
        /// triangles 11,9,8 and 11,10,9, which splits the quad along its 9 to 11 diagonal, and
        /// FaceCount becomes 12.
        /// </summary>
        private void AddFaces()
        {
            Data.Triangles.Add(Data.FaceCount + 3);
            Data.Triangles.Add(Data.FaceCount + 1);
            Data.Triangles.Add(Data.FaceCount);
            Data.Triangles.Add(Data.FaceCount + 3);
            Data.Triangles.Add(Data.FaceCount + 2);
            Data.Triangles.Add(Data.FaceCount + 1);
            Data.FaceCount += 4;
        }

        /// <summary>
        /// Picks a rectangle of texture space for each style. For example, BLUE takes the cell from
        /// (0,0) to (0.25,0.25), and the next three colour styles each step right by 0.25. A style
        /// not listed falls to default and appends four zero UVs, because the array elements start
        /// as Vector2 zero. With sides above zero, the same four UVs are appended that many times;
        /// otherwise they are appended once.
        /// </summary>
        private void SetUvs(MeshStyle style = MeshStyle.NONE, int sides = 0)
        {
            Vector2[] uvs = new Vector2[4];

            switch (style)
            {
                case MeshStyle.NONE:
                    uvs[0] = new Vector2(0, 1);
                    uvs[1] = new Vector2(1, 1);
                    uvs[2] = new Vector2(1, 0);
                    uvs[3] = new Vector2(0, 0);
                    break;
                case MeshStyle.BLUE:
                    uvs[0] = new Vector2(0.000f, 0.250f);
                    uvs[1] = new Vector2(0.250f, 0.250f);
                    uvs[2] = new Vector2(0.250f, 0.000f);
                    uvs[3] = new Vector2(0.000f, 0.000f);
                    break;
                case MeshStyle.RED:
                    uvs[0] = new Vector2(0.250f, 0.250f);
                    uvs[1] = new Vector2(0.500f, 0.250f);
                    uvs[2] = new Vector2(0.500f, 0.000f);
                    uvs[3] = new Vector2(0.250f, 0.000f);
                    break;
                case MeshStyle.GREY_ALPHA_50:
                    uvs[0] = new Vector2(0.500f, 0.250f);
                    uvs[1] = new Vector2(0.750f, 0.250f);
                    uvs[2] = new Vector2(0.750f, 0.000f);
                    uvs[3] = new Vector2(0.500f, 0.000f);
                    break;
                case MeshStyle.PINK_ALPHA_50:
                    uvs[0] = new Vector2(0.750f, 0.250f);
                    uvs[1] = new Vector2(1.000f, 0.250f);
                    uvs[2] = new Vector2(1.000f, 0.000f);
                    uvs[3] = new Vector2(0.750f, 0.000f);
                    break;
                case MeshStyle.ROAD_SINGLE:
                    uvs[0] = new Vector2(0.000f, 1.000f);
                    uvs[1] = new Vector2(0.500f, 1.000f);
                    uvs[2] = new Vector2(0.500f, 0.900f);
                    uvs[3] = new Vector2(0.000f, 0.900f);
                    break;
                case MeshStyle.ROAD_CROSSWALK:
                    uvs[0] = new Vector2(0.000f, 0.900f);
                    uvs[1] = new Vector2(0.500f, 0.900f);
                    uvs[2] = new Vector2(0.500f, 0.800f);
                    uvs[3] = new Vector2(0.000f, 0.800f);
                    break;
                case MeshStyle.ROAD_TURN:
                    uvs[0] = new Vector2(0.500f, 1.000f);
                    uvs[1] = new Vector2(1.000f, 1.000f);
                    uvs[2] = new Vector2(1.000f, 0.500f);
                    uvs[3] = new Vector2(0.500f, 0.500f);
                    break;
                case MeshStyle.ROAD_THREE_WAY:
                    uvs[0] = new Vector2(0.000f, 0.500f);
                    uvs[1] = new Vector2(0.500f, 0.500f);
                    uvs[2] = new Vector2(0.500f, 0.000f);
                    uvs[3] = new Vector2(0.000f, 0.000f);
                    break;
                case MeshStyle.ROAD_FOUR_WAY:
                    uvs[0] = new Vector2(0.500f, 0.500f);
                    uvs[1] = new Vector2(1.000f, 0.500f);
                    uvs[2] = new Vector2(1.000f, 0.000f);
                    uvs[3] = new Vector2(0.500f, 0.000f);
                    break;
                case MeshStyle.SIDEWALK:
                    uvs[0] = new Vector2(0.000f, 1.000f);
                    uvs[1] = new Vector2(1.000f, 1.000f);
                    uvs[2] = new Vector2(1.000f, 0.000f);
                    uvs[3] = new Vector2(0.000f, 0.000f);
                    break;
                default:
                    break;
            }

            if (sides > 0)
            {
                for (int i=0; i<sides; i++)
                {
                    Data.AddRange_UVs(uvs);
                }
            }
            else
            {
                Data.AddRange_UVs(uvs);
            }
        }

        public void DrawMesh()
        {
            if (UnityMesh != null && Data.HasData)
            {
                // Clearing first stops old triangles from indexing past a shorter new vertex array
                // while fields are replaced one at a time; for the same reason, triangles are
                // assigned after vertices.
                UnityMesh.Clear();
                UnityMesh.vertices = Data.ToArray_Vertices();
                UnityMesh.uv = Data.ToArray_UVs();
                UnityMesh.triangles = Data.Triangles.ToArray();
                // Bounds and normals are computed from the new vertices, and tangents come last,
                // from the finished mesh.
                UnityMesh.RecalculateBounds();
                UnityMesh.RecalculateNormals();
                UnityMesh.tangents = Utility.GetMeshTangents(UnityMesh);

                if (UseCollider)
                {
                    // Assigning sharedMesh again makes the collider pick up the updated geometry.
                    Collider.sharedMesh = UnityMesh;
                }
            }
        }

        /// <summary>
        /// When UnityMesh is null this does nothing, and Data is not cleared either. The collider
        /// is detached before the mesh is emptied.
        /// </summary>
        public void Clear()
        {
            if (UnityMesh != null)
            {
                if (UseCollider)
                {
                    Collider.sharedMesh = null;
                }

                UnityMesh.Clear();
                Data.Clear();
            }
        }
    }
}
