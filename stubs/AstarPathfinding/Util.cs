// Stand-in for A* Pathfinding Project (asset not on this machine): Pathfinding.Util list pool, used by the path searches.
using System.Collections.Generic;

namespace Pathfinding.Util
{
    public static class ListPool<T>
    {
        private static readonly Stack<List<T>> pool = new Stack<List<T>>();

        public static List<T> Claim()
        {
            return pool.Count > 0 ? pool.Pop() : new List<T>();
        }

        public static void Release(List<T> list)
        {
            list.Clear();
            pool.Push(list);
        }
    }
}
