// Stand-in for A* Pathfinding Project (asset not on this machine): paths (A* from point to point, random walks) and their results.
using System.Collections.Generic;
using Pathfinding.Util;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public abstract class Path
    {
        public bool error;
        public List<Vector3> vectorPath = new List<Vector3>();
        public List<GraphNode> path = new List<GraphNode>();
        internal OnPathDelegate callback;
        internal int graphMask = -1;
        internal Seeker seeker;

        internal abstract void Calculate(AstarPath astar);

        // Costs are in the asset's integer units: 1000 per world unit.
        internal static float Cost(GraphNode a, GraphNode b)
        {
            return Vector3.Distance(a.position, b.position) * 1000f;
        }

        protected void Trace(GraphNode end, Dictionary<GraphNode, GraphNode> parent, Vector3 from, Vector3 to)
        {
            for (GraphNode n = end; n != null; n = parent[n])
            {
                path.Insert(0, n);
            }
            foreach (GraphNode n in path)
            {
                vectorPath.Add(n.position);
            }
            // Both ends are moved to the point on the first and last node nearest the requested
            // points. In the asset, the raw path holds node positions, and the Seeker's start-end
            // modifier does this snapping.
            vectorPath[0] = path[0].graph.ClosestOnNode(path[0], from);
            vectorPath[vectorPath.Count - 1] = end.graph.ClosestOnNode(end, to);
        }
    }

    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;

        internal override void Calculate(AstarPath astar)
        {
            GraphNode start = astar.GetNearest(startPoint, graphMask);
            GraphNode end = astar.GetNearest(endPoint, graphMask);
            if (start == null || end == null || start.area != end.area)
            {
                error = true;
                return;
            }
            Dictionary<GraphNode, GraphNode> parent = new Dictionary<GraphNode, GraphNode> { [start] = null };
            Dictionary<GraphNode, float> g = new Dictionary<GraphNode, float> { [start] = 0f };
            PriorityQueue<GraphNode, float> open = new PriorityQueue<GraphNode, float>();
            HashSet<GraphNode> closed = new HashSet<GraphNode>();
            open.Enqueue(start, Cost(start, end));
            while (open.TryDequeue(out GraphNode n, out _))
            {
                if (n == end)
                {
                    Trace(end, parent, startPoint, endPoint);
                    return;
                }
                if (!closed.Add(n))
                {
                    continue;
                }
                foreach (GraphNode c in n.connections)
                {
                    float cost = g[n] + Cost(n, c);
                    if (c.walkable && (!g.TryGetValue(c, out float old) || cost < old))
                    {
                        g[c] = cost;
                        parent[c] = n;
                        open.Enqueue(c, cost + Cost(c, end));
                    }
                }
            }
            error = true;
        }
    }

    public class RandomPath : ABPath
    {
        public int searchLength;
        public int spread = 5000;
        public float aimStrength;
        public Vector3 aim;

        /// <summary>
        /// Takes no callback, unlike the asset's Construct, which has an optional one; here a
        /// callback is attached only through Seeker.StartPath.
        /// </summary>
        public static RandomPath Construct(Vector3 start, int length)
        {
            return new RandomPath { startPoint = start, searchLength = length };
        }

        // Searches outward from the start and ends at a random node between searchLength and
        // searchLength + spread away, drawn toward aim by aimStrength.
        internal override void Calculate(AstarPath astar)
        {
            GraphNode start = astar.GetNearest(startPoint, graphMask);
            if (start == null)
            {
                error = true;
                return;
            }
            Dictionary<GraphNode, GraphNode> parent = new Dictionary<GraphNode, GraphNode> { [start] = null };
            Dictionary<GraphNode, float> g = new Dictionary<GraphNode, float> { [start] = 0f };
            PriorityQueue<GraphNode, float> open = new PriorityQueue<GraphNode, float>();
            List<GraphNode> candidates = ListPool<GraphNode>.Claim();
            GraphNode farthest = start;
            open.Enqueue(start, 0f);
            while (open.TryDequeue(out GraphNode n, out float d))
            {
                if (d > g[n])
                {
                    continue;
                }
                if (d > searchLength + spread)
                {
                    break;
                }
                if (d >= searchLength)
                {
                    candidates.Add(n);
                }
                farthest = d > g[farthest] ? n : farthest;
                foreach (GraphNode c in n.connections)
                {
                    float cost = d + Cost(n, c);
                    if (c.walkable && (!g.TryGetValue(c, out float old) || cost < old))
                    {
                        g[c] = cost;
                        parent[c] = n;
                        open.Enqueue(c, cost);
                    }
                }
            }
            GraphNode end = farthest;
            float best = float.NegativeInfinity;
            foreach (GraphNode c in candidates)
            {
                float score = Random.value * (1f - aimStrength) - aimStrength * Vector3.Distance(c.position, aim) / (spread * 0.001f + 1f);
                if (score > best)
                {
                    best = score;
                    end = c;
                }
            }
            ListPool<GraphNode>.Release(candidates);
            if (end == start)
            {
                error = true;
                return;
            }
            Trace(end, parent, startPoint, end.position);
        }
    }
}
