/*
 * Server-side terrain block that tracks which objects are in it, sends those objects either a
 * "generating" notice or the finished block, and marks itself for save and removal once it has
 * stood empty long enough. Init resets a pooled instance, AddObject and RemoveObject keep the
 * object set and the empty-since time, and Update reads that time to close the block. SendMeTo
 * parks requests made before generation in ToSendObjects, and OnGenerationDone replays them. Both
 * lists are guarded by a lock on the Objects array.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{     
    public class TerrainBlockServer : ITerrainBlock
    {
        /// <summary>
        /// Seconds a block may stay empty before Update queues it for saving and removal; static,
        /// so every block shares one value.
        /// </summary>
        public static float BlockRemoveAfterTime = 10.0f;
        public TerrainWorldServer Server;
        
        /// <summary>
        /// Zero while the block holds objects or has never been emptied; otherwise the
        /// ThreadManager.UnityTime at which its last object left.
        /// </summary>
        public float LastObjectsTime;
        public FList<TerrainObjectServer> Objects;
        /// <summary>
        /// Objects that asked for the block before it was generated. OnGenerationDone sends the
        /// block to those still present.
        /// </summary>
        public FList<TerrainObjectServer> ToSendObjects;

        /// <summary>
        /// Blocks come from a pool, so existing lists are cleared rather than reallocated, and the
        /// LOADED flag and empty-since time are reset.
        /// </summary>
        public override void Init(TerrainInformation Information, VectorI3 Position, ushort UID)
        {
            base.Init(Information, Position, UID);


            SetState(TerrainBlockStates.LOADED, false);
            LastObjectsTime = 0;

            if (Objects == null)
            {
                Objects = new FList<TerrainObjectServer>(2);
            }
            else
            {
                Objects.Clear();
            }
            if (ToSendObjects == null)
            {
                ToSendObjects = new FList<TerrainObjectServer>(2);
            }
            else
            {
                ToSendObjects.Clear();
            }
        }

        /// <summary>
        /// Reads the palette through Server, so Server must be set before this is called. The world
        /// server's GetBlock sets it before Init.
        /// </summary>
        public override VoxelTypes GetVoxelType(byte Id)
        { 
            return Server.Generator.Palette[Id].VoxelType;
        }

        /// <summary>
        /// Does nothing until voxels exist and generation is done. Example with the default 10 s:
        /// the last object leaves at UnityTime 100, so a network server closes the block once time
        /// passes 110, while a non-network server closes it on the next call. The save (with
        /// RemoveBlock as its callback) is queued only on the change into CLOSED, so it is queued
        /// once.
        /// </summary>
        public void Update()
        {
            if (this.Voxels == null || this.HasState(TerrainBlockStates.GENERATED) == false)
            {
                return;
            }

            if (LastObjectsTime != 0 && (LastObjectsTime + BlockRemoveAfterTime < ThreadManager.UnityTime || Server.IsNetworkServer == false))
            {
                if (HasState(TerrainBlockStates.CLOSED) == false)
                {
                    Server.AddBlockToSave(this, Server.RemoveBlock);
                }
                SetState(TerrainBlockStates.CLOSED, true);
            }
            else
            {
                SetState(TerrainBlockStates.CLOSED, false);
            }
        }

        /// <summary>
        /// Generation callback registered by the world server's AddBlock. Each waiting object that
        /// is still in the block is sent the block again, now through SendMeTo's generated branch.
        /// </summary>
        public void OnGenerationDone(TerrainBlockServer Block)
        {
            lock (Objects.array)
            {
                if (this.HasState(TerrainBlockStates.GENERATED) && ToSendObjects.Count > 0)
                {
                    for (int i = 0; i < ToSendObjects.Count; i++)
                    {
                        TerrainObjectServer Obj = ToSendObjects.array[i];
                        if (Objects.Contains(Obj) == true)
                        {
                            SendMeTo(Obj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for a new object. Entering clears the empty-since time, so a pending
        /// close is cancelled on the next Update.
        /// </summary>
        public bool AddObject(TerrainObjectServer Object)
        {
            lock (Objects.array)
            {
                if (Objects.Contains(Object) == false)
                {
                    Objects.Add(Object);
                    this.LastObjectsTime = 0;
                    FList<IServerPlugin> Current = Server.Plugins;
                    for (int s = 0; s < Current.Count; s++)
                    {
                        Current.array[s].OnObjectEnterBlock(this, Object);
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Besides leaving the set, the object loses any pending send and is told to abort
        /// generation for this position. The empty-since time starts only when no objects remain.
        /// </summary>
        public bool RemoveObject(TerrainObjectServer Object)
        {
            lock (Objects.array)
            {
                if (Objects.Remove(Object) == true)
                {
                    ToSendObjects.Remove(Object);
                    FList<IServerPlugin> Current = Server.Plugins;
                    for (int s = 0; s < Current.Count; s++)
                    {
                        Current.array[s].OnObjectLeaveBlock(this, Object);
                    }
                    Object.Handlers.SendGeneratingAbord(this.LocalPosition);
                    


                    if (Objects.Count == 0)
                    {
                        this.LastObjectsTime = ThreadManager.UnityTime;
                    }
                    else
                    {
                        this.LastObjectsTime = 0;
                    }


                    return true;
                }
            }
            return false;
        }
        public bool HasObject(TerrainObjectServer Object)
        {
            lock (Objects.array)
            {
                return Objects.Contains(Object);
            }
        }

        /// <summary>
        /// Before generation, an object gets one "generating" notice and is queued; ToSendObjects
        /// stops repeats. After generation, the full block is created for the object on every call.
        /// </summary>
        public void SendMeTo(TerrainObjectServer Object)
        {
            if (this.HasState(TerrainBlockStates.GENERATED) == false)
            {
                lock (Objects.array)
                {
                    if (ToSendObjects.Contains(Object) == false)
                    {
                        Object.Handlers.SendGeneratingBlock(this.LocalPosition, 0);
                        FList<IServerPlugin> Current = Server.Plugins;
                        for (int s = 0; s < Current.Count; s++)
                        {
                            Current.array[s].OnTerrainBlockSendGenerating(this, Object);
                        }
                        ToSendObjects.Add(Object);
                    }
                }
            }
            else
            {
                Object.Handlers.CreateBlock(this);
                FList<IServerPlugin> Current = Server.Plugins;
                for (int s = 0; s < Current.Count; s++)
                {
                    Current.array[s].OnTerrainBlockSend(this, Object);
                }
            }
        }

        /// <summary>
        /// Voxel data is handed to the server, which closes it later once nothing uses it. The
        /// object lists are cleared only when voxel data was present.
        /// </summary>
        public override void Clear()
        {
            SetState(TerrainBlockStates.LOADED, false);
            SetState(TerrainBlockStates.GENERATED, false);
            if (this.Voxels != null)
            {
                Server.AddTerrainDatasToClose(this.Voxels);
                this.Voxels = null;
                this.Objects.Clear();
                this.ToSendObjects.Clear();
            }
        }
    }
}
