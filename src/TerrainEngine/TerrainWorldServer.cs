/*
 * Runs the server side of the terrain world: it loads plugins and the world generator, creates and
 * links pooled blocks, tracks objects, and drives saving, data closing and voxel edits from the
 * worker threads. Every thread runs one shared update action. Thread 0 also advances the clock,
 * flushes operators, updates objects and blocks every half second, and closes unused terrain data.
 * Each thread then saves one queued block, or advances world generation when none was saved.
 * Plugins are told about nearly every event in this file through the Plugins list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using UnityEngine;
using TerrainEngine;
using Action = System.Action;
using System.Threading;
using System.Linq;


namespace TerrainEngine
{
    
    /// <summary>
    /// Thread action that forwards each execution to the server's UpdateThread; InitThreads adds
    /// one shared instance to each worker thread.
    /// </summary>
    public class TerrainWorldServerUpdateAction : IAction
    {
        public TerrainWorldServer Server;
        public override bool OnExecute(ActionThread Thread) { return Server.UpdateThread(Thread); }
    }
    public class TerrainWorldServer : ITerrainContainer
    {
        /// <summary>
        /// Pool handle resolved the first time a block is created; an Index of 0 is read as not yet
        /// fetched.
        /// </summary>
        public PoolInfoRef TerrainBlockServerPool;

        public ThreadManager Manager;
        public string BiomesFolder = string.Empty;
        public WorldGenerator Generator;
        public ITerrainOperatorNetworkManager OperatorManager = new ITerrainOperatorNetworkManager();
        public ITerrainSave TerrainSave;
        public List<ServerPluginInfo> PluginsInfo = new List<ServerPluginInfo>();
        /// <summary>
        /// Counter behind object ids; it is incremented before use, so the first object gets id 1.
        /// </summary>
        private uint LastObjectID = 0;
        public ServerPluginsContainer PluginsMgr = new ServerPluginsContainer();
        public bool IsNetworkServer = false;

        public FList<TerrainObjectServer> Objects = new FList<TerrainObjectServer>(2);


        public TerrainInformation Information { get { return this.Generator.Information; } }
        public float LoadingProgress
        {
            get
            {
                return ProgressSystem.Instance.GetProgress(ThreadManager.UnityTime);
            }
        }
        public delegate void OnServerObjectDelegate(TerrainObjectServer Obj);
        
        public FList<IServerPlugin> Plugins { get { return this.PluginsMgr.Plugins; } }

        /// <summary>
        /// UnityTime after which thread 0 next updates objects and blocks; UpdateBlocks pushes it
        /// 0.5 s ahead.
        /// </summary>
        private float NextUpdate;
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        public void Init(ThreadManager Manager, WorldGenerator Generator, ITerrainSave TerrainSave = null)
        {
            GeneralLog.Log("[Server] Starting as client");
            
            this.PluginsMgr = new ServerPluginsContainer();
            this.PluginsInfo = new List<ServerPluginInfo>();

            this.Generator = Generator;
            this.Manager = Manager;
            this.IsNetworkServer = false;
            this.BiomesFolder = Information.FolderName;

            this.LoadPlugins();

            if (TerrainSave == null)
            {
                TerrainSave = new ITerrainSave();
            }
            this.TerrainSave = TerrainSave;
            this.TerrainSave.Init(this);

            InitThreads();
            OperatorManager.LoadOperators();
            this.InitWorldGenerator();
        }

        /// <summary>
        /// Server start: it loads WorldGenerator.xml from the folder and returns before creating
        /// threads or plugins if the file is missing. It creates and starts a ThreadManager only
        /// when none is passed in.
        /// </summary>
        public void Init(string BiomesFolder, ITerrainSave TerrainSave = null, ThreadManager Manager = null)
        {
            GeneralLog.Log("[Server] Starting as server");

            this.PluginsMgr = new ServerPluginsContainer();
            this.PluginsInfo = new List<ServerPluginInfo>();
            
            this.IsNetworkServer = true;
            this.BiomesFolder = BiomesFolder;
            
            this.Generator = XmlMgr.GetXMLFile<WorldGenerator>(Path.Combine(BiomesFolder, "WorldGenerator.xml"));
            if (this.Generator == null)
            {
                GeneralLog.LogError("Could not find WorldGenerator.xml");
                return;
            }
            else
            {
                this.Generator.Information.Init();
            }

            if (Manager == null)
            {
                this.Manager = new ThreadManager();
            }
            else
            {
                this.Manager = Manager;
            }
            this.Manager.Start();

            this.LoadPlugins();

            if (TerrainSave == null)
            {
                TerrainSave = new ITerrainSave();
            }
            this.TerrainSave = TerrainSave;
            this.TerrainSave.Init(this);
            // Biomes are loaded through the save system after its Init, so a custom ITerrainSave
            // can supply them.
            TerrainSave.LoadBiomes(this.Generator);

            InitThreads();

            OperatorsContainer = new TerrainOperatorContainer();

            OperatorManager.LoadOperators();
            this.InitWorldGenerator();
        }
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        public void Start()
        {
            if (this.Generator != null)
            {
                for (int s = 0; s < this.Generator.Generators.Count; s++)
                {
                    PluginsMgr.AddPlugin(this.Generator.Generators[s], this.Generator.Generators[s].FileName,-1000+s,false);
                }
            }
            FList<IServerPlugin> Current = Plugins;
            for (int s = 0; s < Current.Count; s++)
            {
                Current.array[s].OnServerStart(this);
            }
        }
        /// <summary>
        /// A fresh ProgressSystem is created, and threads with a negative ThreadId are skipped, so
        /// only those threads run server updates.
        /// </summary>
        private void InitThreads()
        {
            ProgressSystem.Instance = new ProgressSystem();
            TerrainWorldServerUpdateAction UpdateAction = new TerrainWorldServerUpdateAction();
            UpdateAction.Server = this;
            for (int i = 0; i < this.Manager.Threads.Length; i++)
            {
                if (Manager.Threads[i].ThreadId < 0)
                {
                    continue;
                }
                Manager.Threads[i].AddAction(UpdateAction);
            }
        }
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        public void Stop(bool SaveWorld)
        {
            if (SaveWorld == true)
            {
                GeneralLog.Log("TerrainWorldServer : Saving World...");
                this.SaveAll();

                while (this.IsSaving() == true)
                {
                    Thread.Sleep(10);
                }
                Thread.Sleep(100);
            }

            Manager.Stop();

            FList<IServerPlugin> Current = Plugins;
            for (int s = 0; s < Current.Count; s++)
            {
                Current.array[s].OnServerStop(this);
            }
        }
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        public bool UpdateThread(ActionThread Thread)
        {
            FList<IServerPlugin> Current = Plugins;
            for (int s = 0; s < Current.Count; s++)
            {
                Current.array[s].OnServerBeforeUpdate(Thread, this);
            }
            this.WorldUpdate(Thread);
            for (int s = 0; s < Current.Count; s++)
            {
                Current.array[s].OnServerAfterUpdate(Thread, this);
            }
            return false;
        }
        /// <summary>
        /// Thread 0 derives the clock from elapsed real time (1500 ms gives 1.5 s) and does the
        /// shared work. It skips closing terrain data while a save is pending. On any thread, a
        /// call that saves a block returns early, so that tick does no world generation.
        /// </summary>
        public void WorldUpdate(ActionThread Thread)
        {
            if (Thread.ThreadId == 0)
            {
                ThreadManager.UnityTime = (float)(DateTime.UtcNow - Manager.StartTime).TotalMilliseconds * 0.001f;

                this.FlushVoxels();

                if (NextUpdate < ThreadManager.UnityTime)
                {
                    if (ThreadManager.EnableStats == true)
                    {
                        Thread.RecordTime();
                    }
                    FList<IServerPlugin> Current = Plugins;
                    for (int s = 0; s < Current.Count; s++)
                    {
                        Current.array[s].OnObjectsStartUpdate(this);
                    }
                    lock (Objects.array)
                    {
                        // Objects are walked from the end, so the whole list can be walked while
                        // the lock is held.
                        int i = Objects.Count - 1;
                        while (i >= 0)
                        {
                            Objects.array[i].Update();
                            i--;
                        }
                    }
                    for (int s = 0; s < Current.Count; s++)
                    {
                        Current.array[s].OnObjectsEndUpdate(this);
                    }
                    this.UpdateBlocks();

                    if (ThreadManager.EnableStats == true)
                    {
                        Thread.AddStats("[Server][UpdateObjects]", Thread.Time(), false);
                    }
                }

                this.TerrainSave.UpdateThread(Thread);
                if (this.IsSaving() == true)
                {
                    return;
                }
                this.UpdateClosingTerrainDatas();
            }
            if (this.UpdateSavingBlocks(Thread) == true)
            {
                return;
            }
            this.UdpateWorldGeneration(Thread);
        }
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        public virtual void LoadPlugins()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] Types = assembly.GetTypes();
                for (int s = 0; s < Types.Length; s++)
                {
                    if (Types[s].IsClass == false || Types[s].IsSubclassOf(typeof(IServerPlugin)) == false)
                    {
                        continue;
                    }
                    foreach (var Attribute in Types[s].GetCustomAttributes(typeof(ServerPluginAttribute), false))
                    {
                        ServerPluginAttribute att = Attribute as ServerPluginAttribute;
                        GeneralLog.Log("Init Server Script:" + att.Name + ",Class:" + Types[s] + ",ObjectType:" + att.ObjectType);
                        ServerPluginInfo Info = new ServerPluginInfo();
                        Info.Attribute = att;
                        Info.ClassType = Types[s];
                        this.PluginsInfo.Add(Info);
                    }
                }
            }
            // Sorted by ascending Priority. Equal priorities have no fixed order.
            this.PluginsInfo.Sort((ServerPluginInfo A, ServerPluginInfo B) =>
            {
                if (A.Attribute.Priority < B.Attribute.Priority)
                {
                    return -1;
                }
                return A.Attribute.Priority > B.Attribute.Priority ? 1 : 0;
            });
            this.OnLoadObject(this, this.PluginsMgr);
        }
        /// <summary>
        /// Matches on the exact runtime type of Obj; a plugin aimed at a base class is not created
        /// for a subclass. Plugins are added to Container in the priority order of PluginsInfo.
        /// </summary>
        public virtual void OnLoadObject(object Obj, ServerPluginsContainer Container)
        {
            Type ObjType = Obj.GetType();
            for (int i = 0; i < this.PluginsInfo.Count; i++)
            {
                if (this.PluginsInfo[i].Attribute.ObjectType == ObjType)
                {
                    IServerPlugin plugin = Activator.CreateInstance(this.PluginsInfo[i].ClassType) as IServerPlugin;
                    plugin.Attribute = this.PluginsInfo[i].Attribute;
                    Container.AddPlugin(plugin);
                }
            }
        }
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        public bool GetBlock(VectorI3 Position, out TerrainBlockServer Block)
        {
            Block = this.GetBlock(Position) as TerrainBlockServer;

            if (Block == null)
                return false;

            return true;
        }

        /// <summary>
        /// The lookup and creation happen under the Blocks lock, so two threads cannot both create
        /// a block at one position. Server is set before Init because Init resets state that
        /// GetVoxelType later relies on. Plugins see the block in OnTerrainBlockCreate before it is
        /// registered and linked.
        /// </summary>
        public TerrainBlockServer GetBlock(VectorI3 Position, bool Create)
        {
            TerrainBlockServer Block = null;
            lock (this.Blocks)
            {
                if (this.GetBlock(Position, out Block) == false && Create == true)
                {
                    if (TerrainBlockServerPool.Index == 0)
                    {
                        TerrainBlockServerPool = PoolManager.Pool.GetPool("TerrainBlockServer");
                        // The pool for server blocks is marked so its memory is not freed.
                        PoolManager.Pools.array[TerrainBlockServerPool.Index].CanFreeMemory = false;
                    }
                    Block = TerrainBlockServerPool.GetData<TerrainBlockServer>();
                    Block.Server = this;
                    Block.Init(this.Information, Position, GetNewBlockId());

                    FList<IServerPlugin> Current = Plugins;
                    for (int s = 0; s < Current.Count; s++)
                    {
                        Current.array[s].OnTerrainBlockCreate(Block);
                    }

                    this.AddBlock(Block);
                }
            }
            return Block;
        }
        /// <summary>
        /// Links the block with each of its 26 neighbours in both directions. An offset x,y,z in
        /// -1..1 maps to slot x+1 in this block, and the neighbour gets the mirrored slot 2-(x+1).
        /// Example: the neighbour at x=+1 goes in slot 2 here, and this block goes in its slot 0.
        /// Generation is queued last, with OnGenerationDone as the callback.
        /// </summary>
        public void AddBlock(TerrainBlockServer Block)
        {
            this.AddBlock(Block, Block.BlockId);

            TerrainBlockServer Block2 = null;
            VectorI3 Pos = new VectorI3();
            for (int x = -1; x < 2; x++)
            {
                Pos.x = x;
                for (int y = -1; y < 2; y++)
                {
                    Pos.y = y;
                    for (int z = -1; z < 2; z++)
                    {
                        Pos.z = z;
                        if (this.GetBlock(Block.LocalPosition + Pos, out Block2) == true)
                        {
                            Block[Pos.x + 1, Pos.y + 1, Pos.z + 1] = Block2;
                            Block2[2 - (Pos.x + 1), 2 - (Pos.y + 1), 2 - (Pos.z + 1)] = Block;
                        }
                    }
                }
            }
            this.WorldGenerator.AddBlockToGenerate(Block, Block.OnGenerationDone);
        }
        /// <summary>
        /// Usually runs as the save callback queued by TerrainBlockServer.Update. Neighbour links
        /// are undone in both directions, and entries equal to the block itself are skipped.
        /// Plugins are notified and Close is called even if the block was not found in the
        /// container.
        /// </summary>
        public void RemoveBlock(TerrainBlockServer Block)
        {
            if (GeneralLog.DrawLogs == true) GeneralLog.Log("Server", Block.LocalPosition + " Remove Block");

            lock (this.Blocks)
            {
                if (this.RemoveBlock(Block, Block.BlockId) == true)
                {
                    ITerrainBlock FarBlock = null;
                    for (int x = -1; x < 2; x++)
                    {
                        for (int y = -1; y < 2; y++)
                        {
                            for (int z = -1; z < 2; z++)
                            {
                                FarBlock = Block[x + 1, y + 1, z + 1];
                                if (FarBlock != null && FarBlock != Block)
                                {
                                    FarBlock[2 - (x + 1), 2 - (y + 1), 2 - (z + 1)] = null;
                                    Block[x + 1, y + 1, z + 1] = null;
                                }
                            }
                        }
                    }
                }
            }
            FList<IServerPlugin> Current = Plugins;
            for (int s = 0; s < Current.Count; s++)
            {
                Current.array[s].OnTerrainBlockClose(Block);
            }
            Block.Close();
        }


        /// <summary>
        /// Walked backwards under the Blocks lock. Block.Update only queues saves and does not
        /// remove blocks here, since removal happens later in the save callback.
        /// </summary>
        private void UpdateBlocks()
        {
            this.NextUpdate = ThreadManager.UnityTime + 0.5f;
            lock (this.Blocks)
            {
                for (int i = this.Blocks.Count - 1; i >= 0; i--)
                {
                    (this.Blocks[i] as TerrainBlockServer).Update();
                }
            }
        }
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        public void AddObject(TerrainObjectServer Object)
        {
            if (Object.Server == this)
            {
                return;
            }

            lock (this.Objects.array)
            {
                if (Object.Server != null)
                {
                    Object.Server.RemoveObject(Object);
                }
                Object.Server = this;
                Objects.Add(Object);
                Object.Id = ++LastObjectID;
            }
            this.OnLoadObject(Object, Object.Plugins);

            FList<IServerPlugin> Current = Plugins;
            for (int s = 0; s < Current.Count; s++)
            {
                Current.array[s].OnObjectEnterWorld(Object);
            }
        }
        /// <summary>
        /// Plugins see OnObjectLeaveWorld while the object still belongs to this server; it is then
        /// detached and cleared.
        /// </summary>
        public void RemoveObject(TerrainObjectServer Object)
        {
            if (Object.Server != this)
            {
                return;
            }
            FList<IServerPlugin> Current = Plugins;
            for (int s = 0; s < Current.Count; s++)
            {
                Current.array[s].OnObjectLeaveWorld(Object);
            }
            lock (this.Objects.array)
            {
                Object.Server = null;
                this.Objects.Remove(Object);
            }
            Object.Clear();
        }

        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        public ITerrainWorldGenerator WorldGenerator;
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        public void UdpateWorldGeneration(ActionThread Thread)
        {
            if (this.WorldGenerator != null)
            {
                this.WorldGenerator.Udpate(Thread);
            }
        }
        /// <summary>
        /// Ensures InitWorldGenerator runs once even though both Init overloads call it.
        /// </summary>
        bool IsWorldGeneratorInited = false;
        /// <summary>
        /// A default ITerrainWorldGenerator is created only when none was assigned beforehand.
        /// Either way the server inits it, and plugins then get OnGeneratorLoad.
        /// </summary>
        public virtual void InitWorldGenerator()
        {
            if (this.IsWorldGeneratorInited == true)
            {
                return;
            }
            this.IsWorldGeneratorInited = true;
            if (this.WorldGenerator == null)
            {
                this.WorldGenerator = new ITerrainWorldGenerator();
                this.WorldGenerator.Init(this);
            }
            else
            {
                this.WorldGenerator.Init(this);
            }
            FList<IServerPlugin> Current = Plugins;
            for (int s = 0; s < Current.Count; s++)
            {
                Current.array[s].OnGeneratorLoad(this.WorldGenerator);
            }
        }

        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        Queue<TempTerrainEvent> SavingBlocks = new Queue<TempTerrainEvent>();
        public struct TempTerrainEvent
        {
            public float StartTime;
            public TerrainBlockServer Block;
            public OnBlockEventDelegate Event;
            public TempTerrainEvent(TerrainBlockServer Block, OnBlockEventDelegate Event)
            {
                this.Block = Block;
                this.Event = Event;
                StartTime = 0;
            }
        }
        public delegate void OnBlockEventDelegate(TerrainBlockServer Block);
        /// <summary>
        /// True while blocks are queued, a dequeued block is still being saved, or the save system
        /// reports work.
        /// </summary>
        public bool IsSaving()
        {
            return this.SavingBlocks.Count > 0 || this.SavingBlock > 0 || this.TerrainSave.IsWorking == true;
        }
        /// <summary>
        /// Progress for the block is set to 5 when queued; the save step later raises it.
        /// </summary>
        public void AddBlockToSave(TerrainBlockServer Block, OnBlockEventDelegate OnSaved)
        {
            lock (this.SavingBlocks)
            {
                ProgressSystem.Instance.SetProgress("Save Terrain : " + Block.LocalPosition, 5, ThreadManager.UnityTime);
                this.SavingBlocks.Enqueue(new TempTerrainEvent(Block, OnSaved));
            }
        }
        int SavingBlock = 0;
        /// <summary>
        /// Takes one queued block; it returns false on an empty queue.
        /// </summary>
        private bool GetBlockToSave(ref TempTerrainEvent Info)
        {
            lock (this.SavingBlocks)
            {
                if (this.SavingBlocks.Count > 0)
                {
                    // SavingBlock counts the saves in progress and is raised under the same lock
                    // as the dequeue, so IsSaving sees no gap between taking a block and saving it.
                    Interlocked.Increment(ref this.SavingBlock);
                    Info = this.SavingBlocks.Dequeue();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The unlocked count check is only a fast path, and GetBlockToSave checks again under the
        /// lock. One block is saved per call. Progress becomes 50 when SaveTerrain returns true and
        /// 100 otherwise, and the callback runs before the in-progress count drops. Returns true
        /// after a save so the caller skips generation that tick.
        /// </summary>
        private bool UpdateSavingBlocks(ActionThread Thread)
        {
            if (this.SavingBlocks.Count <= 0)
                return false;

            TempTerrainEvent Info = new TempTerrainEvent();
            if (GetBlockToSave(ref Info) == true)
            {
                if (Info.Block == null)
                {
                    Interlocked.Decrement(ref this.SavingBlock);
                    return false;
                }

                if (ThreadManager.EnableStats == true)
                {
                    Thread.RecordTime();
                }
                if (this.TerrainSave.SaveTerrain(Thread, Info.Block) == true)
                {
                    ProgressSystem.Instance.SetProgress("Save Terrain : " + Info.Block.LocalPosition, 50, ThreadManager.UnityTime);
                }
                else
                {
                    ProgressSystem.Instance.SetProgress("Save Terrain : " + Info.Block.LocalPosition, 100, ThreadManager.UnityTime);
                }
                
                if (Info.Event != null)
                {
                    Info.Event(Info.Block);
                }
                if (ThreadManager.EnableStats == true)
                {
                    Thread.AddStats("[Server][Save][SaveTerrain]", Thread.Time(), false);
                }
                Interlocked.Decrement(ref this.SavingBlock);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Queues every block with no callback, so the blocks are saved but stay loaded.
        /// </summary>
        public void SaveAll()
        {
            lock (this.Blocks)
            {
                GeneralLog.Log("Saving all terrains : " + this.Blocks.Count);
                for (int i = Blocks.Count - 1; i >= 0; i--)
                {
                    this.AddBlockToSave(Blocks[i] as TerrainBlockServer, null);
                }
            }
        }


        List<TerrainDatas> ClosingTerrainDatas = new List<TerrainDatas>();
        /// <summary>
        /// Marks the data as no longer used by the server; it is closed later by
        /// UpdateClosingTerrainDatas.
        /// </summary>
        public void AddTerrainDatasToClose(TerrainDatas Data)
        {
            lock (this.ClosingTerrainDatas)
            {
                Data.IsUsedByServer = false;
                this.ClosingTerrainDatas.Add(Data);
            }
        }
        /// <summary>
        /// Closes only data that neither client nor server uses, and leaves the rest for a later
        /// pass. The list is walked backwards so RemoveAt does not shift entries still to be
        /// visited.
        /// </summary>
        private void UpdateClosingTerrainDatas()
        {
            lock(this.ClosingTerrainDatas)
            {
                for (int i = this.ClosingTerrainDatas.Count-1; i >= 0 ; i--)
                {
                    if (this.ClosingTerrainDatas[i].IsUsedByClient == true || this.ClosingTerrainDatas[i].IsUsedByServer == true)
                        continue;

                    if (GeneralLog.DrawLogs == true) GeneralLog.Log("TerrainBlockServer", this.ClosingTerrainDatas[i].Position + " Closing TerrainDatas");

                    FList<IServerPlugin> Current = Plugins;
                    for (int s = 0; s < Current.Count; s++)
                    {
                        Current.array[s].OnTerrainDataClose(this.ClosingTerrainDatas[i]);
                    }
                    this.ClosingTerrainDatas[i].Close();
                    this.ClosingTerrainDatas.RemoveAt(i);
                }
            }
        }
        #region Operators
        public TerrainOperatorContainer OperatorsContainer;
        /// <summary>
        /// Stamps the operator with the originating object's id; OnModifyVoxel uses that id to
        /// avoid echoing the edit back to its sender.
        /// </summary>
        public void AddOperator(ITerrainOperator Operator, uint ObjectId)
        {
            Operator.ObjectId = ObjectId;
            this.OperatorsContainer.AddOperator(Operator);
        }
        //------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        public bool CanFlushVoxels = true;
        /// <summary>
        /// Runs on thread 0 each update. It is skipped when disabled, when no container exists (the
        /// client-side Init creates none) or when no operators are pending. The two server methods
        /// are passed in as a permission check and an after-change handler.
        /// </summary>
        public void FlushVoxels()
        {
            if (CanFlushVoxels == false)
            {
                return;
            }
            if (this.OperatorsContainer == null || this.OperatorsContainer.Count == 0)
            {
                return;
            }
            
            OperatorsContainer.Flush(null, this,
                new ITerrainOperator.CanModifyVoxel(this.CanModifyVoxel), 
                new ITerrainOperator.CanModifyVoxel(this.OnModifyVoxel),null);
        }

        /// <summary>
        /// Any plugin returning false vetoes the change, and the remaining plugins are not asked.
        /// With no plugins the change is allowed.
        /// </summary>
        public bool CanModifyVoxel(ITerrainOperator Operator, ref VoxelFlush Flush)
        {
            bool CanModify = true;
            FList<IServerPlugin> Current = Plugins;
            for (int s = 0; s < Current.Count; s++)
            {
                if (Current.array[s].OnVoxelStartModification(Flush.Block, Operator.ObjectId, ref Flush) == false)
                {
                    CanModify = false;
                    break;
                }
            }
            return CanModify;
        }
        /// <summary>
        /// Resolves the server block directly or by BlockId through BlocksArray. It then hands the
        /// operator to every object in that block except the originator and objects whose handler
        /// is not a TCPTerrainClientHandler. It returns true in all cases.
        /// </summary>
        public bool OnModifyVoxel(ITerrainOperator Operator, ref VoxelFlush Flush)
        {
            TerrainBlockServer Block = null;
            if (Flush.Block is TerrainBlockServer)
            {
                Block = Flush.Block as TerrainBlockServer;
            }
            else
            {
                Block = BlocksArray[Flush.Block.BlockId] as TerrainBlockServer;
            }
            FList<IServerPlugin> Current = Plugins;
            for (int s = 0; s < Current.Count; s++)
            {
                Current.array[s].OnTerrainOperator(this, Operator);
            }
            TerrainObjectServer Obj = null;
            for (int i = Block.Objects.Count - 1; i >= 0; i--)
            {
                Obj = Block.Objects.array[i];
                if (Obj == null)
                    continue;

                if (Obj.Id == Operator.ObjectId || Obj.Handlers is TCPTerrainClientHandler == false)
                    continue;

                Obj.AddOperator(Operator);
            }

            return true;
        }
        #endregion
    }
}
