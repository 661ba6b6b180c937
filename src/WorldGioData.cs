/*
 * Describes a placeable game object kind and its level-of-detail setup. GameObjectInfo carries the
 * prefab, placement options and a list of LodInfo entries. GetObject returns the LOD object when
 * one is set and the main object otherwise, and SetObject keeps the stored name in step with the
 * object. LodInfo holds one level's object, range, procedural texture and batching settings. Both
 * classes offer CopyFrom to take settings from another instance.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class GameObjectInfo : IObjectBaseInformations
{
    public enum MeshAlignment
    {
        NONE,
        TOP,
        BOTTOM
    }

    [XmlIgnore]
    public UnityEngine.GameObject Object;
    [XmlIgnore]
    public UnityEngine.GameObject LodObject;
    public float YOffset;
    public bool AutoGenerateCollider;
    public bool AutoAlignToGround = true;
    public bool UsePooling = true;
    [XmlIgnore]
    public bool UseFading = true;
    [XmlIgnore]
    public bool UseLod = false;
    [XmlIgnore]
    public float LodDistance = 100;
    [XmlIgnore]
    public UnityEngine.Material LODMaterial;
    [XmlIgnore]
    public List<LodInfo> Lods = new List<LodInfo>();

    [HideInInspector]
    [XmlIgnore]
    public float MaxDrawDistance;

    public IGameObjectsScriptsContainer Container;

    public GameObjectInfo()
    {
    }

    /// <summary>
    /// The list is cleared first, then each source LodInfo is copied into a new entry, so the two
    /// instances never share LodInfo objects.
    /// </summary>
    public override void CopyFrom(IObjectBaseInformations Info)
    {
        base.CopyFrom(Info);
        var that = Info as GameObjectInfo;
        RandomScale.CopyFrom(that.RandomScale);
        RandomOrientation.CopyFrom(that.RandomOrientation);

        AutoAlignToGround = that.AutoAlignToGround;
        YOffset = that.YOffset;
        AutoGenerateCollider = that.AutoGenerateCollider;
        UsePooling = that.UsePooling;
        UseFading = that.UseFading;

        UseLod = that.UseLod;
        LodDistance = that.LodDistance;
        Lods.Clear();
        foreach (var lod in that.Lods)
        {
            var t = new LodInfo();
            t.CopyFrom(lod);
            Lods.Add(t);
        }
    }

    public override UnityEngine.Vector3 GetOrientation(int x, int y, int z)
    {
        return base.GetOrientation(x, y, z);
    }
    public override UnityEngine.GameObject GetObject(int x, int y, int z)
    {
        return GetObject();
    }
    /// <summary>
    /// Prefers LodObject whenever it is set; the coordinate overload ignores its arguments and
    /// calls this.
    /// </summary>
    public UnityEngine.GameObject GetObject()
    {
        if (LodObject != null)
            return LodObject;
        return Object;
    }
    /// <summary>
    /// Name is refreshed only when the object changes, and a null object gives an empty name.
    /// </summary>
    public void SetObject(UnityEngine.GameObject Obj)
    {
        if (Object != Obj)
        {
            Object = Obj;
            _Name = GetName();
        }
    }
    public override string GetName()
    {
        if (Object != null)
            return Object.name;
        return string.Empty;
    }
}
[System.Serializable]
public class LodInfo
{
    public UnityEngine.GameObject GeneratedObject;
    public UnityEngine.GameObject LodObject;
    public LodTypes Type;
    public bool Billboard;
    public float ActiveRange = 100;

    public bool ProceduralTexture;
    public UnityEngine.Texture2D PlaneTexture;
    public UnityEngine.Material PlaneMaterial;
    public UnityEngine.Material ProceduralMaterial;
    public int Resolution = 512;
    public GameObjectInfo.MeshAlignment Alignment;
    /// <summary>
    /// Bit mask that defaults to both receiving and casting shadows.
    /// </summary>
    [BitMask(typeof(MeshDataStates))]
    public MeshDataStates Shadow = MeshDataStates.RECEIVE_SHADOW | MeshDataStates.CAST_SHADOW;

    public int BatchPatchSize = 256;
    public float LodLightPower = 0.5f;
    public UnityEngine.Color ProceduralCameraBackground = UnityEngine.Color.white;

    /// <summary>
    /// Copies field by field; GameObjects, textures and materials are shared by reference, not
    /// duplicated.
    /// </summary>
    public void CopyFrom(LodInfo Other)
    {
        GeneratedObject = Other.GeneratedObject;
        LodObject = Other.LodObject;
        Type = Other.Type;
        ActiveRange = Other.ActiveRange;
        Billboard = Other.Billboard;

        ProceduralTexture = Other.ProceduralTexture;
        Resolution = Other.Resolution;
        PlaneTexture = Other.PlaneTexture;
        PlaneMaterial = Other.PlaneMaterial;
        LodLightPower = Other.LodLightPower;
        ProceduralCameraBackground = Other.ProceduralCameraBackground;
        Alignment = Other.Alignment;
        BatchPatchSize = Other.BatchPatchSize;
    }
}
