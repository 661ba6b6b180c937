using System;
using System.Xml.Serialization;

namespace TerrainEngine
{
    /// <summary>
    /// Server hooks. Every hook does nothing by default; OnVoxelStartModification lets the edit
    /// go on. World generators are plugins too (OnGenerate, OnTerrainDataCreate).
    /// </summary>
    [Serializable]
    public abstract class IServerPlugin
    {
        [XmlIgnore, NonSerialized]
        public ServerPluginAttribute Attribute;

        protected IServerPlugin()
        {
        }

        public virtual void OnServerStart(TerrainWorldServer Server) { }
        public virtual void OnServerStop(TerrainWorldServer Server) { }
        public virtual void OnServerAfterUpdate(ActionThread Thread, TerrainWorldServer Server) { }
        public virtual void OnServerBeforeUpdate(ActionThread Thread, TerrainWorldServer Server) { }
        public virtual void OnObjectsStartUpdate(TerrainWorldServer Server) { }
        public virtual void OnObjectsEndUpdate(TerrainWorldServer Server) { }
        public virtual void OnTerrainBlockCreate(TerrainBlockServer Block) { }
        public virtual void OnTerrainBlockClose(TerrainBlockServer Block) { }
        public virtual void OnObjectEnterWorld(TerrainObjectServer Obj) { }
        public virtual void OnObjectLeaveWorld(TerrainObjectServer Obj) { }
        public virtual void OnObjectEnterBlock(TerrainBlockServer Block, TerrainObjectServer Obj) { }
        public virtual void OnObjectLeaveBlock(TerrainBlockServer Block, TerrainObjectServer Obj) { }
        public virtual void OnTerrainBlockSendGenerating(TerrainBlockServer Block, TerrainObjectServer Obj) { }
        public virtual void OnTerrainBlockSend(TerrainBlockServer Block, TerrainObjectServer Obj) { }
        public virtual void OnGeneratorLoad(ITerrainWorldGenerator Generator) { }
        public virtual void OnTerrainDataCreate(TerrainDatas Data) { }
        public virtual void OnTerrainDataClose(TerrainDatas Data) { }
        public virtual void OnTerrainOperator(TerrainWorldServer Server, ITerrainOperator Operator) { }

        public virtual bool OnVoxelStartModification(ITerrainBlock Block, uint ObjectId, ref VoxelFlush Flush)
        {
            return true;
        }

        /// <summary>
        /// Generates one chunk column (ChunkX, ChunkZ) of a block. Returns true when done.
        /// </summary>
        public virtual bool OnGenerate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
        {
            return true;
        }
    }

    /// <summary>
    /// Marks a plugin class: its name, the object type it is created for, and its priority
    /// (lower runs first).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServerPluginAttribute : Attribute
    {
        public string Name;
        public Type ObjectType;
        public int Priority;

        public ServerPluginAttribute(string Name, Type ObjectType, int Priority)
        {
            this.Name = Name;
            this.ObjectType = ObjectType;
            this.Priority = Priority;
        }
    }

    public class ServerPluginInfo
    {
        public ServerPluginAttribute Attribute;
        public Type ClassType;
    }

    /// <summary>
    /// Plugins kept sorted by ascending priority (equal priorities keep their add order). The
    /// server's worker threads walk Plugins while plugins are still added (the manager adds its own
    /// after the server's threads start), so a change builds a new list and swaps it in whole.
    /// </summary>
    public class ServerPluginsContainer
    {
        public FList<IServerPlugin> Plugins = new FList<IServerPlugin>(4);

        public void AddPlugin(IServerPlugin Plugin)
        {
            AddPlugin(Plugin, null);
        }

        /// <summary>
        /// Names the plugin and sets its priority. With Unique, a plugin already added under the
        /// same name is replaced.
        /// </summary>
        public void AddPlugin(IServerPlugin Plugin, string Name, int Priority, bool Unique = true)
        {
            Plugin.Attribute = new ServerPluginAttribute(Name, null, Priority);
            AddPlugin(Plugin, Unique ? Name : null);
        }

        private void AddPlugin(IServerPlugin Plugin, string Replaced)
        {
            lock (this)
            {
                int Priority = GetPriority(Plugin);
                FList<IServerPlugin> Sorted = new FList<IServerPlugin>(Plugins.Count + 1);
                for (int j = 0; j < Plugins.Count; j++)
                {
                    if (Replaced != null && Plugins.array[j].Attribute != null && Plugins.array[j].Attribute.Name == Replaced)
                        continue;
                    if (Plugin != null && GetPriority(Plugins.array[j]) > Priority)
                    {
                        Sorted.Add(Plugin);
                        Plugin = null;
                    }
                    Sorted.Add(Plugins.array[j]);
                }
                if (Plugin != null)
                    Sorted.Add(Plugin);
                Plugins = Sorted;
            }
        }

        private static int GetPriority(IServerPlugin Plugin)
        {
            return Plugin.Attribute != null ? Plugin.Attribute.Priority : 0;
        }
    }
}
