/*
 * Defines the base class for history entries and an entry for voxel flushes. IUndoAction stamps
 * each action with ThreadManager.UnityTime when it is constructed. URFlushAction collects
 * VoxelFlush records, each holding a block, coordinates and the old and new type and volume. To
 * replay them, it builds a VoxelsOperator of SET_TYPE_SET_VOLUME points from either the old or the
 * new values and hands it to the TerrainManager's modification interface.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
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

        /// <summary>
        /// Writes the voxels back as they were before the flush, the last change first.
        /// </summary>
        public override void Undo()
        {
            VoxelsOperator Operator = new VoxelsOperator();
            // Going backwards makes the earliest old value win when a voxel was flushed twice:
            // after A to B and then B to C, undo writes B and then A, so the voxel ends at A.
            for (int i = Voxels.Count - 1; i >= 0; i--)
            {
                Operator.Voxels.Add(new VoxelPoint(Voxels[i].Block.BlockId, Voxels[i].x, Voxels[i].y, Voxels[i].z, Voxels[i].OldType, Voxels[i].OldVolume, VoxelModificationType.SET_TYPE_SET_VOLUME, false));
            }
            Flush(Operator);
        }

        /// <summary>
        /// Writes the flush's new values again, in their order.
        /// </summary>
        public override void Redo()
        {
            VoxelsOperator Operator = new VoxelsOperator();
            for (int i = 0; i < Voxels.Count; i++)
            {
                Operator.Voxels.Add(new VoxelPoint(Voxels[i].Block.BlockId, Voxels[i].x, Voxels[i].y, Voxels[i].z, Voxels[i].NewType, Voxels[i].NewVolume, VoxelModificationType.SET_TYPE_SET_VOLUME, false));
            }
            Flush(Operator);
        }

        private static void Flush(VoxelsOperator Operator)
        {
            TerrainManager Manager = TerrainManager.Instance;
            // Without a manager or a modification interface, the replay is skipped without any
            // error.
            if (Manager == null || Manager.ModificationInterface == null)
            {
                return;
            }
            // The operator is queued and then flushed in the same call.
            Manager.ModificationInterface.AddOperator(Operator);
            Manager.ModificationInterface.Flush(ActionProcessor.Unity, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
        }
    }

    public abstract class IUndoAction
    {
        /// <summary>
        /// The time when the action was created, read from ThreadManager.UnityTime.
        /// </summary>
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
