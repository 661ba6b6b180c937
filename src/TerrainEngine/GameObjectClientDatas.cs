/*
 * Spawns a block's queued game objects on the Unity thread and tracks them by voxel. UpdateUnity
 * takes each waiting GameObjectSpawnInfo that a viewer is close enough to, and Spawn instantiates
 * it, either through a GameObjectPool or as a plain clone. SetObject then records the object in
 * the parallel Objects and GameObjects lists and maps its voxel to that slot. LOD switchers found
 * on spawned objects are grouped into Cells by AddSwitcher, and UpdateCells updates those cells
 * round robin within a time budget. The lists and the voxel map are shared state, and every access
 * to them goes through a lock on Voxels.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// A game object waiting to be spawned: its info (GameObjectProcessor.Objects index), voxel,
    /// placement and the distance it is drawn within (0: always).
    /// </summary>
    public struct GameObjectSpawnInfo
    {
        public byte InfoId;
        public ushort x, y, z;
        public float MaxDrawDistance;
        public Vector3 WorldPosition;
        public Quaternion Orientation;
        public float Scale;

        public GameObjectSpawnInfo(byte InfoId, ushort x, ushort y, ushort z, Vector3 WorldPosition, Quaternion Orientation, float Scale, float MaxDrawDistance)
        {
            this.InfoId = InfoId;
            this.x = x;
            this.y = y;
            this.z = z;
            this.WorldPosition = WorldPosition;
            this.Orientation = Orientation;
            this.Scale = Scale;
            this.MaxDrawDistance = MaxDrawDistance;
        }
    }

    /// <summary>
    /// Client half of a block's game objects. On the Unity thread the waiting spawns within their
    /// draw distance of a viewer are instantiated (pooled by object), their spawn scripts
    /// initialised, and each voxel keeps its object. LOD switchers are grouped in cells of
    /// CellSize voxels whose updates share a time budget.
    /// </summary>
    public class GameObjectClientDatas : ICustomTerrainData
    {
        /// <summary>
        /// Record of one spawned object: its voxel and its slot in Objects and GameObjects. Index
        /// is -1 once SetObject has forgotten the object.
        /// </summary>
        public struct ClientGameObjectSpawn
        {
            public int Index;
            public ushort x, y, z;
            public byte InfoId;
        }

        public class Cell
        {
            public int x, z;
            /// <summary>
            /// The UnityTime before which UpdateCells skips this cell; 0 makes the cell due at
            /// once.
            /// </summary>
            public float LastWaitTime;
            public FList<GS_LODSwitcher> Objects = new FList<GS_LODSwitcher>(4);
            public Vector3 WorldPosition;
        }

        public GameObjectProcessor Processor;
        public GameObjectDatas Data;
        public FList<GameObjectSpawnInfo> WaitingObjects = new FList<GameObjectSpawnInfo>(16);
        public FList<ClientGameObjectSpawn> Objects = new FList<ClientGameObjectSpawn>(16);
        public FList<GameObject> GameObjects = new FList<GameObject>(16);
        public FList<Cell> Cells = new FList<Cell>(4);
        public int CellSize = 32;
        /// <summary>
        /// Maps a voxel key from Flat to a slot index shared by Objects and GameObjects.
        /// </summary>
        private Dictionary<int, int> Voxels = new Dictionary<int, int>();
        private TerrainBlock Block;
        /// <summary>
        /// Position of the round-robin scan in UpdateCells; it persists between calls so the next
        /// call resumes where the budget ran out.
        /// </summary>
        private int CellIndex;

        /// <summary>
        /// Row-major voxel key: with N = 16, voxel (1,2,3) gives (1*16+2)*16+3 = 291. Keys are
        /// unique only while each coordinate stays below N.
        /// </summary>
        private int Flat(int x, int y, int z)
        {
            int N = Information.VoxelsPerAxis;
            return (x * N + y) * N + z;
        }

        public int GetCellObjectsCount()
        {
            int Count = 0;
            for (int i = 0; i < Cells.Count; i++)
                Count += Cells.array[i].Objects.Count;
            return Count;
        }

        public void Sort(IComparer<Cell> Comparer)
        {
            Cells.Sort(Comparer);
        }

        private Cell GetCell(int x, int z, bool Create)
        {
            // Integer division buckets voxels into cells; with CellSize 32, x = 70 falls in cell
            // 2.
            int cx = x / CellSize, cz = z / CellSize;
            // Linear search, since a block holds few cells.
            for (int i = 0; i < Cells.Count; i++)
                if (Cells.array[i].x == cx && Cells.array[i].z == cz)
                    return Cells.array[i];
            if (!Create)
                return null;
            Cell C = new Cell();
            C.x = cx;
            C.z = cz;
            float Scale = Information.Scale;
            // The cell centre sits (cx + 0.5) * CellSize voxels along each axis; cx = 2 gives 80
            // before scaling.
            C.WorldPosition = GetWorldPosition() * Scale + new Vector3((cx + 0.5f) * CellSize, 0, (cz + 0.5f) * CellSize) * Scale;
            Cells.Add(C);
            return C;
        }

        public override Vector3 GetWorldPosition()
        {
            return new Vector3(WorldX, WorldY, WorldZ) * Information.Scale;
        }

        public void AddSwitcher(ClientGameObjectSpawn Spawn)
        {
            // A forgotten spawn (Index -1) or an out-of-range slot yields no object, so nothing is
            // registered.
            GameObject Obj = Spawn.Index >= 0 && Spawn.Index < GameObjects.Count ? GameObjects.array[Spawn.Index] : null;
            IGameObjectsScriptsContainer Scripts = Obj != null ? Obj.GetComponent<IGameObjectsScriptsContainer>() : null;
            if (Scripts == null || Scripts.Switcher == null)
                return;
            Cell C = GetCell(Spawn.x, Spawn.z, true);
            // Guards against registering the same switcher twice in a cell.
            if (!C.Objects.Contains(Scripts.Switcher))
                C.Objects.Add(Scripts.Switcher);
            // Makes the cell due, so the new switcher is updated on the next UpdateCells call.
            C.LastWaitTime = 0;
        }

        public void RemoveSwitcher(ClientGameObjectSpawn Spawn)
        {
            Cell C = GetCell(Spawn.x, Spawn.z, false);
            if (C == null)
                return;
            // Walks backwards so RemoveAt does not skip entries; null switchers are pruned along
            // the way.
            for (int i = C.Objects.Count - 1; i >= 0; i--)
            {
                GS_LODSwitcher S = C.Objects.array[i];
                if (S == null || (S.Container != null && S.Container.Spawn.Index == Spawn.Index))
                    C.Objects.RemoveAt(i);
            }
        }

        /// <summary>
        /// Updates the switchers of the cells whose wait is over, round robin, until MaxMs has
        /// passed on Watch.
        /// </summary>
        public void UpdateCells(ActionThread Thread, Stopwatch Watch, int MaxMs)
        {
            // Each cell is visited at most once per call, even when the index wraps around.
            for (int n = 0; n < Cells.Count; n++)
            {
                if (CellIndex >= Cells.Count)
                    CellIndex = 0;
                Cell C = Cells.array[CellIndex++];
                if (C.LastWaitTime > ThreadManager.UnityTime)
                    continue;
                // Caps the wait at 8 UnityTime units; the shortest delay returned by any switcher
                // wins.
                float Min = 8f;
                for (int i = C.Objects.Count - 1; i >= 0; i--)
                {
                    if (C.Objects.array[i] == null)
                    {
                        C.Objects.RemoveAt(i);
                        continue;
                    }
                    Min = Mathf.Min(Min, C.Objects.array[i].UnityUpdate());
                }
                // A negative delay is clamped to 0, so the cell is due again immediately.
                C.LastWaitTime = ThreadManager.UnityTime + Mathf.Max(0f, Min);
                // The budget is checked only after a cell finishes, so at least one due cell is
                // updated per call.
                if (Watch != null && Watch.ElapsedMilliseconds >= MaxMs)
                    return;
            }
        }

        public IGameObjectsScriptsContainer GetScripts(int x, int y, int z)
        {
            GameObject Obj = GetObject(x, y, z, false);
            return Obj != null ? Obj.GetComponent<IGameObjectsScriptsContainer>() : null;
        }

        /// <summary>
        /// The object spawned at the voxel, or null. With Remove the voxel forgets it.
        /// </summary>
        public GameObject GetObject(int x, int y, int z, bool Remove)
        {
            // The lock guards Voxels together with the Objects and GameObjects lists, which
            // SetObject and ClearGameObjects also change.
            lock (Voxels)
            {
                int Index;
                if (!Voxels.TryGetValue(Flat(x, y, z), out Index))
                    return null;
                if (Remove)
                    Voxels.Remove(Flat(x, y, z));
                return GameObjects.array[Index];
            }
        }

        /// <summary>
        /// Sets the object of a voxel; null forgets the voxel's object (it is released by the
        /// caller's remove action).
        /// </summary>
        public void SetObject(int x, int y, int z, GameObject Obj, IGameObjectsScriptsContainer Scripts)
        {
            lock (Voxels)
            {
                int Key = Flat(x, y, z), Index;
                if (Obj == null)
                {
                    // The slot stays in both lists but is marked empty, so the indices held by
                    // other spawns remain valid. The lists only grow until ClearGameObjects.
                    if (Voxels.TryGetValue(Key, out Index))
                    {
                        Voxels.Remove(Key);
                        Objects.array[Index].Index = -1;
                        GameObjects.array[Index] = null;
                    }
                    return;
                }
                ClientGameObjectSpawn Spawn = new ClientGameObjectSpawn();
                Spawn.x = (ushort)x;
                Spawn.y = (ushort)y;
                Spawn.z = (ushort)z;
                // Index is taken before the two Adds, which keeps Objects and GameObjects
                // parallel. A voxel that already had an object is remapped to the new slot.
                Spawn.Index = Objects.Count;
                Objects.Add(Spawn);
                GameObjects.Add(Obj);
                Voxels[Key] = Spawn.Index;
                if (Scripts != null)
                    Scripts.Spawn = Spawn;
            }
        }

        public void ClearGameObjects()
        {
            lock (Voxels)
            {
                Voxels.Clear();
                Objects.Clear();
                GameObjects.Clear();
                // Cells are dropped too, because their switchers belong to the objects being
                // forgotten.
                Cells.Clear();
            }
        }

        /// <summary>
        /// The worker pass has nothing to do: the spawns are chosen by their distance to the viewers
        /// and instantiated together on the Unity pass (UpdateUnity), which also runs when no
        /// camera carries a TerrainObject, when GameObjectProcessor skips this pass.
        /// </summary>
        public void UpdateThread(ActionThread Thread)
        {
        }

        /// <summary>
        /// Spawns the waiting objects a viewer is close enough to; the others keep waiting.
        /// </summary>
        public void UpdateUnity(ActionThread Thread, TerrainBlock Block)
        {
            // Stored before the early return, so the block reference is current even when nothing
            // waits.
            this.Block = Block;
            if (Processor == null || WaitingObjects.Count == 0)
                return;
            TransformsContainer Viewers = ITerrainCameraHandler.Instance != null ? ITerrainCameraHandler.Instance.Container : null;
            // Iterates backwards because spawned entries are removed from WaitingObjects during
            // the loop.
            for (int i = WaitingObjects.Count - 1; i >= 0; i--)
            {
                GameObjectSpawnInfo Info = WaitingObjects.array[i];
                // A MaxDrawDistance of 0 or less, or no viewers, spawns at once. With 50 and the
                // closest viewer at 60, the entry keeps waiting.
                if (Info.MaxDrawDistance > 0 && Viewers != null && Vector3.Distance(Viewers.GetClosest(Info.WorldPosition, true), Info.WorldPosition) > Info.MaxDrawDistance)
                    continue;
                WaitingObjects.RemoveAt(i);
                Spawn(Block, Info);
                // Checked after each spawn, so every call spawns at least one eligible object.
                if (!Thread.HasTime())
                    return;
            }
        }

        private void Spawn(TerrainBlock Block, GameObjectSpawnInfo Info)
        {
            // The entry is already out of WaitingObjects, so an unknown InfoId or a closed block
            // drops it for good.
            if (Info.InfoId >= Processor.Objects.Count || Block.HasState(TerrainBlockStates.CLOSED))
                return;
            GameObjectInfo GInfo = Processor.Objects[Info.InfoId];
            GameObject Template = GInfo.GetObject();
            if (Template == null)
                return;
            GameObject Obj;
            if (GInfo.UsePooling)
            {
                // Each processor and object name gets its own pool; its template is set only the
                // first time.
                int Pool = GameObjectPool.GetPoolId("GO-" + Processor.DataName + "-" + GInfo.Name, true);
                if (GameObjectPool.Pools.array[Pool].DefaultObject == null)
                    GameObjectPool.SetDefaultObject(Pool, Template);
                // Takes a reused or freshly cloned object, inactive, so it is moved before it
                // appears.
                Obj = GameObjectPool.Pools.array[Pool].GetDefaultObject(false, false);
            }
            else
                Obj = (GameObject)Object.Instantiate(Template);
            Transform T = Obj.transform;
            T.position = Info.WorldPosition;
            T.rotation = Info.Orientation;
            // Scales relative to the template: a template scale of 2 and a Scale of 1.5 give 3.
            T.localScale = Template.transform.localScale * Info.Scale;
            Obj.SetActive(true);

            IGameObjectsScriptsContainer Scripts = Obj.GetComponent<IGameObjectsScriptsContainer>();
            // Registered before the scripts are set up, so Scripts.Spawn.Index is valid when
            // OnInit receives it. Objects without a container are tracked but not initialised.
            SetObject(Info.x, Info.y, Info.z, Obj, Scripts);
            if (Scripts == null)
                return;
            Scripts.Data = Data;
            Scripts.Terrain = Block;
            Scripts.OriginalName = GInfo.Name;
            Scripts.ClientData = this;
            Scripts.ResolveScripts();
            for (int i = 0; i <= Scripts.ScriptsCount; i++)
            {
                if (Scripts.Scripts[i] != null)
                    Scripts.Scripts[i].OnInit(Block, Info.WorldPosition, Info.Scale, Info.Orientation, Scripts.Spawn.Index, i);
            }
        }

        public override void Clear()
        {
            base.Clear();
            WaitingObjects.Clear();
            ClearGameObjects();
            // Detaching the processor makes later UpdateUnity calls return at once.
            Processor = null;
            Data = null;
        }
    }
}
