/*
 * Releases a block's spawned objects in order on the Unity thread, stopping when the pass budget
 * runs out and resuming on the next pass. Position carries the progress between passes, and Init
 * resets it. GameObjects[i] and Objects[i] describe the same object.
 */
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Unity-thread action that releases a block's spawned objects (GameObjects[i] spawned as
    /// Objects[i]) within the frame budget, over several frames if needed. With
    /// RemoveFromClientData each object is also taken out of its client data. Closes itself.
    /// </summary>
    public class GameObjectPoolRemoveListAction : IAction
    {
        public GameObjectProcessor Processor;
        public bool RemoveFromClientData = true;
        public FList<GameObjectClientDatas.ClientGameObjectSpawn> Objects = new FList<GameObjectClientDatas.ClientGameObjectSpawn>(16);
        public FList<GameObject> GameObjects = new FList<GameObject>(16);
        private int Position;

        public void Init(GameObjectProcessor Processor)
        {
            this.Processor = Processor;
            RemoveFromClientData = true;
            Position = 0;
        }

        public override bool OnExecute(ActionThread Thread)
        {
            for (; Position < GameObjects.Count; Position++)
            {
                GameObject Obj = GameObjects.array[Position];
                if (Obj == null)
                    continue;
                if (RemoveFromClientData)
                {
                    IGameObjectsScriptsContainer Scripts = Obj.GetComponent<IGameObjectsScriptsContainer>();
                    // If Objects is shorter than GameObjects, the extra objects skip the
                    // client-data update but are still released.
                    if (Scripts != null && Scripts.ClientData != null && Position < Objects.Count)
                        Scripts.ClientData.SetObject(Objects.array[Position].x, Objects.array[Position].y, Objects.array[Position].z, null, null);
                }
                // PoolId -1 sends the object back to the pool it came from, after its spawn
                // scripts get OnRemove.
                GameObjectPoolRemoveAction.Release(Obj, -1, true);
                if (!Thread.HasTime())
                {
                    // Returning skips the loop's own increment, so it is done here. If the budget
                    // runs out at index 3, the next pass starts at 4 rather than releasing 3
                    // again.
                    Position++;
                    return false;
                }
            }
            Close();
            return true;
        }

        public override void Clear()
        {
            Objects.Clear();
            GameObjects.Clear();
            Processor = null;
            Position = 0;
        }
    }
}
