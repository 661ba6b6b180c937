/*
 * Calculate cleans and orients the input, builds a Solver with a unit direction, inward normal and
 * offset for each edge, and links one Vertex per corner into a ring. It then alternates Repair and
 * Step until neither has work. Step advances all active corners to the earliest edge collapse or
 * split, and each event ends corners with arcs and links in new ones. Arcs record node pairs with
 * the two input edges they separate, so TraceFace can walk each edge's face and Triangulate can
 * ear-clip it. Node indices below the corner count are input corners; later indices are skeleton
 * nodes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Straight skeleton of a simple polygon in the x–z plane, found by shrinking the outline: every
/// edge moves inward at unit speed, and the corners trace the skeleton arcs until the outline
/// has collapsed. Calculate returns [0] a flat triangle list (three corners a face, counter-
/// clockwise seen with x right and z up) covering the polygon, split along the skeleton, and
/// [1] the interior skeleton nodes. A node has the same Vector2 value in both arrays.
/// </summary>
public static class StraightSkeleton
{
    /// <summary>
    /// Distance under which Repair treats two neighbouring corners as one point.
    /// </summary>
    private const double Epsilon = 1e-7;

    /// <summary>
    /// One corner of the shrinking outline. X, Y is its position at the solver's current Time and
    /// VX, VY its velocity. Node is the node it started from, Left and Right are the input edges
    /// before and after it, and Lav is its loop number during one Step. Next leads
    /// counter-clockwise.
    /// </summary>
    private class Vertex
    {
        public double X, Y, VX, VY;
        public int Node, Left, Right, Lav;
        public bool Spike, Active = true;
        public Vertex Prev, Next;
    }

    /// <summary>
    /// State of one run: node coordinates, arcs, every Vertex ever made (ended ones included),
    /// per-edge geometry and the elapsed offset Time. DX, DY hold the unit direction, NX, NY the
    /// left normal, which points inward on a counter-clockwise outline, and C the edge line's
    /// offset at Time 0.
    /// </summary>
    private class Solver
    {
        public List<double> NodeX = new List<double>(), NodeY = new List<double>();
        public List<int[]> Arcs = new List<int[]>();
        public List<Vertex> Vertices = new List<Vertex>();
        public double[] DX, DY, NX, NY, C;
        public int Corners;
        public double Time;

        /// <summary>
        /// Reuses a node within 1e-6 on both axes, so corners meeting at one point share a node.
        /// The search starts at Corners, so input corners are never reused as skeleton nodes.
        /// </summary>
        public int NewNode(double x, double y)
        {
            for (int i = Corners; i < NodeX.Count; i++)
            {
                if (Math.Abs(NodeX[i] - x) < 1e-6 && Math.Abs(NodeY[i] - y) < 1e-6)
                    return i;
            }
            NodeX.Add(x);
            NodeY.Add(y);
            return NodeX.Count - 1;
        }

        /// <summary>
        /// Each arc is {from, to, face, face}. A zero-length arc is dropped.
        /// </summary>
        public void Arc(int a, int b, int faceA, int faceB)
        {
            if (a != b)
                Arcs.Add(new int[] { a, b, faceA, faceB });
        }

        public Vertex Add(double x, double y, int node, int left, int right)
        {
            Vertex v = new Vertex { X = x, Y = y, Node = node, Left = left, Right = right };
            // The corner moves so that both of its edges keep moving inward at unit speed.
            double det = NX[left] * NY[right] - NY[left] * NX[right];
            if (Math.Abs(det) < 1e-9)
            {
                // Parallel edges: the corner moves along the left normal. Opposite normals mean
                // the edges fold back onto each other, so the corner is marked as a spike for
                // Repair.
                v.Spike = NX[left] * NX[right] + NY[left] * NY[right] < 0;
                v.VX = NX[left];
                v.VY = NY[left];
            }
            else
            {
                // Cramer's rule for N_left·v = 1 and N_right·v = 1. Example: a square's corner
                // between normals (0, 1) and (-1, 0) has det 1 and gives v = (-1, 1).
                v.VX = (NY[right] - NY[left]) / det;
                v.VY = (NX[left] - NX[right]) / det;
            }
            Vertices.Add(v);
            return v;
        }

        /// <summary>
        /// Fixes the corner's current position as a node, records the arc traced from its start
        /// node between the faces of its two edges, and retires it.
        /// </summary>
        public int End(Vertex v)
        {
            int node = NewNode(v.X, v.Y);
            Arc(v.Node, node, v.Left, v.Right);
            v.Active = false;
            return node;
        }

        /// <summary>
        /// Edge a→b shrinks to nothing at (x, y); one corner takes the place of both.
        /// </summary>
        public void Merge(Vertex a, Vertex b, double x, double y)
        {
            a.X = b.X = x;
            a.Y = b.Y = y;
            int node = End(a);
            End(b);
            // The new corner joins the outer edges of the two merged corners, so edge a.Right, now
            // of zero length, leaves the outline.
            Vertex c = Add(x, y, node, a.Left, b.Right);
            Link(a.Prev, c);
            Link(c, b.Next);
        }

        /// <summary>
        /// Reflex corner v has reached edge a→b. It ends, and two corners at the hit point replace
        /// it: one joins v's left edge to the split edge, the other joins the split edge to v's
        /// right edge.
        /// </summary>
        public void Split(Vertex v, Vertex a)
        {
            Vertex b = a.Next;
            int node = End(v);
            Vertex v1 = Add(v.X, v.Y, node, v.Left, a.Right);
            Vertex v2 = Add(v.X, v.Y, node, a.Right, v.Right);
            Vertex prev = v.Prev, next = v.Next;
            // The relinking cuts the ring into two loops, v1→b→…→prev and v2→next→…→a, one on each
            // side of the hit.
            Link(prev, v1);
            Link(v1, b);
            Link(a, v2);
            Link(v2, next);
        }

        private static void Link(Vertex a, Vertex b)
        {
            a.Next = b;
            b.Prev = a;
        }

        /// <summary>
        /// Repairs the outline before the next event: two-corner loops close into one arc,
        /// zero-length edges merge, and a corner between edges facing each other retracts at once
        /// to its nearer neighbour. Returns false when nothing needed repair.
        /// </summary>
        public bool Repair()
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vertex v = Vertices[i];
                if (!v.Active)
                    continue;

                // A corner linked to itself is the last of its loop; ending it records its final
                // arc.
                if (v.Next == v)
                {
                    End(v);
                    return true;
                }
                if (v.Next.Next == v)
                {
                    Vertex w = v.Next;
                    int a = End(v), b = End(w);
                    // The last two corners of a loop both end, and the arc between their nodes
                    // separates the same two faces.
                    Arc(a, b, v.Right, v.Left);
                    return true;
                }
                if (Math.Abs(v.X - v.Next.X) < Epsilon && Math.Abs(v.Y - v.Next.Y) < Epsilon)
                {
                    Merge(v, v.Next, v.X, v.Y);
                    return true;
                }
                if (v.Spike)
                {
                    Vertex p = v.Prev, q = v.Next;
                    if (Distance(v, p) <= Distance(v, q))
                        Merge(p, v, p.X, p.Y);
                    else
                        Merge(v, q, q.X, q.Y);
                    return true;
                }
            }
            return false;
        }

        private static double Distance(Vertex a, Vertex b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        /// <summary>
        /// Finds and runs the earliest event. Returns false once the outline is gone.
        /// </summary>
        public bool Step()
        {
            // Ended corners stay in Vertices, so each step filters for the active ones.
            List<Vertex> active = Vertices.FindAll(v => v.Active);
            if (active.Count == 0)
                return false;

            // Numbers each separate loop, so a split is only tested against edges of the corner's
            // own loop.
            int lav = 0;
            foreach (Vertex v in active)
                v.Lav = -1;
            foreach (Vertex v in active)
            {
                if (v.Lav >= 0)
                    continue;
                Vertex w = v;
                do
                {
                    w.Lav = lav;
                    w = w.Next;
                }
                while (w != v);
                lav++;
            }

            double best = double.MaxValue;
            Vertex edgeA = null, splitV = null, splitA = null;

            foreach (Vertex a in active)
            {
                Vertex b = a.Next;
                int f = a.Right;
                // length is the edge's current length along its direction, and rate is how fast
                // the ends approach. A negative rate means the edge shrinks to zero after -length
                // / rate; for example, length 2 and rate -4 give dt 0.5.
                double length = (b.X - a.X) * DX[f] + (b.Y - a.Y) * DY[f];
                double rate = (b.VX - a.VX) * DX[f] + (b.VY - a.VY) * DY[f];
                if (rate < -1e-12)
                {
                    double dt = Math.Max(0.0, -length / rate);
                    if (dt < best - 1e-9)
                    {
                        best = dt;
                        edgeA = a;
                    }
                }
            }

            foreach (Vertex v in active)
            {
                // Only reflex corners (a right turn on a counter-clockwise outline) can split an
                // edge.
                if (DX[v.Left] * DY[v.Right] - DY[v.Left] * DX[v.Right] > -1e-9)
                    continue;

                foreach (Vertex a in active)
                {
                    if (a.Lav != v.Lav || a == v || a.Next == v)
                        continue;

                    int f = a.Right;
                    // distance is how far v lies inside edge f's moved line. closing is the rate
                    // at which that gap shrinks, since the line moves inward at 1. Example:
                    // distance 3 and v's normal speed -1 give closing 2 and dt 1.5.
                    double distance = NX[f] * v.X + NY[f] * v.Y - (C[f] + Time);
                    double closing = 1.0 - (NX[f] * v.VX + NY[f] * v.VY);
                    if (closing < 1e-9 || distance < -1e-7)
                        continue;

                    double dt = Math.Max(0.0, distance) / closing;
                    if (dt >= best - 1e-9)
                        continue;

                    double x = v.X + dt * v.VX, y = v.Y + dt * v.VY;
                    Vertex b = a.Next;
                    // The hit counts only if it falls between the edge's two moved end corners,
                    // measured along the edge within a small tolerance.
                    double start = (x - (a.X + dt * a.VX)) * DX[f] + (y - (a.Y + dt * a.VY)) * DY[f];
                    double end = ((b.X + dt * b.VX) - x) * DX[f] + ((b.Y + dt * b.VY) - y) * DY[f];
                    if (start < -1e-6 || end < -1e-6)
                        continue;

                    // A split earlier than every collapse clears edgeA, so only one event runs.
                    best = dt;
                    edgeA = null;
                    splitV = v;
                    splitA = a;
                }
            }

            if (edgeA == null && splitV == null)
            {
                // Should not happen for a simple polygon: close what is left onto its centre.
                foreach (Vertex v in active)
                {
                    if (!v.Active)
                        continue;
                    double cx = 0, cy = 0;
                    int count = 0;
                    Vertex w = v;
                    do { cx += w.X; cy += w.Y; count++; w = w.Next; } while (w != v);
                    // Each leftover loop's corners end at the average of their positions, each
                    // with an arc to that centre.
                    int centre = NewNode(cx / count, cy / count);
                    w = v;
                    do { int node = End(w); Arc(node, centre, w.Left, w.Right); w = w.Next; } while (w != v);
                }
                return false;
            }

            // All active corners advance by the same time, so every edge stays exactly Time inward
            // from its input line.
            foreach (Vertex v in active)
            {
                v.X += best * v.VX;
                v.Y += best * v.VY;
            }
            Time += best;

            if (edgeA != null)
            {
                Vertex b = edgeA.Next;
                // The collapsed edge merges at the midpoint of its two corners, which absorbs
                // small numerical gaps between them.
                Merge(edgeA, b, (edgeA.X + b.X) * 0.5, (edgeA.Y + b.Y) * 0.5);
            }
            else
            {
                Split(splitV, splitA);
            }
            return true;
        }
    }

    public static Vector2[][] Calculate(Vector2[] polygon)
    {
        List<Vector2> points = new List<Vector2>(polygon);

        // Drop repeated points and corners that do not turn, so every corner is a real corner.
        bool removed = true;
        // Removes one bad point per pass and rescans, because each removal changes the neighbours
        // of the points beside it.
        while (removed && points.Count >= 3)
        {
            removed = false;
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 a = points[(i + points.Count - 1) % points.Count], b = points[i], c = points[(i + 1) % points.Count];
                double cross = ((double)b.x - a.x) * ((double)c.y - b.y) - ((double)b.y - a.y) * ((double)c.x - b.x);
                if ((b - a).sqrMagnitude < 1e-12f || Math.Abs(cross) < 1e-9)
                {
                    points.RemoveAt(i);
                    removed = true;
                    break;
                }
            }
        }

        if (points.Count < 3)
            return new Vector2[][] { new Vector2[0], new Vector2[0] };

        // The shoelace sum gives twice the signed area. A negative sum means clockwise, so the
        // points are reversed to make the left normals point inward.
        double area = 0;
        for (int i = 0; i < points.Count; i++)
        {
            Vector2 a = points[i], b = points[(i + 1) % points.Count];
            area += (double)a.x * b.y - (double)b.x * a.y;
        }
        if (area < 0)
            points.Reverse();

        int n = points.Count;
        Solver s = new Solver { Corners = n, DX = new double[n], DY = new double[n], NX = new double[n], NY = new double[n], C = new double[n] };
        for (int i = 0; i < n; i++)
        {
            Vector2 a = points[i], b = points[(i + 1) % n];
            double dx = (double)b.x - a.x, dy = (double)b.y - a.y, length = Math.Sqrt(dx * dx + dy * dy);
            s.DX[i] = dx / length;
            s.DY[i] = dy / length;
            s.NX[i] = -s.DY[i];
            s.NY[i] = s.DX[i];
            // Edge i's line is every p with N·p = C; after time t the moved line is N·p = C + t,
            // as used in Step.
            s.C[i] = s.NX[i] * a.x + s.NY[i] * a.y;
            s.NodeX.Add(a.x);
            s.NodeY.Add(a.y);
        }

        Vertex first = null, last = null;
        for (int i = 0; i < n; i++)
        {
            // Corner i lies between edge i - 1 on its left and edge i on its right, and starts at
            // input node i.
            Vertex v = s.Add(points[i].x, points[i].y, i, (i + n - 1) % n, i);
            if (first == null)
                first = v;
            else
            {
                last.Next = v;
                v.Prev = last;
            }
            last = v;
        }
        last.Next = first;
        first.Prev = last;

        // This bound stops degenerate input from looping forever. Normally the loop ends when
        // Repair finds nothing and Step reports the outline gone.
        for (int guard = 0; guard < 20 * n * n + 100; guard++)
        {
            if (!s.Repair() && !s.Step())
                break;
        }

        Vector2[] nodes = new Vector2[s.NodeX.Count];
        for (int i = 0; i < nodes.Length; i++)
            nodes[i] = i < n ? points[i] : new Vector2((float)s.NodeX[i], (float)s.NodeY[i]);

        List<Vector2> triangles = new List<Vector2>();
        for (int f = 0; f < n; f++)
        {
            // A face that cannot be closed gives null and adds no triangles.
            List<int> face = TraceFace(s, nodes, f, n);
            if (face != null)
                Triangulate(face, nodes, triangles);
        }

        List<Vector2> inner = new List<Vector2>();
        foreach (int[] arc in s.Arcs)
        {
            for (int k = 0; k < 2; k++)
            {
                // Only skeleton nodes (index n and up) are returned, each once, taken from the
                // same nodes array the triangles use.
                if (arc[k] >= n && !inner.Contains(nodes[arc[k]]))
                    inner.Add(nodes[arc[k]]);
            }
        }

        return new Vector2[][] { triangles.ToArray(), inner.ToArray() };
    }

    /// <summary>
    /// Walks the face of edge f from the edge's end back to its start along the skeleton arcs,
    /// keeping the face on the left: at each node the arc nearest clockwise from the way back is
    /// taken.
    /// </summary>
    private static List<int> TraceFace(Solver s, Vector2[] nodes, int f, int n)
    {
        // Only arcs bordering face f are candidates. Each arc is walked at most once, which limits
        // the walk to one step per arc.
        List<int[]> arcs = s.Arcs.FindAll(a => a[2] == f || a[3] == f);
        bool[] used = new bool[arcs.Count];
        List<int> face = new List<int> { f };
        int previous = f, current = (f + 1) % n;

        for (int steps = 0; steps <= arcs.Count; steps++)
        {
            if (current == f)
                return face;
            face.Add(current);

            Vector2 back = nodes[previous] - nodes[current];
            float backAngle = Mathf.Atan2(back.y, back.x);
            int chosen = -1;
            float bestTurn = float.MaxValue;
            for (int i = 0; i < arcs.Count; i++)
            {
                if (used[i] || (arcs[i][0] != current && arcs[i][1] != current))
                    continue;
                int other = arcs[i][0] == current ? arcs[i][1] : arcs[i][0];
                Vector2 way = nodes[other] - nodes[current];
                // Example: arriving from the west, back points at π. An arc going north gives turn
                // π/2 and one going south gives 3π/2, so north, the left turn, wins. A zero turn,
                // which is the way back, becomes 2π.
                float turn = Mathf.Repeat(backAngle - Mathf.Atan2(way.y, way.x), 2f * Mathf.PI);
                if (turn < 1e-6f)
                    turn += 2f * Mathf.PI;
                if (turn < bestTurn)
                {
                    bestTurn = turn;
                    chosen = i;
                }
            }
            if (chosen < 0)
                return null;

            used[chosen] = true;
            previous = current;
            current = arcs[chosen][0] == current ? arcs[chosen][1] : arcs[chosen][0];
        }
        return null;
    }

    /// <summary>
    /// Ear clipping of one counter-clockwise face.
    /// </summary>
    private static void Triangulate(List<int> face, Vector2[] nodes, List<Vector2> triangles)
    {
        List<int> ring = new List<int>(face);
        while (ring.Count > 3)
        {
            int count = ring.Count, clip = -1;
            bool ear = false;
            for (int i = 0; i < count && !ear; i++)
            {
                Vector2 a = nodes[ring[(i + count - 1) % count]], b = nodes[ring[i]], c = nodes[ring[(i + 1) % count]];
                float cross = Cross(a, b, c);
                // A corner that does not turn left cannot be an ear. The first collinear corner is
                // remembered, so a ring with no ear still loses a point.
                if (cross <= 1e-7f)
                {
                    if (clip < 0 && Mathf.Abs(cross) <= 1e-7f)
                        clip = i;
                    continue;
                }
                ear = true;
                for (int j = 0; j < count && ear; j++)
                {
                    Vector2 p = nodes[ring[j]];
                    // Any other ring point inside or on triangle a, b, c, within a small
                    // tolerance, rules out this ear.
                    if (p != a && p != b && p != c && Cross(a, b, p) >= -1e-5f && Cross(b, c, p) >= -1e-5f && Cross(c, a, p) >= -1e-5f)
                        ear = false;
                }
                if (ear)
                {
                    triangles.Add(a);
                    triangles.Add(b);
                    triangles.Add(c);
                    clip = i;
                }
            }
            // Removes the ear's tip, else a collinear corner, else the first corner, so the ring
            // shrinks on every pass.
            ring.RemoveAt(clip < 0 ? 0 : clip);
        }

        // The last three points add a triangle only if they turn left.
        if (ring.Count == 3 && Cross(nodes[ring[0]], nodes[ring[1]], nodes[ring[2]]) > 1e-7f)
        {
            triangles.Add(nodes[ring[0]]);
            triangles.Add(nodes[ring[1]]);
            triangles.Add(nodes[ring[2]]);
        }
    }

    /// <summary>
    /// Positive when a, b, c turn counter-clockwise.
    /// </summary>
    private static float Cross(Vector2 a, Vector2 b, Vector2 c)
    {
        return (b.x - a.x) * (c.y - b.y) - (b.y - a.y) * (c.x - b.x);
    }
}
