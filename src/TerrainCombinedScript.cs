/*
 * A sub-script for combined meshes that caches its transform in Awake and on Close hides itself,
 * detaches from its parent and returns its object to GameObjectPool before the base Close runs.
 */
using UnityEngine;
using TerrainEngine;

public class TerrainCombinedScript : TerrainSubScript
{
    public Transform CTransform;

    [HideInInspector]
    public Material[] Materials;


    void Awake()
    {
        CTransform = transform;
    }

    public override void Init(int ScriptHashCode, int SubScriptHashCode, IBlockProcessor Processor, ITerrainScript Script)
    {
        base.Init(ScriptHashCode, SubScriptHashCode, Processor, Script);
    }


    /// <summary>
    /// Always allows its chunk to be closed.
    /// </summary>
    public override bool CanCloseChunk()
    {
        return true;
    }

    public override void Close(bool Remove)
    {
        CRenderer.enabled = false;
        CTransform.parent = null;
        GameObjectPool.CloseGameObject(gameObject);
        base.Close(Remove);
    }
}
