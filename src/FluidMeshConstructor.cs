/*
 * A Unity component whose virtual hooks do nothing or return null, so a subclass overrides only
 * the steps it needs; FluidTempBlock.Apply calls OnPreApply before clamping and storing a cell,
 * and Flow calls OnCascade.
 */
using System;
using UnityEngine;
using TerrainEngine;

public class FluidMeshConstructor : MonoBehaviour
{
	[HideInInspector]
	public FluidProcessor Processor;

	public virtual void OnStart()
	{
	}

	public virtual IMeshData GenerateMesh(ActionThread Thread, TerrainEngine.TerrainBlock Terrain, int ChunkId, TerrainEngine.FluidDatas FData, TerrainEngine.FluidInterpolation Interpolations, TerrainEngine.FluidInformation Info, byte Type)
	{
		return null;
	}

	public virtual void OnPreApply(TerrainEngine.FluidTempBlock Block)
	{
	}

	public virtual void OnCascade(TerrainEngine.FluidTempBlock Block, int ChunkId)
	{
	}

	public virtual void OnFlowStart(ActionThread Thread, TerrainEngine.FluidDatas Data, int ChunkId)
	{
	}

	public virtual void OnFlowDone(ActionThread Thread, TerrainEngine.FluidDatas Data, int ChunkId)
	{
	}
}
