/*
 * Lets a construction-kit flush be undone and redone. Each CKFlushVoxel pairs a modification with
 * a stored type, texture and rotation, and CKFlushAction holds a list of them together with the
 * CKChunkProcessor that replays them. Undo enqueues every modification with its stored type,
 * texture and rotation applied, while Redo enqueues the modifications as they were recorded. Both
 * then pass the queue to Manager.Flush with the same arguments.
 */
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using UnityEngine;
using TerrainEngine;
using System;

namespace TerrainEngine.ConstructionKit
{
    public struct CKFlushVoxel
    {
        public CKVoxelModification Mod;
        public byte Type;
        public byte Texture;
        public byte Rotation;

        public CKFlushVoxel(CKVoxelModification Mod, byte Type, byte Texture, byte Rotation)
        {
            this.Mod = Mod;
            this.Type = Type;
            this.Texture = Texture;
            this.Rotation = Rotation;
        }
    }

    public class CKFlushAction : IUndoAction
    {
        /// <summary>
        /// One queue shared by every CKFlushAction: it is created on first use and cleared before
        /// each replay, so only the current action's modifications are passed to Flush.
        /// </summary>
        public static Queue<CKVoxelModification> Modifications;
        public List<CKFlushVoxel> Voxels;
        public CKChunkProcessor Manager;

        public CKFlushAction(CKChunkProcessor Manager)
        {
            this.Voxels = new List<CKFlushVoxel>();
            this.Manager = Manager;
        }

        public override string GetName()
        {
            return "CKFlush :" + Voxels.Count;
        }

        public void Add(CKVoxelModification Mod, byte Type, byte Texture, byte Rotation)
        {
            Voxels.Add(new CKFlushVoxel(Mod, Type, Texture, Rotation));
        }

        public override void Undo()
        {
            if (Modifications == null)
            {
                Modifications = new Queue<CKVoxelModification>();
            }
            else
            {
                Modifications.Clear();
            }
            // List order is kept, so when a modification appears more than once the later entry is
            // flushed last.
            foreach (CKFlushVoxel Vd in Voxels)
            {
                CKVoxelModification Mod = Vd.Mod;
                Mod.Type = Vd.Type;
                Mod.Texture = Vd.Texture;
                Mod.Rotation = Vd.Rotation;
                Modifications.Enqueue(Mod);
            }

            Manager.Flush(Modifications, false, true);
        }

        public override void Redo()
        {
            if (Modifications == null)
            {
                Modifications = new Queue<CKVoxelModification>();
            }
            else
            {
                Modifications.Clear();
            }
            foreach (CKFlushVoxel Vd in Voxels)
            {
                Modifications.Enqueue(Vd.Mod);
            }

            Manager.Flush(Modifications, false, true);
        }
    }

}
