/*
 * Burns the voxel this object sits in and spreads fire by spawning copies of its own GameObject at
 * nearby solid voxels. Start spawns a random effect and runs FlameRoutine. FlameRoutine waits for
 * the TerrainObject to report a block and a chunk. It then calls Flame and, if that found fuel,
 * Propagate. It waits for the spawn actions tracked in Progress before destroying the object, and
 * OnDestroy removes the effect with it.
 */
using UnityEngine;
using System.Collections;
using TerrainEngine;

public class FlammableScript : MonoBehaviour
{
	public TerrainObject TObject;

	public GameObject[] RandomEffects;

	public float PropagationTime = 3.0f;
	public float DestroyTime = 6.0f;
	/// <summary>
	/// MaxPropagation caps spawns per object; MaxChild is a budget decremented per spawn, and zero
	/// or less makes Start destroy the object at once.
	/// </summary>
	public int MaxPropagation = 3;
	public int MaxChild = 50;

	/// <summary>
	/// The effect object.
	/// </summary>
	private GameObject EffectObject;

	/// <summary>
	/// since start the number of child we create
	/// </summary>
	private int PropagationCount;

	/// <summary>
	/// The progress.
	/// </summary>
	private ActionProgressCounter Progress;

	private bool HasFlame;

	// Use this for initialization
	void Start()
	{
		if(MaxChild <= 0)
		{
			Destroy(this.gameObject);
			return;
		}
		if (TObject == null)
		{
			TObject = gameObject.AddComponent<TerrainObject>();
		}
		// Keeps CurrentBlock and LocalVoxel following the voxel under this object, which Flame and
		// Propagate both read.
		TObject.SetOption(TerrainObjectOptions.UPDATE_CURRENT_VOXEL, true);
		EffectObject = RandomEffects[Random.Range(0, RandomEffects.Length)];
		EffectObject = GameObject.Instantiate<GameObject>(EffectObject, this.transform.position, Quaternion.Euler(0, Random.Range(0, 360), 0));
		EffectObject.SetActive(true);

		this.StartCoroutine(FlameRoutine());
	}

	private void OnDestroy()
	{
		if (EffectObject != null)
		{
			Destroy(EffectObject);
		}
	}

	public IEnumerator FlameRoutine()
	{
		int Count = 0;
		// Polls once per second until the object is placed in a loaded block and chunk, giving up
		// after 20 polls.
		while (!TObject.HasState(TerrainObjectStates.HAS_BLOCK) || !TObject.HasState(TerrainObjectStates.HAS_CHUNK))
		{
			if(Count >= 20)
			{
				Destroy(gameObject);
				yield return null;
			}
			Count++;
			yield return new WaitForSeconds(1);
		}
		TObject.LateUpdate();
		// With defaults of 3 and 6, the first wait is 3 to 3.9 seconds and the final wait is again
		// 3 to 3.9 seconds.
		yield return new WaitForSeconds(PropagationTime + Random.Range(0, PropagationTime * 0.3f));
		Flame();
		// HasFlame is set only when Flame found a nonzero type at the current voxel.
		if(HasFlame)
		{
			Propagate();
		}

		//Wait Before new Set
		while (Progress != null && Progress.DoneProgress < 100)
		{
			yield return new WaitForSeconds(1);
		}

		yield return new WaitForSeconds(DestroyTime - PropagationTime + Random.Range(0, PropagationTime * 0.3f));
		Destroy(gameObject);
		yield return null;
	}

	/// <summary>
	/// Flame.
	/// </summary>
	public void Flame()
	{
		if(TObject == null || TObject.CurrentBlock == null || !TObject.HasState(TerrainObjectStates.HAS_BLOCK))
		{
			return;
		}
		VoxelsOperator O = null;
		// Scans custom data from last to first and stops at the first SimpleTypeDatas with a
		// nonzero type here, so at most one WorldFlame point is queued.
		for (int i = TObject.CurrentBlock.Voxels.Customs.Count - 1; i >= 0; i--)
		{
			ICustomTerrainData Data = TObject.CurrentBlock.Voxels.Customs.array[i];
			if (Data is SimpleTypeDatas)
			{
				byte Type = Data.GetByte(TObject.LocalVoxel.x, TObject.LocalVoxel.y, TObject.LocalVoxel.z);
				if (Type != 0)
				{
					if (O == null)
					{
						O = new VoxelsOperator();
					}
					O.Voxels.Add(new VoxelPoint(TObject.CurrentBlock.BlockId, TObject.LocalVoxel.x, TObject.LocalVoxel.y, TObject.LocalVoxel.z, (byte)0, 0, VoxelModificationType.WorldFlame, false));
					HasFlame = true;
					break;
				}
			}
		}
		if (O != null)
		{
			TerrainManager.Instance.ModificationInterface.AddOperator(O);
			TerrainManager.Instance.ModificationInterface.Flush(ActionProcessor.Unity, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
		}
	}

	/// <summary>
	/// Propagate the flame the next block.
	/// </summary>
	public void Propagate()
	{
		if (TObject == null || TObject.CurrentBlock == null || !TObject.HasState(TerrainObjectStates.HAS_BLOCK))
		{
			return;
		}
		for (int i = TObject.CurrentBlock.Voxels.Customs.Count - 1; i >= 0; i--)
		{
			ICustomTerrainData Data = TObject.CurrentBlock.Voxels.Customs.array[i];
			if (Data is SimpleTypeDatas)
			{
				// Tries each of the 26 directions with a 50% chance, skipping the zero offset and
				// the voxel straight below.
				for (int a = 0; a < 26; a++)
				{
					if (Random.Range(0, 100) < 50)
						continue;
					VectorI3 Dir = BlockHelper.direction[a];
					if (Dir.x == 0 && Dir.y == 0 && Dir.z == 0)
						continue;
					if (Dir.x == 0 && Dir.y == -1 && Dir.z == 0)
						continue;
					if (CheckElement(TObject.CurrentBlock, TObject.LocalVoxel.x + Dir.x, TObject.LocalVoxel.y + Dir.y, TObject.LocalVoxel.z + Dir.z))
					{
						if (Progress == null)
						{
							Progress = new ActionProgressCounter();
						}
						CreateGameObjectAction A = PoolManager.UPool.GameObjectCreateActionPool.GetData<CreateGameObjectAction>();
						// Spawns a copy of this GameObject at the neighbour voxel's world position
						// plus DemiScale, with a random yaw.
						A.Init(gameObject, TObject.CurrentBlock.GetWorldPosition(TObject.LocalVoxel + Dir, false) + TerrainManager.Instance.Informations.DemiScale, Quaternion.Euler(0, Random.Range(0, 360), 0), Vector3.one, 0, false, -1);
						Progress.Add(ActionProcessor.AddToUnity(A));

						PropagationCount++;
						MaxChild--;
						if (MaxChild <= 0)
							return;
					}
					// Checked after every tried direction, including ones whose neighbour was
					// empty.
					if (PropagationCount >= MaxPropagation)
						return;
				}
			}
		}
	}

	/// <summary>
	/// Checks whether the voxel at the given position, possibly in a neighbouring block, holds a type.
	/// </summary>
	/// <returns><c>true</c>, if the voxel holds a type, <c>false</c> otherwise.</returns>
	/// <param name="Block">The block the position is relative to.</param>
	/// <param name="x">The x position.</param>
	/// <param name="y">The y position.</param>
	/// <param name="z">The z position.</param>
	public bool CheckElement(TerrainBlock Block, int x, int y, int z)
	{
		// Rewrites x, y, z by ref into coordinates inside the returned block, so offsets past the
		// edge reach a neighbour; a missing block yields false.
		Block = Block.GetAroundBlock(ref x, ref y, ref z) as TerrainBlock;
		if (Block == null)
			return false;
		for (int i = Block.Voxels.Customs.Count - 1; i >= 0; i--)
		{
			ICustomTerrainData Data = Block.Voxels.Customs.array[i];
			if (Data is SimpleTypeDatas)
			{
				byte Type = Data.GetByte(x, y, z);
				if (Type != 0)
				{
					return true;
				}
			}
		}
		return false;
	}
}
