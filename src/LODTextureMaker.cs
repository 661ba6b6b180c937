/*
 * Renders meshes into a small texture on the CPU, spread over frames. Init stores the camera,
 * meshes, resolution and bounds and must run before Generate. Generate clears a pixel buffer to
 * the background with zero alpha and starts the work. Each Update then projects one mesh's
 * vertices onto the x-y plane of the bounds and fills its triangles in a single colour. There is
 * no depth test, so later meshes overwrite earlier ones. Once every mesh is drawn, the buffer is
 * copied into Result and IsDone is set.
 */
using UnityEngine;

/// <summary>
/// Makes the impostor texture of a LOD plane: the given meshes seen from the front (along +z),
/// fitted to their bounds, drawn flat in their material colour over the camera's background
/// (transparent where empty). One mesh is drawn per frame; IsDone and Result tell when it ends.
/// </summary>
public class LODTextureMaker : MonoBehaviour
{
    public bool IsDone;
    public float Progress;
    public Texture2D Result;
    public Vector3 Center;
    public Vector3 Extend;
    public float YOffset;

    private Camera Cam;
    private MeshFilter[] Filters;
    private int Resolution = 64;
    private Bounds Area;
    private Color[] Pixels;
    /// <summary>
    /// -1 means idle; from 0 up it is the index of the next mesh that Update draws.
    /// </summary>
    private int Next = -1;

    public void Init(Camera Cam, MeshFilter[] Filters, int Resolution, Bounds Area)
    {
        this.Cam = Cam;
        this.Filters = Filters ?? new MeshFilter[0];
        this.Resolution = Mathf.Max(1, Resolution);
        this.Area = Area;
        Center = Area.center;
        Extend = Area.extents;
        // YOffset is the height of the bounds' bottom relative to the first mesh's position, or to
        // 0 when there is no first mesh; e.g. bounds starting at y = 2 with the first mesh at y =
        // 5 give -3.
        Transform Origin = this.Filters.Length != 0 && this.Filters[0] != null ? this.Filters[0].transform : null;
        YOffset = Area.min.y - (Origin != null ? Origin.position.y : 0f);
        IsDone = false;
        Progress = 0;
    }

    public void Generate()
    {
        Pixels = new Color[Resolution * Resolution];
        Color Back = Cam != null ? Cam.backgroundColor : Color.white;
        // Zero alpha leaves undrawn pixels transparent, while Draw gives drawn pixels alpha 1.
        Back.a = 0;
        for (int i = 0; i < Pixels.Length; i++)
            Pixels[i] = Back;
        Next = 0;
        IsDone = false;
    }

    void Update()
    {
        if (Next < 0)
            return;
        if (Next < Filters.Length)
        {
            Draw(Filters[Next]);
            Next++;
            // Progress is a percentage: with 4 meshes it reads 25 after the first frame and 100
            // after the fourth.
            Progress = 100f * Next / Mathf.Max(1, Filters.Length);
            return;
        }
        Result = new Texture2D(Resolution, Resolution);
        for (int y = 0; y < Resolution; y++)
            for (int x = 0; x < Resolution; x++)
                Result.SetPixel(x, y, Pixels[y * Resolution + x]);
        Result.Apply();
        Next = -1;
        Progress = 100;
        IsDone = true;
    }

    private void Draw(MeshFilter Filter)
    {
        if (Filter == null || Filter.sharedMesh == null)
            return;
        MeshRenderer R = Filter.GetComponent<MeshRenderer>();
        Color C = R != null && R.sharedMaterial != null ? R.sharedMaterial.color : Color.white;
        C.a = 1;
        Vector3[] V = Filter.sharedMesh.vertices;
        int[] T = Filter.sharedMesh.triangles;
        Vector2[] P = new Vector2[V.Length];
        Vector3 Size = Area.size;
        for (int i = 0; i < V.Length; i++)
        {
            Vector3 W = Filter.transform.TransformPoint(V[i]) - Area.min;
            // World x and y are scaled from the bounds onto pixels and z is dropped: with bounds
            // from (0,0,0) of size 10 and resolution 64, a vertex at (5, 2.5) maps to (32, 16). A
            // zero-size axis maps every vertex to 0 on that axis.
            P[i] = new Vector2(Size.x > 0 ? W.x / Size.x * Resolution : 0, Size.y > 0 ? W.y / Size.y * Resolution : 0);
        }
        for (int t = 0; t + 2 < T.Length; t += 3)
            Fill(P[T[t]], P[T[t + 1]], P[T[t + 2]], C);
    }

    private void Fill(Vector2 a, Vector2 b, Vector2 c, Color C)
    {
        int MinX = Mathf.Max(0, (int)Mathf.Min(a.x, Mathf.Min(b.x, c.x)));
        int MaxX = Mathf.Min(Resolution - 1, (int)Mathf.Max(a.x, Mathf.Max(b.x, c.x)));
        int MinY = Mathf.Max(0, (int)Mathf.Min(a.y, Mathf.Min(b.y, c.y)));
        int MaxY = Mathf.Min(Resolution - 1, (int)Mathf.Max(a.y, Mathf.Max(b.y, c.y)));
        // This is twice the signed area; dividing by it makes the weights below valid for either
        // winding, and near-zero triangles are skipped.
        float Area2 = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        if (Mathf.Abs(Area2) < 1e-6f)
            return;
        for (int y = MinY; y <= MaxY; y++)
            for (int x = MinX; x <= MaxX; x++)
            {
                // Each pixel is tested at its centre; w0 and w1 are its weights toward a and b,
                // and it is inside when both are non-negative and leave a non-negative share for
                // c.
                Vector2 p = new Vector2(x + 0.5f, y + 0.5f);
                float w0 = ((b.x - p.x) * (c.y - p.y) - (b.y - p.y) * (c.x - p.x)) / Area2;
                float w1 = ((c.x - p.x) * (a.y - p.y) - (c.y - p.y) * (a.x - p.x)) / Area2;
                if (w0 >= 0 && w1 >= 0 && w0 + w1 <= 1)
                    Pixels[y * Resolution + x] = C;
            }
    }
}
