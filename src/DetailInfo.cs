/*
 * Describes one placeable mesh detail. SetObject binds a MeshFilter, and ExtractMesh copies that
 * mesh's arrays into a CompleteMeshData. ExtractMesh then rotates and offsets the vertices,
 * measures their height range and writes a normalised height into each vertex colour's alpha. The
 * id, name and scale methods serve the generator that places the detail; GetScale and GetScaleF
 * seed the caller's random from the voxel coordinates, so a given spot always yields the same
 * scale. Data, MaterialId, Relations, TotalHeight and HeightOffset only hold values after
 * ExtractMesh has run.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

[Serializable]
public class DetailInfo : IObjectBaseInformations
{
    [XmlIgnore]
    public MeshFilter Object;

    [HideInInspector()]
    [XmlIgnore]
    public CompleteMeshData Data;

    [HideInInspector()]
    [XmlIgnore]
    public int[] MaterialId;

    /// <summary>
    /// Usefull when you cannot allow datas Hashset by using Same Id. The group head's ObjectId, or
    /// -1 for a head.
    /// </summary>
    [NonSerialized]
    [XmlIgnore]
    public int RelationId;

    /// <summary>
    /// ExtractMesh resets this to a set holding only this detail's own ObjectId.
    /// </summary>
    [HideInInspector()]
    [XmlIgnore]
    public HashSet<int> Relations;

    public Vector3 RotationOffset;
    public Vector3 PositionOffset;
    public bool SetVerticeZeroCenter;
    [XmlIgnore]
    public bool GenerateColors;

    [XmlIgnore]
    public Color NoiseColorA = Color.white, NoiseColorB = Color.white, NoiseColorC = Color.white;
    [XmlIgnore]
    public float NoiseColorScale = .001f;
    /// <summary>
    /// Highest vertex y after offsets; ExtractMesh starts its scan from 0, so this never goes below
    /// 0.
    /// </summary>
    [HideInInspector()]
    [XmlIgnore]
    public float TotalHeight;
    /// <summary>
    /// Lowest vertex y after offsets; for the same reason it never goes above 0, and ExtractMesh
    /// overwrites any serialized value.
    /// </summary>
    public float HeightOffset;

    //Wind Aplied
    public bool GenerateWindPower = true;

    public void SetObject(MeshFilter Filter)
    {
        // The cached name is recomputed only when a different filter is set.
        if (Filter != Object)
        {
            Object = Filter;
            _Name = GetName();
        }
    }

    public int GetObjectId()
    {
        if (RelationId >= 0)
        {
            return RelationId;
        }
        return ObjectId;
    }

    /// <summary>
    /// Extract Object Mesh but should be called only at start.
    /// </summary>
    public void ExtractMesh()
    {
        RandomScale.Init();
        // Relations is rebuilt before the null check, so even a detail without a filter relates to
        // itself.
        Relations = new HashSet<int>() { ObjectId };
        if (Object == null)
        {
            // Without a filter, Data and MaterialId keep whatever they held before.
            return;
        }
        _Name = Name;
        Data = new CompleteMeshData();

        Mesh TheMesh = Object.sharedMesh;
        if (TheMesh == null)
        {
            Debug.LogError("Invalid Detail Mesh :" + Object);
            return;
        }

        // One index array per submesh, filled in submesh order by the loop below.
        Data.CIndices = new int[TheMesh.subMeshCount][];
        Data.CVertices = TheMesh.vertices;
        Data.CTangents = TheMesh.tangents;
        Data.CNormals = TheMesh.normals;
        Data.CUVs = TheMesh.uv;
        for (int i = 0; i < TheMesh.subMeshCount; i++)
        {
            Data.CIndices[i] = TheMesh.GetTriangles(i);
        }
        Data.CMaterials = Object.GetComponent<Renderer>().sharedMaterials;
        Data.VerticesCount = Data.CVertices.Length;

        Data.CColors = TheMesh.colors;
        // Missing or mismatched colours are replaced by white, so the alpha pass below has exactly
        // one colour per vertex to scale.
        if (Data.CColors == null || Data.CColors.Length != Data.CVertices.Length)
        {
            Data.CColors = new Color[Data.CVertices.Length];
            for (int i = 0; i < Data.CColors.Length; i++)
            {
                Data.CColors[i] = Color.white;
            }
        }
        MaterialId = new int[Data.CMaterials.Length];
        // Scales are single values read from x. A zero minimum is raised to 1 so the random range
        // cannot start at zero scale.
        RandomScale.UseXOnly = true;
        if (RandomScale.Min.x == 0)
        {
            RandomScale.Min.x = 1;
        }

        //Bone-LikeAlgo
        HeightOffset = 0;
        TotalHeight = 0;
        float Value = 0;
        // MinHeight and MaxHeight track the true extremes for the alpha ramp. HeightOffset and
        // TotalHeight start at 0, so they only move below or above it.
        float MinHeight = float.MaxValue;
        float MaxHeight = float.MinValue;
        // Rotation is applied before the position offset, so PositionOffset is added in the
        // rotated frame rather than being rotated itself.
        if (RotationOffset != Vector3.zero)
        {
            Quaternion Q = Quaternion.Euler(RotationOffset);
            for (int i = 0; i < Data.VerticesCount; i++)
            {
                Data.CVertices[i] = Q * Data.CVertices[i];
            }
        }
        for (int i = 0; i < Data.VerticesCount; i++)
        {
            Data.CVertices[i] += PositionOffset;
            Value = Data.CVertices[i].y;
            if (Value < HeightOffset)
            {
                HeightOffset = Value;
            }
            if (Value > TotalHeight)
            {
                TotalHeight = Value;
            }
            if (Value < MinHeight)
            {
                MinHeight = Value;
            }
            if (Value > MaxHeight)
            {
                MaxHeight = Value;
            }
        }
        for (int i = 0; i < Data.VerticesCount; i++)
        {
            // Alpha is scaled by the vertex's relative height. With MinHeight -1, MaxHeight 3 and
            // y 1, a white vertex gets alpha (1+1)/4 = 0.5. A flat mesh keeps its alpha.
            Data.CColors[i].a *= MaxHeight > MinHeight ? (Data.CVertices[i].y - MinHeight) / (MaxHeight - MinHeight) : 1f;
            // This shift runs after the ramp value is taken, so vertices move up by MaxHeight
            // without changing their alpha.
            if (SetVerticeZeroCenter)
            {
                Data.CVertices[i].y += MaxHeight;
            }
        }
    }

    public override GameObject GetObject(int x, int y, int z)
    {
        if (Object != null)
        {
            return Object.gameObject;
        }
        return null;
    }

    public override Vector3 GetScale(ref SFastRandom FRandom, int x, int y, int z)
    {
        // XOR seeding is symmetric: (1,2,3) and (2,1,3) both give seed 0, so permuted coordinates
        // get the same scale.
        FRandom.InitSeed(x ^ y ^ z);
        return RandomScale.Random(ref FRandom);
    }

    public override float GetScaleF(ref SFastRandom FRandom, int x, int y, int z)
    {
        FRandom.InitSeed(x ^ y ^ z);
        return RandomScale.RandomF(ref FRandom);
    }

    public override float GetScaleF(float Random)
    {
        return RandomScale.RandomF(Random);
    }

    public override string GetName()
    {
        // An unbound detail yields an empty name.
        return Object != null ? Object.name : string.Empty;
    }

    public override void CopyFrom(IObjectBaseInformations Info)
    {
        // Info must be a DetailInfo; otherwise the as cast gives null and the first field read
        // throws. Beyond what base.CopyFrom takes, only the placement and colour settings below
        // are copied.
        base.CopyFrom(Info);
        RotationOffset = (Info as DetailInfo).RotationOffset;
        PositionOffset = (Info as DetailInfo).PositionOffset;
        SetVerticeZeroCenter = (Info as DetailInfo).SetVerticeZeroCenter;
        GenerateColors = (Info as DetailInfo).GenerateColors;
        NoiseColorA = (Info as DetailInfo).NoiseColorA;
        NoiseColorB = (Info as DetailInfo).NoiseColorB;
        NoiseColorC = (Info as DetailInfo).NoiseColorC;
        NoiseColorScale = (Info as DetailInfo).NoiseColorScale;
    }
}
