// Stand-in for A* Pathfinding Project (asset not on this machine): graphs scanned with physics casts (layered grid, tagged points), nodes and graph updates.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class GraphNode
    {
        internal NavGraph graph;
        internal Vector3 position;
        internal bool walkable;
        internal int area;
        internal readonly List<GraphNode> connections = new List<GraphNode>();
    }

    public abstract class NavGraph
    {
        internal readonly List<GraphNode> nodes = new List<GraphNode>();

        internal abstract void Scan();

        internal abstract void UpdateArea(Bounds bounds);

        internal virtual Vector3 ClosestOnNode(GraphNode node, Vector3 p)
        {
            return node.position;
        }

        protected GraphNode AddNode(Vector3 position, bool walkable)
        {
            GraphNode n = new GraphNode { graph = this, position = position, walkable = walkable };
            nodes.Add(n);
            return n;
        }

        protected static void Connect(GraphNode a, GraphNode b)
        {
            a.connections.Add(b);
            b.connections.Add(a);
        }
    }

    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        public LayerGridGraph layerGridGraph
        {
            get { return Array.Find(graphs, g => g is LayerGridGraph) as LayerGridGraph; }
        }

        public PointGraph pointGraph
        {
            get { return Array.Find(graphs, g => g is PointGraph) as PointGraph; }
        }

        public NavGraph AddGraph(Type type)
        {
            NavGraph g = (NavGraph)Activator.CreateInstance(type);
            Array.Resize(ref graphs, graphs.Length + 1);
            graphs[graphs.Length - 1] = g;
            return g;
        }
    }

    public class GraphUpdateObject
    {
        public Bounds bounds;

        public GraphUpdateObject(Bounds b)
        {
            bounds = b;
        }
    }

    public class GraphCollision
    {
        public float diameter = 1f;
        public float height = 2f;
        public float collisionOffset;
        public float fromHeight = 100f;
        public LayerMask mask;
        public LayerMask heightMask = -1;

        // The capsule of the asset, as a box: diameter is in nodes, height in world units.
        internal bool Check(Vector3 position, float nodeSize)
        {
            float r = diameter * nodeSize * 0.5f;
            Vector3 c = position + Vector3.up * (collisionOffset + height * 0.5f);
            return !Physics.CheckBox(c, new Vector3(r, height * 0.5f + r, r), Quaternion.identity, mask, QueryTriggerInteraction.Ignore);
        }
    }

    // Nodes lie on every surface the downward rays hit, with room for the character above; each
    // connects to the four neighbours it can step to.
    public class LayerGridGraph : NavGraph
    {
        public Vector3 center;
        public Vector2 unclampedSize = new Vector2(10f, 10f);
        public int Width;
        public int Depth;
        public float nodeSize = 1f;
        public float maxClimb = 0.4f;
        public float characterHeight = 0.4f;
        public float mergeSpanRange = 0.5f;
        public GraphCollision collision = new GraphCollision();
        private List<GraphNode>[,] cells = new List<GraphNode>[0, 0];
        private Vector3 origin;

        public void UpdateSizeFromWidthDepth()
        {
            unclampedSize = new Vector2(Width, Depth) * nodeSize;
        }

        internal override void Scan()
        {
            Width = Mathf.Max(1, (int)(unclampedSize.x / nodeSize + 0.01f));
            Depth = Mathf.Max(1, (int)(unclampedSize.y / nodeSize + 0.01f));
            cells = new List<GraphNode>[Width, Depth];
            origin = center - new Vector3(Width, 0f, Depth) * (nodeSize * 0.5f);
            for (int x = 0; x < Width; x++)
            {
                for (int z = 0; z < Depth; z++)
                {
                    ScanCell(x, z);
                }
            }
            ConnectAll();
        }

        internal override void UpdateArea(Bounds bounds)
        {
            float r = collision.diameter * nodeSize;
            Vector3 min = bounds.min - new Vector3(r, 0f, r) - origin;
            Vector3 max = bounds.max + new Vector3(r, 0f, r) - origin;
            for (int x = Mathf.Max(0, Mathf.FloorToInt(min.x / nodeSize)); x < cells.GetLength(0) && x <= Mathf.FloorToInt(max.x / nodeSize); x++)
            {
                for (int z = Mathf.Max(0, Mathf.FloorToInt(min.z / nodeSize)); z < cells.GetLength(1) && z <= Mathf.FloorToInt(max.z / nodeSize); z++)
                {
                    nodes.RemoveAll(cells[x, z].Contains);
                    ScanCell(x, z);
                }
            }
            ConnectAll();
        }

        internal override Vector3 ClosestOnNode(GraphNode node, Vector3 p)
        {
            float h = nodeSize * 0.5f;
            Vector3 n = node.position;
            return new Vector3(Mathf.Clamp(p.x, n.x - h, n.x + h), n.y, Mathf.Clamp(p.z, n.z - h, n.z + h));
        }

        private void ScanCell(int x, int z)
        {
            Vector3 p = origin + new Vector3((x + 0.5f) * nodeSize, 0f, (z + 0.5f) * nodeSize);
            RaycastHit[] hits = Physics.RaycastAll(p + Vector3.up * collision.fromHeight, Vector3.down, collision.fromHeight + 0.005f, collision.heightMask, QueryTriggerInteraction.Ignore);
            Array.Sort(hits, (a, b) => b.point.y.CompareTo(a.point.y));
            List<GraphNode> cell = cells[x, z] = new List<GraphNode>();
            float above = float.PositiveInfinity;
            foreach (RaycastHit hit in hits)
            {
                // A hit is kept only when it lies at least max(characterHeight, mergeSpanRange)
                // below the previous hit, and the gap is measured even from a dropped hit. With
                // the defaults, hits at y 10, 9.8 and 5 give nodes at 10 and 5: 9.8 is only 0.2
                // below 10, and 5 is 4.8 below 9.8. Where a gap is at least mergeSpanRange but
                // under characterHeight, the asset keeps the surface as an unwalkable node, but
                // this stub leaves it out.
                if (above - hit.point.y >= Mathf.Max(characterHeight, mergeSpanRange))
                {
                    cell.Add(AddNode(hit.point, collision.Check(hit.point, nodeSize)));
                }
                above = hit.point.y;
            }
        }

        private void ConnectAll()
        {
            foreach (GraphNode n in nodes)
            {
                n.connections.Clear();
            }
            int w = cells.GetLength(0);
            int d = cells.GetLength(1);
            for (int x = 0; x < w; x++)
            {
                for (int z = 0; z < d; z++)
                {
                    foreach (GraphNode n in cells[x, z])
                    {
                        if (x + 1 < w)
                        {
                            Link(n, cells[x + 1, z]);
                        }
                        if (z + 1 < d)
                        {
                            Link(n, cells[x, z + 1]);
                        }
                    }
                }
            }
        }

        private void Link(GraphNode n, List<GraphNode> cell)
        {
            GraphNode best = null;
            foreach (GraphNode c in cell)
            {
                float dy = Mathf.Abs(c.position.y - n.position.y);
                if (dy <= maxClimb && (best == null || dy < Mathf.Abs(best.position.y - n.position.y)))
                {
                    best = c;
                }
            }
            if (best != null && best.walkable && n.walkable)
            {
                Connect(n, best);
            }
        }
    }

    // One node per active object carrying searchTag; pairs within maxDistance connect where no
    // collider on mask lies between them.
    public class PointGraph : NavGraph
    {
        public string searchTag;
        public float maxDistance;
        public bool raycast = true;
        public LayerMask mask;

        internal override void Scan()
        {
            foreach (GameObject go in GameObject.FindGameObjectsWithTag(searchTag))
            {
                AddNode(go.transform.position, true);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                for (int j = i + 1; j < nodes.Count; j++)
                {
                    if (CanConnect(nodes[i].position, nodes[j].position))
                    {
                        Connect(nodes[i], nodes[j]);
                    }
                }
            }
        }

        // Rechecks every link that may cross the bounds, as the asset does.
        internal override void UpdateArea(Bounds bounds)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                for (int j = i + 1; j < nodes.Count; j++)
                {
                    GraphNode a = nodes[i];
                    GraphNode b = nodes[j];
                    Bounds segment = new Bounds(a.position, Vector3.zero);
                    segment.Encapsulate(b.position);
                    if (segment.Intersects(bounds))
                    {
                        a.connections.Remove(b);
                        b.connections.Remove(a);
                        if (CanConnect(a.position, b.position))
                        {
                            Connect(a, b);
                        }
                    }
                }
            }
        }

        private bool CanConnect(Vector3 a, Vector3 b)
        {
            if (maxDistance > 0f && Vector3.Distance(a, b) > maxDistance)
            {
                return false;
            }
            return !raycast || (!Physics.Linecast(a, b, mask, QueryTriggerInteraction.Ignore) && !Physics.Linecast(b, a, mask, QueryTriggerInteraction.Ignore));
        }
    }
}
