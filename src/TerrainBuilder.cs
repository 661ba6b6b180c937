using System.Collections.Generic;
using System.Threading;
using TerrainEngine;

/// <summary>
/// Client block loader: a queue of block actions (add a generated server block, remove a block)
/// done one at a time by its BlockBuilder, from the worker threads and the Unity thread.
/// </summary>
public class TerrainBuilder
{
    public struct BuilderAction
    {
        public VectorI3 LocalPosition;
        public bool Remove;
        public TerrainBlockServer ServerBlock;
    }

    public TerrainManager Manager;
    public Queue<BuilderAction> Actions = new Queue<BuilderAction>();
    public TerrainBlockBuilder BlockBuilder;
    private int Running;

    public TerrainBuilder(TerrainManager Manager)
    {
        this.Manager = Manager;
        BlockBuilder = new TerrainBlockBuilder(Manager.Container, Manager.Informations);
        BlockBuilder.Manager = Manager;
        BlockBuilder.Builder = this;
    }

    public void AddBlock(TerrainBlockServer Block)
    {
        BuilderAction Action = new BuilderAction();
        Action.LocalPosition = Block.LocalPosition;
        Action.ServerBlock = Block;
        lock (Actions)
        {
            Actions.Enqueue(Action);
        }
        ProgressSystem.Instance.SetProgress("Building : " + Block.LocalPosition, 0, ThreadManager.UnityTime);
    }

    public void RemoveBlock(VectorI3 Position)
    {
        BuilderAction Action = new BuilderAction();
        Action.LocalPosition = Position;
        Action.Remove = true;
        lock (Actions)
        {
            Actions.Enqueue(Action);
        }
    }

    public bool GetNextAction(ref BuilderAction Action)
    {
        lock (Actions)
        {
            if (Actions.Count == 0)
                return false;
            Action = Actions.Dequeue();
            return true;
        }
    }

    /// <summary>
    /// Runs on every worker thread; one thread at a time drives the builder.
    /// </summary>
    public bool UpdateThread(ActionThread Thread)
    {
        if (Interlocked.CompareExchange(ref Running, 1, 0) != 0)
            return false;
        try
        {
            BlockBuilder.UpdateThread(Thread);
        }
        finally
        {
            Running = 0;
        }
        return false;
    }

    public bool UpdateUnity(ActionThread Thread)
    {
        BlockBuilder.UpdateUnity(Thread);
        return false;
    }
}
