/*
 * Distance-based LOD scripts for spawned objects: GS_LOD marks itself in range while the
 * switcher's range lies in the half-open band [MinRange, MaxRange), so Range equal to MaxRange
 * counts as out, and returns a suggested wait before the next check. The fade subclasses swap a
 * renderer's shared materials for per-renderer copies while active and drive a fade property from
 * the distance, using defaults recorded per material in RendererMaterialsArray and reached through
 * GS_MaterialContainer by index. On Disable they destroy the copies and restore the shared
 * materials.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.Rendering;

using TerrainEngine;

public class GS_LOD : IGameObjectSpawnScript
{
    /// <summary>
    /// These flags override the range test; IsInRange checks FORCE_ACTIVE first, so it wins when
    /// both are set.
    /// </summary>
    [Flags]
    public enum GS_LODStates : byte {
        NONE = 0,
        FORCE_ACTIVE = 1,
        FORCE_DISABLE = 2
    };

    public GS_LODStates States;
    /// <summary>
    /// True while the object counts as in range; CheckRange flips it and calls Active or Disable
    /// only when it changes.
    /// </summary>
    public bool State;

    public bool ForceActive
    {set{SetState(GS_LODStates.FORCE_ACTIVE, value);}get{return HasState(GS_LODStates.FORCE_ACTIVE);}}
    public bool ForceDisable
    {set{SetState(GS_LODStates.FORCE_DISABLE, value);}get{return HasState(GS_LODStates.FORCE_DISABLE);}}

    public float MinRange;
    public float MaxRange;

    public void SetRanges(float MinRange, float MaxRange)
    {
        this.MinRange = MinRange;
        this.MaxRange = MaxRange;
    }

    /// <summary>
    /// Sets or clears the given flag bits without touching the others.
    /// </summary>
    public void SetState(GS_LODStates NewState, bool Value)
    {
        if (Value)
            States |= NewState;
        else States &= ~NewState;
    }

    public bool HasState(GS_LODStates NewState)
    {
        // With a combined mask this is true only when every bit in it is set.
        return (States & NewState) == NewState;
    }

    public override void OnInit(TerrainBlock Terrain, Vector3 Position, float Scale, Quaternion Rotation, int SpawnIndex, int Index)
    {
        // Each init starts with no overrides and out of range.
        States = GS_LODStates.NONE;
        State = false;
    }

    public override float OnLODUpdate(GS_LODSwitcher Switcher, float Range)
    {
        CheckRange(Switcher, Range);

        if (!State)
        {
            // The wait grows by 1 for every 50 units outside the band, minus 0.1: MaxRange 100 and
            // Range 160 give 60/50-0.1 = 1.1. In range it returns 0.
            if (Range > MaxRange)
                return ((Range-MaxRange)/50f)-0.1f;
            else if (Range < MinRange)
                return ((MinRange-Range)/50f)-0.1f;
        }

        return 0f;
    }

    public virtual void CheckRange(GS_LODSwitcher Switcher, float Range)
    {
        if (IsInRange(Switcher, Range))
        {
            if (!State)
            {
                State = true;
                Active(Switcher, Range);
            }
        }
        else if (State)
        {
            State = false;
            Disable(Switcher);
        }
    }

    public virtual bool IsInRange(GS_LODSwitcher Switcher, float Range)
    {
        if (ForceActive)
            return true;
        if (ForceDisable)
            return false;

        if (Switcher.LastRange < MinRange && Range > MaxRange)
            return true;
        else if (Switcher.LastRange > MaxRange && Range < MinRange)
            return true;
        else if (Range >= MinRange && Range < MaxRange)
            return true;
        return false;
    }

    public override void Active(GS_LODSwitcher Switcher, float Range)
    {
        State = true;
    }

    public override void Disable(GS_LODSwitcher Switcher)
    {
        State = false;
    }
}

[System.Serializable]
public class RendererMaterialsArray {
    public enum FadeTypes : byte {_NONE, _FADE, _CUTOFF, _COLOR};

    public Material[] SharedMaterials;
    public float[] DefaultFloat;
    public Color[] DefaultColor;
    public FadeTypes[] FadeType;

    /// <summary>
    /// Records, per material index, which fade property each material has and its starting value,
    /// so fades can be computed from these defaults later. All arrays are parallel to Materials and
    /// sized from it.
    /// </summary>
    public void SetMaterials(Material[] Materials)
    {
        this.SharedMaterials = Materials;
        int i = Materials.Length;
        DefaultFloat = new float[i];
        DefaultColor = new Color[i];
        FadeType = new FadeTypes[i];
        for (int y = 0; y < Materials.Length; y++)
        {
            if (Materials[y].HasProperty("_Fade"))
            {
                FadeType[y] = FadeTypes._FADE;
                DefaultFloat[y] = Materials[y].GetFloat("_Fade");
            }
            else if (Materials[y].HasProperty("_Cutoff"))
            {
                FadeType[y] = FadeTypes._CUTOFF;
                DefaultFloat[y] = Materials[y].GetFloat("_Cutoff");
            }
            else if (Materials[y].HasProperty("_Color"))
            {
                FadeType[y] = FadeTypes._COLOR;
            }
            else {
                FadeType[y] = FadeTypes._NONE;
            }

            // The color is stored whenever _Color exists, even when the fade mode is _FADE or
            // _CUTOFF.
            if (Materials[y].HasProperty("_Color"))
                DefaultColor[y] = Materials[y].GetColor("_Color");
        }
    }
}

public class GS_MaterialContainer : MonoBehaviour {
    public int Index;
    public RendererMaterialsArray MatArray;

    /// <summary>
    /// Matches only when the renderer's shared materials equal the recorded ones element by
    /// element, in the same order.
    /// </summary>
    public bool Contains(MeshRenderer Renderer)
    {
        if (Renderer == null)
            return false;
        if (!MatArray.SharedMaterials.SequenceEqual(Renderer.sharedMaterials))
            return false;

        return true;
    }

    public void SetRenderer(MeshRenderer Renderers)
    {
        MatArray = new RendererMaterialsArray();
        MatArray.SetMaterials(Renderers.sharedMaterials);
    }
}

/// <summary>
/// Fades in past MinRange: alpha grows from 0 at MinRange to 1 at MinRange plus FadeLenght.
/// </summary>
public class GS_LODFadeIn : GS_LOD
{
    public float FadeLenght = 5;

    public int MatContainerIndex;
    [NonSerialized]
    Material[] Materials;

    public GS_LOD ParentScript
    {
        get{
            // Searches the container's scripts from the top index down for one whose ScriptId
            // equals ParentScriptId, returning it as a GS_LOD, or null when none matches or the
            // match is not a GS_LOD.
            for (int i = Container.ScriptsCount; i >= 0; i--)
            {
                if (Container.Scripts[i] != null && Container.Scripts[i].ScriptId == ParentScriptId)
                    return Container.Scripts[i] as GS_LOD;
            }
            return null;
        }
    }

    public GS_MaterialContainer MatContainers{
        // Resolves the material container through the processor's MaterialContainers list by
        // index; the setter stores only the index.
        get{return Container.GetClientData().Processor.MaterialContainers[MatContainerIndex];}
        set{MatContainerIndex = value.Index;}
    }

    public override float OnLODUpdate(GS_LODSwitcher Switcher, float Range)
    {
        float RetValue = base.OnLODUpdate(Switcher, Range);
        // Out of range the base wait is passed on; in range the fade is refreshed and 0 makes the
        // switcher check again on its next update.
        if (!State)
            return RetValue;

        UpdateDistance(Switcher, Range);
        return 0;
    }

    public void UpdateDistance(GS_LODSwitcher Switcher, float Range)
    {
        // Example: MinRange 20, FadeLenght 5 and Range 22 give Alpha 0.4; from Range 25 on it
        // stays 1.
        float Alpha = Mathf.Clamp((Range-MinRange)/FadeLenght, 0, 1);
        
        if (Materials == null)
            Materials = GetComponentInChildren<Renderer>().materials;

        for (int i = Materials.Length-1; i >= 0; i--)
        {
            if (MatContainers.MatArray.FadeType[i] == RendererMaterialsArray.FadeTypes._COLOR)
            {
                Color Col = MatContainers.MatArray.DefaultColor[i];
                Col.a = Alpha;
                Materials[i].SetColor("_Color", Col);
            }
            else if (MatContainers.MatArray.FadeType[i] == RendererMaterialsArray.FadeTypes._FADE)
            {
                Materials[i].SetFloat("_Fade", Alpha);
            }
            else if (MatContainers.MatArray.FadeType[i] == RendererMaterialsArray.FadeTypes._CUTOFF)
            {
                float Default = MatContainers.MatArray.DefaultFloat[i];
                // Cutoff rises from its default toward 1 as alpha falls: default 0.5 and Alpha 0.4
                // give 0.5+0.5*0.6 = 0.8; at Alpha 1 it is the default.
                float Val = Default+(1-Default)*(1-Alpha);

                if (Val < Default)
                    Val = Default;

                Materials[i].SetFloat("_Cutoff", Val);
            }
        }
    }

    public override void Active(GS_LODSwitcher Switcher, float Range)
    {
        // Clears the cache so the next UpdateDistance fetches the renderer's materials again.
        Materials = null;

        GS_LOD ParentScript = this.ParentScript;
        // The fade is applied at once only when a parent LOD script is found; otherwise it waits
        // for the next OnLODUpdate.
        if (ParentScript != null)
            UpdateDistance(Switcher, Range);
    }

    public override void Disable(GS_LODSwitcher Switcher)
    {
        // The copies are destroyed before the renderer is pointed back at the shared materials
        // recorded in the container.
        if (Materials != null)
            for (int i = 0; i < Materials.Length; i++)
                UnityEngine.Object.Destroy(Materials[i]);
        Materials = null;

        GetComponentInChildren<Renderer>().sharedMaterials = MatContainers.MatArray.SharedMaterials;
    }
}

/// <summary>
/// Mirrors GS_LODFadeIn toward MaxRange, and also enables the component while active and disables
/// it otherwise.
/// </summary>
public class GS_LODFadeOut : GS_LOD
{
    public float FadeLenght = 5;

    public int MatContainerIndex;
    [NonSerialized]
    Material[] Materials;

    public GS_LOD ParentScript
    {
        get{
            for (int i = Container.ScriptsCount; i >= 0; i--)
            {
                if (Container.Scripts[i] != null && Container.Scripts[i].ScriptId == ParentScriptId)
                    return Container.Scripts[i] as GS_LOD;
            }
            return null;
        }
    }

    public GS_MaterialContainer MatContainers{
        get{return Container.GetClientData().Processor.MaterialContainers[MatContainerIndex];}
        set{MatContainerIndex = value.Index;}
    }

    public override float OnLODUpdate(GS_LODSwitcher Switcher, float Range)
    {
        float RetValue = base.OnLODUpdate(Switcher, Range);
        if (!State)
            return RetValue;

        UpdateDistance(Range);
        return 0;
    }

    public void UpdateDistance(float Range)
    {
        // Example: MaxRange 100, FadeLenght 5 and Range 97 give Alpha 0.6, falling to 0 at Range
        // 100.
        float Alpha = Mathf.Clamp((MaxRange-Range)/FadeLenght, 0, 1);

        if (Materials == null)
            Materials = GetComponentInChildren<Renderer>().materials;

        for (int i = Materials.Length-1; i >= 0; i--)
        {
            if (MatContainers.MatArray.FadeType[i] == RendererMaterialsArray.FadeTypes._FADE)
            {
                // _Fade materials stay at least half visible: Alpha 0.2 sets 0.7, and Alpha 0.5 or
                // more sets 1.
                Materials[i].SetFloat("_Fade", Mathf.Min(Alpha+0.5f, 1));
            }
            else if (MatContainers.MatArray.FadeType[i] == RendererMaterialsArray.FadeTypes._CUTOFF)
            {
                float Default = MatContainers.MatArray.DefaultFloat[i];
                float Val = Default+(1-Default)*(1-Alpha);
                
                if (Val < Default)
                    Val = Default;

                Materials[i].SetFloat("_Cutoff", Val);
            }
            else if (MatContainers.MatArray.FadeType[i] == RendererMaterialsArray.FadeTypes._COLOR)
            {
                Color Col = MatContainers.MatArray.DefaultColor[i];
                Col.a = Alpha;
                Materials[i].SetColor("_Color", Col);
            }
        }
    }

    public override void Active(GS_LODSwitcher Switcher, float Range)
    {
        // Disable turns the component off again.
        enabled = true;
        Materials = null;

        GS_LOD ParentScript = this.ParentScript;
        if (ParentScript != null)
            UpdateDistance(Range);
    }

    public override void Disable(GS_LODSwitcher Switcher)
    {
        enabled = false;

        if (Materials != null)
            for (int i = 0; i < Materials.Length; i++)
                UnityEngine.Object.Destroy(Materials[i]);
        Materials = null;

        GetComponentInChildren<Renderer>().sharedMaterials = MatContainers.MatArray.SharedMaterials;
    }
}
