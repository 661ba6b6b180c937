/*
 * Builds one level's roof mesh on a Unity GameObject from a footprint polygon and a set of roof
 * settings. Initialize attaches the filter, renderer and collider. Generate picks a shape builder
 * by roof type and can then add parapets and dormers. Each builder adds its materials to
 * MaterialList and appends geometry through AddData or AddPlane into the shared Vertices, UVs,
 * Triangles and SubTriangles lists, keyed by material index. Build copies those lists into the
 * Mesh as submeshes, recalculates bounds, normals and tangents, and reassigns the collider.
 * Generate empties MaterialList but not the geometry lists, so a regeneration runs Clear, then
 * Generate, then Build.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Brivenex.City.Design.Roof
{
    /// <summary>
    /// Keeps the roof's accumulated geometry and material bookkeeping between the Generate_*
    /// builders and Build.
    /// </summary>
    public class Roof : MonoBehaviour
    {
        /// <summary>
        /// Passed to Design.Instance.GetStructureHeight_Local by the hipped and gabled builders to
        /// find the base height for this level; Initialize sets it.
        /// </summary>
        [SerializeField] public int LevelIndex = 0;
        /// <summary>
        /// The mesh taken from the MeshFilter in Initialize, so Build and Clear write into the mesh
        /// that is drawn.
        /// </summary>
        [DoNotSerialize] public UnityEngine.Mesh Mesh;
        [DoNotSerialize] public MeshCollider MeshCollider;
        [DoNotSerialize] public Renderer Renderer;

        [SerializeField] public Vector3[] Tangents_1;
        [SerializeField] public Vector3[] Tangents_2; 
        [SerializeField] public Vector4[] Tangents;
        /// <summary>
        /// Vertices and UVs are parallel lists: every AddData and AddPlane call appends the same
        /// number of entries to both, so UVs[i] belongs to Vertices[i].
        /// </summary>
        [SerializeField] public List<Vector3> Vertices = new List<Vector3>();
        [SerializeField] public List<Vector2> UVs = new List<Vector2>();
        /// <summary>
        /// Holds every triangle's absolute vertex indices whatever its material; Build reads
        /// SubTriangles instead.
        /// </summary>
        [SerializeField] public List<int> Triangles = new List<int>();
        /// <summary>
        /// Key is a material's position in MaterialList. Each value holds absolute vertex indices
        /// in groups of three, for the triangles drawn with that material.
        /// </summary>
        [SerializeField] public Dictionary<int, List<int>> SubTriangles = new Dictionary<int, List<int>>();
        [DoNotSerialize] public List<Material> MaterialList = new List<Material>();
        /// <summary>
        /// Each Index/Key pair works the same way. The Index is the slot in MaterialList, set when
        /// a builder adds that material, and -1 until then. The Key is the data's material key,
        /// kept for GetKey. Clear restores the keys to these initial values.
        /// </summary>
        [SerializeField] public int PrimaryMaterialIndex = -1;
        [SerializeField] public int PrimaryMaterialKey = 1200001;
        [SerializeField] public int SecondaryMaterialIndex_Siding = -1;
        [SerializeField] public int SecondaryMaterialKey_Siding = 1100001;
        [SerializeField] public int SecondaryMaterialIndex_Flooring = -1;
        [SerializeField] public int SecondaryMaterialKey_Flooring = 1000001;
        [SerializeField] public int ParapetMaterialIndex = -1;
        [SerializeField] public int ParapetMaterialKey = 1000001;
        [SerializeField] public int DormerWindowMaterialIndex = -1;
        [SerializeField] public int DormerWindowMaterialKey = 1300001;
        [SerializeField] public int DormerSidingMaterialIndex = -1;
        [SerializeField] public int DormerSidingMaterialKey = 1100001;

        /// <summary>
        /// This adds a filter, renderer and collider, so call it once per GameObject. The
        /// collider's sharedMesh is the same Mesh object that Build fills and assigns again.
        /// </summary>
        public void Initialize(int index)
        {
            LevelIndex = index;
            name = "ROOFING";
            gameObject.layer = 25;
            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>() as MeshFilter;
            // The mesh is kept so that the collider below and Build both use this same instance.
            Mesh = meshFilter.mesh;
            Renderer = gameObject.AddComponent<MeshRenderer>() as MeshRenderer;
            MeshCollider = gameObject.AddComponent<MeshCollider>() as MeshCollider;
            // The collider shares the filter's mesh. Build assigns it again once the mesh has been
            // filled.
            MeshCollider.sharedMesh = Mesh;
        }

        // ------------------------------------------------------------

        public void Generate(Data data, Vector3[] points)
        {
            // Material slots are rebuilt on every run. The primary material always takes slot 0,
            // and each later material takes MaterialList.Count at the moment it is added.
            MaterialList.Clear();

            PrimaryMaterialKey = data.PrimaryMaterial.Key;
            PrimaryMaterialIndex = 0;
            MaterialList.Add(data.PrimaryMaterial.GetMaterial());

            // The gabled, lean-to, sawtooth, barrel and steeple builders index exactly four
            // corners, so any other corner count falls back to the straight-skeleton hipped
            // builder, which accepts any polygon. Mansard runs for any count.
            switch (data.RoofType)
            {
                case RoofType.GABLED:
                    if (points.Length == 4) Generate_Gabled(data, points);
                    else Generate_Hipped(data, points);
                    break;

                case RoofType.LEAN_TO:
                    if (points.Length == 4) Generate_LeanTo(data, points);
                    else Generate_Hipped(data, points);
                    break;

                case RoofType.SAWTOOTH:
                    if (points.Length == 4) Generate_Sawtooth(data, points);
                    else Generate_Hipped(data, points);
                    break;

                case RoofType.BARREL:
                    if (points.Length == 4) Generate_Barrel(data, points);
                    else Generate_Hipped(data, points);
                    break;

                case RoofType.STEEPLE:
                    if (points.Length == 4) Generate_Steeple(data, points);
                    else Generate_Hipped(data, points);
                    break;

                case RoofType.HIPPED:
                    Generate_Hipped(data, points);
                    break;

                case RoofType.MANSARD:
                    Generate_Mansard(data, points);
                    break;

                default:
                    Generate_Hipped(data, points);
                    break;
            }

            // Parapets and dormers are extra geometry laid over whichever shape was built, using
            // the same footprint points.
            if (data.UseParapets) Generate_Parapet(data, points);

            if (data.AllowDormers()) Generate_Dormers(data, points);
        }

        public void Generate_Hipped(Data data, Vector3[] points)
        {
            // Eave vertices sit at this level's structure height, and skeleton-interior vertices
            // are raised a further roofHeight. For example, with baseHeight 6 and roofHeight 3,
            // corners land at y=6 and the ridge at y=9.
            float baseHeight = Design.Instance.GetStructureHeight_Local(LevelIndex);
            float roofHeight = data.RoofHeight;

            // Flattens the footprint to the XZ plane; each Vector2's y holds the world z.
            int numPoints = points.Length;
            Vector2[] vert2 = new Vector2[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                Vector3 Vertices = points[i];
                vert2[i] = new Vector2(Vertices.x, Vertices.z);
            }

            // As used here, result[0] is read as a flat list of triangles, three consecutive
            // points each, and result[1] as the interior skeleton points.
            Vector2[][] result = StraightSkeleton.Calculate(vert2);
            Vector2[] vertices = result[0];
            List<Vector2> innerVertices = new List<Vector2>(result[1]);

            int numVertices = vertices.Length;
            Vector3[] verts = new Vector3[numVertices];
            Vector2[] uvs = new Vector2[numVertices];
            // Every triangle gets its own three vertices, none shared, so the triangle index list
            // simply counts up to the vertex count.
            int[] tris = new int[numVertices];

            for (int i = 0; i < vertices.Length; i += 3)
            {
                Vector2 index_A = vertices[i + 0];
                Vector2 index_B = vertices[i + 1];
                Vector2 index_C = vertices[i + 2];

                // A point counts as ridge only if it is found in the interior list; every other
                // point stays at eave height.
                float height_A = baseHeight + (innerVertices.Contains(index_A) ? roofHeight : 0);
                float height_B = baseHeight + (innerVertices.Contains(index_B) ? roofHeight : 0);
                float height_C = baseHeight + (innerVertices.Contains(index_C) ? roofHeight : 0);

                Vector3 V0 = new Vector3(index_A.x, height_A, index_A.y);
                Vector3 V1 = new Vector3(index_B.x, height_B, index_B.y);
                Vector3 V2 = new Vector3(index_C.x, height_C, index_C.y);

                verts[i + 0] = V0;
                verts[i + 1] = V1;
                verts[i + 2] = V2;

                // Picks a horizontal edge of the face to orient its texture: A→B when C is
                // interior, otherwise B→C. Crossing that edge with up gives a level vector across
                // the slope, which ProjectUVs uses as its forward direction.
                Vector3 edge_A = innerVertices.Contains(index_C) ? V1 - V0 : V2 - V1;
                Vector3 vector_C = Vector3.Cross(edge_A, Vector3.up);

                Vector2[] projected_UVs = ProjectUVs(new Vector3[] { V0, V1, V2 }, Vector2.zero, vector_C);
                uvs[i + 0] = projected_UVs[0];
                uvs[i + 1] = projected_UVs[1];
                uvs[i + 2] = projected_UVs[2];

                // The order 0,2,1 swaps the last two corners of each skeleton triangle to set the
                // face winding.
                tris[i + 0] = (i + 0);
                tris[i + 1] = (i + 2);
                tris[i + 2] = (i + 1);
            }

            AddData(verts, uvs, tris, PrimaryMaterialIndex);
        }

        public void Generate_Mansard(Data data, Vector3[] points)
        {
            // The flooring material covers the flat cap built at the end; its slot follows the
            // primary material.
            SecondaryMaterialKey_Flooring = data.SecondaryMaterial_Flooring.Key;
            SecondaryMaterialIndex_Flooring = MaterialList.Count;
            MaterialList.Add(data.SecondaryMaterial_Flooring.GetMaterial());

            float roofHeight = data.RoofHeight;  
            float baseDepth = data.BaseDepth;
            float topDepth = data.TopDepth;
            int numPoints = points.Length;

            Vector3[] p = new Vector3[numPoints];
            Vector2[] p2 = new Vector2[numPoints];

            // For each edge A→B, C is the corner before A and D the corner after B, all wrapping
            // around the polygon.
            for (int i = 0; i < numPoints; i++)
            {
                int index_A = i;
                int index_B = i < numPoints - 1 ? i + 1 : 0;
                int index_C = i > 0 ? i - 1 : numPoints - 1;
                // Wraps two steps ahead; with 4 points and i=3 this gives 3+2−4=1.
                int index_D = i < numPoints - 2 ? i + 2 : i + 2 - numPoints;

                Vector3 A = points[index_A];
                Vector3 B = points[index_B];
                Vector3 C = points[index_C];
                Vector3 D = points[index_D];

                float dist_AB = Vector3.Distance(A, B);

                // generate segment

                Vector3 n_AB = (B - A).normalized;
                Vector3 n_CA = (A - C).normalized;
                Vector3 n_BD = (D - B).normalized;
                // Crossing an edge direction with up gives a level vector perpendicular to that
                // edge; for an edge along +x, Cross((1,0,0),(0,1,0)) is (0,0,1).
                Vector3 v_AB = Vector3.Cross(n_AB, Vector3.up);
                Vector3 v_CA = Vector3.Cross(n_CA, Vector3.up);
                Vector3 v_BD = Vector3.Cross(n_BD, Vector3.up);

                // Half of the corner angle at A, between the edges toward C and toward B. At a
                // right-angle corner this is 45°, so sin is about 0.707 and baseA ≈ baseDepth ×
                // 1.414. That mitered length keeps the inset baseDepth away from both edges.
                float angleA = Vector3.Angle(n_AB, -n_CA) * Mathf.Deg2Rad * 0.5f;
                float angleB = Vector3.Angle(-n_AB, n_BD) * Mathf.Deg2Rad * 0.5f;

                float baseA = baseDepth / Mathf.Sin(angleA);
                float baseB = baseDepth / Mathf.Sin(angleB);
                float topA = topDepth / Mathf.Sin(angleA);
                float topB = topDepth / Mathf.Sin(angleB);

                Vector3 scaledA = n_AB * dist_AB;
                // Bisectors of the edge normals: the one at A is shared with the previous edge and
                // the one at B with the next, so neighbouring segments meet at the same inset
                // corners.
                Vector3 positiveBaseNormal = (v_AB + v_CA).normalized;
                Vector3 positiveTopNormal = (v_AB + v_BD).normalized;

                Vector3 positionBA = A;
                // Equals B, because the unit direction is scaled by the full edge length.
                Vector3 positionBB = A + scaledA;
                // TA and TB form the flat ring inset by baseDepth at corner height. HA and HB are
                // inset a further topDepth along the same bisectors and raised by roofHeight.
                Vector3 positionTA = positionBA + positiveBaseNormal * baseA;
                Vector3 positionTB = positionBB + positiveTopNormal * baseB;

                Vector3 positionHA = positionTA + positiveBaseNormal * topA + (Vector3.up * roofHeight);
                Vector3 positionHB = positionTB + positiveTopNormal * topB + (Vector3.up * roofHeight);

                // add base

                Vector3[] V0 = new Vector3[] { positionBA, positionBB, positionTA, positionTB, positionHA, positionHB };
                // UVs for the flat strip BA, BB, TA, TB, projected with the edge's outward level
                // vector as forward.
                Vector2[] projected_UVs = ProjectUVs(new Vector3[] { positionBA, positionBB, positionTA, positionTB }, Vector2.zero, v_AB);
                // With zero baseDepth, TA and TB fall on A and B, so TB's u is set directly to the
                // edge length.
                if (baseDepth == 0) projected_UVs[3].x = dist_AB;
                // The sloped face's UVs start from TA's UV so its texture continues from the
                // strip.
                Vector2[] projected_UVs2 = ProjectUVs(new Vector3[] { positionTA, positionHA, positionHB }, projected_UVs[2], v_AB);

                Vector3[] verts = new Vector3[] { V0[0], V0[1], V0[2], V0[3] };
                Vector2[] uvs = new Vector2[] { projected_UVs[0], projected_UVs[1], projected_UVs[2], projected_UVs[3] };
                // Two triangles, 1,0,2 and 1,2,3, cover the quad BA, BB, TA, TB.
                int[] tris = new int[] { 1, 0, 2, 1, 2, 3 };
                AddData(verts, uvs, tris, PrimaryMaterialIndex);

                Vector3[] verts2 = new Vector3[] { V0[2], V0[3], V0[4], V0[5] };
                Vector2[] uvs2 = new Vector2[] { projected_UVs[2], projected_UVs[3], projected_UVs2[1], projected_UVs2[2] };
                int[] tris2 = new int[] { 0, 2, 1, 1, 2, 3 };
                AddData(verts2, uvs2, tris2, PrimaryMaterialIndex);

                // set points

                p[i] = points[i] + (Vector3.up * roofHeight) + (positiveBaseNormal * (baseA + topA));
                // The cap's XZ coordinates are used directly as its UVs, a planar world-space
                // mapping.
                p2[i] = new Vector2(p[i].x, p[i].z);
            }

            // add top

            Brivenex.Extension.Vector2z[] points_2D = new Brivenex.Extension.Vector2z[p.Length];
            for (int i = 0; i < p.Length; i++)
            {
                points_2D[i] = new Brivenex.Extension.Vector2z(p[i]);
            }

            // Ear-clips the cap outline; the resulting indices point into p, which AddData then
            // offsets.
            int[] triangles = Triangulate(points_2D);
            AddData(p, p2, triangles, SecondaryMaterialIndex_Flooring);
        }

        public void Generate_Gabled(Data data, Vector3[] points)
        {
            // Siding covers the two triangular gable ends.
            SecondaryMaterialKey_Siding = data.SecondaryMaterial_Siding.Key;
            SecondaryMaterialIndex_Siding = MaterialList.Count;
            MaterialList.Add(data.SecondaryMaterial_Siding.GetMaterial());

            float baseHeight = Design.Instance.GetStructureHeight_Local(LevelIndex);
            int roofDirection = data.RoofDirection;
            // A direction of 2 counts as 0. Any other value rotates the corner order by one, so
            // the ridge turns to run across the other pair of sides.
            if (roofDirection == 2) roofDirection = 0;
            float roofHeight = data.RoofHeight;
            Vector3 roofOffset = Vector3.up * roofHeight;
            // roof[0]–roof[1] and roof[2]–roof[3] are the gable-end edges; roof[3]–roof[0] and
            // roof[1]–roof[2] are the eaves.
            Vector3[] roof = new Vector3[4];
            if (roofDirection == 0)
            {
                roof[0] = points[0];
                roof[1] = points[1];
                roof[2] = points[2];
                roof[3] = points[3];
            }
            else
            {
                roof[0] = points[1];
                roof[1] = points[2];
                roof[2] = points[3];
                roof[3] = points[0];
            }

            Vector3 roofCenter = Vector3.zero;
            for (int i = 0; i < 4; i++) { roofCenter += points[i]; }
            roofCenter = (roofCenter / 4) + (Vector3.up * baseHeight) + roofOffset;
            // Each ridge end is the midpoint of a gable-end edge raised by roofHeight.
            Vector3 roofCenterL = Vector3.Lerp(roof[0], roof[1], 0.5f) + roofOffset;
            Vector3 roofCenterR = Vector3.Lerp(roof[2], roof[3], 0.5f) + roofOffset;

            // The two slopes: each quad runs from one eave edge up to the ridge line.
            AddPlane(roof[0], roofCenterL, roof[3], roofCenterR, PrimaryMaterialIndex);
            AddPlane(roof[2], roofCenterR, roof[1], roofCenterL, PrimaryMaterialIndex);

            Vector3[] roofEndL = new Vector3[] { roof[0], roof[1], roofCenterL };
            Vector3[] roofEndR = new Vector3[] { roof[2], roof[3], roofCenterR };

            // Gable triangle UVs span −w/2 to +w/2 with the apex at (0,h). Doubling the width and
            // taking a third of the height matches the scaling AddPlane gives siding. For example,
            // an end 4 wide and 3 high gives (−4,0), (4,0), (0,1).
            float w1 = Vector3.Distance(roof[0], roof[1]) * 2f;
            float w2 = Vector3.Distance(roof[2], roof[3]) * 2f;
            float h = roofHeight * 0.33333334f;

            Vector2[] endUVs_L = new Vector2[] { new Vector2(w1 * -0.5f, 0f), new Vector2(w1 * 0.5f, 0f), new Vector2(0f, h) };
            Vector2[] endUVs_R = new Vector2[] { new Vector2(w2 * -0.5f, 0f), new Vector2(w2 * 0.5f, 0f), new Vector2(0f, h) };
            int[] endTRIS = new int[] { 1, 0, 2 };
            AddData(roofEndL, endUVs_L, endTRIS, SecondaryMaterialIndex_Siding);
            AddData(roofEndR, endUVs_R, endTRIS, SecondaryMaterialIndex_Siding);
        }

        public void Generate_LeanTo(Data data, Vector3[] points)
        {
            SecondaryMaterialKey_Siding = data.SecondaryMaterial_Siding.Key;
            SecondaryMaterialIndex_Siding = MaterialList.Count;
            MaterialList.Add(data.SecondaryMaterial_Siding.GetMaterial());

            int roofDirection = data.RoofDirection;
            float roofHeight = data.RoofHeight;
            Vector3 roofOffset = Vector3.up * roofHeight;
            // Each direction rotates the corner order by one more step, which changes which side
            // of the footprint is raised.
            int[] rotation = new int[4];
            switch (roofDirection)
            {
                case 0:
                    rotation = new int[] { 0, 1, 2, 3 };
                    break;

                case 1:
                    rotation = new int[] { 1, 2, 3, 0 };
                    break;

                case 2:
                    rotation = new int[] { 2, 3, 0, 1 };
                    break;

                case 3:
                    rotation = new int[] { 3, 0, 1, 2 };
                    break;
            }

            Vector3[] p = new Vector3[6];
            p[0] = points[rotation[0]];
            p[1] = points[rotation[1]];
            p[2] = points[rotation[2]];
            p[3] = points[rotation[3]];
            p[4] = points[rotation[2]] + roofOffset;
            p[5] = points[rotation[3]] + roofOffset;

            // The slope runs from the low edge p[0]–p[1] up to the raised copy of p[2]–p[3]. The
            // vertical wall under the raised edge uses siding.
            AddPlane(p[0], p[1], p[5], p[4], PrimaryMaterialIndex);
            AddPlane(p[2], p[3], p[4], p[5], SecondaryMaterialIndex_Siding);

            // The triangular side walls under the slope, one at each end.
            Vector3[] siding_end_A = new Vector3[] { p[1], p[2], p[4] };
            Vector3[] siding_end_B = new Vector3[] { p[0], p[3], p[5] };

            // Both end triangles share these UVs, using the siding scale of double width and a
            // third of the height. Their windings differ because the two ends lie on opposite
            // sides.
            float w = Vector3.Distance(p[0], p[3]) * 2f;
            float h = roofHeight * 0.33333334f;

            Vector2[] endUVs = new Vector2[] { new Vector2(0f, 0f), new Vector2(w, 0f), new Vector2(w, h) };
            int[] endTRIS_A = new int[] { 1, 0, 2 };
            int[] endTRIS_B = new int[] { 0, 1, 2 };
            AddData(siding_end_A, endUVs, endTRIS_A, SecondaryMaterialIndex_Siding);
            AddData(siding_end_B, endUVs, endTRIS_B, SecondaryMaterialIndex_Siding);
        }

        public void Generate_Sawtooth(Data data, Vector3[] points)
        {
            SecondaryMaterialKey_Siding = data.SecondaryMaterial_Siding.Key;
            SecondaryMaterialIndex_Siding = MaterialList.Count;
            MaterialList.Add(data.SecondaryMaterial_Siding.GetMaterial());

            int roofDirection = data.RoofDirection;
            float roofHeight = data.RoofHeight;
            Vector3 roofOffset = Vector3.up * roofHeight;
            int roofTeeth = data.NumberOfTeeth;
            int[] rotation = new int[4];
            switch (roofDirection)
            {
                case 0:
                    rotation = new int[] { 0, 1, 2, 3 };
                    break;

                case 1:
                    rotation = new int[] { 1, 2, 3, 0 };
                    break;

                case 2:
                    rotation = new int[] { 2, 3, 0, 1 };
                    break;

                case 3:
                    rotation = new int[] { 3, 0, 1, 2 };
                    break;
            }

            Vector3[] p = new Vector3[4];
            Vector3[] t = new Vector3[6];

            // Splits the footprint into roofTeeth equal strips along the rotation[0]→rotation[3]
            // and rotation[1]→rotation[2] edges, and builds each strip as a lean-to. For example,
            // a 12 m edge with 3 teeth gives 4 m strips, and strip i=1 spans 4 to 8 m. With zero
            // teeth the loop does not run.
            for (int i = 0; i < roofTeeth; i++)
            {
                // These edge vectors do not depend on i; each pass recomputes the same values.
                Vector3 v_AB = (points[rotation[3]] - points[rotation[0]]).normalized;
                float dist_AB = Vector3.Distance(points[rotation[3]], points[rotation[0]]);
                float seg_AB = dist_AB / roofTeeth;
                Vector3 seg_v_AB = v_AB * seg_AB;

                Vector3 v_CD = (points[rotation[2]] - points[rotation[1]]).normalized;
                float dist_CD = Vector3.Distance(points[rotation[2]], points[rotation[1]]);
                float seg_CD = dist_CD / roofTeeth;
                Vector3 seg_v_CD = v_CD * seg_CD;

                // p[0] and p[1] start strip i on the two long edges; p[3] and p[2] lie one strip
                // further along.
                p[0] = points[rotation[0]] + (seg_v_AB * i);
                p[1] = points[rotation[1]] + (seg_v_CD * i);
                p[2] = p[1] + seg_v_CD;
                p[3] = p[0] + seg_v_AB;

                t[0] = p[0];
                t[1] = p[1];
                t[2] = p[2];
                t[3] = p[3];
                t[4] = p[2] + roofOffset;
                t[5] = p[3] + roofOffset;

                AddPlane(t[0], t[1], t[5], t[4], PrimaryMaterialIndex);
                AddPlane(t[2], t[3], t[4], t[5], SecondaryMaterialIndex_Siding);

                Vector3[] siding_end_A = new Vector3[] { t[1], t[2], t[4] };
                Vector3[] siding_end_B = new Vector3[] { t[0], t[3], t[5] };

                float w = Vector3.Distance(t[0], t[3]) * 2f;
                float h = roofHeight * 0.33333334f;

                Vector2[] endUVs = new Vector2[] { new Vector2(0f, 0f), new Vector2(w, 0f), new Vector2(w, h) };
                int[] endTRIS_A = new int[] { 1, 0, 2 };
                int[] endTRIS_B = new int[] { 0, 1, 2 };
                AddData(siding_end_A, endUVs, endTRIS_A, SecondaryMaterialIndex_Siding);
                AddData(siding_end_B, endUVs, endTRIS_B, SecondaryMaterialIndex_Siding);
            }
        }

        public void Generate_Barrel(Data data, Vector3[] points)
        {
            SecondaryMaterialKey_Siding = data.SecondaryMaterial_Siding.Key;
            SecondaryMaterialIndex_Siding = MaterialList.Count;
            MaterialList.Add(data.SecondaryMaterial_Siding.GetMaterial());

            int roofDirection = data.RoofDirection;
            float roofHeight = data.RoofHeight;
            int roofFaces = data.NumberOfSegments;
            Vector3[] roofEnd = new Vector3[4];
            // Direction 0 arches between points 0 and 3 and between 1 and 2. Any other value
            // arches between 1 and 0 and between 2 and 3.
            if (roofDirection == 0)
            {
                roofEnd[0] = points[0];
                roofEnd[1] = points[3];
                roofEnd[2] = points[1];
                roofEnd[3] = points[2];
            }
            else
            {
                roofEnd[0] = points[1];
                roofEnd[1] = points[0];
                roofEnd[2] = points[2];
                roofEnd[3] = points[3];
            }

            // Turns the segment count into a point count per arch profile. ptA holds the first
            // profile in [0, roofFaces) and the second in [roofFaces, 2·roofFaces).
            roofFaces++;
            Vector3[] ptA = new Vector3[roofFaces * 2];
            for (int i = 0; i < roofFaces; i++)
            {
                // i1 runs from 0 to 1. The height is sin(π·i1)·roofHeight and the horizontal
                // fraction is (1−cos(π·i1))/2, so the points trace a half-ellipse. With 2
                // segments, i1 is 0, 0.5 and 1, giving heights 0, roofHeight and 0 at fractions 0,
                // 0.5 and 1.
                float i1 = (float)i / (float)(roofFaces - 1);
                Vector3 elevationI = Mathf.Sin(i1 * Mathf.PI) * roofHeight * Vector3.up;
                float xOffsetI = 1f - ((Mathf.Cos(i1 * Mathf.PI) + 1f) / 2f);
                ptA[i] = Vector3.Lerp(roofEnd[0], roofEnd[1], xOffsetI) + elevationI;
                ptA[i + roofFaces] = Vector3.Lerp(roofEnd[2], roofEnd[3], xOffsetI) + elevationI;
            }

            int f = roofFaces - 1;
            for (int i = 0; i < f; i++)
            {
                // Each quad joins consecutive points of the two profiles.
                AddPlane(ptA[i + 1], ptA[i], ptA[i + roofFaces + 1], ptA[i + roofFaces], PrimaryMaterialIndex);
            }

            // The end caps are fans from the midpoint of each arch's base edge.
            Vector3 origin_A = Vector3.Lerp(roofEnd[0], roofEnd[1], 0.5f);
            Vector3 origin_B = Vector3.Lerp(roofEnd[2], roofEnd[3], 0.5f);

            for (int i = 0; i < f; i++)
            {
                // Cap UVs map the arch into the unit square with u=(1−cos)/2 and v=sin. Angle 0
                // gives (0,0), π/2 gives (0.5,1) and π gives (1,0), and the origin sits at
                // (0.5,0).
                float angleA = (float)i / (float)f * Mathf.PI;
                float angleB = (float)(i + 1) / (float)f * Mathf.PI;

                Vector2[] uvs = new Vector2[]
                {
                    new Vector2(0.5f, 0f),
                    new Vector2(1f - ((Mathf.Cos(angleA) + 1f) * 0.5f), Mathf.Sin(angleA)),
                    new Vector2(1f - ((Mathf.Cos(angleB) + 1f) * 0.5f), Mathf.Sin(angleB))
                };

                Vector3[] verts = new Vector3[] { origin_A, ptA[i], ptA[i + 1] };
                int[] tris = new int[] { 0, 2, 1 };
                AddData(verts, uvs, tris, SecondaryMaterialIndex_Siding);

                // The far cap uses the opposite winding from the near one.
                verts = new Vector3[] { origin_B, ptA[i + roofFaces], ptA[i + 1 + roofFaces] };
                tris = new int[] { 0, 1, 2 };
                AddData(verts, uvs, tris, SecondaryMaterialIndex_Siding);
            }
        }

        public void Generate_Steeple(Data data, Vector3[] points)
        {
            float roofHeight = data.RoofHeight;
            Vector3 roofDirection = Vector3.up * roofHeight;

            int numPoints = points.Length;
            Vector3[] vertices = new Vector3[numPoints];
            Vector3 center = Vector3.zero;
            for (int i = 0; i < numPoints; i++)
            {
                vertices[i] = points[i];
                center += points[i];
            }

            // The apex is the average of the corners raised by roofHeight, and each footprint edge
            // forms one triangle up to it.
            center = (center / numPoints) + roofDirection;
            for (int i = 0; i < numPoints; i++)
            {
                int index_A = i;
                int index_B = i < numPoints - 1 ? i + 1 : 0;

                Vector3 A = vertices[index_A];
                Vector3 B = vertices[index_B];
                float dist = Vector3.Distance(A, B);

                Vector3[] seg_vertices = new Vector3[] { A, B, center };

                float w = dist;
                float h = roofHeight;
                // UVs use true size with no siding scaling; an edge 4 long under a 6-high apex
                // gives (−2,0), (2,0), (0,6).
                Vector2[] seg_uvs = new Vector2[] { new Vector2((-w / 2), 0f), new Vector2(w / 2, 0f), new Vector2(0f, h) };
                int[] roofTRIS = new int[] { 1, 0, 2 };

                AddData(seg_vertices, seg_uvs, roofTRIS, PrimaryMaterialIndex);
            }
        }

        public void Generate_Parapet(Data data, Vector3[] points)
        {
            ParapetMaterialKey = data.ParapetMaterial.Key;
            ParapetMaterialIndex = MaterialList.Count;
            MaterialList.Add(data.ParapetMaterial.GetMaterial());

            float parapetHeight = data.ParapetHeight;
            float parapetFrontDepth = data.ParapetFrontDepth;
            float parapetBackDepth = data.ParapetBackDepth;

            int numPoints = points.Length;
            // Builds one wall segment per edge A→B. It straddles the edge, reaching
            // parapetFrontDepth to one side and parapetBackDepth to the other.
            for (int i = 0; i < numPoints; i++)
            {
                int index_A = i;
                int index_B = i < numPoints - 1 ? i + 1 : 0;
                int index_C = i > 0 ? i - 1 : numPoints - 1;
                int index_D = i < numPoints - 2 ? i + 2 : i + 2 - numPoints;

                Vector3 A = points[index_A];
                Vector3 B = points[index_B];
                Vector3 C = points[index_C];
                Vector3 D = points[index_D];

                float dist_AB = Vector3.Distance(A, B);

                // generate segment

                Vector3 n_AB = (B - A).normalized;
                Vector3 n_CA = (A - C).normalized;
                Vector3 n_BD = (D - B).normalized;
                Vector3 v_AB = Vector3.Cross(n_AB, Vector3.up);
                Vector3 v_CA = Vector3.Cross(n_CA, Vector3.up);
                Vector3 v_BD = Vector3.Cross(n_BD, Vector3.up);

                Vector3 position_Base_00;
                Vector3 position_Base_01;
                Vector3 position_Base_10;
                Vector3 position_Base_11;
                Vector3 scaledA = n_AB * dist_AB;
                Vector3 verticalOffset = Vector3.up * parapetHeight;

                // Offsets use the unit bisectors at A (shared with the previous edge) and at B
                // (shared with the next), so adjacent segments meet at the same corner points.
                Vector3 negativeFront = -(v_AB + v_CA).normalized * parapetFrontDepth;
                Vector3 positiveFront = (v_AB + v_CA).normalized * parapetBackDepth;
                Vector3 negativeBack = -(v_AB + v_BD).normalized * parapetFrontDepth;
                Vector3 positiveBack = (v_AB + v_BD).normalized * parapetBackDepth;

                position_Base_10 = A + negativeFront;
                position_Base_11 = A + scaledA + negativeBack;
                position_Base_00 = A + positiveFront;
                position_Base_01 = A + scaledA + positiveBack;

                // The top corners are named crosswise to the base: Top_00 and Top_01 lie above
                // Base_10 and Base_11, and Top_10 and Top_11 lie above Base_00 and Base_01.
                Vector3 position_Top_00 = A + negativeFront + verticalOffset;
                Vector3 position_Top_01 = A + scaledA + negativeBack + verticalOffset;
                Vector3 position_Top_10 = A + positiveFront + verticalOffset;
                Vector3 position_Top_11 = A + scaledA + positiveBack + verticalOffset;

                AddPlane(position_Base_01, position_Base_00, position_Top_11, position_Top_10, ParapetMaterialIndex); // RIGHT
                AddPlane(position_Top_00, position_Top_01, position_Top_10, position_Top_11, ParapetMaterialIndex); // TOP

                AddPlane(position_Base_10, position_Base_11, position_Top_00, position_Top_01, ParapetMaterialIndex); // LEFT

                // The underside face is added only when the wall reaches past the edge on the
                // front side.
                if (parapetFrontDepth > 0f)
                {
                    AddPlane(position_Base_11, position_Base_10, position_Base_01, position_Base_00, ParapetMaterialIndex); // BASE
                }
            }
        }

        public void Generate_Dormers(Data data, Vector3[] points)
        {
            // Two extra slots: one for the dormer fronts (windows), and one for the dormer side
            // walls.
            DormerWindowMaterialKey = data.DormerWindowMaterial.Key;
            DormerWindowMaterialIndex = MaterialList.Count;
            MaterialList.Add(data.DormerWindowMaterial.GetMaterial());

            DormerSidingMaterialKey = data.DormerSidingMaterial.Key;
            DormerSidingMaterialIndex = MaterialList.Count;
            MaterialList.Add(data.DormerSidingMaterial.GetMaterial());

            float roofHeight = data.RoofHeight;
            float dormerHeight = data.DormerHeight; 
            float baseDepth = data.BaseDepth;
            float topDepth = data.TopDepth;
            float dormerInset = data.DormerHeightRatio;
            float dormerWidth = data.DormerWidth;
            float dormerSpacing = data.DormerSpacing;
            float dormerRoofHeight = data.DormerRoofHeight;

            int numPoints = points.Length;
            for (int i = 0; i < numPoints; i++)
            {
                int index_A = i;
                int index_B = i < numPoints - 1 ? i + 1 : 0;

                // Skips edges too short for one dormer once both depth insets are taken off each
                // end. For example, an edge of 6 with depths 1 and 0.5 leaves 6−3=3: a dormer 2
                // wide fits, but one 3.5 wide is skipped.
                if (Vector3.Distance(points[index_A], points[index_B]) - ((topDepth + baseDepth) * 2) < dormerWidth) continue;

                int index_C = i > 0 ? i - 1 : numPoints - 1;
                int index_D = i < numPoints - 2 ? i + 2 : i + 2 - numPoints;

                Vector3 A = points[index_A];
                Vector3 B = points[index_B];
                Vector3 C = points[index_C];
                Vector3 D = points[index_D];

                Vector3 n_AB = (B - A).normalized;
                Vector3 n_CA = (A - C).normalized;
                Vector3 n_BD = (D - B).normalized;

                Vector3 v_AB = Vector3.Cross(B - A, Vector3.up).normalized;
                Vector3 v_CA = Vector3.Cross(n_CA, Vector3.up);
                Vector3 v_BD = Vector3.Cross(n_BD, Vector3.up);

                Vector3 n_A = (v_AB + v_CA).normalized;
                Vector3 n_B = (v_AB + v_BD).normalized;

                // The height up the slope where the dormer base sits. With roofHeight 4,
                // dormerHeight 1.5 and ratio 0.5, this is (4−1.5)·0.5 = 1.25.
                float insetHeight = ((roofHeight - dormerHeight) * dormerInset);

                float angleA = Vector3.Angle(n_AB, -n_CA) * Mathf.Deg2Rad * 0.5f;
                float angleB = Vector3.Angle(-n_AB, n_BD) * Mathf.Deg2Rad * 0.5f;

                // These are the same mitered depths the mansard builder uses, so the dormers line
                // up with that slope.
                float baseA = baseDepth / Mathf.Sin(angleA);
                float baseB = baseDepth / Mathf.Sin(angleB);
                float topA = topDepth / Mathf.Sin(angleA);
                float topB = topDepth / Mathf.Sin(angleB);

                // How deep the dormer reaches back into the slope: topDepth scaled by
                // dormerHeight/roofHeight. Example: 2·(1.5/4) = 0.75.
                float topScaleOffset = (topDepth) * (dormerHeight / roofHeight);
                // The fraction of the slope's depth at which the dormer front stands:
                // (1−1.5/4)·0.5 = 0.3125 for the numbers above.
                float insetRatio = Mathf.Lerp(0f, 1f - (dormerHeight / roofHeight), dormerInset);

                Vector3 position_Base_00 = A + (n_A * baseA);
                Vector3 position_Base_01 = B + (n_B * baseB);
                Vector3 position_Base_10;
                Vector3 position_Base_11;

                float angleC = Vector3.Angle(n_CA, n_AB) * Mathf.Deg2Rad * 0.5f;
                float insetA = topA * Mathf.Sin(angleC);

                float angleD = Vector3.Angle(n_AB, n_BD) * Mathf.Deg2Rad * 0.5f;
                float insetB = topB * Mathf.Sin(angleD);

                // start_L is the level offset from the inset corner to where the row begins. end_R
                // is the offset to where the last dormer may begin, already stepped back one
                // dormer width.
                Vector3 start_L = (n_A * (insetRatio * topA)) + (n_AB * insetA);
                Vector3 end_R = (n_B * (insetRatio * topB)) - (n_AB * (insetB + dormerWidth));

                float totalWidth = Vector3.Distance(position_Base_00 + start_L, position_Base_01 + end_R);
                // Computes how many dormers fit and the even gap between them, then adds one. For
                // example, totalWidth 10, width 2 and spacing 1 give quantity 3 and spaceBetween
                // (10−6)/4 = 1, so 4 dormers are placed 3 apart.
                int quantity = Mathf.FloorToInt(totalWidth / (dormerWidth + dormerSpacing));
                float spaceBetween = (totalWidth - (quantity * dormerWidth)) / (quantity + 1);
                quantity += 1;

                // iW is the dormer width along the edge, iH the front wall height, iN the full
                // height to the peak, iP the depth back into the roof, iR the step between
                // dormers, iS one gap and iT the lift up the slope.
                Vector3 iW = n_AB * dormerWidth;
                Vector3 iH = Vector3.up * (dormerHeight - dormerRoofHeight);
                Vector3 iN = Vector3.up * dormerHeight;
                Vector3 iP = v_AB * topScaleOffset;
                Vector3 iR = n_AB * (spaceBetween + dormerWidth);
                Vector3 iS = n_AB * spaceBetween;
                Vector3 iT = Vector3.up * insetHeight;

                for (int ii = 0; ii < quantity; ii++)
                {
                    // Dormer ii's front-left base corner, shifted half a gap from the row start.
                    position_Base_10 = position_Base_00 + (iR * ii) + start_L + iT + (iS * 0.5f);
                    position_Base_11 = position_Base_10 + iW;

                    Vector3 position_Mid_00 = position_Base_10 + iH;
                    Vector3 position_Mid_01 = position_Base_11 + iH;
                    Vector3 position_Mid_T = position_Base_10 + (iW * 0.5f) + iN;

                    Vector3 position_Back_00 = position_Base_10 + iP;
                    Vector3 position_Back_01 = position_Base_11 + iP;
                    Vector3 position_Back_10 = position_Mid_00 + iP;
                    Vector3 position_Back_11 = position_Mid_01 + iP;
                    Vector3 position_Back_T = position_Mid_T + iP;

                    // The two side walls use dormer siding and the two little roof slopes use the
                    // primary material. The front is added below with the window material.
                    AddPlane(position_Base_11, position_Back_01, position_Mid_01, position_Back_11, DormerSidingMaterialIndex);
                    AddPlane(position_Back_00, position_Base_10, position_Back_10, position_Mid_00, DormerSidingMaterialIndex);

                    AddPlane(position_Mid_01, position_Back_11, position_Mid_T, position_Back_T, PrimaryMaterialIndex);
                    AddPlane(position_Back_10, position_Mid_00, position_Back_T, position_Mid_T, PrimaryMaterialIndex);

                    Vector3[] verts = new Vector3[] { position_Base_10, position_Base_11, position_Mid_00, position_Mid_01, position_Mid_T };
                    float vertical_Ratio = (dormerHeight - dormerRoofHeight) / dormerHeight;
                    // Front UVs fill the unit square. The wall tops sit at v =
                    // (dormerHeight−dormerRoofHeight)/dormerHeight and the peak at (0.5,1); for a
                    // 1.5 dormer with a 0.5 roof, v is about 0.667.
                    Vector2[] uvs = new Vector2[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, vertical_Ratio), new Vector2(1f, vertical_Ratio), new Vector2(0.5f, 1f) };
                    // Two triangles make the rectangular front and the third forms the gable above
                    // it.
                    int[] tris = new int[] { 1, 0, 2, 1, 2, 3, 2, 4, 3 };

                    AddData(verts, uvs, tris, DormerWindowMaterialIndex);
                }
            }
        }

        // ------------------------------------------------------------

        private void AddData(Vector3[] vertices, Vector2[] uvs, int[] triangles, int subMesh)
        {
            // Callers pass triangle indices counted from 0 within their own arrays, so each is
            // shifted by the current vertex count. With 40 vertices already stored, a local index
            // 2 becomes 42. The uvs array must match vertices in length.
            int offset = Vertices.Count;
            Vertices.AddRange(vertices);
            UVs.AddRange(uvs);

            // submesh

            if (!SubTriangles.ContainsKey(subMesh)) SubTriangles.Add(subMesh, new List<int>());

            int length = triangles.Length;
            for (int i = 0; i < length; i++)
            {
                int index = offset + triangles[i];
                Triangles.Add(index);
                SubTriangles[subMesh].Add(index);
            }
        }

        /// <summary>
        /// Appends one quad. W_0–W_1 runs along u, W_0–W_2 along v, and W_3 is the corner opposite
        /// W_0; the triangles are (0,2,1) and (1,2,3). UVs are in world units.
        /// </summary>
        public void AddPlane(Vector3 W_0, Vector3 W_1, Vector3 W_2, Vector3 W_3, int subMesh)
        {
            int currentIndex = Vertices.Count;
            Vertices.Add(W_0);
            Vertices.Add(W_1);
            Vertices.Add(W_2);
            Vertices.Add(W_3);

            Vector3 Sizeoffset = new Vector2(0, 0);
            Vector2 Sizemax = new Vector2(Vector3.Distance(W_0, W_1), Vector3.Distance(W_0, W_2));

            // Siding and parapet quads get u doubled and v divided by three. A 3×6 quad becomes u
            // 6, v 2.
            if (subMesh == DormerSidingMaterialIndex || subMesh == SecondaryMaterialIndex_Siding || subMesh == ParapetMaterialIndex)
            {
                Sizemax.x *= 2f;
                Sizemax.y *= 0.33333334f;
            }

            UVs.Add(new Vector2(Sizeoffset.x, Sizeoffset.y));
            UVs.Add(new Vector2(Sizemax.x, Sizeoffset.y));
            UVs.Add(new Vector2(Sizeoffset.x, Sizemax.y));
            UVs.Add(new Vector2(Sizemax.x, Sizemax.y));

            if (!SubTriangles.ContainsKey(subMesh)) SubTriangles.Add(subMesh, new List<int>());
            SubTriangles[subMesh].Add(currentIndex);
            SubTriangles[subMesh].Add(currentIndex + 2);
            SubTriangles[subMesh].Add((currentIndex + 1));
            SubTriangles[subMesh].Add((currentIndex + 1));
            SubTriangles[subMesh].Add((currentIndex + 2));
            SubTriangles[subMesh].Add((currentIndex + 3));

            Triangles.Add(currentIndex);
            Triangles.Add(currentIndex + 2);
            Triangles.Add(currentIndex + 1);
            Triangles.Add(currentIndex + 1);
            Triangles.Add(currentIndex + 2);
            Triangles.Add(currentIndex + 3);
        }

        /// <summary>
        /// Flattens a face into UV space. It takes the face normal, rotates it first onto forward
        /// and then onto +Z, and uses each vertex's rotated x,y offset from the first vertex, made
        /// non-negative, plus baseUV. The first vertex maps exactly to baseUV. Fewer than three
        /// vertices return null.
        /// </summary>
        public Vector2[] ProjectUVs(Vector3[] vertices, Vector2 baseUV, Vector3 forward)
        {
            int length = vertices.Length;
            Vector2[] projected_UVs = new Vector2[length];
            if (length < 3) return null;

            List<Vector3> normals = new List<Vector3>();
            for (int i = 2; i < length; i++) normals.Add(Vector3.Cross(vertices[0] - vertices[i], vertices[1] - vertices[i]));
            int numNormals = normals.Count;
            Vector3 avgNormal = normals[0];
            for (int i = 1; i < numNormals; i++) avgNormal += normals[1];
            avgNormal /= length;

            Quaternion quatA = Quaternion.FromToRotation(avgNormal, forward);
            avgNormal = quatA * avgNormal;
            Quaternion quatB = Quaternion.FromToRotation(avgNormal, Vector3.forward);
            avgNormal = quatB * avgNormal;
            // quatBA applies quatA first and then quatB.
            Quaternion quatBA = quatB * quatA;

            projected_UVs[0] = baseUV;
            for (int i = 1; i < length; i++)
            {
                Vector3 v3 = quatBA * (vertices[i] - vertices[0]);
                // Abs keeps the UVs growing away from baseUV whichever way the face turns after
                // rotation.
                projected_UVs[i] = new Vector2(Mathf.Abs(v3.x), Mathf.Abs(v3.y)) + baseUV;
            }

            return projected_UVs;
        }

        /// <summary>
        /// Ear clipping: it repeatedly finds a convex corner whose triangle holds no other polygon
        /// vertex and no midpoint of another edge, emits that triangle and drops the middle vertex,
        /// until two indices remain.
        /// </summary>
        public int[] Triangulate(Brivenex.Extension.Vector2z[] points)
        {
            int length = points.Length;
            List<int> indices = new List<int>();
            for (int i = 0; i < length; i++) indices.Add(i);

            int numIndices = indices.Count;
            List<int> tris = new List<int>();
            // Fewer than three points give no triangles.
            if (length < 3) return tris.ToArray();

            bool hit;
            // Each outer pass that finds no ear uses up one try. After 100 fruitless passes in a
            // row it returns the triangles found so far. Finding an ear resets the count.
            int runtimeCap = 100;

            while (numIndices > 2)
            {
                for (int i = 0; i < numIndices; i++)
                {
                    int index_A = indices[i];
                    int index_B = indices[(i + 1) % numIndices];
                    int index_C = indices[(i + 2) % numIndices];

                    Vector2 A = points[index_A].vector2;
                    Vector2 B = points[index_B].vector2;
                    Vector2 C = points[index_C].vector2;
                    float a = Vector2.Distance(A, B);
                    float b = Vector2.Distance(B, C);
                    float c = Vector2.Distance(C, A);
                    // Acos never returns a negative angle, so only the orientation sign from
                    // Sign(A,B,C) can reject a corner here; a negative sign marks a corner turning
                    // the wrong way.
                    float angle = Mathf.Acos((Mathf.Pow(b, 2) - Mathf.Pow(a, 2) - Mathf.Pow(c, 2)) / (2 * a * c)) * Mathf.Rad2Deg * Mathf.Sign(Sign(points[index_A], points[index_B], points[index_C]));
                    if (angle < 0) continue;

                    hit = true;
                    for (int j = 0; j < numIndices; j++)
                    {
                        int indexD = indices[j];
                        if (indexD == index_A || indexD == index_B || indexD == index_C) continue;

                        if (IntersectsTriangle(points[index_A], points[index_B], points[index_C], points[indexD]))
                        {
                            hit = false;
                            break;
                        }
                    }

                    // Checking edge midpoints catches an edge of the polygon that crosses the
                    // candidate triangle even when neither of its ends lies inside.
                    for (int j = 0; j < numIndices; j++)
                    {
                        int indexD = indices[j];
                        if (indexD == index_A || indexD == index_B || indexD == index_C) continue;

                        int indexE = indices[(j + 1) % numIndices];
                        Brivenex.Extension.Vector2z midpoint = Brivenex.Extension.Vector2z.Lerp(points[indexD], points[indexE], 0.5f);

                        if (IntersectsTriangle(points[index_A], points[index_B], points[index_C], midpoint))
                        {
                            hit = false;
                            break;
                        }
                    }

                    if (hit)
                    {
                        tris.Add(index_A);
                        tris.Add(index_B);
                        tris.Add(index_C);
                        // Removing B clips the ear. The break restarts the scan from the start of
                        // the shrunken index list.
                        indices.Remove(index_B);
                        numIndices = indices.Count;
                        i--;
                        runtimeCap = 100;
                        break;
                    }
                }

                runtimeCap -= 1;
                if (runtimeCap < 0)
                {
                    tris.Reverse();
                    return tris.ToArray();
                }
            }

            // Reversing the whole list also reverses each triangle from A,B,C to C,B,A, which
            // flips the winding of the output.
            tris.Reverse();
            return tris.ToArray();
        }

        /// <summary>
        /// A point is inside when the three edge cross products around it share a sign.
        /// </summary>
        private bool IntersectsTriangle(Brivenex.Extension.Vector2z index_A, Brivenex.Extension.Vector2z index_B, Brivenex.Extension.Vector2z index_C, Brivenex.Extension.Vector2z point)
        {
            float d1 = (index_A.x - point.x) * (index_B.y - point.y) - (index_B.x - point.x) * (index_A.y - point.y);
            float d2 = (index_B.x - point.x) * (index_C.y - point.y) - (index_C.x - point.x) * (index_B.y - point.y);
            float d3 = (index_C.x - point.x) * (index_A.y - point.y) - (index_A.x - point.x) * (index_C.y - point.y);

            return Sign(d1) == Sign(d2) && Sign(d2) == Sign(d3);
        }

        /// <summary>
        /// Twice the signed area of the triangle in the x/z plane; its sign gives the winding.
        /// </summary>
        private float Sign(Brivenex.Extension.Vector2z point_1, Brivenex.Extension.Vector2z point_2, Brivenex.Extension.Vector2z point_3)
        {
            return (point_1.x - point_3.x) * (point_2.z - point_3.z) - (point_2.x - point_3.x) * (point_1.z - point_3.z);
        }

        /// <summary>
        /// Returns 1 for positive values and −1 for negative ones, via |v|/v.
        /// </summary>
        private int Sign(float value)
        {
            return (int)(Mathf.Abs(value) / value);
        }

        // ------------------------------------------------------------

        public void Build()
        {
            // Renderer material slots follow MaterialList order.
            Renderer.sharedMaterials = MaterialList.ToArray();

            // Clearing first stops the old triangles from indexing past the new vertex array while
            // it is replaced.
            Mesh.Clear();
            Mesh.vertices = Vertices.ToArray();
            Mesh.uv = UVs.ToArray();
            Mesh.uv2 = new Vector2[0];
            Mesh.subMeshCount = 0;

            int subMeshIndex = 0;
            // Visits material keys 0 to SubTriangles.Count−1 in order and gives each nonempty list
            // the next submesh number. When keys 0, 1 and 2 are all nonempty, submeshes 0, 1 and 2
            // line up with MaterialList slots 0, 1 and 2.
            for (int i = 0; i < SubTriangles.Count; i++)
            {
                foreach (KeyValuePair<int, List<int>> entry in SubTriangles)
                {
                    if (entry.Key == i)
                    {
                        int[] values = entry.Value.ToArray();
                        if (values.Length == 0) continue;

                        if (Mesh.subMeshCount < subMeshIndex + 1) Mesh.subMeshCount = subMeshIndex + 1;
                        Mesh.SetTriangles(values, subMeshIndex);
                        subMeshIndex++;
                    }
                }
            }

            // Normals come from the new triangles. CalculateMeshTangents reads those normals and
            // the UVs, so it has to run after them.
            Mesh.RecalculateBounds();
            Mesh.RecalculateNormals();
            CalculateMeshTangents(Mesh);

            // Reassigned after every build because a MeshCollider only takes on the mesh's shape
            // when sharedMesh is set.
            MeshCollider.sharedMesh = Mesh;
        }

        public void Clear()
        {
            // Empties the geometry and material lists and restores the default keys. The index
            // fields keep their values until Generate and the builders assign them again.
            Mesh.Clear();
            Vertices.Clear();
            UVs.Clear();
            Triangles.Clear();
            SubTriangles.Clear();
            MaterialList.Clear();

            PrimaryMaterialKey = 1200001;
            SecondaryMaterialKey_Siding = 1100001;
            SecondaryMaterialKey_Flooring = 1000001;
            ParapetMaterialKey = 1000001;
            DormerWindowMaterialKey = 1300001;
            DormerSidingMaterialKey = 1100001;
        }

        /// <summary>
        /// Computes per-vertex tangents from the position and UV deltas of every triangle. Each
        /// triangle's s and t directions are added to all three of its vertices, and each vertex's
        /// sum is then made orthogonal to its normal.
        /// </summary>
        public void CalculateMeshTangents(UnityEngine.Mesh Mesh)
        {
            //speed up math by copying the mesh arrays

            int[] triangles = Mesh.triangles;
            Vector3[] vertices = Mesh.vertices;
            Vector2[] uv = Mesh.uv;
            Vector3[] normals = Mesh.normals;

            //variable definitions
            int triangleCount = triangles.Length;
            int vertexCount = vertices.Length;

            Vector3[] tan1 = new Vector3[vertexCount];
            Vector3[] tan2 = new Vector3[vertexCount];

            Vector4[] tangents = new Vector4[vertexCount];

            for (long a = 0; a < triangleCount; a += 3)
            {
                long i1 = triangles[a + 0];
                long i2 = triangles[a + 1];
                long i3 = triangles[a + 2];

                Vector3 v1 = vertices[i1];
                Vector3 v2 = vertices[i2];
                Vector3 v3 = vertices[i3];

                Vector2 w1 = uv[i1];
                Vector2 w2 = uv[i2];
                Vector2 w3 = uv[i3];

                float x1 = v2.x - v1.x;
                float x2 = v3.x - v1.x;
                float y1 = v2.y - v1.y;
                float y2 = v3.y - v1.y;
                float z1 = v2.z - v1.z;
                float z2 = v3.z - v1.z;

                float s1 = w2.x - w1.x;
                float s2 = w3.x - w1.x;
                float t1 = w2.y - w1.y;
                float t2 = w3.y - w1.y;

                // The UV-space determinant of the triangle; sdir and tdir solve the two edges for
                // the directions of increasing u and v.
                float div = s1 * t2 - s2 * t1;
                float r = 1f / div;

                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                tan1[i1] += sdir;
                tan1[i2] += sdir;
                tan1[i3] += sdir;

                tan2[i1] += tdir;
                tan2[i2] += tdir;
                tan2[i3] += tdir;
            }

            for (long a = 0; a < vertexCount; a++)
            {
                Vector3 n = normals[a];
                Vector3 t = tan1[a];

                // Makes t perpendicular to the normal and of unit length.
                Vector3.OrthoNormalize(ref n, ref t);
                tangents[a].x = t.x;
                tangents[a].y = t.y;
                tangents[a].z = t.z;

                // Handedness: w is −1 when the cross of normal and tangent points against the
                // accumulated v direction, otherwise +1.
                tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f;
            }

            Mesh.tangents = tangents;
        }

        /// <summary>
        /// Maps a material slot back to its data key, checking the fields in a fixed order. If two
        /// fields hold the same slot, the earlier check wins, and a slot that matches none returns
        /// the primary key.
        /// </summary>
        public int GetKey(int index)
        {
            if (index == PrimaryMaterialIndex) return PrimaryMaterialKey;
            if (index == SecondaryMaterialIndex_Siding) return SecondaryMaterialKey_Siding;
            if (index == SecondaryMaterialIndex_Flooring) return SecondaryMaterialKey_Flooring;
            if (index == ParapetMaterialIndex) return ParapetMaterialKey;
            if (index == DormerWindowMaterialIndex) return DormerWindowMaterialKey;
            if (index == DormerSidingMaterialIndex) return DormerSidingMaterialKey;
            return PrimaryMaterialKey;
        }
    }
}
