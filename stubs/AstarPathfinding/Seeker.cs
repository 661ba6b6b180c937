// Stand-in for A* Pathfinding Project (asset not on this machine): Seeker, a unit's path requests; the callback comes in a later frame.
using Pathfinding;
using UnityEngine;

public class Seeker : MonoBehaviour
{
    private Path pending;

    public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback, int graphMask = -1)
    {
        return StartPath(new ABPath { startPoint = start, endPoint = end }, callback, graphMask);
    }

    public Path StartPath(Path p, OnPathDelegate callback, int graphMask = -1)
    {
        // A newer request cancels the pending one; its callback is never called.
        AstarPath.queue.Remove(pending);
        p.callback = callback;
        p.graphMask = graphMask;
        p.seeker = this;
        pending = p;
        AstarPath.queue.Add(p);
        return p;
    }

    public bool IsDone()
    {
        return pending == null;
    }

    internal void OnComplete(Path p)
    {
        if (this == null || p != pending)
        {
            return;
        }
        pending = null;
        if (p.callback != null)
        {
            p.callback(p);
        }
    }

    private void OnDestroy()
    {
        AstarPath.queue.Remove(pending);
    }
}
