using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// GameObject pools by name or id. SetDefaultObject gives a pool its template (kept inactive);
    /// GetGameObject returns a reused or cloned object, active, or null when the pool has neither.
    /// Objects remember their pool, so CloseGameObject(obj) finds it. Main thread only.
    /// </summary>
    public static class GameObjectPool
    {
        public static FList<GameObjectPoolInfo> Pools = new FList<GameObjectPoolInfo>(16);
        public static readonly Dictionary<GameObject, int> Owners = new Dictionary<GameObject, int>();
        private static readonly Dictionary<string, int> Names = new Dictionary<string, int>();

        /// <summary>
        /// Id of the named pool; -1 when it does not exist and Create is false.
        /// </summary>
        public static int GetPoolId(string Name, bool Create)
        {
            int Id;
            if (Names.TryGetValue(Name, out Id))
                return Id;
            if (!Create)
                return -1;
            Id = Pools.Count;
            Pools.Add(new GameObjectPoolInfo(Name, Id));
            Names.Add(Name, Id);
            return Id;
        }

        public static void SetDefaultObject(string Name, GameObject Template)
        {
            SetDefaultObject(GetPoolId(Name, true), Template);
        }

        public static void SetDefaultObject(int Id, GameObject Template)
        {
            if (Template != null)
                Template.SetActive(false);
            Pools.array[Id].DefaultObject = Template;
        }

        public static GameObject GetGameObject(string Name)
        {
            return Pools.array[GetPoolId(Name, true)].GetDefaultObject(false, true);
        }

        public static void CloseGameObject(string Name, GameObject Obj)
        {
            int Id = GetPoolId(Name, true);
            Owners[Obj] = Id;
            Pools.array[Id].CloseObject(Obj);
        }

        /// <summary>
        /// Returns the object to the pool it came from; an object no pool handed out is destroyed.
        /// </summary>
        public static void CloseGameObject(GameObject Obj)
        {
            int Id;
            if (Obj == null)
                return;
            if (Owners.TryGetValue(Obj, out Id))
                Pools.array[Id].CloseObject(Obj);
            else
                UnityEngine.Object.Destroy(Obj);
        }

        public static int GetCreated(int Id)
        {
            return Id >= 0 && Id < Pools.Count ? Pools.array[Id].CreatedObject : 0;
        }

        public static void GetStats(Action<string, int, int, int, int> Stat)
        {
            for (int i = 0; i < Pools.Count; i++)
            {
                GameObjectPoolInfo P = Pools.array[i];
                Stat(P.Name, P.CreatedObject, P.Enqueue, P.Dequeue, P.Deleted);
            }
        }

        /// <summary>
        /// Destroys the waiting objects and forgets every pool and template.
        /// </summary>
        public static void Reset()
        {
            for (int i = 0; i < Pools.Count; i++)
                Pools.array[i].Clear();
            Pools.Clear();
            Names.Clear();
            Owners.Clear();
        }
    }
}
