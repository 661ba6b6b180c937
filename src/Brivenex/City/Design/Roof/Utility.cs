/*
 * Traces the outer boundary of each group of grid blocks whose MaterialKey_Top equals a given key,
 * and returns each boundary as a Points built from block corner vertices. GetOutsidePoints scans
 * the rows and runs Fill at each unvisited block to mark a whole area visited, so each area starts
 * at most one trace; for a matching block it then starts TraverseEdges. That walk steps from block
 * to neighbouring matching block and asks GetVertices for the corners on the outline;
 * IsOutsidePoint filters those corners and AddPoints appends them, without repeats, to the shared
 * Points list. Key, Rows, Points and RoofPoints are instance state that each call resets, so calls
 * on one instance must not overlap; CreatePoints and CreatePoint place Unity primitives at given
 * positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.City.Design.Roof
{
	public class Utility
	{
		/// <summary>
		/// Working vertex list for the outline being traced now; TraverseEdges fills it through
		/// AddPoints, and GetOutsidePoints turns it into a Points and clears it before the next
		/// area.
		/// </summary>
		private List<Vector3> Points = new List<Vector3>();
		/// <summary>
		/// Finished outlines of the current call, one for each traced area that produced at least
		/// one vertex; it is emptied after being copied to the returned array.
		/// </summary>
		private List<Points> RoofPoints = new List<Points>();

	/// <summary>
	/// The grid passed to the running GetOutsidePoints call; it is set to null again before that
	/// call returns.
	/// </summary>
	private Row[] Rows;
		/// <summary>
		/// Material key of the running call; every match test in the traversal, the fills and
		/// IsOutsidePoint compares MaterialKey_Top against it.
		/// </summary>
		private int Key;

		/// <summary>
		/// Does nothing; each GetOutsidePoints call sets up all the working state.
		/// </summary>
		public Utility()
		{

		}

		/// <summary>
		/// Returns one Points per traced area, in the order their starting blocks are met: rows
		/// from the last index down to 0, and blocks within a row by rising index. The
		/// Block.Visited flags set here are never cleared, so a later call on the same rows skips
		/// every block this call reached. An area whose first block has no matching neighbour adds
		/// nothing to Points and so yields no entry.
		/// </summary>
		public Points[] GetOutsidePoints(Row[] rows, int key)
		{
			// Key must be set before the fills and the traversal, since all of them compare
			// against it.
			this.Key = key;
			this.RoofPoints.Clear();
			this.Points.Clear();

			Rows = rows;

			for (int y = rows.Length - 1; y >= 0; y--)
			{
				for (int x = 0; x < rows[y].Blocks.Count; x++)
				{
					// Get Block
					Block block = this.Rows[y].Blocks[x];

					//Filter Blocks
					if (!block.Visited)
					{
						//Fill blocks
						if (block.IsEmpty || block.MaterialKey_Top != key)
						{
							// Outside mode spreads over connected empty or other-material blocks
							// only to mark them visited, so the loop does not stop at them again.
							this.Fill(block, true);
						}
						else
						{
							// Inside mode marks the matching area visited before it is traced, so
							// no later block of the same area starts a second outline.
							this.Fill(block, false);
						}

						//Start calculating outsideness :D
						if (!block.IsEmpty && block.MaterialKey_Top == key)
						{
							// Direction 3 is passed as if the walk had arrived at the start block
							// that way; TraverseEdges therefore tries neighbour indices from 0
							// upward (3 + 5 = 8, wrapped to 0).
							this.TraverseEdges(3, block, block, 0);

							if (this.Points.Count > 0)
							{
								// These three steps keep the first vertex first and reverse the
								// rest: for [A, B, C, D], adding A gives [A, B, C, D, A], removing
								// index 0 gives [B, C, D, A], and reversing gives [A, D, C, B].
								this.Points.Add(this.Points[0]);
								this.Points.RemoveAt(0);
								this.Points.Reverse();

								// ToArray copies the list, so clearing Points below leaves this
								// outline intact.
								Points points = new Points(this.Points.ToArray());
								this.RoofPoints.Add(points);


								this.Points.Clear();
							}
						}
					}
				}
			}

			// The result is copied out before the field list is cleared, so the returned array
			// survives the reset.
			Points[] arrayPoints = this.RoofPoints.ToArray();

			this.Points.Clear();
			// Dropping the reference means the instance does not hold the grid between calls.
			this.Rows = null;
			this.RoofPoints.Clear();

			return arrayPoints;
		}

		/// <summary>
		/// Picks the corners that one block on the walk adds to the outline. Direction is the index
		/// the walk arrived by (3 for the start block) and travelDirection is the index it leaves
		/// by. Each pair has a fixed list of corner indices tried in cyclic order; for example,
		/// arriving by 0 and leaving by 2 tries 2, 3, 0, 1. A corner is kept only if IsOutsidePoint
		/// accepts it, and some corners also need a particular block.Value. The order matters
		/// because AddPoints keeps the first position of each vertex.
		/// </summary>
		private Vector3[] GetVertices(int direction, Block block, int travelDirection)
		{
			List<Vector3> points = new List<Vector3>();

			// The outer switch is on the arrival index and the inner one on the leaving index; the
			// case comments give the direction labels used throughout. For every arrival index d,
			// leaving by d + 5 (mod 8), which is the first index TraverseEdges tries, adds a
			// single corner. A direction outside 0 to 7 falls to default and yields an empty
			// array.
			switch (direction)
			{
				// up 
				case 0:
					switch (travelDirection)
					{
						// up 
						case 0:
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// top right 
						case 1:
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// right 
						case 2:
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// bottom right 
						case 3:
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// down 
						case 4:
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// bottom left 
						case 5:
							// Arriving by 0 and leaving by 5, the first index TraverseEdges tries
							// after arriving by 0, takes corner 2 alone.
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// left 
						case 6:
							// Corner 1 is tried before corner 2 only for Value 2, and corner 0
							// after corner 3 only for Value 3; for any other Value the list is 2,
							// 3.
							if (block.Value == 2 && this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (block.Value == 3 && this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// top left 
						case 7:
							if (block.Value == 2 && this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (block.Value == 3 && this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
					}
					break;
				// top right 
				case 1:
					switch (travelDirection)
					{
						// up 
						case 0:
							// For Value 3, corner 2 is tried first, giving 2, 3, 0; any other
							// Value tries only 3, 0.
							if (block.Value == 3 && this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// top right 
						case 1:
							if (block.Value == 3 && this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// right 
						case 2:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// bottom right 
						case 3:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// down 
						case 4:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// bottom left 
						case 5:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// left 
						case 6:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
						// top left 
						case 7:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
					}
					break;
				// right 
				case 2:
					switch (travelDirection)
					{
						// up 
						case 0:
							// This case has two Value-dependent ends: Value 3 adds corner 2 before
							// corners 3 and 0, and Value 4 adds corner 1 after them.
							if (block.Value == 3 && this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (block.Value == 4 && this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// top right 
						case 1:
							if (block.Value == 3 && this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (block.Value == 4 && this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// right 
						case 2:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// bottom right 
						case 3:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// down 
						case 4:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// bottom left 
						case 5:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// left 
						case 6:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// top left 
						case 7:
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
					}
					break;
				// bottom right 
				case 3:
					switch (travelDirection)
					{
						// up 
						case 0:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// top right 
						case 1:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// right 
						case 2:
							if (block.Value == 4 && this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// bottom right 
						case 3:
							if (block.Value == 4 && this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// down 
						case 4:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// bottom left 
						case 5:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// left 
						case 6:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
						// top left 
						case 7:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
					}
					break;
				// down 
				case 4:
					switch (travelDirection)
					{
						// up 
						case 0:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
						// top right 
						case 1:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// right 
						case 2:
							if (block.Value == 4 && this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (block.Value == 5 && this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// bottom right 
						case 3:
							if (block.Value == 4 && this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (block.Value == 5 && this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// down 
						case 4:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// bottom left 
						case 5:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// left 
						case 6:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
						// top left 
						case 7:
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
					}
					break;
				// bottom left 
				case 5:
					switch (travelDirection)
					{
						// up 
						case 0:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// top right 
						case 1:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// right 
						case 2:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// bottom right 
						case 3:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// down 
						case 4:
							if (block.Value == 5 && this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// bottom left 
						case 5:
							if (block.Value == 5 && this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// left 
						case 6:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
						// top left 
						case 7:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
					}
					break;
				// left 
				case 6:
					switch (travelDirection)
					{
						// up 
						case 0:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// top right 
						case 1:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// right 
						case 2:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// bottom right 
						case 3:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// down
						case 4:
							// Value 5 puts corner 0 before 1 and 2, and Value 2 puts corner 3
							// after them; any other Value gives just 1, 2.
							if (block.Value == 5 && this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (block.Value == 2 && this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
						// bottom left 
						case 5:
							if (block.Value == 5 && this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (block.Value == 2 && this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
						// left 
						case 6:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
						// top left 
						case 7:
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
					}
					break;
				// top left 
				case 7:
					switch (travelDirection)
					{
						// up 
						case 0:
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// top right 
						case 1:
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							break;
						// right 
						case 2:
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// bottom right 
						case 3:
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							if (this.IsOutsidePoint(block, 0)) points.Add(block.Vertex_0);
							if (this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							break;
						// down 
						case 4:
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// bottom left 
						case 5:
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							break;
						// left 
						case 6:
							if (block.Value == 2 && this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
						// top left 
						case 7:
							if (block.Value == 2 && this.IsOutsidePoint(block, 1)) points.Add(block.Vertex_1);
							if (this.IsOutsidePoint(block, 2)) points.Add(block.Vertex_2);
							if (this.IsOutsidePoint(block, 3)) points.Add(block.Vertex_3);
							break;
					}
					break;
				// Only reached when direction is outside 0 to 7, and it leaves the list empty.
				default:
					break;
			}


			return points.ToArray();
		}

		/// <summary>
		/// Walks the outline one block at a time by recursion. From a block it tries neighbour
		/// indices direction + 5, + 6, + 7, + 0, and so on up to direction + 3 (mod 8), and takes
		/// the first neighbour that exists, is not empty and has the key; index direction + 4 is
		/// never tried. Each step appends this block's corners before recursing, so vertices arrive
		/// in walk order. A block with no such neighbour adds nothing and ends the walk.
		/// </summary>
		private void TraverseEdges(int direction, Block block, Block initial, int depth)
		{
			// Stops when the walk returns to the start block, when the block's material is not the
			// key, or after 15000 steps, which bounds the recursion depth. The depth > 1 test lets
			// the first call, whose block is initial, proceed, and the start block's corners are
			// not requested again on return.
			if ((depth > 1 && block.IsEqual(initial)) || (block.MaterialKey_Top != this.Key || depth > 15000))
			{
				return;
			}

			// For example, arriving by 2 starts at 7 and then wraps to 0, 1, 2, 3, 4, 5 over the
			// seven tries.
			var travelDirection = direction + 5;
			Block neighbour = null;

			for (int i = 0; i < 7; ++i)
			{
				// Keeps the index in 0 to 7 both after the + 5 start and after each increment.
				if (travelDirection > 7)
				{
					travelDirection -= 8;
				}

				switch (travelDirection)
				{
					// up 
					case 0:
						neighbour = block.Neighbour_0;
						break;
					// top right 
					case 1:
						neighbour = block.Neighbour_1;
						break;
					// right 
					case 2:
						neighbour = block.Neighbour_2;
						break;
					// bottom right 
					case 3:
						neighbour = block.Neighbour_3;
						break;
					// down 
					case 4:
						neighbour = block.Neighbour_4;
						break;
					// bottom left 
					case 5:
						neighbour = block.Neighbour_5;
						break;
					// left 
					case 6:
						neighbour = block.Neighbour_6;
						break;
					// top left 
					case 7:
						neighbour = block.Neighbour_7;
						break;
				}

				// Only existence, emptiness and key are checked, not Visited, so the walk may pass
				// through blocks that Fill has marked and may reach the same block more than once.
				if (neighbour != null && !neighbour.IsEmpty && neighbour.MaterialKey_Top == this.Key)
				{
					// Corners are chosen from both the arrival and leaving indices before moving
					// on, so what this block contributes depends on the turn the walk makes here.
					this.AddPoints(this.GetVertices(direction, block, travelDirection));

					this.TraverseEdges(travelDirection, neighbour, initial, depth + 1);
					// When the recursive call returns, the rest of the walk is already done, so no
					// other neighbour is tried.
					break;
				}

				++travelDirection;
			}
		}

		/// <summary>
		/// Appends each vertex that is not already in Points and keeps the input order; null or
		/// empty input adds nothing. A repeated vertex keeps its first position, so a corner shared
		/// by consecutive blocks appears once. Each Contains scans the whole list, so the cost
		/// grows with the square of the outline length.
		/// </summary>
		private void AddPoints(Vector3[] vertices)
		{
			if (vertices != null)
			{
				if (vertices.Length > 0)
				{
					for (int i = 0; i < vertices.Length; ++i)
					{
						if (!this.Points.Contains(vertices[i]))
						{
							this.Points.Add(vertices[i]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Decides whether corner index (0 to 3) of the block lies on the outline; an inactive
		/// corner or an index outside 0 to 3 gives false. The method reads three neighbours and
		/// sets a flag for each one that exists, has the key and has its matching corner active;
		/// the flags are isEmpty, rightIsEmpty and bottomIsEmpty. The corner is kept when no flag
		/// is set, or when only the first two are set. It is also kept when only the last two are
		/// set, unless the block and the third neighbour share the Value pair checked for that
		/// corner. A few Value-specific patterns are kept as well.
		/// </summary>
		private bool IsOutsidePoint(Block block, int index)
		{
			bool isEmpty = false;
			bool rightIsEmpty = false;
			bool bottomIsEmpty = false;

			Block neighbour = null;

			switch (index)
			{
				case 0:
					// Corner 0 reads neighbour 7 (its corner 1), neighbour 1 (its corner 3) and
					// neighbour 0 (its corner 2).
					if (block.ActiveVertex_0)
					{
						neighbour = block.Neighbour_7;

						if (neighbour != null)
						{
							isEmpty = neighbour.ActiveVertex_1 && neighbour.MaterialKey_Top == this.Key;
						}

						neighbour = block.Neighbour_1;

						if (neighbour != null)
						{
							rightIsEmpty = neighbour.ActiveVertex_3 && neighbour.MaterialKey_Top == this.Key;
						}

						neighbour = block.Neighbour_0;

						if (neighbour != null)
						{
							bottomIsEmpty = neighbour.ActiveVertex_2 && neighbour.MaterialKey_Top == this.Key;
						}

						// Example: if no neighbour has a matching active corner, the flags are
						// false, false, false and the corner is kept at once.
						if (!isEmpty && !rightIsEmpty && !bottomIsEmpty) return true;
						if (isEmpty && rightIsEmpty && !bottomIsEmpty) return true;

						neighbour = block.Neighbour_0;
						if (neighbour != null)
						{
							// Example: with block Value 3, neighbour 0 Value 3 and flags false,
							// true, true, this return is skipped. Both Value 3 checks below then
							// fail, because one needs bottomIsEmpty false and the other needs
							// isEmpty true, so the corner is rejected. With neighbour 0 at Value
							// 1, the corner would be kept here.
							if (!isEmpty && rightIsEmpty && bottomIsEmpty)
							{
								if (!(block.Value == 3 && neighbour.Value == 3)
										&& !(block.Value == 5 && neighbour.Value == 5))
								{
									return true;
								}
							}
						}

						if (block.Value == 3 && !isEmpty && rightIsEmpty && !bottomIsEmpty) return true;
						if (block.Value == 3 && isEmpty && rightIsEmpty && bottomIsEmpty) return true;

						if (block.Value == 5 && isEmpty && !rightIsEmpty && !bottomIsEmpty) return true;
						if (block.Value == 5 && isEmpty && rightIsEmpty && bottomIsEmpty) return true;
					}
					break;
				// Corner 1 reads neighbour 1 (its corner 2), neighbour 3 (its corner 0) and
				// neighbour 2 (its corner 3), and its exceptions use Values 2 and 4 instead of 3
				// and 5.
				case 1:
					if (block.ActiveVertex_1)
					{
						neighbour = block.Neighbour_1;

						if (neighbour != null)
						{
							isEmpty = neighbour.ActiveVertex_2 && neighbour.MaterialKey_Top == this.Key;
						}

						neighbour = block.Neighbour_3;

						if (neighbour != null)
						{
							rightIsEmpty = neighbour.ActiveVertex_0 && neighbour.MaterialKey_Top == this.Key;
						}

						neighbour = block.Neighbour_2;

						if (neighbour != null)
						{
							bottomIsEmpty = neighbour.ActiveVertex_3 && neighbour.MaterialKey_Top == this.Key;
						}

						if (!isEmpty && !rightIsEmpty && !bottomIsEmpty) return true;
						if (isEmpty && rightIsEmpty && !bottomIsEmpty) return true;

						neighbour = block.Neighbour_2;
						if (neighbour != null)
						{
							if (!isEmpty && rightIsEmpty && bottomIsEmpty)
							{
								if (!(block.Value == 2 && neighbour.Value == 2)
										&& !(block.Value == 4 && neighbour.Value == 4))
								{
									return true;
								}
							}
						}

						if (block.Value == 2 && isEmpty && !rightIsEmpty && !bottomIsEmpty) return true;
						if (block.Value == 2 && isEmpty && rightIsEmpty && bottomIsEmpty) return true;

						if (block.Value == 4 && !isEmpty && rightIsEmpty && !bottomIsEmpty) return true;
						if (block.Value == 4 && isEmpty && rightIsEmpty && bottomIsEmpty) return true;
					}
					break;
				// Corner 2 reads neighbour 3 (its corner 3), neighbour 5 (its corner 1) and
				// neighbour 4 (its corner 0), with exceptions for Values 3 and 5.
				case 2:
					if (block.ActiveVertex_2)
					{
						neighbour = block.Neighbour_3;

						if (neighbour != null)
						{
							isEmpty = neighbour.ActiveVertex_3 && neighbour.MaterialKey_Top == this.Key;
						}

						neighbour = block.Neighbour_5;

						if (neighbour != null)
						{
							rightIsEmpty = neighbour.ActiveVertex_1 && neighbour.MaterialKey_Top == this.Key;
						}

						neighbour = block.Neighbour_4;

						if (neighbour != null)
						{
							bottomIsEmpty = neighbour.ActiveVertex_0 && neighbour.MaterialKey_Top == this.Key;
						}

						if (!isEmpty && !rightIsEmpty && !bottomIsEmpty) return true;
						if (isEmpty && rightIsEmpty && !bottomIsEmpty) return true;

						neighbour = block.Neighbour_4;
						if (neighbour != null)
						{
							if (!isEmpty && rightIsEmpty && bottomIsEmpty)
							{
								if (!(block.Value == 3 && neighbour.Value == 3)
										&& !(block.Value == 5 && neighbour.Value == 5))
								{
									return true;
								}
							}
						}

						if (block.Value == 3 && isEmpty && !rightIsEmpty && !bottomIsEmpty) return true;
						if (block.Value == 3 && isEmpty && rightIsEmpty && bottomIsEmpty) return true;

						if (block.Value == 5 && !isEmpty && rightIsEmpty && !bottomIsEmpty) return true;
						if (block.Value == 5 && isEmpty && rightIsEmpty && bottomIsEmpty) return true;
					}
					break;
				// Corner 3 reads neighbour 5 (its corner 0), neighbour 7 (its corner 2) and
				// neighbour 6 (its corner 1), with exceptions for Values 2 and 4.
				case 3:
					if (block.ActiveVertex_3)
					{
						neighbour = block.Neighbour_5;

						if (neighbour != null)
						{
							isEmpty = neighbour.ActiveVertex_0 && neighbour.MaterialKey_Top == this.Key;
						}

						neighbour = block.Neighbour_7;

						if (neighbour != null)
						{
							rightIsEmpty = neighbour.ActiveVertex_2 && neighbour.MaterialKey_Top == this.Key;
						}

						neighbour = block.Neighbour_6;

						if (neighbour != null)
						{
							bottomIsEmpty = neighbour.ActiveVertex_1 && neighbour.MaterialKey_Top == this.Key;
						}

						if (!isEmpty && !rightIsEmpty && !bottomIsEmpty) return true;
						if (isEmpty && rightIsEmpty && !bottomIsEmpty) return true;

						neighbour = block.Neighbour_6;
						if (neighbour != null)
						{
							if (!isEmpty && rightIsEmpty && bottomIsEmpty)
							{
								if (!(block.Value == 2 && neighbour.Value == 2)
										&& !(block.Value == 4 && neighbour.Value == 4))
								{
									return true;
								}
							}
						}

						if (block.Value == 2 && !isEmpty && rightIsEmpty && !bottomIsEmpty) return true;
						if (block.Value == 2 && isEmpty && rightIsEmpty && bottomIsEmpty) return true;
						if (block.Value == 4 && isEmpty && !rightIsEmpty && !bottomIsEmpty) return true;
						if (block.Value == 4 && isEmpty && rightIsEmpty && bottomIsEmpty) return true;
					}
					break;
			}

			return false;
		}

		/// <summary>
		/// Recursive flood fill that sets Visited. The four odd-numbered neighbours (1, 3, 5, 7)
		/// are followed, and in inside mode also the even-numbered ones that match the key. Null
		/// blocks are ignored.
		/// </summary>
		private void Fill(Block block, bool outside)
		{
			// Recursion depth grows with the size of the filled area, one stack frame for each
			// newly visited block along a path.
			if (block != null)
			{
				// Visited is set before any neighbour is examined, so the recursion never comes
				// back into this block.
				block.Visited = true;
				Block neighbour;

				if (outside)
				{
					// A block that fails this test is still marked visited but spreads nothing;
					// GetOutsidePoints only calls outside mode on blocks that pass it.
					if (block.IsEmpty || block.MaterialKey_Top != this.Key)
					{
						neighbour = block.Neighbour_5;
						if (neighbour != null && !neighbour.Visited)
						{
							if (neighbour.IsEmpty || neighbour.MaterialKey_Top != this.Key)
							{
								this.Fill(neighbour, outside);
							}
						}

						neighbour = block.Neighbour_3;
						if (neighbour != null && !neighbour.Visited)
						{
							if (neighbour.IsEmpty || neighbour.MaterialKey_Top != this.Key)
							{
								this.Fill(neighbour, outside);
							}
						}

						neighbour = block.Neighbour_1;
						if (neighbour != null && !neighbour.Visited)
						{
							if (neighbour.IsEmpty || neighbour.MaterialKey_Top != this.Key)
							{
								this.Fill(neighbour, outside);
							}
						}

						neighbour = block.Neighbour_7;
						if (neighbour != null && !neighbour.Visited)
						{
							if (neighbour.IsEmpty || neighbour.MaterialKey_Top != this.Key)
							{
								this.Fill(neighbour, outside);
							}
						}
					}
				}
				else
				{
					// Inside mode spreads through every non-empty odd-numbered neighbour whatever
					// its material, and through even-numbered neighbours of the same material.
					// Blocks of other materials reached this way are marked visited too.
					if (!block.IsEmpty && block.MaterialKey_Top == this.Key)
					{
						neighbour = block.Neighbour_5;
						if (neighbour != null && !neighbour.Visited && !neighbour.IsEmpty)
						{
							this.Fill(neighbour, outside);
						}

						neighbour = block.Neighbour_3;
						if (neighbour != null && !neighbour.Visited && !neighbour.IsEmpty)
						{
							this.Fill(neighbour, outside);
						}

						neighbour = block.Neighbour_1;
						if (neighbour != null && !neighbour.Visited && !neighbour.IsEmpty)
						{
							this.Fill(neighbour, outside);
						}

						neighbour = block.Neighbour_7;
						if (neighbour != null && !neighbour.Visited && !neighbour.IsEmpty)
						{
							this.Fill(neighbour, outside);
						}

						foreach (Block corner in new Block[] { block.Neighbour_0, block.Neighbour_2, block.Neighbour_4, block.Neighbour_6 })
						{
							if (corner != null && !corner.Visited && !corner.IsEmpty && corner.MaterialKey_Top == this.Key)
							{
								this.Fill(corner, outside);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates a parent object named CONTAINER at the world origin, then one primitive of the
		/// given type and scale at each position, named by its index ("0", "1", ...). Empty
		/// positions leave just the container.
		/// </summary>
		private void CreatePoints(Vector3[] positions, PrimitiveType primitiveType, Vector3 scale)
		{
			GameObject container = new GameObject("CONTAINER");
			container.transform.position = Vector3.zero;

			for (int i = 0; i < positions.Length; i++)
			{
				var positionObject = GameObject.CreatePrimitive(primitiveType);
				positionObject.name = string.Empty + i;
				positionObject.transform.position = positions[i];
				positionObject.transform.localScale = scale;
				// Position and scale are set before parenting; because the container sits at the
				// origin with default rotation and scale, both stay as set.
				positionObject.transform.parent = container.transform;
			}
		}

		/// <summary>
		/// Places one primitive named POINT at the position with the given scale, without a parent.
		/// </summary>
		private void CreatePoint(Vector3 position, PrimitiveType primitiveType, Vector3 scale)
		{
			var positionObject = GameObject.CreatePrimitive(primitiveType);
			positionObject.name = "POINT";
			positionObject.transform.position = position;
			positionObject.transform.localScale = scale;
		}
	}
}
