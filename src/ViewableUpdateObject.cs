/*
 * Queued action that uses the data given to Init to run TerrainChunk.GetChunksIteration around one
 * local chunk of a block. It then closes itself. Clear releases the processor and block
 * references.
 */
using UnityEngine;
using TerrainEngine;

public class ViewableUpdateObject : IAction
{
    public IViewableProcessor Processor;
    public TerrainBlock Block;
    public VectorI3 CurrentLocalChunk;
    public Vector3 Position;
    public IViewableProcessor.ViewableLODContainer LOD;

    public void Init(IViewableProcessor Processor, TerrainBlock Block, VectorI3 CurrentLocalChunk, Vector3 Position, IViewableProcessor.ViewableLODContainer LOD)
    {
        this.Processor = Processor;
        this.Block = Block;
        this.CurrentLocalChunk = CurrentLocalChunk;
        this.Position = Position;
        this.LOD = LOD;
    }
    public override bool OnExecute(ActionThread Thread)
    {
        // The LOD supplies how many chunks to draw and the delegate called for each one. The
        // processor's resolution is passed as a byte.
        TerrainChunk.GetChunksIteration(Block, CurrentLocalChunk.x, CurrentLocalChunk.y, CurrentLocalChunk.z, Position, LOD.DrawChunkCount, LOD.ActiveChunkDelegate, false, (byte)Processor.Resolution);

        this.Close();
        return true;
    }
    public override void Clear()
    {
        this.Processor = null;
        this.Block = null;
        base.Clear();
    }
}
