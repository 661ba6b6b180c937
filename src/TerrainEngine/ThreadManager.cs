using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Collects the VoxelFlush records of one flush batch so they form a single history entry.
    /// </summary>
    public class URFlushAction : IUndoAction
    {
        public List<VoxelFlush> Voxels = new List<VoxelFlush>();

        public URFlushAction()
        {
        }

        public override string GetName()
        {
            return "VoxelFlush :" + Voxels.Count;
        }

        public void Add(VoxelFlush Flush)
        {
            Voxels.Add(Flush);
        }

        public override void Undo()
        {
        }

        public override void Redo()
        {
        }
    }

    /// <summary>
    /// Base for undo history entries. Date is set from ThreadManager.UnityTime when the entry is
    /// constructed.
    /// </summary>
    public abstract class IUndoAction
    {
        public float Date;

        public IUndoAction()
        {
            Date = ThreadManager.UnityTime;
        }

        public abstract string GetName();
        public abstract void Undo();
        public abstract void Redo();
    }

}
