// Stand-in for A* Pathfinding Project (asset not on this machine): AstarPath, the scene's pathfinder (graphs, scan, graph updates, path queue).
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    internal static readonly List<Path> queue = new List<Path>();

    public AstarData data = new AstarData();
    public float maxNearestNodeDistance = 100f;
    public bool isScanning { get; private set; }
    private readonly List<GraphUpdateObject> updates = new List<GraphUpdateObject>();

    private void Awake()
    {
        active = this;
    }

    private void OnDestroy()
    {
        if (active == this)
        {
            active = null;
        }
    }

    public void Scan()
    {
        isScanning = true;
        try
        {
            foreach (NavGraph g in data.graphs)
            {
                g.nodes.Clear();
                g.Scan();
            }
        }
        finally
        {
            isScanning = false;
        }
        FloodFill();
    }

    public void UpdateGraphs(GraphUpdateObject ob)
    {
        updates.Add(ob);
    }

    public void FlushGraphUpdates()
    {
        if (updates.Count == 0)
        {
            return;
        }
        foreach (GraphUpdateObject ob in updates)
        {
            foreach (NavGraph g in data.graphs)
            {
                g.UpdateArea(ob.bounds);
            }
        }
        updates.Clear();
        FloodFill();
    }

    /// <summary>
    /// Every queued path is searched to the end here, on the main thread, within one frame, and its
    /// seeker is told in the same loop. The asset instead spreads path searches over frames under a
    /// time budget, or runs them on worker threads.
    /// </summary>
    private void Update()
    {
        FlushGraphUpdates();
        Path[] paths = queue.ToArray();
        queue.Clear();
        foreach (Path p in paths)
        {
            p.Calculate(this);
            p.seeker.OnComplete(p);
        }
    }

    private void FloodFill()
    {
        int area = 0;
        Stack<GraphNode> stack = new Stack<GraphNode>();
        foreach (NavGraph g in data.graphs)
        {
            foreach (GraphNode n in g.nodes)
            {
                n.area = 0;
            }
        }
        foreach (NavGraph g in data.graphs)
        {
            foreach (GraphNode n in g.nodes)
            {
                if (!n.walkable || n.area != 0)
                {
                    continue;
                }
                n.area = ++area;
                stack.Push(n);
                while (stack.Count > 0)
                {
                    foreach (GraphNode c in stack.Pop().connections)
                    {
                        if (c.walkable && c.area == 0)
                        {
                            c.area = area;
                            stack.Push(c);
                        }
                    }
                }
            }
        }
    }

    internal GraphNode GetNearest(Vector3 position, int graphMask)
    {
        GraphNode best = null;
        float bestSqr = maxNearestNodeDistance * maxNearestNodeDistance;
        for (int i = 0; i < data.graphs.Length; i++)
        {
            if (((graphMask >> i) & 1) == 0)
            {
                continue;
            }
            foreach (GraphNode n in data.graphs[i].nodes)
            {
                float d = (n.graph.ClosestOnNode(n, position) - position).sqrMagnitude;
                if (n.walkable && d < bestSqr)
                {
                    best = n;
                    bestSqr = d;
                }
            }
        }
        return best;
    }
}
