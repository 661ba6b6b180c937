/*
 * Walks around each connected group of filled blocks in a set of rows and returns, for each group,
 * the block vertices collected along that walk. GetOutsidePoints scans the blocks and uses Fill to
 * mark each group, empty or filled, as visited so that it is handled once. For a filled group it
 * starts TraverseEdges at the first block it meets. TraverseEdges steps from block to filled
 * neighbour and, at each step, asks GetPoints which of the block's four vertices to keep and in
 * what order; IsOutsidePoint tests each candidate against the active-vertex flags of the block and
 * its neighbours. Kept vertices gather in a shared static list through AddPoints until the walk
 * returns to its start block. Two debug helpers place Unity primitives at given points.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivenex.City.Design;

namespace Brivenex.City.Construction
{
    /// <summary>
    /// All state is static and shared. Rows and Points are filled during GetOutsidePoints and
    /// emptied before it returns, so only one call may be in progress at a time, on any thread, and
    /// no call may start from inside another.
    /// </summary>
    public class PointUtility
    {
        /// <summary>
        /// Refers to the rows passed to GetOutsidePoints only while that call runs. It is set at
        /// the start of the call and reset to null before the call returns.
        /// </summary>
        private static Row[] Rows;
        /// <summary>
        /// Accumulates the vertices of the group currently being walked. AddPoints appends to it;
        /// once a walk ends, GetOutsidePoints copies it out in reverse order and clears it, so it
        /// is empty between groups and between calls.
        /// </summary>
        private static List<Point> Points = new List<Point>();

        /// <summary>
        /// Returns one Points entry for each filled group whose walk kept at least one vertex, in
        /// the order the groups' start blocks are met. Visited flags are set here and never
        /// cleared, so the blocks must arrive unvisited: if every block is already visited, or rows
        /// is empty, the result is an empty array.
        /// </summary>
        public static Points[] GetOutsidePoints(Row[] rows)
        {
            // Holds the finished outlines, one per traced group, in the order their start blocks
            // appear in the scan.
            List<Points> Result = new List<Points>();

            Rows = rows;
            // Rows run from the last index down to zero and blocks within a row from first to
            // last. The start block of a group is therefore its block with the lowest index in the
            // highest-indexed row the group occupies.
            for (int j = rows.Length - 1; j >= 0; j--)
            {
                for (int i = 0; i < rows[j].Blocks.Count; i++)
                {
                    Block Block = Rows[j].Blocks[i];
                    // A block already reached by an earlier Fill belongs to a group handled
                    // before, so it starts nothing.
                    if (!Block.Visited)
                    {
                        // Marks the whole group joined through Neighbour_1, 3, 5 and 7 (and, for a
                        // filled group, also through the corner neighbours) as visited,
                        // so no other block of the group, empty or filled, starts a second trace.
                        // Empty groups are filled only for this marking.
                        if (Block.IsEmpty)
                            Fill(Block, true);
                        else
                            Fill(Block, false);

                        // Only a filled group is walked. Its first block becomes both the place
                        // the walk begins and the block it must come back to in order to stop.
                        if (!Block.IsEmpty)
                        {
                            // Passing 3 as the arrival direction makes the first neighbour tried
                            // index 0 (3 + 5 = 8, wrapped to 0), then 1 to 6; index 7 is never
                            // tried on this first step. It also makes GetPoints begin the start
                            // block's vertex run at vertex 0, or at vertex 3 when Value is 4 and
                            // the walk leaves through 2 or 3.
                            TraverseEdges(3, Block, Block);
                            // A start block with no filled neighbour among indices 0 to 6 makes
                            // TraverseEdges return without adding anything, so a lone filled block
                            // yields no entry. A walk whose vertices all fail IsOutsidePoint
                            // yields none either.
                            if (Points.Count > 0)
                            {
                                // The stored order is the reverse of the collecting order, so the
                                // first vertex kept at the start block ends up last.
                                Points.Reverse();
                                // ToArray copies the list into a new array, so clearing the list
                                // on the next line leaves the stored Points untouched.
                                Result.Add(new Points(Points.ToArray()));
                                Points.Clear();
                            }
                        }
                    }
                }
            }
            // Each group's points were already cleared after they were stored. This line leaves
            // the shared list empty for the next call in every case.
            Points.Clear();

            // Once this is cleared, the caller's rows are no longer reachable through this class
            // after the call.
            Rows = null;
            return Result.ToArray();
        }

        /// <summary>
        /// Recursive flood fill over Neighbour_1, 3, 5 and 7, and for filled blocks also over
        /// Neighbour_0, 2, 4 and 6, matching the steps the trace takes. It marks block and every
        /// reachable block of the same kind as visited: empty blocks when outside is true, filled
        /// ones when it is false. Null is ignored. A neighbour already visited is not entered
        /// again, which stops the recursion. Depth can reach the size of the group.
        /// </summary>
        private static void Fill(Block block, bool outside)
        {
            if (block == null)
                return;

            // Marking the block before recursing is what stops two neighbours from entering each
            // other without end.
            block.Visited = true;

            Block Temp;
            // When the block's kind does not match the mode, it is only marked and nothing spreads
            // from it. GetOutsidePoints always passes a block whose kind matches the mode.
            if (outside)
            {
                // In empty mode only Neighbour_1, 3, 5 and 7 are followed, so empty blocks that
                // touch only at a corner fall into separate groups and each is marked by its own
                // Fill.
                if (block.IsEmpty)
                {
                    // Every neighbour is checked for null, for being unvisited and for being of
                    // the same kind before the call, so a recursive call never starts on a block
                    // of the other kind.
                    Temp = block.Neighbour_5;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == true)
                        Fill(Temp, outside);
                    Temp = block.Neighbour_3;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == true)
                        Fill(Temp, outside);
                    Temp = block.Neighbour_1;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == true)
                        Fill(Temp, outside);
                    Temp = block.Neighbour_7;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == true)
                        Fill(Temp, outside);
                }
            }
            else
            {
                // In filled mode the four side links are tried first, in the order 5, 3, 1, 7, and
                // then the four corner links 0, 2, 4, 6. A block reachable both ways is entered
                // through whichever link comes first.
                if (block.IsEmpty == false)
                {
                    Temp = block.Neighbour_5;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == false)
                        Fill(Temp, outside);
                    Temp = block.Neighbour_3;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == false)
                        Fill(Temp, outside);
                    Temp = block.Neighbour_1;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == false)
                        Fill(Temp, outside);
                    Temp = block.Neighbour_7;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == false)
                        Fill(Temp, outside);
                    // Following the corner neighbours joins filled blocks that touch only
                    // diagonally into one group. TraverseEdges can also step through indices 0, 2,
                    // 4 and 6, so a single walk can cover blocks that are linked only this way.
                    Temp = block.Neighbour_0;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == false)
                        Fill(Temp, outside);
                    Temp = block.Neighbour_2;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == false)
                        Fill(Temp, outside);
                    Temp = block.Neighbour_4;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == false)
                        Fill(Temp, outside);
                    Temp = block.Neighbour_6;
                    if (Temp != null && Temp.Visited == false && Temp.IsEmpty == false)
                        Fill(Temp, outside);
                }
            }
        }

        /// <summary>
        /// Walks the group one block per recursive call and adds the vertices GetPoints picks for
        /// each block it leaves. direction is the index by which block was entered (3 at the
        /// start), and initial is the start block. Depth grows with the number of steps. The walk
        /// ends on reaching initial again with more than one point collected, or at a block with no
        /// filled neighbour among the seven indices tried.
        /// </summary>
        private static void TraverseEdges(int direction, Block block, Block initial)
        {
            // On the first call Points is empty, so the start block does not end the walk at once.
            // A return to the start with at most one point collected also lets the walk go on. The
            // check runs on entry, before anything is added, so the closing arrival adds nothing
            // for the start block.
            if (Points.Count > 1 && block == initial)
                return;

            Block Temp = null;
            // The scan begins five indices past direction and covers seven indices, wrapping past
            // 7. It tries direction + 5, + 6, + 7, direction itself, + 1, + 2 and + 3, all mod 8,
            // and never direction + 4. Example: direction 2 tries 7, 0, 1, 2, 3, 4, 5 and skips 6.
            int j = direction + 5;
            for (int i = 0; i < 7; i++)
            {
                // A single subtraction is enough: for direction 0 to 7, j starts at 12 or less,
                // and it is wrapped again at the top of every pass before use.
                if (j > 7)
                    j -= 8;

                // The first index in scan order whose neighbour exists and is filled wins. Missing
                // or empty neighbours fall through to the next index, so the preferred turn
                // depends only on the arrival direction.
                switch (j)
                {
                    case 0:
                        Temp = block.Neighbour_0;
                        if (Temp != null && Temp.IsEmpty == false)
                        {
                            // Adds the block being left before stepping, with its vertex run
                            // chosen by the entry direction and the exit index. This is how the
                            // last block before the start gets its vertices in.
                            AddPoints(GetPoints(direction, block, 0));
                            TraverseEdges(0, Temp, initial);
                            // Returning straight after the recursive call means each visit makes
                            // exactly one step. All later work happens deeper in the recursion,
                            // and the whole stack unwinds at once when the walk ends.
                            return;
                        }
                        break;
                    case 1:
                        Temp = block.Neighbour_1;
                        if (Temp != null && Temp.IsEmpty == false)
                        {
                            AddPoints(GetPoints(direction, block, 1));
                            TraverseEdges(1, Temp, initial);
                            return;
                        }
                        break;
                    case 2:
                        Temp = block.Neighbour_2;
                        if (Temp != null && Temp.IsEmpty == false)
                        {
                            AddPoints(GetPoints(direction, block, 2));
                            TraverseEdges(2, Temp, initial);
                            return;
                        }
                        break;
                    case 3:
                        Temp = block.Neighbour_3;
                        if (Temp != null && Temp.IsEmpty == false)
                        {
                            AddPoints(GetPoints(direction, block, 3));
                            TraverseEdges(3, Temp, initial);
                            return;
                        }
                        break;
                    case 4:
                        Temp = block.Neighbour_4;
                        if (Temp != null && Temp.IsEmpty == false)
                        {
                            AddPoints(GetPoints(direction, block, 4));
                            TraverseEdges(4, Temp, initial);
                            return;
                        }
                        break;
                    case 5:
                        Temp = block.Neighbour_5;
                        if (Temp != null && Temp.IsEmpty == false)
                        {
                            AddPoints(GetPoints(direction, block, 5));
                            // Temp already holds Neighbour_5 here, so this passes the same block
                            // that the other cases pass through Temp.
                            TraverseEdges(5, block.Neighbour_5, initial);
                            return;
                        }
                        break;
                    case 6:
                        Temp = block.Neighbour_6;
                        if (Temp != null && Temp.IsEmpty == false)
                        {
                            AddPoints(GetPoints(direction, block, 6));
                            TraverseEdges(6, Temp, initial);
                            return;
                        }
                        break;
                    case 7:
                        Temp = block.Neighbour_7;
                        if (Temp != null && Temp.IsEmpty == false)
                        {
                            AddPoints(GetPoints(direction, block, 7));
                            TraverseEdges(7, Temp, initial);
                            return;
                        }
                        break;
                }

                // Incrementing after the switch, with the wrap done at the top of the next pass,
                // keeps j within 0 to 7 whenever it is read.
                j++;
            }
        }

        /// <summary>
        /// Returns, in order, the kept vertices of block for a step that entered through direction
        /// and leaves through travelDirection. Apart from vertices considered only for one Value,
        /// runs start at vertex 2 for direction 0 and 7, at 3 for 1 and 2, at 0 for 3 and 4, and at
        /// 1 for 5 and 6. They continue in the cycle 0, 1, 2, 3, and travelDirection sets the
        /// length. Value-only vertices sit at either end of a run. Any unmatched direction gives an
        /// empty array, as does a run where every vertex fails.
        /// </summary>
        private static Point[] GetPoints(int direction, Block block, int travelDirection)
        {
            List<Point> Result = new List<Point>();

            switch (direction)
            {
                case 0:
                    // Entered through 0: runs start at vertex 2. Leaving through 0 or 1 considers
                    // 2, 3 and 0; through 2, 3 or 4 all four; through 5 only vertex 2.
                    switch (travelDirection)
                    {
                        case 0:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 1:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        // Example: a block entered through 0 and left through 2, where
                        // IsOutsidePoint accepts only vertices 3 and 1, yields [3, 1] in that
                        // order.
                        case 2:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 3:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 4:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        // Leaving through 5 considers only vertex 2, while leaving through 4 above
                        // considers all four vertices.
                        case 5:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 6:
                            // Vertex 1 is considered ahead of 2 only when Value is 2, and vertex 0
                            // after 3 only when Value is 3. Leaving through 6 and 7 shares this
                            // run.
                            if (block.Value == 2 && IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (block.Value == 3 && IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 7:
                            if (block.Value == 2 && IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (block.Value == 3 && IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                    }
                    break;
                case 1:
                    // Entered through 1: runs start at vertex 3. Leaving through 0 or 1 puts
                    // vertex 2 first only for Value 3; through 2 or 3 considers 3, 0 and 1;
                    // through 4 or 5 all four; through 6 or 7 vertex 3 alone.
                    switch (travelDirection)
                    {
                        case 0:
                            if (block.Value == 3 && IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 1:
                            if (block.Value == 3 && IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 2:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 3:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 4:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 5:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 6:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                        case 7:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                    }
                    break;
                case 2:
                    // Entered through 2: like direction 1, except that leaving through 0 or 1 also
                    // appends vertex 1 for Value 4, and leaving through 6 considers all four
                    // vertices while leaving through 7 considers only vertex 3.
                    switch (travelDirection)
                    {
                        case 0:
                            if (block.Value == 3 && IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (block.Value == 4 && IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 1:
                            if (block.Value == 3 && IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (block.Value == 4 && IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 2:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 3:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 4:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 5:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 6:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 7:
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                    }
                    break;
                case 3:
                    // Entered through 3, the arrival direction given to the start block: runs
                    // start at vertex 0. Leaving through 0 or 1 considers vertex 0 alone, through
                    // 4 or 5 vertices 0 to 2, and through 6 or 7 all four.
                    switch (travelDirection)
                    {
                        case 0:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 1:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 2:
                            // Vertex 3 is considered ahead of 0 only when Value is 4; otherwise
                            // leaving through 2 or 3 considers vertices 0 and 1.
                            if (block.Value == 4 && IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 3:
                            if (block.Value == 4 && IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 4:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 5:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 6:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                        case 7:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                    }
                    break;
                case 4:
                    // Entered through 4: runs start at vertex 0. Leaving through 0 considers all
                    // four vertices but leaving through 1 only vertex 0. Through 2 or 3, vertex 3
                    // may lead for Value 4 and vertex 2 may trail for Value 5.
                    switch (travelDirection)
                    {
                        case 0:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                        case 1:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 2:
                            if (block.Value == 4 && IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (block.Value == 5 && IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 3:
                            if (block.Value == 4 && IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (block.Value == 5 && IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 4:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 5:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 6:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                        case 7:
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                    }
                    break;
                case 5:
                    // Entered through 5: runs start at vertex 1. Leaving through 0 or 1 considers
                    // all four; through 2 or 3 vertex 1 alone; through 4 or 5 vertices 1 and 2,
                    // with vertex 0 first only for Value 5; through 6 or 7 vertices 1 to 3.
                    switch (travelDirection)
                    {
                        case 0:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 1:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 2:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 3:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 4:
                            if (block.Value == 5 && IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 5:
                            if (block.Value == 5 && IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 6:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                        case 7:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                    }
                    break;
                case 6:
                    // Entered through 6: the same runs as direction 5, except that leaving through
                    // 4 or 5 also appends vertex 3 when Value is 2.
                    switch (travelDirection)
                    {
                        case 0:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 1:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 2:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 3:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 4:
                            if (block.Value == 5 && IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (block.Value == 2 && IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                        case 5:
                            if (block.Value == 5 && IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (block.Value == 2 && IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                        case 6:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                        case 7:
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                    }
                    break;
                case 7:
                    // Entered through 7: runs start at vertex 2. Leaving through 0 or 1 considers
                    // 2, 3 and 0; through 2 or 3 all four; through 4 or 5 vertex 2 alone; through
                    // 6 or 7 vertices 2 and 3, with vertex 1 first only for Value 2.
                    switch (travelDirection)
                    {
                        case 0:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 1:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            break;
                        case 2:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 3:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            if (IsOutsidePoint(block, 0))
                                Result.Add(new Point(0, block.Vertex_0));
                            if (IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            break;
                        case 4:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 5:
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            break;
                        case 6:
                            if (block.Value == 2 && IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                        case 7:
                            if (block.Value == 2 && IsOutsidePoint(block, 1))
                                Result.Add(new Point(1, block.Vertex_1));
                            if (IsOutsidePoint(block, 2))
                                Result.Add(new Point(2, block.Vertex_2));
                            if (IsOutsidePoint(block, 3))
                                Result.Add(new Point(3, block.Vertex_3));
                            break;
                    }
                    break;
            }

            // A fresh Point is built for every kept vertex on each call; AddPoints decides whether
            // one matching an earlier point enters the shared list.
            return Result.ToArray();
        }

        /// <summary>
        /// Decides whether vertex (0 to 3) of block is kept. The block's own ActiveVertex flag for
        /// that vertex must be set; the matching flags of three neighbours are then read, with a
        /// missing neighbour counting as unset, and compared against fixed patterns. A null block
        /// or a vertex outside 0 to 3 gives false.
        /// </summary>
        private static bool IsOutsidePoint(Block block, int vertex)
        {
            if (block == null)
                return false;

            // These hold, in order, the flags read from the first, second and third neighbour
            // named for the vertex; each stays false when that neighbour is null.
            bool TempBool1 = false;
            bool TempBool2 = false;
            bool TempBool3 = false;

            switch (vertex)
            {
                case 0:
                    if (block.ActiveVertex_0)
                    {
                        // For vertex 0 the flags read are Neighbour_7's vertex 1, Neighbour_1's
                        // vertex 3 and Neighbour_0's vertex 2.
                        Block Temp = block.Neighbour_7;
                        if (Temp != null)
                            TempBool1 = Temp.ActiveVertex_1;
                        Temp = block.Neighbour_1;
                        if (Temp != null)
                            TempBool2 = Temp.ActiveVertex_3;
                        Temp = block.Neighbour_0;
                        if (Temp != null)
                            TempBool3 = Temp.ActiveVertex_2;

                        // Two patterns keep the vertex whatever the Value: no flag set, or the
                        // first two set and the third not.
                        if (TempBool1 == false && TempBool2 == false && TempBool3 == false)
                            return true;

                        if (TempBool1 == true && TempBool2 == true && TempBool3 == false)
                            return true;

                        // First flag unset with the second and third set: the vertex is kept
                        // unless block and Neighbour_0 both have Value 3 or both have Value 5.
                        // Example: Value 3 against a neighbour with Value 5 keeps it; Value 3
                        // against 3 does not.
                        Temp = block.Neighbour_0;
                        if (Temp != null && TempBool1 == false && TempBool2 == true && TempBool3 == true)
                            if (block.Value != 3 || Temp.Value != 3)
                                if (block.Value != 5 || Temp.Value != 5)
                                    return true;

                        // The remaining patterns keep the vertex only for Value 3 or 5. Example:
                        // on a Value 3 block, a missing Neighbour_7, a set vertex 3 on Neighbour_1
                        // and an unset vertex 2 on Neighbour_0 give false, true, false, which this
                        // line keeps; the same flags on a Value 5 block give false.
                        if (block.Value == 3 && TempBool1 == false && TempBool2 == true && TempBool3 == false)
                            return true;

                        if (block.Value == 3 && TempBool1 == true && TempBool2 == true && TempBool3 == true)
                            return true;

                        // Value 5 keeps the vertex when only the first flag is set or all three
                        // are. Value 3 keeps it when only the second is set or all three are.
                        // Every other pattern, such as only the third flag set, falls through to
                        // false.
                        if (block.Value == 5 && TempBool1 == true && TempBool2 == false && TempBool3 == false)
                            return true;

                        if (block.Value == 5 && TempBool1 == true && TempBool2 == true && TempBool3 == true)
                            return true;
                    }
                    break;
                case 1:
                    if (block.ActiveVertex_1)
                    {
                        // For vertex 1 the flags are Neighbour_1's vertex 2, Neighbour_3's vertex
                        // 0 and Neighbour_2's vertex 3. The Value-dependent patterns use 2 and 4
                        // here in place of 3 and 5.
                        Block Temp = block.Neighbour_1;
                        if (Temp != null)
                            TempBool1 = Temp.ActiveVertex_2;
                        Temp = block.Neighbour_3;
                        if (Temp != null)
                            TempBool2 = Temp.ActiveVertex_0;
                        Temp = block.Neighbour_2;
                        if (Temp != null)
                            TempBool3 = Temp.ActiveVertex_3;

                        if (TempBool1 == false && TempBool2 == false && TempBool3 == false)
                            return true;

                        if (TempBool1 == true && TempBool2 == true && TempBool3 == false)
                            return true;

                        // Excluded only when block and Neighbour_2 both have Value 2 or both have
                        // Value 4.
                        Temp = block.Neighbour_2;
                        if (Temp != null && TempBool1 == false && TempBool2 == true && TempBool3 == true)
                            if (block.Value != 2 || Temp.Value != 2)
                                if (block.Value != 4 || Temp.Value != 4)
                                    return true;

                        // Value 2 keeps the vertex when only the first flag is set or all three
                        // are; Value 4 keeps it when only the second is set or all three are.
                        if (block.Value == 2 && TempBool1 == true && TempBool2 == false && TempBool3 == false)
                            return true;

                        if (block.Value == 2 && TempBool1 == true && TempBool2 == true && TempBool3 == true)
                            return true;

                        if (block.Value == 4 && TempBool1 == false && TempBool2 == true && TempBool3 == false)
                            return true;

                        if (block.Value == 4 && TempBool1 == true && TempBool2 == true && TempBool3 == true)
                            return true;
                    }
                    break;
                case 2:
                    if (block.ActiveVertex_2)
                    {
                        // For vertex 2 the flags are Neighbour_3's vertex 3, Neighbour_5's vertex
                        // 1 and Neighbour_4's vertex 0. Values 3 and 5 take part as for vertex 0,
                        // but their single-flag patterns are swapped.
                        Block Temp = block.Neighbour_3;
                        if (Temp != null)
                            TempBool1 = Temp.ActiveVertex_3;
                        Temp = block.Neighbour_5;
                        if (Temp != null)
                            TempBool2 = Temp.ActiveVertex_1;
                        Temp = block.Neighbour_4;
                        if (Temp != null)
                            TempBool3 = Temp.ActiveVertex_0;

                        if (TempBool1 == false && TempBool2 == false && TempBool3 == false)
                            return true;

                        if (TempBool1 == true && TempBool2 == true && TempBool3 == false)
                            return true;

                        // Excluded only when block and Neighbour_4 both have Value 3 or both have
                        // Value 5.
                        Temp = block.Neighbour_4;
                        if (Temp != null && TempBool1 == false && TempBool2 == true && TempBool3 == true)
                            if (block.Value != 3 || Temp.Value != 3)
                                if (block.Value != 5 || Temp.Value != 5)
                                    return true;

                        // Value 3 keeps the vertex when only the first flag is set, Value 5 when
                        // only the second is, and either of them when all three are.
                        if (block.Value == 3 && TempBool1 == true && TempBool2 == false && TempBool3 == false)
                            return true;

                        if (block.Value == 3 && TempBool1 == true && TempBool2 == true && TempBool3 == true)
                            return true;

                        if (block.Value == 5 && TempBool1 == false && TempBool2 == true && TempBool3 == false)
                            return true;

                        if (block.Value == 5 && TempBool1 == true && TempBool2 == true && TempBool3 == true)
                            return true;
                    }
                    break;
                case 3:
                    if (block.ActiveVertex_3)
                    {
                        // For vertex 3 the flags are Neighbour_5's vertex 0, Neighbour_7's vertex
                        // 2 and Neighbour_6's vertex 1. Values 2 and 4 take part as for vertex 1,
                        // but their single-flag patterns are swapped.
                        Block Temp = block.Neighbour_5;
                        if (Temp != null)
                            TempBool1 = Temp.ActiveVertex_0;
                        Temp = block.Neighbour_7;
                        if (Temp != null)
                            TempBool2 = Temp.ActiveVertex_2;
                        Temp = block.Neighbour_6;
                        if (Temp != null)
                            TempBool3 = Temp.ActiveVertex_1;

                        if (TempBool1 == false && TempBool2 == false && TempBool3 == false)
                            return true;

                        if (TempBool1 == true && TempBool2 == true && TempBool3 == false)
                            return true;

                        // Excluded only when block and Neighbour_6 both have Value 2 or both have
                        // Value 4.
                        Temp = block.Neighbour_6;
                        if (Temp != null && TempBool1 == false && TempBool2 == true && TempBool3 == true)
                            if (block.Value != 2 || Temp.Value != 2)
                                if (block.Value != 4 || Temp.Value != 4)
                                    return true;

                        // Value 2 keeps the vertex when only the second flag is set, Value 4 when
                        // only the first is, and either of them when all three are.
                        if (block.Value == 2 && TempBool1 == false && TempBool2 == true && TempBool3 == false)
                            return true;

                        if (block.Value == 2 && TempBool1 == true && TempBool2 == true && TempBool3 == true)
                            return true;

                        if (block.Value == 4 && TempBool1 == true && TempBool2 == false && TempBool3 == false)
                            return true;

                        if (block.Value == 4 && TempBool1 == true && TempBool2 == true && TempBool3 == true)
                            return true;
                    }
                    break;
            }

            // Reached when the block's own flag is unset, when no pattern matched, or when vertex
            // is not 0 to 3.
            return false;
        }

        /// <summary>
        /// Appends each point in array order, skipping one that List.Contains already finds in
        /// Points under Point's equality. When that equality matches a vertex reached again, the
        /// vertex keeps its first position in the walk. Null or empty arrays change nothing. Each
        /// Contains scans the whole list, so the cost grows with the square of the number of points
        /// collected.
        /// </summary>
        private static void AddPoints(Point[] array)
        {
            if (array != null && array.Length > 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (!Points.Contains(array[i]))
                        Points.Add(array[i]);
                }
            }
        }

        //-- DEBUG --//

        private static void CreatePoints(Point[] positions, PrimitiveType primitiveType, Vector3 scale)
        {
            // Builds a debug view of a point list: one primitive per point, named by its index,
            // placed at the point's Vector with the given scale and grouped under a new object
            // named CONTAINER at the origin. Every call creates new scene objects, and nothing
            // here removes them.
            GameObject Container = new GameObject("CONTAINER");
            Container.transform.position = Vector3.zero;
            for (int i = 0; i < positions.Length; i++)
            {
                GameObject Point = GameObject.CreatePrimitive(primitiveType);
                Point.name = "" + i;
                Point.transform.position = positions[i].Vector;
                Point.transform.localScale = scale;
                // Setting the parent after the position keeps each primitive at its world
                // position, and since the container sits at the origin its local position is the
                // same.
                Point.transform.parent = Container.transform;
            }
        }

        /// <summary>
        /// Places a single primitive named POINT at the point's Vector with the given scale, at the
        /// scene root rather than under a container.
        /// </summary>
        private static void CreatePoint(Point position, PrimitiveType primitiveType, Vector3 scale)
        {
            GameObject Point = GameObject.CreatePrimitive(primitiveType);
            Point.name = "POINT";
            Point.transform.position = position.Vector;
            Point.transform.localScale = scale;
        }
    }
}
