/*
 * Binds a Unity component to one TerrainBlock: Relocate points it at a block, moves it to the
 * block's world position and enables it, and Close detaches it from the block and disables it.
 */
using System;
using TerrainEngine;
using TerrainEngine.ConstructionKit;
using UnityEngine;
using Type = System.Type;

[ExecuteInEditMode]
public class TerrainBlockScript : ITerrainScript
{
    [HideInInspector]
    public TerrainBlock CurrentBlock;

    public int BlockId = 0;

    [NonSerialized]
    public Transform _transform;

    public void Relocate(TerrainBlock Block)
    {
        // Relocating to the block already held does nothing, so the name, position and enabled
        // state change only when the block does.
        if (CurrentBlock != Block)
        {
            CurrentBlock = Block;
            BlockId = Block.BlockId;

            if (_transform == null)
            {
                // The transform is cached on first use and reused afterwards.
                _transform = transform;
            }

            if (ThreadManager.IsEditor)
            {
                name = "Block:" + Block.BlockId + Block.LocalPosition;
            }

            _transform.position = Block.WorldPosition;

            enabled = true;
        }
    }

    public override void Close()
    {
        base.Close();
        CurrentBlock = null;
        enabled = false;
    }
}
