/*
 * Holds a block's settings, position, id and state flags, and declares the voxel access its
 * subclasses implement. State flags change under Sync and are read without it. The volume
 * delegates live in an array that is replaced, never edited in place, so HasRegisterVolume can
 * walk its snapshot while another thread registers or removes a delegate. Init must run before
 * CenterPosition or the chunk id helpers, which read Information.
 */
using System;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Base of every block: its settings, world position, voxel data, id and state flags. Voxel
    /// access is left to subclasses; registered volume delegates let other data (construction
    /// kit pieces) make a voxel count as occupied.
    /// </summary>
    public abstract class ITerrainObject : IPoolable
    {
        public delegate bool HasVolumeDelegate(int x, int y, int z);

        public TerrainInformationData Information;
        public Vector3 WorldPosition;
        public TerrainDatas Voxels;
        public ushort BlockId;
        public TerrainBlockStates State;

        /// <summary>
        /// Copy-on-write: writers build a new array under Sync and swap it in whole.
        /// </summary>
        private HasVolumeDelegate[] VolumeDelegates = new HasVolumeDelegate[0];
        private readonly object Sync = new object();

        protected ITerrainObject()
        {
        }

        public Vector3 CenterPosition
        {
            // Adds half the world block size to the corner: position (0, 0, 0) with size (32, 64,
            // 32) gives (16, 32, 16).
            get { return WorldPosition + Information.WorldBlockSize * 0.5f; }
        }

        public virtual void Init(TerrainInformation Information, VectorI3 Position, ushort UID)
        {
            // Information is copied into a new TerrainInformationData, and State restarts at NONE,
            // so an object reused through Init drops its earlier flags.
            this.Information = new TerrainInformationData(Information);
            this.BlockId = UID;
            this.State = TerrainBlockStates.NONE;
        }

        public bool HasState(TerrainBlockStates State)
        {
            // True only when every bit of State is set: with A | B stored, A gives true and A | C
            // gives false.
            return (this.State & State) == State;
        }

        public void SetState(TerrainBlockStates State, bool Value)
        {
            // The lock is needed because |= and &= read and then write; two threads setting
            // different flags at once could otherwise lose one.
            lock (Sync)
            {
                if (Value)
                    this.State |= State;
                else
                    this.State &= ~State;
            }
        }

        public abstract VoxelTypes GetVoxelType(byte Id);

        public int GetChunkId(int ChunkX, int ChunkY, int ChunkZ)
        {
            return Information.GetChunkId(ChunkX, ChunkY, ChunkZ);
        }

        public int GetChunkIdFromVoxel(int x, int y, int z)
        {
            return Information.GetChunkIdFromVoxels(x, y, z);
        }

        public abstract byte GetByte(int x, int y, int z, bool Safe = false);
        public abstract float GetFloat(int x, int y, int z, bool Safe = false);
        public abstract void SetByte(int x, int y, int z, byte Type, bool Safe = false);
        public abstract void SetFloat(int x, int y, int z, float Volume, bool Safe = false);
        public abstract void GetByteAndFloat(int x, int y, int z, ref byte Type, ref float Volume, bool Safe = false);
        public abstract bool HasVolume(int x, int y, int z, bool Safe = false);
        public abstract bool HasVolume(int x, int y, int z, float MinVolume, bool Safe = false);
        public abstract bool HasVolume(int x, int y, int z, float MinVolume, VoxelTypes IgnoreType, bool Safe = false);
        public abstract bool HasFluid(int x, int y, int z, float MinVolume, bool Safe = false);
        public abstract bool IsUnderGround(int x, int y, int z);

        /// <summary>
        /// True when one of the registered delegates reports the voxel as occupied.
        /// </summary>
        public bool HasRegisterVolume(int x, int y, int z)
        {
            // Walks the array current at the start of the call; a delegate added meanwhile is seen
            // on the next call.
            HasVolumeDelegate[] Delegates = VolumeDelegates;
            for (int i = 0; i < Delegates.Length; i++)
            {
                if (Delegates[i](x, y, z))
                    return true;
            }
            return false;
        }

        public void RegisterHasVolume(HasVolumeDelegate Delegate)
        {
            lock (Sync)
            {
                HasVolumeDelegate[] Delegates = VolumeDelegates;
                // A delegate already registered is ignored, so each one appears at most once.
                if (Array.IndexOf(Delegates, Delegate) >= 0)
                    return;
                Array.Resize(ref Delegates, Delegates.Length + 1);
                Delegates[Delegates.Length - 1] = Delegate;
                VolumeDelegates = Delegates;
            }
        }

        public void RemoveHasVolume(HasVolumeDelegate Delegate)
        {
            lock (Sync)
            {
                int Index = Array.IndexOf(VolumeDelegates, Delegate);
                if (Index < 0)
                    return;
                // Only the first match is dropped; since registration keeps duplicates out, there
                // is at most one.
                HasVolumeDelegate[] Delegates = new HasVolumeDelegate[VolumeDelegates.Length - 1];
                for (int i = 0, j = 0; i < VolumeDelegates.Length; i++)
                {
                    if (i != Index)
                        Delegates[j++] = VolumeDelegates[i];
                }
                VolumeDelegates = Delegates;
            }
        }
    }
}
