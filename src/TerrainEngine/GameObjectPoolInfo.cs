using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// One pool of GameObjects cloned from DefaultObject. Closed objects are hidden and kept for
    /// reuse. Unity objects: main thread only.
    /// </summary>
    public class GameObjectPoolInfo
    {
        public string Name;
        public int Id;
        public GameObject DefaultObject;
        public int CreatedObject, Enqueue, Dequeue, Deleted;
        private readonly Queue<GameObject> Free = new Queue<GameObject>();

        public GameObjectPoolInfo(string Name, int Id)
        {
            this.Name = Name;
            this.Id = Id;
        }

        public int QueueCount
        {
            get { return Free.Count; }
        }

        /// <summary>
        /// A waiting object, or a new clone of DefaultObject when none waits or ForceNew is set;
        /// null when there is neither. Active sets the returned object's active state.
        /// </summary>
        public GameObject GetDefaultObject(bool ForceNew, bool Active)
        {
            GameObject Obj = null;
            while (!ForceNew && Obj == null && Free.Count != 0)
            {
                Obj = Free.Dequeue();
                Dequeue++;
            }
            if (Obj == null)
            {
                if (DefaultObject == null)
                    return null;
                Obj = Object.Instantiate(DefaultObject);
                Obj.name = DefaultObject.name;
                CreatedObject++;
            }
            GameObjectPool.Owners[Obj] = Id;
            Obj.SetActive(Active);
            return Obj;
        }

        public void CloseObject(GameObject Obj)
        {
            if (Obj == null || Free.Contains(Obj))
                return;
            Obj.SetActive(false);
            Free.Enqueue(Obj);
            Enqueue++;
        }

        public void Clear()
        {
            while (Free.Count != 0)
            {
                GameObject Obj = Free.Dequeue();
                if (Obj != null)
                    Object.Destroy(Obj);
                Deleted++;
            }
        }
    }
}
