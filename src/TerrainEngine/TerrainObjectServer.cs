using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// An object (a player) on the terrain server. Every server update it asks for the blocks
    /// around its load position (the terrain's MinRange..MaxRange in blocks, inside MinLimit..
    /// MaxLimit when those differ), enters them (which sends each block to its handlers once it
    /// is generated) and leaves the blocks out of range.
    /// </summary>
    public class TerrainObjectServer
    {
        public TerrainWorldServer Server;
        public uint Id;
        public ServerPluginsContainer Plugins = new ServerPluginsContainer();
        public ITerrainObjectHandlers Handlers = new ITerrainObjectHandlers();
        public Vector3 Position;
        public Vector3 LoadPosition;
        public List<TerrainBlockServer> Blocks = new List<TerrainBlockServer>();
        private List<TerrainOperatorContainer> Operators = new List<TerrainOperatorContainer>();
        private HashSet<VectorI3> Wanted = new HashSet<VectorI3>(new VectorI3Comparer());

        public void SetHandler(ITerrainObjectHandlers Handlers)
        {
            this.Handlers = Handlers;
            Handlers.Object = this;
        }

        public void SetPosition(float x, float y, float z)
        {
            Position = new Vector3(x, y, z);
        }

        public void SetLoadPosition(float x, float y, float z)
        {
            LoadPosition = new Vector3(x, y, z);
        }

        public void RemoveFromWorld()
        {
            if (Server != null)
                Server.RemoveObject(this);
        }

        /// <summary>
        /// Operators of other objects relayed to this one (network clients).
        /// </summary>
        public void AddOperator(ITerrainOperator Operator)
        {
            lock (Operators)
            {
                if (Operators.Count == 0)
                    Operators.Add(new TerrainOperatorContainer());
                Operators[0].AddOperator(Operator);
            }
        }

        public virtual void Update()
        {
            if (Server == null || Server.Generator == null)
                return;
            TerrainInformation Info = Server.Information;
            VectorI3 Center = Info.GetBlockFromWorldPosition(LoadPosition);
            Wanted.Clear();
            for (int x = (int)Info.MinRange.x; x <= (int)Info.MaxRange.x; x++)
                for (int y = (int)Info.MinRange.y; y <= (int)Info.MaxRange.y; y++)
                    for (int z = (int)Info.MinRange.z; z <= (int)Info.MaxRange.z; z++)
                    {
                        VectorI3 P = new VectorI3(Center.x + x, Center.y + y, Center.z + z);
                        if (InLimit(P.x, Info.MinLimit.x, Info.MaxLimit.x) && InLimit(P.y, Info.MinLimit.y, Info.MaxLimit.y) && InLimit(P.z, Info.MinLimit.z, Info.MaxLimit.z))
                            Wanted.Add(P);
                    }

            for (int i = Blocks.Count - 1; i >= 0; i--)
            {
                if (!Wanted.Contains(Blocks[i].LocalPosition) || Blocks[i].HasState(TerrainBlockStates.CLOSED))
                {
                    Blocks[i].RemoveObject(this);
                    Blocks.RemoveAt(i);
                }
            }

            foreach (VectorI3 P in Wanted)
            {
                TerrainBlockServer Block = Server.GetBlock(P, true);
                if (Block != null && Block.AddObject(this))
                {
                    Blocks.Add(Block);
                    Block.SendMeTo(this);
                }
            }
        }

        private static bool InLimit(int v, float Min, float Max)
        {
            return Min == Max || (v >= Min && v <= Max);
        }

        public virtual void Clear()
        {
            for (int i = Blocks.Count - 1; i >= 0; i--)
                Blocks[i].RemoveObject(this);
            Blocks.Clear();
            lock (Operators)
            {
                Operators.Clear();
            }
        }
    }

    public class TerrainPlayerServer : TerrainObjectServer
    {
    }

    /// <summary>
    /// Where the server sends its messages for one object. The base ignores them.
    /// </summary>
    public class ITerrainObjectHandlers
    {
        public TerrainObjectServer Object;

        public virtual void CreateBlock(TerrainBlockServer Block)
        {
        }

        public virtual void SendGeneratingBlock(VectorI3 Position, int Progress)
        {
        }

        public virtual void SendGeneratingAbord(VectorI3 Position)
        {
        }
    }

    /// <summary>
    /// Handlers of an object on a remote TCP client: the world server passes the edits of other
    /// objects on to it (TerrainWorldServer.OnModifyVoxel); its messages keep the base's.
    /// </summary>
    public class TCPTerrainClientHandler : ITerrainObjectHandlers
    {
    }
}
