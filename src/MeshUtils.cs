using UnityEngine;

/// <summary>
/// Small mesh helpers: rotating a vertex about the Y axis and filling a mesh with one quad.
/// </summary>
public static class MeshUtils
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public enum AnchorPoint
    {
        Center,
        BottomLeft
    }

    /// <summary>
    /// Turns V about the Y axis by Degrees, the same way as Quaternion.Euler(0, Degrees, 0) * V.
    /// </summary>
    public static Vector3 RotateVertice(Vector3 V, float Degrees)
    {
        float r = Degrees * Mathf.Deg2Rad;
        float c = Mathf.Cos(r), s = Mathf.Sin(r);
        return new Vector3(V.x * c + V.z * s, V.y, -V.x * s + V.z * c);
    }

    /// <summary>
    /// Replaces the mesh content by a Width x Length quad facing up (Horizontal, in XZ) or toward
    /// -Z (Vertical, in XY), centred on the origin or starting at it.
    /// </summary>
    public static void CreatePlane(Mesh M, float Width, float Length, Orientation Side, AnchorPoint Anchor)
    {
        Vector2 o = Anchor == AnchorPoint.Center ? new Vector2(-Width * 0.5f, -Length * 0.5f) : Vector2.zero;
        Vector3[] v = new Vector3[4];
        for (int i = 0; i < 4; i++)
        {
            float a = o.x + ((i & 1) == 0 ? 0 : Width);
            float b = o.y + (i < 2 ? 0 : Length);
            v[i] = Side == Orientation.Horizontal ? new Vector3(a, 0, b) : new Vector3(a, b, 0);
        }
        M.Clear(false);
        M.vertices = v;
        M.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        M.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
        M.RecalculateNormals();
        M.RecalculateBounds();
    }
}
