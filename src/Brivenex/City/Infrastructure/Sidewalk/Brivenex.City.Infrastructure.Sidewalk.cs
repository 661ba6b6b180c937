/*
 * Places, joins, splits and removes sidewalk pieces on a 2-unit grid, grouping them into keyed
 * SectionData strips and intersections. Place fills the Actions queue and Build drains it. Each
 * PerformAction probes a 3x3 block of cells with physics overlaps, adds the piece alone or onto a
 * neighbour's strip, and queues affected pieces on SecondaryActions. Build then runs UpdatePiece
 * on those pieces, which merges strips, turns intersections back into strips, or cuts a strip with
 * Split to make an intersection. Remove splits the owning section and refreshes neighbours through
 * UpdateArea.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Brivenex.City.Infrastructure.Sidewalk
{
	public class Sidewalk : MonoBehaviour
	{
		/// <summary>
		/// Set by the first instance to wake; any later Sidewalk destroys its own GameObject in
		/// Awake, so this keeps pointing at the first.
		/// </summary>
		public static Sidewalk Instance { get; private set; }

		void Awake()
		{
			if (Instance == null)
			{
				Instance = this;
			}
			else if (this != Instance)
			{
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// Queue-style accessor. Reading removes and returns the first Actions entry, and throws
		/// ArgumentOutOfRangeException when the list is empty, so callers check Count first.
		/// Writing appends only when Contains does not already find the value.
		/// </summary>
		[DoNotSerialize]
		public Action Action
		{
			get
			{
				Action action = Actions[0];

				Actions.RemoveAt(0);

				return action;
			}

			set
			{
				if (!Actions.Contains(value))
					Actions.Add(value);
			}
		}

		/// <summary>
		/// Same queue pattern for pieces. Null writes are dropped, so callers can assign neighbours
		/// that may be missing, as PerformAction does with all four.
		/// </summary>
		[DoNotSerialize]
		public Piece SecondaryAction
		{
			get
			{
				Piece piece = SecondaryActions[0];

				SecondaryActions.RemoveAt(0);

				return piece;
			}

			set
			{
				if (value != null && !SecondaryActions.Contains(value))
					SecondaryActions.Add(value);
			}
		}

		/// <summary>
		/// Same queue pattern for sections; LateUpdate drains it one entry per frame.
		/// </summary>
		[DoNotSerialize]
		public SectionData UpdateAction
		{
			get
			{
				SectionData sectionData = UpdateActions[0];

				UpdateActions.RemoveAt(0);

				return sectionData;
			}

			set
			{
				if (!UpdateActions.Contains(value))
					UpdateActions.Add(value);
			}
		}

		[DoNotSerialize]
        public Transform Container;

        /// <summary>
        /// Set by UpdateCount as the summed section length divided by 1000.
        /// </summary>
        [SerializeField]
        public float stats_Placed;

        /// <summary>
        /// Grows by 2 for each constructed piece that Remove deletes.
        /// </summary>
        [SerializeField]
        public float stats_Removed;

        /// <summary>
        /// Every live section. The lookups scan this list in order, so the first match wins.
        /// </summary>
        [SerializeField]
        public List<SectionData> SectionData = new List<SectionData>();

		/// <summary>
		/// Pending placements for Build, emptied at the start of Place and at the end of Build.
		/// </summary>
		[DoNotSerialize]
		public List<Action> Actions = new List<Action>();
		/// <summary>
		/// Pieces waiting for UpdatePiece. Split takes out any piece it deletes, so Build never
		/// revisits a removed piece.
		/// </summary>
		[DoNotSerialize]
		public List<Piece> SecondaryActions = new List<Piece>();
		[DoNotSerialize]
		public List<SectionData> UpdateActions = new List<SectionData>();



		/// <summary>
		/// Null entries in the serialized list are skipped.
		/// </summary>
		public void OnDeserialized()
		{
			for (int i = 0; i < SectionData.Count; ++i)
			{
				if (SectionData[i] != null)
					SectionData[i].OnDeserialized();
			}



		}

		/// <summary>
		/// Pops at most one queued section per frame, so N queued sections take N frames to
		/// recheck.
		/// </summary>
		void LateUpdate()
		{
			if (UpdateActions != null && UpdateActions.Count > 0)
			{
				UpdateAction.check_Pieces(false);
			}
		}

		# region Functions

		/// <summary>
		/// This function cycles through the positions grid and passes it along one by one to the Perform() function.
		/// </summary>
		public void Place(Vector3[] positions, byte unitRotation)
		{
			// Emptying both queues first means only the positions passed in here get built.
			Actions.Clear();
			SecondaryActions.Clear();

			for (int i = 0; i < positions.Length; ++i)
			{
				// Every position gets the same rotation.
				Action action = new Action(positions[i], unitRotation);

				Action = action;
			}

			Build();
		}

		/// <summary>
		/// This function cycles through the positions grid and passes it along one by one to the Perform() function.
		/// </summary>
		public void Build()
		{
			// Secondary updates are capped at ten per queued action, counted before the queue
			// drains, because UpdatePiece and the calls it makes can keep queuing pieces. For
			// example, 3 actions allow 30 updates. With no actions the cap is 0, yet one update
			// still runs before the check breaks the loop.
			int safeIndex = Actions.Count * 10;

			while (Actions.Count > 0)
			{
				PerformAction(Action);
			}

			while (SecondaryActions.Count > 0)
			{
				UpdatePiece(SecondaryAction);

				safeIndex -= 1;

				if (safeIndex <= 0)
					break;
			}

			// Anything still queued when the cap is hit is dropped here.
			Actions.Clear();
			SecondaryActions.Clear();
		}

		/// <summary>
		/// This function handles SectionStrip merging, splitting and conversion.
		/// </summary>
		public void PerformAction(Action action)
		{
			// scan[x,z] holds 2-unit cells, so [1,0] is front (+z), [2,1] is right (+x), [1,2] is
			// back, [0,1] is left and [1,1] is the target cell.
			Scan[,] scan = ScanArea(action.Position);

			if (scan == null)
				return;

			// Only the centre cell is checked: any collider on layers 17 to 20 there rejects the
			// spot.
			if (!AllowPiece(scan, action.Position, action.UnitRotation))
				return;

			int scanCount = 0;

			Piece pieceFront = get_Piece(scan[1, 0].Position);
			Piece pieceRight = get_Piece(scan[2, 1].Position);
			Piece pieceBack = get_Piece(scan[1, 2].Position);
			Piece pieceLeft = get_Piece(scan[0, 1].Position);

			// A neighbour whose HasSlope is true for that side's index (0 front, 1 right, 2 back,
			// 3 left) cancels the whole placement. Otherwise the neighbour adds one to scanCount.
			if (pieceFront != null)
			{
				if (pieceFront.HasSlope(0))
					return;
				else
					scanCount += 1;
			}

			if (pieceRight != null)
			{
				if (pieceRight.HasSlope(1))
					return;
				else
					scanCount += 1;
			}

			if (pieceBack != null)
			{
				if (pieceBack.HasSlope(2))
					return;
				else
					scanCount += 1;
			}

			if (pieceLeft != null)
			{
				if (pieceLeft.HasSlope(3))
					return;
				else
					scanCount += 1;
			}
			// New Section
			if (scanCount == 0)
			{
				// No neighbours: Add uses whatever section already covers the position, or else a
				// fresh non-intersection section.
				Add(action.Position, action.UnitRotation);
			}
			// Create Section Strip
			else if (scanCount == 1)
			{
				// One neighbour. DirectionValue sets the search order: true tries front, back,
				// right, left, and false tries right, left, front, back. A strip whose
				// UnitRotation matches the axis (0 for front/back, 1 for right/left) is extended.
				// A strip with the other rotation leaves the new piece in its own section and is
				// queued. An intersection gets both the side flag and the queue.
				if (action.DirectionValue)
				{
					if (pieceFront != null)
					{
						if (!pieceFront.Intersection)
						{
							if (pieceFront.UnitRotation == 0)
							{
								AddToSection(pieceFront.Center, action.Position, action.UnitRotation);

								// The side index is seen from the neighbour, so the front piece's
								// back side (2) is the one facing the new piece.
								pieceFront.SetNeighbour(2, true);
							}
							else
							{
								Add(action.Position, action.UnitRotation);

								SecondaryAction = pieceFront;
							}
						}
						else
						{
							Add(action.Position, action.UnitRotation);

							pieceFront.SetNeighbour(2, true);

							SecondaryAction = pieceFront;
						}
					}
					else if (pieceBack != null)
					{
						if (!pieceBack.Intersection)
						{
							if (pieceBack.UnitRotation == 0)
							{
								AddToSection(pieceBack.Center, action.Position, action.UnitRotation);

								pieceBack.SetNeighbour(0, true);
							}
							else
							{
								Add(action.Position, action.UnitRotation);

								SecondaryAction = pieceBack;
							}
						}
						else
						{
							Add(action.Position, action.UnitRotation);

							pieceBack.SetNeighbour(0, true);

							SecondaryAction = pieceBack;
						}
					}
					else if (pieceRight != null)
					{
						if (!pieceRight.Intersection)
						{
							if (pieceRight.UnitRotation == 1)
							{
								AddToSection(pieceRight.Center, action.Position, 1);

								pieceRight.SetNeighbour(3, true);
							}
							else
							{
								Add(action.Position, action.UnitRotation);

								SecondaryAction = pieceRight;
							}
						}
						else
						{
							Add(action.Position, action.UnitRotation);

							pieceRight.SetNeighbour(3, true);

							SecondaryAction = pieceRight;
						}
					}
					else if (pieceLeft != null)
					{
						if (!pieceLeft.Intersection)
						{
							if (pieceLeft.UnitRotation == 1)
							{
								AddToSection(pieceLeft.Center, action.Position, 3);

								pieceLeft.SetNeighbour(1, true);
							}
							else
							{
								Add(action.Position, action.UnitRotation);

								SecondaryAction = pieceLeft;
							}
						}
						else
						{
							Add(action.Position, action.UnitRotation);

							pieceLeft.SetNeighbour(1, true);

							SecondaryAction = pieceLeft;
						}
					}
				}
				else
				{
					if (pieceRight != null)
					{
						if (!pieceRight.Intersection)
						{
							if (pieceRight.UnitRotation == 1)
							{
								AddToSection(pieceRight.Center, action.Position, action.UnitRotation);

								pieceRight.SetNeighbour(3, true);
							}
							else
							{
								Add(action.Position, action.UnitRotation);

								SecondaryAction = pieceRight;
							}
						}
						else
						{
							Add(action.Position, action.UnitRotation);

							pieceRight.SetNeighbour(3, true);

							SecondaryAction = pieceRight;
						}
					}
					else if (pieceLeft != null)
					{
						if (!pieceLeft.Intersection)
						{
							if (pieceLeft.UnitRotation == 1)
							{
								AddToSection(pieceLeft.Center, action.Position, action.UnitRotation);

								pieceLeft.SetNeighbour(1, true);
							}
							else
							{
								Add(action.Position, action.UnitRotation);

								SecondaryAction = pieceLeft;
							}
						}
						else
						{
							Add(action.Position, action.UnitRotation);

							pieceLeft.SetNeighbour(1, true);

							SecondaryAction = pieceLeft;
						}
					}
					else if (pieceFront != null)
					{
						if (!pieceFront.Intersection)
						{
							if (pieceFront.UnitRotation == 0)
							{
								AddToSection(pieceFront.Center, action.Position, 0);

								pieceFront.SetNeighbour(2, true);
							}
							else
							{
								Add(action.Position, action.UnitRotation);

								SecondaryAction = pieceFront;
							}
						}
						else
						{
							Add(action.Position, action.UnitRotation);

							pieceFront.SetNeighbour(2, true);

							SecondaryAction = pieceFront;
						}
					}
					else if (pieceBack != null)
					{
						if (!pieceBack.Intersection)
						{
							if (pieceBack.UnitRotation == 0)
							{
								AddToSection(pieceBack.Center, action.Position, 2);

								pieceBack.SetNeighbour(0, true);
							}
							else
							{
								Add(action.Position, action.UnitRotation);

								SecondaryAction = pieceBack;
							}
						}
						else
						{
							Add(action.Position, action.UnitRotation);

							pieceBack.SetNeighbour(0, true);

							SecondaryAction = pieceBack;
						}
					}
				}
			}
			// Elbow
			else if (scanCount == 2)
			{
				// Two neighbours with DirectionValue true. An opposite front/back pair is joined
				// into one strip where possible. Other pairs start a new section and queue every
				// neighbour, so UpdatePiece can decide whether a corner becomes an intersection.
				if (action.DirectionValue)
				{
					// Front -> Back
					if (pieceFront != null && pieceBack != null)
					{
						// Extends the front strip when it runs along rotation 0. The back section
						// is merged in if it also runs that way or is a lone piece (NeighbourCount
						// 0). If the back piece instead has side neighbours, it is queued for
						// UpdatePiece.
						if (!pieceFront.Intersection && pieceFront.UnitRotation == 0)
						{
							AddToSection(pieceFront.Center, action.Position, action.UnitRotation);

							pieceFront.SetNeighbour(2, true);

							if (!pieceBack.Intersection)
							{
								if (pieceBack.UnitRotation == 0 || pieceBack.NeighbourCount == 0)
								{
									Merge(pieceFront.Center, pieceBack.Center);
								}
								else if (pieceBack.Neighbours[1] || pieceBack.Neighbours[3])
								{
									SecondaryAction = pieceBack;
								}
							}

							pieceBack.SetNeighbour(0, true);
						}
						else if (!pieceBack.Intersection && pieceBack.UnitRotation == 0)
						{
							AddToSection(pieceBack.Center, action.Position, action.UnitRotation);

							pieceBack.SetNeighbour(0, true);

							if (!pieceFront.Intersection)
							{
								if (pieceFront.UnitRotation == 0 || pieceFront.NeighbourCount == 0)
								{
									Merge(pieceBack.Center, pieceFront.Center);
								}
								else if (pieceFront.Neighbours[1] || pieceFront.Neighbours[3])
								{
									SecondaryAction = pieceFront;
								}
							}

							pieceFront.SetNeighbour(2, true);
						}
						else
						{
							// Neither side is an aligned strip, so the new piece starts its own
							// section and both neighbours are queued.
							Add(action.Position, action.UnitRotation);

							pieceFront.SetNeighbour(2, true);
							pieceBack.SetNeighbour(0, true);

							SecondaryAction = pieceFront;
							SecondaryAction = pieceBack;
						}
					}
					// Right -> Left
					else if (pieceRight != null && pieceLeft != null)
					{
						// Left and right neighbours while DirectionValue favours front/back: the
						// piece is placed alone, and the setter ignores the null assignments.
						Add(action.Position, action.UnitRotation);

						SecondaryAction = pieceFront;
						SecondaryAction = pieceRight;
						SecondaryAction = pieceBack;
						SecondaryAction = pieceLeft;
					}
					// Front -> Right
					// Right -> Back
					// Back -> Left
					// Left -> Front
					else if (
						(pieceFront != null && pieceRight != null &&
						(scan[2, 0].Layer != 19 && scan[2, 0].Layer != 20)) ||
						(pieceRight != null && pieceBack != null &&
						(scan[2, 2].Layer != 19 && scan[2, 2].Layer != 20)) ||
						(pieceBack != null && pieceLeft != null &&
						(scan[0, 2].Layer != 19 && scan[0, 2].Layer != 20)) ||
						(pieceLeft != null && pieceFront != null &&
						(scan[0, 0].Layer != 19 && scan[0, 0].Layer != 20)))
					{
						// Reached only when the diagonal cell between the two adjacent neighbours
						// holds no section tile (layer 19 or 20). Otherwise no branch adds a
						// piece; for example, front and right present with scan[2,0] on layer 20
						// leaves the spot empty.
						Add(action.Position, action.UnitRotation);

						SecondaryAction = pieceFront;
						SecondaryAction = pieceRight;
						SecondaryAction = pieceBack;
						SecondaryAction = pieceLeft;
					}
				}
				else
				{
					// Right -> Left
					if (pieceRight != null && pieceLeft != null)
					{
						// Mirror of the front/back case with right/left as the favoured axis
						// (rotation 1). Here Neighbours[0] or Neighbours[2] decides whether the
						// far piece is queued.
						if (!pieceRight.Intersection && pieceRight.UnitRotation == 1)
						{
							AddToSection(pieceRight.Center, action.Position, action.UnitRotation);

							pieceRight.SetNeighbour(3, true);

							if (!pieceLeft.Intersection)
							{
								if (pieceLeft.UnitRotation == 1 || pieceLeft.NeighbourCount == 0)
								{
									Merge(pieceRight.Center, pieceLeft.Center);
								}
								else if (pieceLeft.Neighbours[0] || pieceLeft.Neighbours[2])
								{
									SecondaryAction = pieceLeft;
								}
							}

							pieceLeft.SetNeighbour(1, true);
						}
						else if (!pieceLeft.Intersection && pieceLeft.UnitRotation == 1)
						{
							AddToSection(pieceLeft.Center, action.Position, action.UnitRotation);

							pieceLeft.SetNeighbour(1, true);

							if (!pieceRight.Intersection)
							{
								if (pieceRight.UnitRotation == 1 || pieceRight.NeighbourCount == 0)
								{
									Merge(pieceLeft.Center, pieceRight.Center);
								}
								else if (pieceRight.Neighbours[0] || pieceRight.Neighbours[2])
								{
									SecondaryAction = pieceRight;
								}
							}

							pieceRight.SetNeighbour(3, true);
						}
						else
						{
							Add(action.Position, action.UnitRotation);

							pieceRight.SetNeighbour(3, true);
							pieceLeft.SetNeighbour(1, true);

							SecondaryAction = pieceRight;
							SecondaryAction = pieceLeft;
						}
					}
					// Front -> Back
					else if (pieceFront != null && pieceBack != null)
					{
						// Front and back neighbours while DirectionValue favours right/left: the
						// piece is placed alone and all neighbours are queued.
						Add(action.Position, action.UnitRotation);

						SecondaryAction = pieceFront;
						SecondaryAction = pieceRight;
						SecondaryAction = pieceBack;
						SecondaryAction = pieceLeft;
					}
					// Front -> Right
					// Right -> Back
					// Back -> Left
					// Left -> Front
					else if (
						(pieceFront != null && pieceRight != null &&
						(scan[2, 0].Layer != 19 && scan[2, 0].Layer != 20)) ||
						(pieceRight != null && pieceBack != null &&
						(scan[2, 2].Layer != 19 && scan[2, 2].Layer != 20)) ||
						(pieceBack != null && pieceLeft != null &&
						(scan[0, 2].Layer != 19 && scan[0, 2].Layer != 20)) ||
						(pieceLeft != null && pieceFront != null &&
						(scan[0, 0].Layer != 19 && scan[0, 0].Layer != 20)))
					{
						// Same diagonal rule as the DirectionValue true branch.
						Add(action.Position, action.UnitRotation);

						SecondaryAction = pieceFront;
						SecondaryAction = pieceRight;
						SecondaryAction = pieceBack;
						SecondaryAction = pieceLeft;
					}
				}
			}
			// Intersection 1
			// Intersection 2
			else if (scanCount == 3 || scanCount == 4)
			{
				// Front -> Right
				// Right -> Back
				// Back -> Left
				// Left -> Front
				if (
					(pieceFront != null && pieceRight != null &&
					scan[2, 0].Layer != 19 && scan[2, 0].Layer != 20) ||
					(pieceRight != null && pieceBack != null &&
					scan[2, 2].Layer != 19 && scan[2, 2].Layer != 20) ||
					(pieceBack != null && pieceLeft != null &&
					scan[0, 2].Layer != 19 && scan[0, 2].Layer != 20) ||
					(pieceLeft != null && pieceFront != null &&
					scan[0, 0].Layer != 19 && scan[0, 0].Layer != 20))
				{
					// Three or four neighbours: the piece is placed if at least one adjacent pair
					// has a non-section diagonal. For example, front, right and back with both
					// scan[2,0] and scan[2,2] on section layers add nothing.
					Add(action.Position, action.UnitRotation);

					SecondaryAction = pieceFront;
					SecondaryAction = pieceRight;
					SecondaryAction = pieceBack;
					SecondaryAction = pieceLeft;
				}
			}

			// If a piece was added, its four side flags are set from the neighbour pieces found,
			// and it is queued so UpdatePiece can settle its shape and corner heights.
			Piece piece = get_Piece(action.Position);

			if (piece != null)
			{
				piece.SetNeighbours(pieceFront != null, pieceRight != null, pieceBack != null, pieceLeft != null);

				SecondaryAction = piece;
			}
		}

		/// <summary>
		/// This function handles SectionStrip merging, splitting and conversion.
		/// </summary>
		public void UpdatePiece(Piece piece)
		{
			if (piece == null)
				return;

			// Rescans at the piece's own centre, so a piece queued earlier sees the layout left by
			// later placements.
			Scan[,] scan = ScanArea(piece.Center);

			if (scan == null)
				return;

			// Side flags here come from collider layers 19 and 20, not from the pieces found.
			bool[] neighbours = CheckScanSection(scan);

			piece.SetNeighbours(neighbours[0], neighbours[1], neighbours[2], neighbours[3]);

			int scanCount = 0;

			Piece pieceFront = null;
			Piece pieceRight = null;
			Piece pieceBack = null;
			Piece pieceLeft = null;

			if (neighbours[0])
			{
				pieceFront = get_Piece(scan[1, 0].Position);

				// A flagged side whose piece cannot be found through section bounds aborts the
				// whole update, corner heights included.
				if (pieceFront == null)
					return;

				scanCount += 1;
			}

			if (neighbours[1])
			{
				pieceRight = get_Piece(scan[2, 1].Position);

				if (pieceRight == null)
					return;

				scanCount += 1;
			}

			if (neighbours[2])
			{
				pieceBack = get_Piece(scan[1, 2].Position);

				if (pieceBack == null)
					return;

				scanCount += 1;
			}

			if (neighbours[3])
			{
				pieceLeft = get_Piece(scan[0, 1].Position);

				if (pieceLeft == null)
					return;

				scanCount += 1;
			}

			switch (scanCount)
			{
				case 0:
					// An intersection left with no neighbours reverts to a strip.
					if (piece.Intersection)
						ConvertToStrip(piece.Center);
					break;
				// Uniform Section
				case 1:
					// One neighbour: an intersection reverts to a strip first. The piece then
					// merges into the neighbour's section if that neighbour is a strip aligned
					// with it. Merge itself ignores intersections and same-section pairs.
					if (piece.Intersection)
						ConvertToStrip(piece.Center);

					if (neighbours[0] && pieceFront != null && !pieceFront.Intersection && pieceFront.UnitRotation == 0)
					{
						Merge(piece.Center, pieceFront.Center);
					}
					else if (neighbours[1] && pieceRight != null && !pieceRight.Intersection && pieceRight.UnitRotation == 1)
					{
						Merge(piece.Center, pieceRight.Center);
					}
					else if (neighbours[2] && pieceBack != null && !pieceBack.Intersection && pieceBack.UnitRotation == 0)
					{
						Merge(piece.Center, pieceBack.Center);
					}
					else if (neighbours[3] && pieceLeft != null && !pieceLeft.Intersection && pieceLeft.UnitRotation == 1)
					{
						Merge(piece.Center, pieceLeft.Center);
					}

					break;
				// Elbow
				case 2:
					// Two neighbours. An intersection on a straight run reverts to a strip and
					// merges with both sides. A strip with a corner pair becomes an intersection.
					// A straight strip, or an intersection at a corner, is left unchanged.
					if (piece.Intersection)
					{
						if (neighbours[0] && neighbours[2])
						{
							ConvertToStrip(piece.Center);

							Merge(piece.Center, pieceFront.Center);
							Merge(piece.Center, pieceBack.Center);
						}
						else if (neighbours[1] && neighbours[3])
						{
							ConvertToStrip(piece.Center);

							Merge(piece.Center, pieceRight.Center);
							Merge(piece.Center, pieceLeft.Center);
						}
					}
					// Top Right or Right Top
					else if (neighbours[0] && neighbours[1] || neighbours[1] && neighbours[2] || neighbours[2] && neighbours[3] || neighbours[3] && neighbours[0])
					{
						CreateIntersection(piece, pieceFront, pieceRight, pieceBack, pieceLeft);
					}

					break;
				// Intersection 1
				// Intersection 2
				case 3:
					// Three or four neighbours turn a strip into an intersection; an existing
					// intersection is left as it is.
					if (!piece.Intersection)
					{
						CreateIntersection(piece, pieceFront, pieceRight, pieceBack, pieceLeft);
					}
					break;
				// Intersection 1
				// Intersection 2
				case 4:
					if (!piece.Intersection)
					{
						CreateIntersection(piece, pieceFront, pieceRight, pieceBack, pieceLeft);
					}
					break;
				default:
					break;
			}

			// Each corner copies a neighbour's height for the same world corner, preferring front
			// for corner 1, right for 2, back for 3 and left for 0. The index pairs fit vertices
			// ordered 0 front-left, 1 front-right, 2 back-right, 3 back-left. For example, corner
			// 1 takes the front piece's corner 2, its back-right. Corners with no adjacent
			// neighbour keep their height.
			if (neighbours[0] || neighbours[1])
			{
				if (neighbours[0])
				{
					piece.SetVertexHeight(1, pieceFront.Vertices[2].y);
				}
				else if (neighbours[1])
				{
					piece.SetVertexHeight(1, pieceRight.Vertices[0].y);
				}
			}

			if (neighbours[1] || neighbours[2])
			{
				if (neighbours[1])
				{
					piece.SetVertexHeight(2, pieceRight.Vertices[3].y);
				}
				else if (neighbours[2])
				{
					piece.SetVertexHeight(2, pieceBack.Vertices[1].y);
				}
			}

			if (neighbours[2] || neighbours[3])
			{
				if (neighbours[2])
				{
					piece.SetVertexHeight(3, pieceBack.Vertices[0].y);
				}
				else if (neighbours[3])
				{
					piece.SetVertexHeight(3, pieceLeft.Vertices[2].y);
				}
			}

			if (neighbours[3] || neighbours[0])
			{
				if (neighbours[3])
				{
					piece.SetVertexHeight(0, pieceLeft.Vertices[1].y);
				}
				else if (neighbours[0])
				{
					piece.SetVertexHeight(0, pieceFront.Vertices[3].y);
				}
			}
		}

		public void UpdateCount()
		{
			// For example, section lengths of 400 and 850 give stats_Placed 1.25.
			float count = 0;

			for (int i = 0; i < SectionData.Count; ++i)
			{
				count += SectionData[i].get_Length();
			}

			stats_Placed = count / 1000;
		}

		/// <summary>
		/// Starts at (x-2, z+2) and steps +2 in x per column and -2 in z per row. For example,
		/// centre (10,0,4) puts scan[0,0] at (8,0,6) and scan[2,2] at (12,0,2).
		/// </summary>
		private Scan[,] ScanArea(Vector3 position)
		{
			Scan[,] scan = new Scan[3, 3];

			position = new Vector3(position.x - 2, position.y, position.z + 2);

			Vector3 scanPosition = position;

			for (int z = 0; z < 3; ++z)
			{
				scanPosition.x = position.x;

				for (int x = 0; x < 3; ++x)
				{
					// Half extents of 0.9 keep each probe inside its 2-unit cell horizontally.
					// Only layers 17 to 20 are hit, and triggers are ignored.
					Collider[] values = Physics.OverlapBox(scanPosition, new Vector3(0.9f, 2.9f, 0.9f), Quaternion.identity, (1 << 17) | (1 << 18) | (1 << 19) | (1 << 20), QueryTriggerInteraction.Ignore);

					if (values.Length > 0)
					{
						for (int i = 0; i < values.Length; ++i)
						{
							// When several colliders share a cell, the last one in the returned
							// array sets the recorded layer.
							switch (values[i].gameObject.layer)
							{
								// Road
								case 17:
									scan[x, z] = new Scan(scanPosition, (byte)17);
									break;
								// Sidewalk
								case 18:
									scan[x, z] = new Scan(scanPosition, (byte)18);
									break;
								// Generated Section
								case (byte)19:
									scan[x, z] = new Scan(scanPosition, (byte)19);
									break;
								// Constructed Section
								case (byte)20:
									scan[x, z] = new Scan(scanPosition, (byte)20);
									break;
								default:
									break;
							}
						}
					}
					else
					{
						// Because the mask admits only layers 17 to 20, every hit matches a case
						// above, so each cell gets a Scan. Empty cells get layer 0.
						scan[x, z] = new Scan(scanPosition, (byte)0);
					}

					scanPosition.x += 2;
				}

				scanPosition.z -= 2;
			}

			return scan;
		}


		public Piece get_Piece(int sectionKey, int pieceKey)
		{
			SectionData sd = get_Section(sectionKey);

			if (sd != null)
			{
				return sd.get_Piece(pieceKey);
			}

			return null;
		}


		/// <summary>
		/// Finds the piece in the first section whose bounds contain the position; returns null
		/// when no section does.
		/// </summary>
		public Piece get_Piece(Vector3 position)
		{
			SectionData sd = get_Section(position);

			if (sd != null)
			{
				return sd.get_Piece(position);
			}

			return null;
		}

		public SectionData get_Section(int key)
		{
			for (int i = 0; i < SectionData.Count; ++i)
			{
				if (SectionData[i].Key == key)
					return SectionData[i];
			}

			return null;
		}

		public SectionData get_Section(Piece piece)
		{
			if (piece != null)
      {
				return get_Section(piece.get_SectionKey());
			}

			return null;
		}

		/// <summary>
		/// Overlapping bounds resolve to whichever section comes first in SectionData.
		/// </summary>
		public SectionData get_Section(Vector3 position)
		{
			for (int i = 0; i < SectionData.Count; ++i)
			{
				if (SectionData[i].check_WithinBounds(position))
				{
					return SectionData[i];
				}
			}

			return null;
		}

		public bool AllowPiece(Scan[,] scan, Vector3 position, byte unitRotation)
		{
			if (scan[1, 1].Layer != 0)
				return false;

			return true;
		}

		/// <summary>
		/// Grabs the surrounding sidewalk tiles and performs a scan to check for possible connections.
		/// </summary>
		public bool[] CheckScanSection(Scan[,] scan)
		{
			// A side is true only when its cell holds a section tile (layer 19 or 20); road and
			// plain sidewalk layers do not count.
			bool[] neighbours = new bool[4];

			if (scan[1, 0].Layer == 19 || scan[1, 0].Layer == 20 || scan[1, 0].Layer == 19 || scan[1, 0].Layer == 20)
			{
				neighbours[0] = true;
			}

			if (scan[2, 1].Layer == 19 || scan[2, 1].Layer == 20 || scan[2, 1].Layer == 19 || scan[2, 1].Layer == 20)
			{
				neighbours[1] = true;
			}

			if (scan[1, 2].Layer == 19 || scan[1, 2].Layer == 20 || scan[1, 2].Layer == 19 || scan[1, 2].Layer == 20)
			{
				neighbours[2] = true;
			}

			if (scan[0, 1].Layer == 19 || scan[0, 1].Layer == 20 || scan[0, 1].Layer == 19 || scan[0, 1].Layer == 20)
			{
				neighbours[3] = true;
			}

			return neighbours;
		}

		/// <summary>
		/// Adds a new section piece either to an existing section or to a newly created one.
		/// </summary>
		public void Add(Vector3 position, byte unitRotation)
		{
			// Add to section already holding that space.
			SectionData section = get_Section(position);

			if (section == null)
				section = CreateSection(false, unitRotation);

			section.Add(position, unitRotation);
		}

		public void AddToSection(Vector3 point, Vector3 position, byte unitRotation)
		{
			// point is a neighbour's centre, so the new piece joins that neighbour's section. The
			// piece Add returns, if any, is queued for UpdatePiece.
			SectionData section = get_Section(point);

			if (section == null)
				section = CreateSection(false, unitRotation);

			Piece piece = section.Add(position, unitRotation);

			if (piece != null)
				SecondaryAction = piece;
		}

		/// <summary>
		/// Creates completely new section strip.
		/// </summary>
		public SectionData CreateSection(bool intersection, byte unitRotation)
		{
			// GetKey guarantees the key is not used by any section already in the list.
			int key = GetKey();

			SectionData sectionData = new SectionData(key, intersection, unitRotation);

			SectionData.Add(sectionData);

			return sectionData;
		}

		public void CreateIntersection(Piece piece, Piece front, Piece right, Piece back, Piece left)
		{
			// The intersection point takes x from the front or back neighbour and z from the right
			// or left one, falling back to the piece's own centre.
			Vector3 position = piece.Center;

			if (front != null)
			{
				position.x = front.Center.x;
			}
			else if (back != null)
			{
				position.x = back.Center.x;
			}

			if (right != null)
			{
				position.z = right.Center.z;
			}
			else if (left != null)
			{
				position.z = left.Center.z;
			}

			SectionData sectionData = get_Section(position);

			if (sectionData != null)
			{
				// The strip holding that point is cut there. Split deletes its pieces within 1
				// unit on the cut axis, which clears the cell for the new intersection section.
				Split(sectionData, position, false);
			}

			SectionData newData = CreateSection(true, piece.UnitRotation);

			newData.CreateIntersection(position, piece.Constructed);
		}

		/// <summary>
		/// Handles logic for creating an empty sidewalk section.
		/// </summary>
		public Section CreateSection()
		{
			// Builds the scene object on layer 19, the layer ScanArea reads as a section, parented
			// under Container.
			GameObject gameObject = new GameObject("Sidewalk_Section");

			gameObject.transform.parent = Container;
			gameObject.layer = 19;

			Section section = gameObject.AddComponent<Section>();

			return section;
		}

		/// <summary>
		/// Merges the smaller of the two sections onto the larger one.
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		public void Merge(Vector3 start, Vector3 end)
		{
			// Pieces move from the section with fewer pieces into the other; on a tie, section_A
			// moves into section_B. Each moved piece takes the receiver's key, and unconstructed
			// pieces also have their construction frame re-keyed. The donor is unlisted and
			// destroyed, and the receiver's mesh is rebuilt once.
			SectionData section_A = get_Section(start);
			SectionData section_B = get_Section(end);

			// Does nothing if either point has no section, if either section is an intersection,
			// or if both points lie in one section.
			if (section_A == null || section_B == null || section_A.Intersection || section_B.Intersection || section_A == section_B)
				return;

			Piece[] pieces;

			if (section_A.Pieces.Count > section_B.Pieces.Count)
			{
				// Iterates a copy because section_B.Remove changes Pieces during the loop.
				pieces = section_B.Pieces.ToArray();

				for (int i = 0; i < pieces.Length; ++i)
				{
					pieces[i].set_SectionKey(section_A.Key);

					if (!pieces[i].Constructed)
					{
						CityControl.Instance.Construction.UpdateFrame_Sidewalk(pieces[i].get_Key(), section_A.Key);
					}

					section_A.Add(pieces[i]);
					section_B.Remove(pieces[i]);
				}

				SectionData.Remove(section_B);

				section_B.Destroy();
				section_A.UpdateMesh();
			}
			else
			{
				pieces = section_A.Pieces.ToArray();

				for (int i = 0; i < pieces.Length; ++i)
				{
					pieces[i].set_SectionKey(section_B.Key);

					if (!pieces[i].Constructed)
					{
						CityControl.Instance.Construction.UpdateFrame_Sidewalk(pieces[i].get_Key(), section_B.Key);
					}

					section_B.Add(pieces[i]);
					section_A.Remove(pieces[i]);
				}

				SectionData.Remove(section_A);

				section_A.Destroy();
				section_B.UpdateMesh();
			}
		}

		/// <summary>
		/// Takes a given plot and splits its sidewalk section in half, while also updating the mesh of those new plots.
		/// </summary>
		/// <param name="sectionData"></param>
		/// <param name="position"></param>
		/// <param name="destroyNode"></param>
		public void Split(SectionData sectionData, Vector3 position, bool destroyNode)
		{
			// Both halves get fresh keys but join SectionData only if check_IsRelevant passes.
			SectionData sectionA = new SectionData(GetKey(), false, sectionData.UnitRotation);
			SectionData sectionB = new SectionData(GetKey(), false, sectionData.UnitRotation);

			Piece[] pieces = sectionData.Pieces.ToArray();

			// A section with no pieces is simply removed and destroyed.
			if (pieces.Length <= 0)
			{
				// destroy section
				sectionData.SetActive(false);

				SectionData.Remove(sectionData);

				sectionData.Destroy();

				return;
			}

			bool splitVertical;

			// If the first and last pieces share x, the run lies along z and is cut on z;
			// otherwise it is cut on x. A single piece is compared with the cut position instead.
			if (pieces.Length > 1 ? pieces[0].Center.x == pieces[pieces.Length - 1].Center.x : pieces[0].Center.x == position.x)
			{
				splitVertical = true;
			}
			else
			{
				splitVertical = false;
			}

			float leftBound, rightBound;

			// Vertial
			if (splitVertical)
			{
				// Pieces at least 1 unit past the cut go to A (higher coordinate) or to B (lower),
				// and anything closer is deleted. For example, a cut at z 10 with pieces at z 6,
				// 8, 10 and 12 sends 12 to A, 6 and 8 to B, and removes 10.
				leftBound = position.z + 1;
				rightBound = position.z - 1;

				// LIST SORTING
				for (int i = 0; i < pieces.Length; ++i)
				{
					if (pieces[i].Center.z >= leftBound)
					{
						pieces[i].set_SectionKey(sectionA.Key);

						if (!pieces[i].Constructed)
						{
							CityControl.Instance.Construction.UpdateFrame_Sidewalk(pieces[i].get_Key(), sectionA.Key);
						}

						sectionA.Add(pieces[i]);
						sectionData.Remove(pieces[i]);
					}
					else if (pieces[i].Center.z <= rightBound)
					{
						pieces[i].set_SectionKey(sectionB.Key);

						if (!pieces[i].Constructed)
						{
							CityControl.Instance.Construction.UpdateFrame_Sidewalk(pieces[i].get_Key(), sectionB.Key);
						}

						sectionB.Add(pieces[i]);
						sectionData.Remove(pieces[i]);
					}
					else
					{
						if (SecondaryActions.Contains(pieces[i]))
							SecondaryActions.Remove(pieces[i]);

						pieces[i].Remove();
					}
				}
			}
			// Horizontial
			else
			{
				leftBound = position.x + 1;
				rightBound = position.x - 1;

				// LIST SORTING
				for (int i = 0; i < pieces.Length; ++i)
				{
					if (pieces[i].Center.x >= leftBound)
					{
						pieces[i].set_SectionKey(sectionA.Key);

						if (!pieces[i].Constructed)
						{
							CityControl.Instance.Construction.UpdateFrame_Sidewalk(pieces[i].get_Key(), sectionA.Key);
						}

						sectionA.Add(pieces[i]);
						sectionData.Remove(pieces[i]);
					}
					else if (pieces[i].Center.x <= rightBound)
					{
						pieces[i].set_SectionKey(sectionB.Key);

						if (!pieces[i].Constructed)
						{
							CityControl.Instance.Construction.UpdateFrame_Sidewalk(pieces[i].get_Key(), sectionB.Key);
						}

						sectionB.Add(pieces[i]);
						sectionData.Remove(pieces[i]);
					}
					else
					{
						if (SecondaryActions.Contains(pieces[i]))
							SecondaryActions.Remove(pieces[i]);

						pieces[i].Remove();
					}
				}
			}

			// A half that fails check_IsRelevant is destroyed without ever being listed.
			if (sectionA.check_IsRelevant())
			{
				SectionData.Add(sectionA);
				sectionA.UpdateMesh();
			}
			else
			{
				sectionA.Destroy();
			}

			if (sectionB.check_IsRelevant())
			{
				SectionData.Add(sectionB);
				sectionB.UpdateMesh();
			}
			else
			{
				sectionB.Destroy();
			}

			sectionData.SetActive(false);

			SectionData.Remove(sectionData);

			sectionData.Destroy();
		}

		/// <summary>
		/// Converts the section piece at the given position into a strip.
		/// </summary>
		/// <param name="position"></param>
		public void ConvertToStrip(Vector3 position)
		{
			SectionData section = get_Section(position);

			if (section != null)
				section.ConvertToStrip(position);
		}

		/// <summary>
		/// Handles removing sidewalk tiles.
		/// </summary>
		public void Remove(Piece piece)
		{
			if (piece == null)
				return;

			Vector3 position = piece.Center;

			// Looks up by the piece's stored key, then falls back to a bounds lookup at its
			// centre.
			SectionData sectionData = get_Section(piece.get_SectionKey());

			// This happens when the sectionKey becomes desynced with the sectionData it thinks it is in.
			if (sectionData == null)
			{
				sectionData = get_Section(position);
			}

			if (sectionData != null)
			{
				piece.RemovePedestrianNode();

				sectionData.Remove(piece);

				// An intersection section is dropped whole. A strip is split at the piece, so the
				// remaining pieces form at most two sections.
				if (piece.Intersection)
				{
					SectionData.Remove(sectionData);
					sectionData.Destroy();
				}
				else
				{
					Split(sectionData, position, true);
				}

				// Only constructed pieces adjust the wallet, add 2 to stats_Removed, update the
				// Steam statistic when its manager exists, and report one DESTRUCTION job action.
				if (piece.Constructed)
				{
					CityControl.Instance.Wallet.AdjustWallet(25);
					CityControl.Instance.Wallet.AdjustWallet(position, Vector3.up, 25, false);
					stats_Removed += 2.0f;

					if (Brivenex.Steam.SteamManager.Instance != null)
					{
						Brivenex.Steam.SteamManager.Instance.update_Sidewalks_Removed(2.0f);
					}

					CityControl.Instance.Jobs.JobAction(Brivenex.City.Jobs.Type.DESTRUCTION, piece, 1);
				}

				// Check around current position to update the neighbouring pieces (3x3 area around position).

				if (sectionData != null)
				{
					UpdateArea(position);
				}
			}
			else
			{
				UnityEngine.Debug.Log("<color=red>ERROR</color>: sectionData == null");
			}
		}

		public void UpdateArea(Vector3 position)
		{
			// Collects neighbour centres first, then re-resolves each by position just before
			// UpdatePiece, because an earlier update can merge or split sections. A piece no
			// longer found gives null, which UpdatePiece ignores.
			Scan[,] scan = ScanArea(position);

			if (scan != null)
			{
				bool[] neighbours = null;

				neighbours = CheckScanSection(scan);

				List<Vector3> neighbourPositions = new List<Vector3>();

				if (neighbours[0])
				{
					Piece pieceFront = get_Piece(scan[1, 0].Position);

					if (pieceFront != null)
						neighbourPositions.Add(pieceFront.Center);
				}

				if (neighbours[1])
				{
					Piece pieceRight = get_Piece(scan[2, 1].Position);

					if (pieceRight != null)
						neighbourPositions.Add(pieceRight.Center);
				}

				if (neighbours[2])
				{
					Piece pieceBack = get_Piece(scan[1, 2].Position);

					if (pieceBack != null)
						neighbourPositions.Add(pieceBack.Center);
				}

				if (neighbours[3])
				{
					Piece pieceLeft = get_Piece(scan[0, 1].Position);

					if (pieceLeft != null)
						neighbourPositions.Add(pieceLeft.Center);
				}

				for (int i = 0; i < neighbourPositions.Count; ++i)
				{
					UpdatePiece(get_Piece(neighbourPositions[i]));
				}
			}
		}

		/// <summary>
		/// Generates a new key that is not already in use before assigning to the object.
		/// </summary>
		public int GetKey()
		{
			// The int overload of Range excludes its maximum, so keys run from int.MinValue to
			// int.MaxValue - 1. The loop retries until no listed section already uses the key.
			int key = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

			while (Contains(key))
			{
				key = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
			}

			return key;
		}

		public bool Contains(int key)
		{
			for (int i = SectionData.Count - 1; i >= 0; i--)
			{
				if (SectionData[i].Key == key)
					return true;
			}

			return false;
		}

		# endregion
	}
}
