/*
 * Holds the settings for one grass kind: its texture, how it is built (type, plane count, custom
 * UVs or a custom mesh), and the gradient keys used for noise colors. XML serialization skips most
 * fields because they are marked XmlIgnore. The two key structs are plain serializable time/value
 * pairs. ConvertFrom and ConvertTo move them to and from a Unity Gradient. Bounds, Data and
 * Indices are only filled by ExtractMesh, which also rebuilds NoiseColors from the stored keys.
 * CopyFrom and CopyNoiseColors copy settings from another instance.
 */
using UnityEngine;
using Pathfinding.Ionic.Zlib;
using System;
using Pathfinding.Ionic.Zip;
using System.Xml.Serialization;

[Serializable]
public class GrassInfo : IObjectBaseInformations
{
    [XmlIgnore]
    public Texture2D Texture;
    [XmlIgnore]
    public GrassTypes GrassType;
    [XmlIgnore]
    public bool AlignToGround = false;
    [NonSerialized]
    public Rect Uv;

    [XmlIgnore]
    public bool UseCustomUVs = false;
    [XmlIgnore]
    public Rect[] CustomUVs;
    [XmlIgnore]
    public MeshFilter CustomMesh;
    [XmlIgnore]
    public int PlaneMin = 1;
    [XmlIgnore]
    public int PlaneMax = 4;
    [XmlIgnore]
    public float Scale = 1;

    [XmlIgnore]
    public Bounds Bounds;
    [XmlIgnore]
    public CompleteMeshData Data;
    [XmlIgnore]
    public int[] Indices;

    #region Colors
    [XmlIgnore]
    public bool GenerateColors = false;
    [XmlIgnore]
    public UnityEngine.Gradient NoiseColors;
    [XmlIgnore]
    public GrassGradientAlphaKey[] AlphaKeys;
    [XmlIgnore]
    public GrassGradientColorKey[] ColorKeys;
    [XmlIgnore]
    public float NoiseColorScale = 0.001f;
    #endregion

    public GrassInfo() : base() { }

    /// <summary>
    /// The name is refreshed only when the texture really changes and the new one is non-null;
    /// clearing the texture keeps the previous _Name.
    /// </summary>
    public void SetTexture(Texture2D Text)
    {
        if (Texture != Text)
        {
            Texture = Text;
            if (Text != null)
            {
                _Name = GetName();
            }
        }
    }

    public void ExtractMesh()
    {
        // The gradient is rebuilt from the stored keys on every call, before any mesh check, so
        // NoiseColors is set for every grass type once this has run.
        NoiseColors = new UnityEngine.Gradient();
        ConvertTo(NoiseColors);
        if (CustomMesh == null || GrassType != GrassTypes.CUSTOM_MESH)
            return;
        var r = CustomMesh.sharedMesh;
        if (r == null)
        {
            UnityEngine.Debug.LogError("Invalid Grass Mesh (null) : " + this.GetName());
            return;
        }
        // Each check logs and returns before Data is assigned, so a mesh that fails any of them
        // leaves the custom mesh data as it was.
        if (r.vertices == null || r.vertices.Length == 0)
        {
            UnityEngine.Debug.LogError("Invalid Grass Mesh (Vertices == null or len == 0) : " + this.GetName());
            return;
        }
        if (r.subMeshCount != 1)
        {
            UnityEngine.Debug.LogError("Invalid Grass Mesh (subMeshCount != 1) : " + this.GetName());
            return;
        }
        if (r.normals.Length == 0)
        {
            UnityEngine.Debug.LogError("Invalid Grass Mesh (normals.Length == 0) : " + this.GetName());
            return;
        }
        if (r.tangents.Length == 0)
        {
            UnityEngine.Debug.LogError("Invalid Grass Mesh (tangents.Length == 0) : " + this.GetName());
            return;
        }
        Data = new CompleteMeshData();

        // Bounds is recomputed from the current vertices before it is stored and used for the
        // pivot shift below.
        r.RecalculateBounds();
        this.Bounds = r.bounds;

        Data.CVertices = r.vertices;
        Data.CUVs = r.uv;
        Data.CTangents = r.tangents;

        Data.CNormals = r.normals;
        Data.CColors = r.colors;
        Data.CIndices = new int[1][];
        // Only submesh 0 is read, and the subMeshCount check guarantees it is the only one;
        // Indices and Data.CIndices[0] refer to the same array.
        Indices = Data.CIndices[0] = r.GetIndices(0);
        // Vertices are shifted so the pivot sits at the horizontal center, at one fifth of the top
        // height; e.g. bounds center (1, _, 2) with max.y 5 moves a vertex at (1, 1, 2) to (0, 0,
        // 0).
        UnityEngine.Vector3 bottom = new UnityEngine.Vector3(Bounds.center.x, Bounds.max.y / 5.0f, Bounds.center.z);
        for (int i = 0; i < Data.CVertices.Length; i++)
        {
            Data.CVertices[i] -= bottom;
        }
        // Outside the editor the source object is destroyed once its mesh arrays have been read;
        // in the editor it is kept.
        if (!UnityEngine.Application.isEditor)
            UnityEngine.Object.Destroy(CustomMesh.gameObject);
    }
    public override Texture2D GetTexture(int x, int y, int z)
    {        
        return Texture;
    }
    public override string GetName()
    {
        if (Texture != null)
            return Texture.name;
        return string.Empty;
    }

    /// <summary>
    /// Key arrays are cloned rather than shared, so later edits to this instance's keys leave Info
    /// untouched; the struct elements are copied by value.
    /// </summary>
    public void CopyNoiseColors(GrassInfo Info)
    {
        if (Info.ColorKeys != null)
            ColorKeys = Info.ColorKeys.Clone() as GrassInfo.GrassGradientColorKey[];
        else
            ColorKeys = null;
        if (Info.AlphaKeys != null)
            AlphaKeys = Info.AlphaKeys.Clone() as GrassInfo.GrassGradientAlphaKey[];
        else
            AlphaKeys = null;
        GenerateColors = Info.GenerateColors;
        NoiseColorScale = Info.NoiseColorScale;
    }
    /// <summary>
    /// Existing key arrays are kept when their length already matches the gradient's and
    /// reallocated otherwise; every element is overwritten either way.
    /// </summary>
    public void ConvertFrom(UnityEngine.Gradient Grad)
    {
        if (Grad == null)
            return;
        if (AlphaKeys == null || AlphaKeys.Length != Grad.alphaKeys.Length)
            AlphaKeys = new GrassGradientAlphaKey[Grad.alphaKeys.Length];
        if (ColorKeys == null || ColorKeys.Length != Grad.colorKeys.Length)
            ColorKeys = new GrassGradientColorKey[Grad.colorKeys.Length];
        for (int i = 0; i < AlphaKeys.Length; i++)
        {
            AlphaKeys[i] = new GrassGradientAlphaKey() { alpha = Grad.alphaKeys[i].alpha, time = Grad.alphaKeys[i].time };
        }
        for (int i = 0; i < ColorKeys.Length; i++)
        {
            ColorKeys[i] = new GrassGradientColorKey() { color = Grad.colorKeys[i].color, time = Grad.colorKeys[i].time };
        }
    }

    public void ConvertTo(UnityEngine.Gradient Grad)
    {
        if (Grad == null)
            return;
        // A null AlphaKeys resets both arrays to empty, which gives the gradient no keys.
        if (AlphaKeys == null)
        {
            AlphaKeys = new GrassGradientAlphaKey[0];
            ColorKeys = new GrassGradientColorKey[0];
        }

        var gradAlphaKeys = new UnityEngine.GradientAlphaKey[AlphaKeys.Length];
        var gradColorKeys = new UnityEngine.GradientColorKey[ColorKeys.Length];

        for (int i = 0; i < AlphaKeys.Length; i++)
        {
            gradAlphaKeys[i] = new UnityEngine.GradientAlphaKey() { alpha = AlphaKeys[i].alpha, time = AlphaKeys[i].time };
        }
        for (int i = 0; i < ColorKeys.Length; i++)
        {
            gradColorKeys[i] = new UnityEngine.GradientColorKey() { color = ColorKeys[i].color, time = ColorKeys[i].time };
        }
        Grad.alphaKeys = gradAlphaKeys;
        Grad.colorKeys = gradColorKeys;

    }
    public delegate UnityEngine.Color GenerateColorDelegate(float vx, float vy, float vz, UnityEngine.Vector3 Normal);

    [Serializable]
    public struct GrassGradientAlphaKey
    {
        public float alpha;
        public float time;
    }
    [Serializable]
    public struct GrassGradientColorKey
    {
        public UnityEngine.Color color;
        public float time;
    }


    /// <summary>
    /// CustomMesh is shared by reference, while CustomUVs is cloned and the noise-color settings go
    /// through CopyNoiseColors.
    /// </summary>
    public override void CopyFrom(IObjectBaseInformations Other)
    {
        base.CopyFrom(Other);
        GrassInfo Info = Other as GrassInfo;

        Chance = Info.Chance;
        RandomScale.Min= Info.RandomScale.Min;
        RandomScale.Max = Info.RandomScale.Max;
        RandomScale.Enabled = Info.RandomScale.Enabled;
        RandomScale.UseXOnly = Info.RandomScale.UseXOnly;
        GrassType = Info.GrassType;
        HeightSide = Info.HeightSide;
        PlaneMin = Info.PlaneMin;
        PlaneMax = Info.PlaneMax;
        CustomMesh = Info.CustomMesh;
        UseCustomUVs = Info.UseCustomUVs;
        CustomUVs = Info.CustomUVs.Clone() as Rect[];
        CopyNoiseColors(Info);

    }
}
