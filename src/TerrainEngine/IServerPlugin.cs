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
    /// Plugins kept sorted by ascending priority (equal priorities keep their add order).
    /// </summary>
    public class ServerPluginsContainer
    {
        public FList<IServerPlugin> Plugins = new FList<IServerPlugin>(4);

        public void AddPlugin(IServerPlugin Plugin)
        {
            lock (Plugins)
            {
                int Priority = Plugin.Attribute != null ? Plugin.Attribute.Priority : 0;
                int i = Plugins.Count;
                while (i > 0 && GetPriority(Plugins.array[i - 1]) > Priority)
                    i--;
                Plugins.Add(Plugin);
                for (int j = Plugins.Count - 1; j > i; j--)
                    Plugins.array[j] = Plugins.array[j - 1];
                Plugins.array[i] = Plugin;
            }
        }

        /// <summary>
        /// Names the plugin and sets its priority. With Unique, a plugin already added under the
        /// same name is replaced.
        /// </summary>
        public void AddPlugin(IServerPlugin Plugin, string Name, int Priority, bool Unique = true)
        {
            Plugin.Attribute = new ServerPluginAttribute(Name, null, Priority);
            if (Unique)
            {
                lock (Plugins)
                {
                    for (int i = Plugins.Count - 1; i >= 0; i--)
                    {
                        if (Plugins.array[i].Attribute != null && Plugins.array[i].Attribute.Name == Name)
                            Plugins.RemoveAt(i);
                    }
                }
            }
            AddPlugin(Plugin);
        }

        private static int GetPriority(IServerPlugin Plugin)
        {
            return Plugin.Attribute != null ? Plugin.Attribute.Priority : 0;
        }
    }
}
