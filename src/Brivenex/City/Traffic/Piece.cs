/*
 * Keeps the traffic lane graph of one road piece in step with the road grid around it. A piece
 * that is not straight is classified from which of its four neighbours hold road pieces, as a
 * turn, three-way or four-way, and the exact shape is packed into the IntersectionType code.
 * UpdateTraffic debounces requests and later runs ConnectNodes, which looks up the matching
 * Road.Piece, classifies this piece, then calls SetForward, SetRight, SetBackward and SetLeft.
 * Those methods write Local links, LaneChange lists and Other links on this piece's nodes and on
 * the neighbours' nodes. Because neighbour nodes are overwritten in place, the piece that connects
 * last decides the shared links. Remove clears straight-through Other links and destroys the
 * object.
 */
using System;
using Brivenex.City.Infrastructure.Road;
using UnityEngine;
using Road = Brivenex.City.Infrastructure.Road;

namespace Brivenex.City.Traffic
{
	/// <summary>
	/// Keys and node arrays come from serialization or Initialize. Links between pieces are built
	/// by the ConnectNodes overloads, the four Set methods and SetStraightPaths, and they mutate
	/// the neighbour's nodes as well as this piece's.
	/// </summary>
	public class Piece : MonoBehaviour
	{
		/// <summary>
		/// SectionKey and PieceKey are compared as a pair with the original pair carried by
		/// Road.Piece.PieceKeyUpdate, and only an exact match on both is renamed.
		/// </summary>
		[SerializeField]
		public int SectionKey;

		[SerializeField]
		public int PieceKey;

		/// <summary>
		/// Chooses the connection path. NORMAL goes to ConnectNodes_Normal; any other value
		/// re-probes the neighbours and is reclassified by SetTrafficType. It also decides how the
		/// IntersectionType getter reads UnitRotation.
		/// </summary>
		[SerializeField]
		public RoadType RoadType;

		/// <summary>
		/// The switches here handle 0 to 3. ConnectNodes copies this value from the road piece, and
		/// SetTrafficType may then overwrite it through the IntersectionType setter. For straight
		/// pieces, 0 and 2 lay the two lane nodes along x and 1 and 3 along z.
		/// </summary>
		[SerializeField]
		public byte UnitRotation;

		/// <summary>
		/// The layout depends on shape. A straight piece uses only [0], and a turn uses [0] and
		/// [1]. On three- and four-way pieces each side uses four slots across both arrays. Front
		/// uses [0] as the nodes neighbours point at, with RightNodes[3] and LeftNodes[7] pointed
		/// at the neighbour. Right uses [2] with LeftNodes[1] and RightNodes[5]. Back uses [4] with
		/// LeftNodes[3] and RightNodes[7]. Left uses [6] with LeftNodes[5] and RightNodes[1]. An
		/// array shorter than its shape's slots makes the Set methods throw
		/// IndexOutOfRangeException.
		/// </summary>
		[SerializeField]
		public Node[] LeftNodes;

		/// <summary>
		/// Filled in parallel with LeftNodes, with the per-side slots listed there. On a straight
		/// piece RightNodes[0] and LeftNodes[0] are linked in opposite directions, and which one
		/// points ahead depends on UnitRotation (see ConnectNodes_Normal).
		/// </summary>
		[SerializeField]
		public Node[] RightNodes;

		/// <summary>
		/// Set to true when UpdateTraffic schedules a connection and back to false when the
		/// parameterless ConnectNodes finishes. The Road.Piece overload does not touch it.
		/// </summary>
		[SerializeField]
		public bool UpdateConnection;

		/// <summary>
		/// Packs shape and rotation into one code. Turns are 0 to 3 (the rotation itself),
		/// three-ways are 4 to 7 (rotation + 4), the four-way is 8, and any other RoadType,
		/// including NORMAL, is 9. The four Set methods and RemoveStraightPaths switch on this
		/// code, and none has a case for 9.
		/// </summary>
		public byte IntersectionType
		{
			get
			{
				RoadType roadType = RoadType;
				switch (roadType)
				{
				case RoadType.TURN:
					return UnitRotation;
				case RoadType.THREEWAY:
					// Example: THREEWAY with UnitRotation 2 gives 6. The value is not reduced
					// modulo 4, so the result is only in 4..7 while UnitRotation stays in 0..3.
					return (byte)(UnitRotation + 4);
				case RoadType.FOURWAY:
					return 8;
				default:
					return 9;
				}
			}
			// Writes only UnitRotation: the value modulo 4 for 0 to 7, and 0 for 8 or anything
			// else. RoadType is left alone, so callers set RoadType first for the getter to read
			// the same code back. Example: under THREEWAY, setting 5 stores 1 and the getter
			// returns 1 + 4 = 5, but under TURN the same store reads back as 1.
			set
			{
				switch (value)
				{
				case 0:
					UnitRotation = 0;
					break;
				case 1:
					UnitRotation = 1;
					break;
				case 2:
					UnitRotation = 2;
					break;
				case 3:
					UnitRotation = 3;
					break;
				case 4:
					UnitRotation = 0;
					break;
				case 5:
					UnitRotation = 1;
					break;
				case 6:
					UnitRotation = 2;
					break;
				case 7:
					UnitRotation = 3;
					break;
				case 8:
					UnitRotation = 0;
					break;
				default:
					UnitRotation = 0;
					break;
				}
			}
		}

		/// <summary>
		/// Only assigns the key pair that OnPieceKeyUpdate matches against. It neither connects
		/// nodes nor schedules UpdateTraffic.
		/// </summary>
		public void Initialize(int sectionKey, int pieceKey)
		{
			SectionKey = sectionKey;
			PieceKey = pieceKey;
		}

		/// <summary>
		/// Subscribes to the static PieceKeyUpdate event while enabled. OnDisable removes the same
		/// handler, so repeated enable/disable cycles never leave more than one subscription.
		/// </summary>
		private void OnEnable()
		{
			Road.Piece.PieceKeyUpdate += OnPieceKeyUpdate;
		}

		private void OnDisable()
		{
			Road.Piece.PieceKeyUpdate -= OnPieceKeyUpdate;
			// Discards a ConnectNodes still waiting from UpdateTraffic, so it does not run later
			// on a disabled piece.
			CancelInvoke();
		}

		/// <summary>
		/// Debounces connection requests, because each call restarts a one-second timer. Example:
		/// calls at 0 s and 0.5 s give a single ConnectNodes at about 1.5 s.
		/// </summary>
		public void UpdateTraffic()
		{
			UpdateConnection = true;
			// CancelInvoke without arguments cancels every pending Invoke on this component, not
			// only ConnectNodes.
			if (IsInvoking())
			{
				CancelInvoke();
			}
			// The method is looked up by its name string, so the compiler does not check this
			// against a rename of ConnectNodes.
			Invoke("ConnectNodes", 1f);
		}

		/// <summary>
		/// Both keys must equal the original pair. Example: a piece holding (3, 7) becomes (4, 2)
		/// on an event 3→4, 7→2, while a piece holding (3, 8) is left alone. Each subscribed piece
		/// with a matching pair is renamed.
		/// </summary>
		private void OnPieceKeyUpdate(int originalSectionKey, int newSectionKey, int originalPieceKey, int newPieceKey)
		{
			if (SectionKey == originalSectionKey && PieceKey == originalPieceKey)
			{
				SectionKey = newSectionKey;
				PieceKey = newPieceKey;
			}
		}

		/// <summary>
		/// Classifies the piece from which sides have a neighbouring road piece, writing RoadType
		/// and, for turns and junctions, the rotation through IntersectionType. ConnectNodes fills
		/// the flags from lookups made with rotation argument 0, independent of this piece's
		/// UnitRotation.
		/// </summary>
		public void SetTrafficType(bool front, bool right, bool back, bool left)
		{
			int openSides = 0;
			if (front)
			{
				openSides++;
			}
			if (right)
			{
				openSides++;
			}
			if (back)
			{
				openSides++;
			}
			if (left)
			{
				openSides++;
			}
			// Example: front, right and back set but left not gives 3 open sides, so RoadType
			// becomes THREEWAY with code 4 and UnitRotation becomes 0.
			switch (openSides)
			{
			// Zero or one open side stays straight. UnitRotation is not changed here, so it keeps
			// the value ConnectNodes copied from the road piece.
			case 0:
				RoadType = RoadType.NORMAL;
				break;
			case 1:
				RoadType = RoadType.NORMAL;
				break;
			case 2:
				// Adjacent pairs become turns: back+left is 0, left+front is 1, front+right is 2
				// and right+back is 3. RoadType is assigned before IntersectionType because the
				// setter stores only UnitRotation.
				if (back && left)
				{
					RoadType = RoadType.TURN;
					IntersectionType = 0;
				}
				else if (left && front)
				{
					RoadType = RoadType.TURN;
					IntersectionType = 1;
				}
				else if (front && right)
				{
					RoadType = RoadType.TURN;
					IntersectionType = 2;
				}
				else if (right && back)
				{
					RoadType = RoadType.TURN;
					IntersectionType = 3;
				}
				else if (front && back)
				{
					RoadType = RoadType.NORMAL;
				}
				else if (right && left)
				{
					RoadType = RoadType.NORMAL;
				}
				break;
			// With three open sides, the missing side picks the code: no left gives 4, no front 5,
			// no right 6 and no back 7. Exactly one flag is false in this case, so one branch
			// always runs.
			case 3:
				RoadType = RoadType.THREEWAY;
				if (!left)
				{
					IntersectionType = 4;
				}
				else if (!front)
				{
					IntersectionType = 5;
				}
				else if (!right)
				{
					IntersectionType = 6;
				}
				else if (!back)
				{
					IntersectionType = 7;
				}
				break;
			// All four sides open gives FOURWAY, and setting 8 stores UnitRotation 0.
			case 4:
				RoadType = RoadType.FOURWAY;
				IntersectionType = 8;
				break;
			}
		}

		/// <summary>
		/// Target of the delayed call from UpdateTraffic. It looks up the road piece at this
		/// object's transform position and connects against it. UpdateConnection is cleared
		/// afterwards even when the lookup returned null and the overload has already called
		/// Remove.
		/// </summary>
		public void ConnectNodes()
		{
			ConnectNodes(GetPieceAt(base.transform.position));
			UpdateConnection = false;
		}

		/// <summary>
		/// Rebuilds this piece's links against its road piece. A null road piece makes the traffic
		/// piece remove itself.
		/// </summary>
		public void ConnectNodes(Road.Piece piece)
		{
			if (piece == null)
			{
				// Remove destroys this GameObject, so nothing else runs for a missing road piece.
				Remove();
				return;
			}
			// The road piece's rotation is adopted first. For turns and junctions, SetTrafficType
			// below may replace it with the rotation implied by the open sides.
			UnitRotation = piece.UnitRotation;
			// A piece that is already NORMAL is never reclassified here. It skips the neighbour
			// probe and SetTrafficType and goes straight to ConnectNodes_Normal.
			if (RoadType == RoadType.NORMAL)
			{
				ConnectNodes_Normal(piece);
				return;
			}
			// Looks up the road piece at the point Brivenexf.Step returns for each direction from
			// the road piece's Center, with rotation argument 0 and distance 6. The sides are
			// therefore taken in the same fixed frame SetTrafficType expects. Unlike the straight
			// path, this path moves no nodes.
			Road.Piece pieceAt = GetPieceAt(Brivenexf.Step(Direction.FORWARD, piece.Center, 0, 6f));
			Road.Piece pieceAt2 = GetPieceAt(Brivenexf.Step(Direction.RIGHT, piece.Center, 0, 6f));
			Road.Piece pieceAt3 = GetPieceAt(Brivenexf.Step(Direction.BACKWARD, piece.Center, 0, 6f));
			Road.Piece pieceAt4 = GetPieceAt(Brivenexf.Step(Direction.LEFT, piece.Center, 0, 6f));
			// Presence alone decides the shape, so a neighbour counts as open even with no
			// TrafficPiece. If the result is NORMAL, IntersectionType reads 9 and the Set calls
			// below match no case.
			SetTrafficType(pieceAt != null, pieceAt2 != null, pieceAt3 != null, pieceAt4 != null);
			// Each Set call reads the neighbour's current RoadType and IntersectionType and writes
			// links into both pieces. A neighbour not yet reclassified is therefore linked
			// according to its previous shape.
			if (pieceAt != null && pieceAt.TrafficPiece != null)
			{
				SetForward(pieceAt);
			}
			if (pieceAt2 != null && pieceAt2.TrafficPiece != null)
			{
				SetRight(pieceAt2);
			}
			if (pieceAt3 != null && pieceAt3.TrafficPiece != null)
			{
				SetBackward(pieceAt3);
			}
			if (pieceAt4 != null && pieceAt4.TrafficPiece != null)
			{
				SetLeft(pieceAt4);
			}
			// Links straight neighbours on opposite sides to each other. A turn never has both
			// sides of a pair present, so for a turn this changes nothing.
			SetStraightPaths(pieceAt, pieceAt2, pieceAt3, pieceAt4);
		}

		/// <summary>
		/// Places the two lane nodes of a straight piece and links them to the pieces directly
		/// ahead and behind along the road piece's rotation. One node of this piece is pointed at
		/// the neighbour, and the neighbour's node on the other lane is pointed back at this piece,
		/// so each call writes into both pieces.
		/// </summary>
		private void ConnectNodes_Normal(Road.Piece piece)
		{
			// The only caller, ConnectNodes, has already returned on null, so this branch does not
			// run from there.
			if (piece == null)
			{
				Remove();
				return;
			}
			Vector3 center = piece.Center;
			Vector3 center2 = piece.Center;
			// Both nodes sit 0.11 above the road piece's Center.
			center.y += 0.11f;
			center2.y += 0.11f;
			// Rotations 0 and 2 spread the nodes 2.5 either side along x, and 1 and 3 do so along
			// z. Opposite rotations place the nodes identically and differ only in which node the
			// code below links ahead. Example: Center (10, 0, 20) with rotation 0 puts
			// LeftNodes[0] at (7.5, 0.11, 20) and RightNodes[0] at (12.5, 0.11, 20). Rotation 1
			// puts them at (10, 0.11, 22.5) and (10, 0.11, 17.5). Any other rotation leaves both
			// at Center plus the height offset.
			switch (UnitRotation)
			{
			case 0:
				center.x -= 2.5f;
				center2.x += 2.5f;
				break;
			case 1:
				center.z += 2.5f;
				center2.z -= 2.5f;
				break;
			case 2:
				center.x -= 2.5f;
				center2.x += 2.5f;
				break;
			case 3:
				center.z += 2.5f;
				center2.z -= 2.5f;
				break;
			}
			// A straight piece uses only slot [0] of each array, so both arrays need at least one
			// node.
			LeftNodes[0].transform.position = center;
			RightNodes[0].transform.position = center2;
			// The forward neighbour is looked up with the road piece's own rotation and distance
			// 2, unlike the fixed-frame distance-6 probes in ConnectNodes.
			Road.Piece pieceAt = GetPieceAt(Brivenexf.Step(Direction.FORWARD, piece.Center, piece.UnitRotation, 2f));
			if (pieceAt != null && pieceAt.TrafficPiece != null)
			{
				// For rotations 0 and 1, this piece's RightNodes[0] links to the forward neighbour
				// and the neighbour links back into LeftNodes[0]; rotations 2 and 3 swap those
				// roles. Each rotation addresses the neighbour's side that faces this piece:
				// rotation 0 its back side, 1 its left, 2 its front and 3 its right.
				switch (UnitRotation)
				{
				case 0:
					// Straight to straight: one Local link each way, both on slot [0].
					if (pieceAt.TrafficPiece.RoadType == RoadType.NORMAL)
					{
						RightNodes[0].Local = pieceAt.TrafficPiece.RightNodes[0];
						pieceAt.TrafficPiece.LeftNodes[0].Local = LeftNodes[0];
					}
					else
					{
						// A turn neighbour is linked only when its open sides include the back,
						// which are codes 0 and 3. For other turn codes, existing links are left
						// as they were.
						switch (pieceAt.TrafficPiece.IntersectionType)
						{
						// Turn 0 links RightNodes[0] to the turn's LeftNodes[0] and points the
						// turn's RightNodes[1] back at LeftNodes[0]. Turn 3 uses the turn's
						// RightNodes[0] and LeftNodes[1] instead.
						case 0:
							RightNodes[0].Local = pieceAt.TrafficPiece.LeftNodes[0];
							pieceAt.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
							break;
						case 3:
							RightNodes[0].Local = pieceAt.TrafficPiece.RightNodes[0];
							pieceAt.TrafficPiece.LeftNodes[1].Local = LeftNodes[0];
							break;
						// Joining a junction's back side: code 4 (no left) offers only
						// RightNodes[4], with LeftNodes[3] linking back. Code 6 (no right) offers
						// only LeftNodes[4], with RightNodes[7] linking back. Codes 5 and 8 offer
						// both. Code 7 has no back side and is skipped.
						case 4:
							// Local is cleared and the choices go into LaneChange instead.
							// LaneChange is emptied first so that reconnecting does not accumulate
							// duplicate entries.
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[4]);
							pieceAt.TrafficPiece.LeftNodes[3].Local = LeftNodes[0];
							break;
						case 5:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[4]);
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[4]);
							pieceAt.TrafficPiece.LeftNodes[3].Local = LeftNodes[0];
							pieceAt.TrafficPiece.RightNodes[7].Local = LeftNodes[0];
							break;
						case 6:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[4]);
							pieceAt.TrafficPiece.RightNodes[7].Local = LeftNodes[0];
							break;
						case 8:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[4]);
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[4]);
							pieceAt.TrafficPiece.LeftNodes[3].Local = LeftNodes[0];
							pieceAt.TrafficPiece.RightNodes[7].Local = LeftNodes[0];
							break;
						}
					}
					break;
				// Rotation 1 faces the neighbour's left side. That covers turns 0 and 1 and
				// junction codes 5 to 8, through slots [6] with LeftNodes[5] and RightNodes[1].
				// Code 4 has no left side.
				case 1:
					if (pieceAt.TrafficPiece.RoadType == RoadType.NORMAL)
					{
						RightNodes[0].Local = pieceAt.TrafficPiece.RightNodes[0];
						pieceAt.TrafficPiece.LeftNodes[0].Local = LeftNodes[0];
					}
					else
					{
						switch (pieceAt.TrafficPiece.IntersectionType)
						{
						case 0:
							RightNodes[0].Local = pieceAt.TrafficPiece.RightNodes[0];
							pieceAt.TrafficPiece.LeftNodes[1].Local = LeftNodes[0];
							break;
						case 1:
							RightNodes[0].Local = pieceAt.TrafficPiece.LeftNodes[0];
							pieceAt.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
							break;
						// Code 5 (no front) offers only RightNodes[6] with LeftNodes[5], code 7
						// (no back) only LeftNodes[6] with RightNodes[1], and codes 6 and 8 offer
						// both.
						case 5:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[6]);
							pieceAt.TrafficPiece.LeftNodes[5].Local = LeftNodes[0];
							break;
						case 6:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[6]);
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[6]);
							pieceAt.TrafficPiece.LeftNodes[5].Local = LeftNodes[0];
							pieceAt.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
							break;
						case 7:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[6]);
							pieceAt.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
							break;
						case 8:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[6]);
							RightNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[6]);
							pieceAt.TrafficPiece.LeftNodes[5].Local = LeftNodes[0];
							pieceAt.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
							break;
						}
					}
					break;
				// Rotation 2 links through LeftNodes[0] and faces the neighbour's front side. That
				// covers turns 1 and 2 and junction codes 4, 6, 7 and 8, through slots [0] with
				// RightNodes[3] and LeftNodes[7]. Code 5 has no front.
				case 2:
					if (pieceAt.TrafficPiece.RoadType == RoadType.NORMAL)
					{
						LeftNodes[0].Local = pieceAt.TrafficPiece.LeftNodes[0];
						pieceAt.TrafficPiece.RightNodes[0].Local = RightNodes[0];
					}
					else
					{
						switch (pieceAt.TrafficPiece.IntersectionType)
						{
						case 1:
							LeftNodes[0].Local = pieceAt.TrafficPiece.RightNodes[0];
							pieceAt.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
							break;
						case 2:
							LeftNodes[0].Local = pieceAt.TrafficPiece.LeftNodes[0];
							pieceAt.TrafficPiece.RightNodes[1].Local = RightNodes[0];
							break;
						// Code 4 (no left) offers only LeftNodes[0] with RightNodes[3], code 6 (no
						// right) only RightNodes[0] with LeftNodes[7], and codes 7 and 8 offer
						// both.
						case 4:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[0]);
							pieceAt.TrafficPiece.RightNodes[3].Local = RightNodes[0];
							break;
						case 6:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[0]);
							pieceAt.TrafficPiece.LeftNodes[7].Local = RightNodes[0];
							break;
						case 7:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[0]);
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[0]);
							pieceAt.TrafficPiece.LeftNodes[7].Local = RightNodes[0];
							pieceAt.TrafficPiece.RightNodes[3].Local = RightNodes[0];
							break;
						case 8:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[0]);
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[0]);
							pieceAt.TrafficPiece.LeftNodes[7].Local = RightNodes[0];
							pieceAt.TrafficPiece.RightNodes[3].Local = RightNodes[0];
							break;
						}
					}
					break;
				// Rotation 3 faces the neighbour's right side. That covers turns 2 and 3 and
				// junction codes 4, 5, 7 and 8, through slots [2] with LeftNodes[1] and
				// RightNodes[5]. Code 6 has no right.
				case 3:
					if (pieceAt.TrafficPiece.RoadType == RoadType.NORMAL)
					{
						LeftNodes[0].Local = pieceAt.TrafficPiece.LeftNodes[0];
						pieceAt.TrafficPiece.RightNodes[0].Local = RightNodes[0];
					}
					else
					{
						switch (pieceAt.TrafficPiece.IntersectionType)
						{
						case 2:
							LeftNodes[0].Local = pieceAt.TrafficPiece.RightNodes[0];
							pieceAt.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
							break;
						case 3:
							LeftNodes[0].Local = pieceAt.TrafficPiece.LeftNodes[0];
							pieceAt.TrafficPiece.RightNodes[1].Local = RightNodes[0];
							break;
						// Code 5 (no front) offers only LeftNodes[2] with RightNodes[5], code 7
						// (no back) only RightNodes[2] with LeftNodes[1], and codes 4 and 8 offer
						// both.
						case 4:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[2]);
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[2]);
							pieceAt.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
							pieceAt.TrafficPiece.RightNodes[5].Local = RightNodes[0];
							break;
						case 5:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[2]);
							pieceAt.TrafficPiece.RightNodes[5].Local = RightNodes[0];
							break;
						case 7:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[2]);
							pieceAt.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
							break;
						case 8:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.RightNodes[2]);
							LeftNodes[0].LaneChange.Add(pieceAt.TrafficPiece.LeftNodes[2]);
							pieceAt.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
							pieceAt.TrafficPiece.RightNodes[5].Local = RightNodes[0];
							break;
						}
					}
					break;
				}
			}
			// The backward neighbour reuses the forward tables turned half-way round: rotation r
			// here behaves as forward rotation (r + 2) mod 4. Example: rotation 1 here matches
			// forward rotation 3, addressing the neighbour's right side. With both blocks, each of
			// RightNodes[0] and LeftNodes[0] gets one outgoing link.
			Road.Piece pieceAt2 = GetPieceAt(Brivenexf.Step(Direction.BACKWARD, piece.Center, piece.UnitRotation, 2f));
			if (pieceAt2 != null && pieceAt2.TrafficPiece != null)
			{
				switch (UnitRotation)
				{
				// Mirrors forward rotation 2: LeftNodes[0] links into the neighbour's front side.
				case 0:
					if (pieceAt2.TrafficPiece.RoadType == RoadType.NORMAL)
					{
						LeftNodes[0].Local = pieceAt2.TrafficPiece.LeftNodes[0];
						pieceAt2.TrafficPiece.RightNodes[0].Local = RightNodes[0];
					}
					else
					{
						switch (pieceAt2.TrafficPiece.IntersectionType)
						{
						case 1:
							LeftNodes[0].Local = pieceAt2.TrafficPiece.RightNodes[0];
							pieceAt2.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
							break;
						case 2:
							LeftNodes[0].Local = pieceAt2.TrafficPiece.LeftNodes[0];
							pieceAt2.TrafficPiece.RightNodes[1].Local = RightNodes[0];
							break;
						case 4:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[0]);
							pieceAt2.TrafficPiece.RightNodes[3].Local = RightNodes[0];
							break;
						case 6:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[0]);
							pieceAt2.TrafficPiece.LeftNodes[7].Local = RightNodes[0];
							break;
						case 7:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[0]);
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[0]);
							pieceAt2.TrafficPiece.LeftNodes[7].Local = RightNodes[0];
							pieceAt2.TrafficPiece.RightNodes[3].Local = RightNodes[0];
							break;
						case 8:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[0]);
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[0]);
							pieceAt2.TrafficPiece.LeftNodes[7].Local = RightNodes[0];
							pieceAt2.TrafficPiece.RightNodes[3].Local = RightNodes[0];
							break;
						}
					}
					break;
				// Mirrors forward rotation 3, addressing the neighbour's right side through slots
				// [2], LeftNodes[1] and RightNodes[5].
				case 1:
					if (pieceAt2.TrafficPiece.RoadType == RoadType.NORMAL)
					{
						LeftNodes[0].Local = pieceAt2.TrafficPiece.LeftNodes[0];
						pieceAt2.TrafficPiece.RightNodes[0].Local = RightNodes[0];
					}
					else
					{
						switch (pieceAt2.TrafficPiece.IntersectionType)
						{
						case 2:
							LeftNodes[0].Local = pieceAt2.TrafficPiece.RightNodes[0];
							pieceAt2.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
							break;
						case 3:
							LeftNodes[0].Local = pieceAt2.TrafficPiece.LeftNodes[0];
							pieceAt2.TrafficPiece.RightNodes[1].Local = RightNodes[0];
							break;
						case 4:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[2]);
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[2]);
							pieceAt2.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
							pieceAt2.TrafficPiece.RightNodes[5].Local = RightNodes[0];
							break;
						case 5:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[2]);
							pieceAt2.TrafficPiece.RightNodes[5].Local = RightNodes[0];
							break;
						case 7:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[2]);
							pieceAt2.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
							break;
						case 8:
							LeftNodes[0].LaneChange.Clear();
							LeftNodes[0].Local = null;
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[2]);
							LeftNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[2]);
							pieceAt2.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
							pieceAt2.TrafficPiece.RightNodes[5].Local = RightNodes[0];
							break;
						}
					}
					break;
				// Mirrors forward rotation 0: RightNodes[0] links into the neighbour's back side.
				case 2:
					if (pieceAt2.TrafficPiece.RoadType == RoadType.NORMAL)
					{
						RightNodes[0].Local = pieceAt2.TrafficPiece.RightNodes[0];
						pieceAt2.TrafficPiece.LeftNodes[0].Local = LeftNodes[0];
					}
					else
					{
						switch (pieceAt2.TrafficPiece.IntersectionType)
						{
						case 0:
							RightNodes[0].Local = pieceAt2.TrafficPiece.LeftNodes[0];
							pieceAt2.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
							break;
						case 3:
							RightNodes[0].Local = pieceAt2.TrafficPiece.RightNodes[0];
							pieceAt2.TrafficPiece.LeftNodes[1].Local = LeftNodes[0];
							break;
						case 4:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[4]);
							pieceAt2.TrafficPiece.LeftNodes[3].Local = LeftNodes[0];
							break;
						case 5:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[4]);
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[4]);
							pieceAt2.TrafficPiece.LeftNodes[3].Local = LeftNodes[0];
							pieceAt2.TrafficPiece.RightNodes[7].Local = LeftNodes[0];
							break;
						case 6:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[4]);
							pieceAt2.TrafficPiece.RightNodes[7].Local = LeftNodes[0];
							break;
						case 8:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[4]);
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[4]);
							pieceAt2.TrafficPiece.LeftNodes[3].Local = LeftNodes[0];
							pieceAt2.TrafficPiece.RightNodes[7].Local = LeftNodes[0];
							break;
						}
					}
					break;
				// Mirrors forward rotation 1, addressing the neighbour's left side through slots
				// [6], LeftNodes[5] and RightNodes[1].
				case 3:
					if (pieceAt2.TrafficPiece.RoadType == RoadType.NORMAL)
					{
						RightNodes[0].Local = pieceAt2.TrafficPiece.RightNodes[0];
						pieceAt2.TrafficPiece.LeftNodes[0].Local = LeftNodes[0];
					}
					else
					{
						switch (pieceAt2.TrafficPiece.IntersectionType)
						{
						case 0:
							RightNodes[0].Local = pieceAt2.TrafficPiece.RightNodes[0];
							pieceAt2.TrafficPiece.LeftNodes[1].Local = LeftNodes[0];
							break;
						case 1:
							RightNodes[0].Local = pieceAt2.TrafficPiece.LeftNodes[0];
							pieceAt2.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
							break;
						case 5:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[6]);
							pieceAt2.TrafficPiece.LeftNodes[5].Local = LeftNodes[0];
							break;
						case 6:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[6]);
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[6]);
							pieceAt2.TrafficPiece.LeftNodes[5].Local = LeftNodes[0];
							pieceAt2.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
							break;
						case 7:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[6]);
							pieceAt2.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
							break;
						case 8:
							RightNodes[0].LaneChange.Clear();
							RightNodes[0].Local = null;
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.RightNodes[6]);
							RightNodes[0].LaneChange.Add(pieceAt2.TrafficPiece.LeftNodes[6]);
							pieceAt2.TrafficPiece.LeftNodes[5].Local = LeftNodes[0];
							pieceAt2.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
							break;
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Links this turn or junction to the piece on its front. Only codes with a front side act:
		/// turns 1 and 2 and junctions 4, 6, 7 and 8; codes 0, 3, 5 and 9 change nothing. The
		/// neighbour is always addressed on its back side. ConnectNodes checks front and its
		/// TrafficPiece for null before calling, and this method does not check them itself.
		/// </summary>
		public void SetForward(Road.Piece front)
		{
			switch (IntersectionType)
			{
			// Turn 1 (left+front): LeftNodes[1] is pointed at the neighbour, and the neighbour's
			// returning node is pointed at RightNodes[0].
			case 1:
				if (front.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					LeftNodes[1].Local = front.TrafficPiece.RightNodes[0];
					front.TrafficPiece.LeftNodes[0].Local = RightNodes[0];
				}
				else
				{
					// The neighbour's back side is linked for turns 0 and 3 and for junctions 4,
					// 5, 6 and 8. Junctions offer RightNodes[4] and LeftNodes[4] as targets and
					// link back through LeftNodes[3] and RightNodes[7]; code 7 is skipped.
					switch (front.TrafficPiece.IntersectionType)
					{
					case 0:
						LeftNodes[1].Local = front.TrafficPiece.LeftNodes[0];
						front.TrafficPiece.RightNodes[1].Local = RightNodes[0];
						break;
					case 3:
						LeftNodes[1].Local = front.TrafficPiece.RightNodes[0];
						front.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
						break;
					case 4:
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						front.TrafficPiece.LeftNodes[3].Local = RightNodes[0];
						break;
					case 5:
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						LeftNodes[1].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						front.TrafficPiece.LeftNodes[3].Local = RightNodes[0];
						front.TrafficPiece.RightNodes[7].Local = RightNodes[0];
						break;
					case 6:
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						front.TrafficPiece.RightNodes[7].Local = RightNodes[0];
						break;
					case 8:
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						LeftNodes[1].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						front.TrafficPiece.LeftNodes[3].Local = RightNodes[0];
						front.TrafficPiece.RightNodes[7].Local = RightNodes[0];
						break;
					}
				}
				break;
			// Turn 2 (front+right) uses the other pairing: RightNodes[1] links out and
			// LeftNodes[0] is the target.
			case 2:
				if (front.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					RightNodes[1].Local = front.TrafficPiece.RightNodes[0];
					front.TrafficPiece.LeftNodes[0].Local = LeftNodes[0];
				}
				else
				{
					switch (front.TrafficPiece.IntersectionType)
					{
					case 0:
						RightNodes[1].Local = front.TrafficPiece.LeftNodes[0];
						front.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
						break;
					case 3:
						RightNodes[1].Local = front.TrafficPiece.RightNodes[0];
						front.TrafficPiece.LeftNodes[1].Local = LeftNodes[0];
						break;
					case 4:
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						front.TrafficPiece.LeftNodes[3].Local = LeftNodes[0];
						break;
					case 5:
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						RightNodes[1].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						front.TrafficPiece.LeftNodes[3].Local = LeftNodes[0];
						front.TrafficPiece.RightNodes[7].Local = LeftNodes[0];
						break;
					case 6:
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						front.TrafficPiece.RightNodes[7].Local = LeftNodes[0];
						break;
					case 8:
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						RightNodes[1].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						front.TrafficPiece.LeftNodes[3].Local = LeftNodes[0];
						front.TrafficPiece.RightNodes[7].Local = LeftNodes[0];
						break;
					}
				}
				break;
			// Junction 4 (no left): the neighbour's node is given only LeftNodes[0], and this
			// piece links out through RightNodes[3]. The neighbour gets a one-entry LaneChange
			// list rather than a Local link, even when it is straight.
			case 4:
				if (front.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					front.TrafficPiece.LeftNodes[0].LaneChange.Clear();
					front.TrafficPiece.LeftNodes[0].Local = null;
					front.TrafficPiece.LeftNodes[0].LaneChange.Add(LeftNodes[0]);
					RightNodes[3].Local = front.TrafficPiece.RightNodes[0];
				}
				else
				{
					switch (front.TrafficPiece.IntersectionType)
					{
					case 0:
						RightNodes[3].Local = front.TrafficPiece.LeftNodes[0];
						front.TrafficPiece.RightNodes[1].LaneChange.Clear();
						front.TrafficPiece.RightNodes[1].Local = null;
						front.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[0]);
						break;
					case 3:
						RightNodes[3].Local = front.TrafficPiece.RightNodes[0];
						front.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[1].Local = null;
						front.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[0]);
						break;
					case 4:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(LeftNodes[0]);
						break;
					case 5:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						RightNodes[3].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(LeftNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(LeftNodes[0]);
						break;
					case 6:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(LeftNodes[0]);
						break;
					case 8:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						RightNodes[3].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(LeftNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(LeftNodes[0]);
						break;
					}
				}
				break;
			// Junction 6 (no right): the front side offers RightNodes[0] and links out through
			// LeftNodes[7]. For turn neighbours, the neighbour's node gets a plain Local link here
			// instead of a list.
			case 6:
				if (front.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					front.TrafficPiece.LeftNodes[0].LaneChange.Clear();
					front.TrafficPiece.LeftNodes[0].Local = null;
					front.TrafficPiece.LeftNodes[0].LaneChange.Add(RightNodes[0]);
					LeftNodes[7].Local = front.TrafficPiece.RightNodes[0];
				}
				else
				{
					switch (front.TrafficPiece.IntersectionType)
					{
					case 0:
						LeftNodes[7].Local = front.TrafficPiece.LeftNodes[0];
						front.TrafficPiece.RightNodes[1].Local = RightNodes[0];
						break;
					case 3:
						LeftNodes[7].Local = front.TrafficPiece.RightNodes[0];
						front.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
						break;
					case 4:
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(RightNodes[0]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						break;
					case 5:
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(RightNodes[0]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						break;
					case 6:
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(RightNodes[0]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						break;
					case 8:
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(RightNodes[0]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						break;
					}
				}
				break;
			// Junction 7 (no back) has the same branches as four-way 8. The neighbour's node gets
			// both LeftNodes[0] and RightNodes[0] as choices, and both RightNodes[3] and
			// LeftNodes[7] link to the neighbour.
			case 7:
				if (front.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					front.TrafficPiece.LeftNodes[0].LaneChange.Clear();
					front.TrafficPiece.LeftNodes[0].Local = null;
					front.TrafficPiece.LeftNodes[0].LaneChange.Add(RightNodes[0]);
					front.TrafficPiece.LeftNodes[0].LaneChange.Add(LeftNodes[0]);
					RightNodes[3].Local = front.TrafficPiece.RightNodes[0];
					LeftNodes[7].Local = front.TrafficPiece.RightNodes[0];
				}
				else
				{
					switch (front.TrafficPiece.IntersectionType)
					{
					case 0:
						RightNodes[3].Local = front.TrafficPiece.LeftNodes[0];
						LeftNodes[7].Local = front.TrafficPiece.LeftNodes[0];
						front.TrafficPiece.RightNodes[1].LaneChange.Clear();
						front.TrafficPiece.RightNodes[1].Local = null;
						front.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[0]);
						break;
					case 3:
						RightNodes[3].Local = front.TrafficPiece.RightNodes[0];
						LeftNodes[7].Local = front.TrafficPiece.RightNodes[0];
						front.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[1].Local = null;
						front.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[0]);
						break;
					// Against another junction, both pieces offer choices, so lists are written on
					// both sides. RightNodes[3] and LeftNodes[7] receive the neighbour's back
					// targets, and its back link nodes receive this piece's front targets.
					case 4:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(LeftNodes[0]);
						break;
					case 5:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						RightNodes[3].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.RightNodes[7].LaneChange.Add(LeftNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(LeftNodes[0]);
						break;
					case 6:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.RightNodes[7].LaneChange.Add(LeftNodes[0]);
						break;
					case 8:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						RightNodes[3].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.RightNodes[7].LaneChange.Add(LeftNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(LeftNodes[0]);
						break;
					}
				}
				break;
			// Identical to code 7 above.
			case 8:
				if (front.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					front.TrafficPiece.LeftNodes[0].LaneChange.Clear();
					front.TrafficPiece.LeftNodes[0].Local = null;
					front.TrafficPiece.LeftNodes[0].LaneChange.Add(RightNodes[0]);
					front.TrafficPiece.LeftNodes[0].LaneChange.Add(LeftNodes[0]);
					RightNodes[3].Local = front.TrafficPiece.RightNodes[0];
					LeftNodes[7].Local = front.TrafficPiece.RightNodes[0];
				}
				else
				{
					switch (front.TrafficPiece.IntersectionType)
					{
					case 0:
						RightNodes[3].Local = front.TrafficPiece.LeftNodes[0];
						LeftNodes[7].Local = front.TrafficPiece.LeftNodes[0];
						front.TrafficPiece.RightNodes[1].LaneChange.Clear();
						front.TrafficPiece.RightNodes[1].Local = null;
						front.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[0]);
						break;
					case 3:
						RightNodes[3].Local = front.TrafficPiece.RightNodes[0];
						LeftNodes[7].Local = front.TrafficPiece.RightNodes[0];
						front.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[1].Local = null;
						front.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[0]);
						break;
					case 4:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(LeftNodes[0]);
						break;
					case 5:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						RightNodes[3].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.RightNodes[7].LaneChange.Add(LeftNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(LeftNodes[0]);
						break;
					case 6:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.RightNodes[7].LaneChange.Add(LeftNodes[0]);
						break;
					case 8:
						RightNodes[3].LaneChange.Clear();
						RightNodes[3].Local = null;
						RightNodes[3].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						RightNodes[3].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						LeftNodes[7].LaneChange.Clear();
						LeftNodes[7].Local = null;
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.RightNodes[4]);
						LeftNodes[7].LaneChange.Add(front.TrafficPiece.LeftNodes[4]);
						front.TrafficPiece.RightNodes[7].LaneChange.Clear();
						front.TrafficPiece.RightNodes[7].Local = null;
						front.TrafficPiece.RightNodes[7].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.RightNodes[7].LaneChange.Add(LeftNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Clear();
						front.TrafficPiece.LeftNodes[3].Local = null;
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(RightNodes[0]);
						front.TrafficPiece.LeftNodes[3].LaneChange.Add(LeftNodes[0]);
						break;
					}
				}
				break;
			}
		}

		/// <summary>
		/// Links to the piece on the right, addressing the neighbour's left side. It acts for turns
		/// 2 and 3 and junction codes 4, 5, 7 and 8. The neighbour is linked if straight, a turn 0
		/// or 1, or a junction 5 to 8. This side offers LeftNodes[2] and RightNodes[2] and links
		/// out through LeftNodes[1] and RightNodes[5].
		/// </summary>
		public void SetRight(Road.Piece right)
		{
			switch (IntersectionType)
			{
			// Turn 2 (front+right): on the right side, LeftNodes[1] links out and RightNodes[0] is
			// the target.
			case 2:
				if (right.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					LeftNodes[1].Local = right.TrafficPiece.RightNodes[0];
					right.TrafficPiece.LeftNodes[0].Local = RightNodes[0];
				}
				else
				{
					// The neighbour's left side: junctions offer [6] and link back through
					// LeftNodes[5] and RightNodes[1]. Code 4 has no left and is skipped.
					switch (right.TrafficPiece.IntersectionType)
					{
					case 0:
						LeftNodes[1].Local = right.TrafficPiece.RightNodes[0];
						right.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
						break;
					case 1:
						LeftNodes[1].Local = right.TrafficPiece.LeftNodes[0];
						right.TrafficPiece.RightNodes[1].Local = RightNodes[0];
						break;
					case 5:
						right.TrafficPiece.LeftNodes[5].Local = RightNodes[0];
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					case 6:
						right.TrafficPiece.RightNodes[1].Local = RightNodes[0];
						right.TrafficPiece.LeftNodes[5].Local = RightNodes[0];
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					case 7:
						right.TrafficPiece.RightNodes[1].Local = RightNodes[0];
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						break;
					case 8:
						right.TrafficPiece.RightNodes[1].Local = RightNodes[0];
						right.TrafficPiece.LeftNodes[5].Local = RightNodes[0];
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					}
				}
				break;
			// Turn 3 (right+back): RightNodes[1] links out and LeftNodes[0] is the target.
			case 3:
				if (right.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					RightNodes[1].Local = right.TrafficPiece.RightNodes[0];
					right.TrafficPiece.LeftNodes[0].Local = LeftNodes[0];
				}
				else
				{
					switch (right.TrafficPiece.IntersectionType)
					{
					case 0:
						RightNodes[1].Local = right.TrafficPiece.RightNodes[0];
						right.TrafficPiece.LeftNodes[1].Local = LeftNodes[0];
						break;
					case 1:
						RightNodes[1].Local = right.TrafficPiece.LeftNodes[0];
						right.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
						break;
					case 5:
						right.TrafficPiece.LeftNodes[5].Local = LeftNodes[0];
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					case 6:
						right.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
						right.TrafficPiece.LeftNodes[5].Local = LeftNodes[0];
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						RightNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					case 7:
						right.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						break;
					case 8:
						right.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
						right.TrafficPiece.LeftNodes[5].Local = LeftNodes[0];
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						RightNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					}
				}
				break;
			// Junction 4 (no left) uses the whole right side: both LeftNodes[2] and RightNodes[2]
			// are offered, and both LeftNodes[1] and RightNodes[5] link out.
			case 4:
				if (right.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					right.TrafficPiece.LeftNodes[0].LaneChange.Clear();
					right.TrafficPiece.LeftNodes[0].Local = null;
					right.TrafficPiece.LeftNodes[0].LaneChange.Add(LeftNodes[2]);
					right.TrafficPiece.LeftNodes[0].LaneChange.Add(RightNodes[2]);
					LeftNodes[1].Local = right.TrafficPiece.RightNodes[0];
					RightNodes[5].Local = right.TrafficPiece.RightNodes[0];
				}
				else
				{
					switch (right.TrafficPiece.IntersectionType)
					{
					case 0:
						right.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[1].Local = null;
						right.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[2]);
						LeftNodes[1].Local = right.TrafficPiece.RightNodes[0];
						RightNodes[5].Local = right.TrafficPiece.RightNodes[0];
						break;
					case 1:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						LeftNodes[1].Local = right.TrafficPiece.LeftNodes[0];
						RightNodes[5].Local = right.TrafficPiece.LeftNodes[0];
						break;
					case 5:
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(RightNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(LeftNodes[2]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					case 6:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(RightNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(LeftNodes[2]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						RightNodes[5].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						break;
					case 7:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						break;
					case 8:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(RightNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(LeftNodes[2]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						RightNodes[5].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						break;
					}
				}
				break;
			// Junction 5 (no front): only LeftNodes[2] is offered and only RightNodes[5] links
			// out.
			case 5:
				if (right.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					right.TrafficPiece.LeftNodes[0].LaneChange.Clear();
					right.TrafficPiece.LeftNodes[0].Local = null;
					right.TrafficPiece.LeftNodes[0].LaneChange.Add(LeftNodes[2]);
					RightNodes[5].Local = right.TrafficPiece.RightNodes[0];
				}
				else
				{
					switch (right.TrafficPiece.IntersectionType)
					{
					case 0:
						right.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[1].Local = null;
						right.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[2]);
						RightNodes[5].Local = right.TrafficPiece.RightNodes[0];
						break;
					case 1:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						RightNodes[5].Local = right.TrafficPiece.LeftNodes[0];
						break;
					case 5:
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(LeftNodes[2]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					case 6:
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						RightNodes[5].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						break;
					case 7:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						break;
					case 8:
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						RightNodes[5].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						break;
					}
				}
				break;
			// Junction 7 (no back): only RightNodes[2] is offered and only LeftNodes[1] links out.
			case 7:
				if (right.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					right.TrafficPiece.LeftNodes[0].LaneChange.Clear();
					right.TrafficPiece.LeftNodes[0].Local = null;
					right.TrafficPiece.LeftNodes[0].LaneChange.Add(RightNodes[2]);
					LeftNodes[1].Local = right.TrafficPiece.RightNodes[0];
				}
				else
				{
					switch (right.TrafficPiece.IntersectionType)
					{
					case 0:
						right.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[1].Local = null;
						right.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[2]);
						LeftNodes[1].Local = right.TrafficPiece.RightNodes[0];
						break;
					case 1:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						LeftNodes[1].Local = right.TrafficPiece.LeftNodes[0];
						break;
					case 5:
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(RightNodes[2]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					case 6:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(RightNodes[2]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					case 7:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						break;
					case 8:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(RightNodes[2]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					}
				}
				break;
			// The four-way uses the same nodes as junction 4. The order of LaneChange entries
			// differs from code 4 in some branches, but the sets are equal.
			case 8:
				if (right.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					right.TrafficPiece.LeftNodes[0].LaneChange.Clear();
					right.TrafficPiece.LeftNodes[0].Local = null;
					right.TrafficPiece.LeftNodes[0].LaneChange.Add(LeftNodes[2]);
					right.TrafficPiece.LeftNodes[0].LaneChange.Add(RightNodes[2]);
					LeftNodes[1].Local = right.TrafficPiece.RightNodes[0];
					RightNodes[5].Local = right.TrafficPiece.RightNodes[0];
				}
				else
				{
					switch (right.TrafficPiece.IntersectionType)
					{
					case 0:
						right.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[1].Local = null;
						right.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[2]);
						LeftNodes[1].Local = right.TrafficPiece.RightNodes[0];
						RightNodes[5].Local = right.TrafficPiece.RightNodes[0];
						break;
					case 1:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						LeftNodes[1].Local = right.TrafficPiece.LeftNodes[0];
						RightNodes[5].Local = right.TrafficPiece.LeftNodes[0];
						break;
					case 5:
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(RightNodes[2]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					case 6:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(RightNodes[2]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						RightNodes[5].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					case 7:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						break;
					case 8:
						right.TrafficPiece.RightNodes[1].LaneChange.Clear();
						right.TrafficPiece.RightNodes[1].Local = null;
						right.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Clear();
						right.TrafficPiece.LeftNodes[5].Local = null;
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(LeftNodes[2]);
						right.TrafficPiece.LeftNodes[5].LaneChange.Add(RightNodes[2]);
						RightNodes[5].LaneChange.Clear();
						RightNodes[5].Local = null;
						RightNodes[5].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						RightNodes[5].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.LeftNodes[6]);
						LeftNodes[1].LaneChange.Add(right.TrafficPiece.RightNodes[6]);
						break;
					}
				}
				break;
			}
		}

		/// <summary>
		/// Links to the piece behind, addressing the neighbour's front side: straight pieces, turns
		/// 1 and 2 and junctions 4, 6, 7 and 8. It acts for this piece's turns 0 and 3 and
		/// junctions 4, 5, 6 and 8. The back side offers LeftNodes[4] and RightNodes[4] and links
		/// out through LeftNodes[3] and RightNodes[7].
		/// </summary>
		public void SetBackward(Road.Piece back)
		{
			switch (IntersectionType)
			{
			// Turn 0 (back+left): RightNodes[1] links out and LeftNodes[0] is the target. A
			// straight neighbour is entered through its LeftNodes[0] here, whereas SetForward
			// enters a straight neighbour through its RightNodes[0].
			case 0:
				if (back.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					RightNodes[1].Local = back.TrafficPiece.LeftNodes[0];
					back.TrafficPiece.RightNodes[0].Local = LeftNodes[0];
				}
				else
				{
					// Junction neighbours offer their front slots [0] and link back through
					// RightNodes[3] and LeftNodes[7]. Code 5 has no front and is skipped.
					switch (back.TrafficPiece.IntersectionType)
					{
					case 1:
						RightNodes[1].Local = back.TrafficPiece.RightNodes[0];
						back.TrafficPiece.LeftNodes[1].Local = LeftNodes[0];
						break;
					case 2:
						RightNodes[1].Local = back.TrafficPiece.LeftNodes[0];
						back.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
						break;
					case 4:
						back.TrafficPiece.RightNodes[3].Local = LeftNodes[0];
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						break;
					case 6:
						back.TrafficPiece.LeftNodes[7].Local = LeftNodes[0];
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 7:
						back.TrafficPiece.RightNodes[3].Local = LeftNodes[0];
						back.TrafficPiece.LeftNodes[7].Local = LeftNodes[0];
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						RightNodes[1].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 8:
						back.TrafficPiece.RightNodes[3].Local = LeftNodes[0];
						back.TrafficPiece.LeftNodes[7].Local = LeftNodes[0];
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						RightNodes[1].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					}
				}
				break;
			// Turn 3 (right+back): LeftNodes[1] links out and RightNodes[0] is the target.
			case 3:
				if (back.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					LeftNodes[1].Local = back.TrafficPiece.LeftNodes[0];
					back.TrafficPiece.RightNodes[0].Local = RightNodes[0];
				}
				else
				{
					switch (back.TrafficPiece.IntersectionType)
					{
					case 1:
						LeftNodes[1].Local = back.TrafficPiece.RightNodes[0];
						back.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
						break;
					case 2:
						LeftNodes[1].Local = back.TrafficPiece.LeftNodes[0];
						back.TrafficPiece.RightNodes[1].Local = RightNodes[0];
						break;
					case 4:
						back.TrafficPiece.RightNodes[3].Local = RightNodes[0];
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						break;
					case 6:
						back.TrafficPiece.LeftNodes[7].Local = RightNodes[0];
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 7:
						back.TrafficPiece.RightNodes[3].Local = RightNodes[0];
						back.TrafficPiece.LeftNodes[7].Local = RightNodes[0];
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						LeftNodes[1].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 8:
						back.TrafficPiece.RightNodes[3].Local = RightNodes[0];
						back.TrafficPiece.LeftNodes[7].Local = RightNodes[0];
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						LeftNodes[1].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					}
				}
				break;
			// Junction 4 (no left): only RightNodes[4] is offered and only LeftNodes[3] links out.
			case 4:
				if (back.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					back.TrafficPiece.RightNodes[0].LaneChange.Clear();
					back.TrafficPiece.RightNodes[0].Local = null;
					back.TrafficPiece.RightNodes[0].LaneChange.Add(RightNodes[4]);
					LeftNodes[3].Local = back.TrafficPiece.LeftNodes[0];
				}
				else
				{
					switch (back.TrafficPiece.IntersectionType)
					{
					case 1:
						back.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[1].Local = null;
						back.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[4]);
						LeftNodes[3].Local = back.TrafficPiece.RightNodes[0];
						break;
					case 2:
						back.TrafficPiece.RightNodes[1].LaneChange.Clear();
						back.TrafficPiece.RightNodes[1].Local = null;
						back.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[4]);
						LeftNodes[3].Local = back.TrafficPiece.LeftNodes[0];
						break;
					case 4:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(RightNodes[4]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						break;
					case 6:
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(RightNodes[4]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 7:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(RightNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(RightNodes[4]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 8:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(RightNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(RightNodes[4]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					}
				}
				break;
			// Junction 5 (no front) uses the whole back side: both targets are offered and both
			// link nodes are used.
			case 5:
				if (back.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					back.TrafficPiece.RightNodes[0].LaneChange.Clear();
					back.TrafficPiece.RightNodes[0].Local = null;
					back.TrafficPiece.RightNodes[0].LaneChange.Add(RightNodes[4]);
					back.TrafficPiece.RightNodes[0].LaneChange.Add(LeftNodes[4]);
					RightNodes[7].Local = back.TrafficPiece.LeftNodes[0];
					LeftNodes[3].Local = back.TrafficPiece.LeftNodes[0];
				}
				else
				{
					switch (back.TrafficPiece.IntersectionType)
					{
					case 1:
						back.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[1].Local = null;
						back.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[4]);
						back.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[4]);
						RightNodes[7].Local = back.TrafficPiece.RightNodes[0];
						LeftNodes[3].Local = back.TrafficPiece.RightNodes[0];
						break;
					case 2:
						back.TrafficPiece.RightNodes[1].LaneChange.Clear();
						back.TrafficPiece.RightNodes[1].Local = null;
						back.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[4]);
						back.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[4]);
						RightNodes[7].Local = back.TrafficPiece.LeftNodes[0];
						LeftNodes[3].Local = back.TrafficPiece.LeftNodes[0];
						break;
					case 4:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.RightNodes[3].LaneChange.Add(RightNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						break;
					case 6:
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(RightNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 7:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.RightNodes[3].LaneChange.Add(RightNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(RightNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						RightNodes[7].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 8:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.RightNodes[3].LaneChange.Add(RightNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(RightNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						RightNodes[7].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					}
				}
				break;
			// Junction 6 (no right): only LeftNodes[4] is offered and only RightNodes[7] links
			// out.
			case 6:
				if (back.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					back.TrafficPiece.RightNodes[0].LaneChange.Clear();
					back.TrafficPiece.RightNodes[0].Local = null;
					back.TrafficPiece.RightNodes[0].LaneChange.Add(LeftNodes[4]);
					RightNodes[7].Local = back.TrafficPiece.LeftNodes[0];
				}
				else
				{
					switch (back.TrafficPiece.IntersectionType)
					{
					case 1:
						back.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[1].Local = null;
						back.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[4]);
						RightNodes[7].Local = back.TrafficPiece.RightNodes[0];
						break;
					case 2:
						back.TrafficPiece.RightNodes[1].LaneChange.Clear();
						back.TrafficPiece.RightNodes[1].Local = null;
						back.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[4]);
						RightNodes[7].Local = back.TrafficPiece.LeftNodes[0];
						break;
					case 4:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(LeftNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						break;
					case 6:
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(LeftNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 7:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(LeftNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						RightNodes[7].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 8:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(LeftNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						RightNodes[7].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					}
				}
				break;
			// The four-way uses the same nodes as junction 5.
			case 8:
				if (back.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					back.TrafficPiece.RightNodes[0].LaneChange.Clear();
					back.TrafficPiece.RightNodes[0].Local = null;
					back.TrafficPiece.RightNodes[0].LaneChange.Add(RightNodes[4]);
					back.TrafficPiece.RightNodes[0].LaneChange.Add(LeftNodes[4]);
					RightNodes[7].Local = back.TrafficPiece.LeftNodes[0];
					LeftNodes[3].Local = back.TrafficPiece.LeftNodes[0];
				}
				else
				{
					switch (back.TrafficPiece.IntersectionType)
					{
					case 1:
						back.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[1].Local = null;
						back.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[4]);
						back.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[4]);
						RightNodes[7].Local = back.TrafficPiece.RightNodes[0];
						LeftNodes[3].Local = back.TrafficPiece.RightNodes[0];
						break;
					case 2:
						back.TrafficPiece.RightNodes[1].LaneChange.Clear();
						back.TrafficPiece.RightNodes[1].Local = null;
						back.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[4]);
						back.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[4]);
						RightNodes[7].Local = back.TrafficPiece.LeftNodes[0];
						LeftNodes[3].Local = back.TrafficPiece.LeftNodes[0];
						break;
					case 4:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.RightNodes[3].LaneChange.Add(RightNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						break;
					case 6:
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(RightNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 7:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.RightNodes[3].LaneChange.Add(RightNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(RightNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						RightNodes[7].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					case 8:
						back.TrafficPiece.RightNodes[3].LaneChange.Clear();
						back.TrafficPiece.RightNodes[3].Local = null;
						back.TrafficPiece.RightNodes[3].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.RightNodes[3].LaneChange.Add(RightNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Clear();
						back.TrafficPiece.LeftNodes[7].Local = null;
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(LeftNodes[4]);
						back.TrafficPiece.LeftNodes[7].LaneChange.Add(RightNodes[4]);
						RightNodes[7].LaneChange.Clear();
						RightNodes[7].Local = null;
						RightNodes[7].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						RightNodes[7].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						LeftNodes[3].LaneChange.Clear();
						LeftNodes[3].Local = null;
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.LeftNodes[0]);
						LeftNodes[3].LaneChange.Add(back.TrafficPiece.RightNodes[0]);
						break;
					}
				}
				break;
			}
		}

		/// <summary>
		/// Links to the piece on the left, addressing the neighbour's right side: straight pieces,
		/// turns 2 and 3 and junctions 4, 5, 7 and 8. It acts for this piece's turns 0 and 1 and
		/// junctions 5 to 8. The left side offers LeftNodes[6] and RightNodes[6] and links out
		/// through LeftNodes[5] and RightNodes[1].
		/// </summary>
		public void SetLeft(Road.Piece left)
		{
			switch (IntersectionType)
			{
			// Turn 0 (back+left): on the left side, LeftNodes[1] links out and RightNodes[0] is
			// the target.
			case 0:
				if (left.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					LeftNodes[1].Local = left.TrafficPiece.LeftNodes[0];
					left.TrafficPiece.RightNodes[0].Local = RightNodes[0];
				}
				else
				{
					// Junction neighbours offer their right-side slots [2] and link back through
					// LeftNodes[1] and RightNodes[5]. Code 6 has no right and is skipped.
					switch (left.TrafficPiece.IntersectionType)
					{
					case 2:
						LeftNodes[1].Local = left.TrafficPiece.RightNodes[0];
						left.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
						break;
					case 3:
						LeftNodes[1].Local = left.TrafficPiece.LeftNodes[0];
						left.TrafficPiece.RightNodes[1].Local = RightNodes[0];
						break;
					// Against a junction offering both right-side targets, Local is cleared and
					// both targets go into LaneChange. Both of the junction's right-side link
					// nodes are pointed at RightNodes[0].
					case 4:
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						LeftNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						left.TrafficPiece.RightNodes[5].Local = RightNodes[0];
						left.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
						break;
					case 5:
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						left.TrafficPiece.RightNodes[5].Local = RightNodes[0];
						break;
					case 7:
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						left.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
						break;
					case 8:
						LeftNodes[1].LaneChange.Clear();
						LeftNodes[1].Local = null;
						LeftNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						LeftNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						left.TrafficPiece.RightNodes[5].Local = RightNodes[0];
						left.TrafficPiece.LeftNodes[1].Local = RightNodes[0];
						break;
					}
				}
				break;
			// Turn 1 (left+front): RightNodes[1] links out and LeftNodes[0] is the target.
			case 1:
				if (left.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					RightNodes[1].Local = left.TrafficPiece.LeftNodes[0];
					left.TrafficPiece.RightNodes[0].Local = LeftNodes[0];
				}
				else
				{
					switch (left.TrafficPiece.IntersectionType)
					{
					case 2:
						RightNodes[1].Local = left.TrafficPiece.RightNodes[0];
						left.TrafficPiece.LeftNodes[1].Local = LeftNodes[0];
						break;
					case 3:
						RightNodes[1].Local = left.TrafficPiece.LeftNodes[0];
						left.TrafficPiece.RightNodes[1].Local = LeftNodes[0];
						break;
					case 4:
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						left.TrafficPiece.RightNodes[5].Local = LeftNodes[0];
						left.TrafficPiece.LeftNodes[1].Local = LeftNodes[0];
						break;
					case 5:
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						left.TrafficPiece.RightNodes[5].Local = LeftNodes[0];
						break;
					case 7:
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						left.TrafficPiece.LeftNodes[1].Local = LeftNodes[0];
						break;
					case 8:
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						left.TrafficPiece.RightNodes[5].Local = LeftNodes[0];
						left.TrafficPiece.LeftNodes[1].Local = LeftNodes[0];
						break;
					}
				}
				break;
			// Junction 5 (no front): only RightNodes[6] is offered and only LeftNodes[5] links
			// out.
			case 5:
				if (left.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					left.TrafficPiece.RightNodes[0].LaneChange.Clear();
					left.TrafficPiece.RightNodes[0].Local = null;
					left.TrafficPiece.RightNodes[0].LaneChange.Add(RightNodes[6]);
					LeftNodes[5].Local = left.TrafficPiece.LeftNodes[0];
				}
				else
				{
					switch (left.TrafficPiece.IntersectionType)
					{
					case 2:
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						LeftNodes[5].Local = left.TrafficPiece.RightNodes[0];
						break;
					case 3:
						left.TrafficPiece.RightNodes[1].LaneChange.Clear();
						left.TrafficPiece.RightNodes[1].Local = null;
						left.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[6]);
						LeftNodes[5].Local = left.TrafficPiece.LeftNodes[0];
						break;
					case 4:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(RightNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					case 5:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(RightNodes[6]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						break;
					case 7:
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					case 8:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(RightNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					}
				}
				break;
			// Junction 6 (no right) uses the whole left side: both targets are offered and both
			// link nodes are used.
			case 6:
				if (left.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					left.TrafficPiece.RightNodes[0].LaneChange.Clear();
					left.TrafficPiece.RightNodes[0].Local = null;
					left.TrafficPiece.RightNodes[0].LaneChange.Add(RightNodes[6]);
					left.TrafficPiece.RightNodes[0].LaneChange.Add(LeftNodes[6]);
					RightNodes[1].Local = left.TrafficPiece.LeftNodes[0];
					LeftNodes[5].Local = left.TrafficPiece.LeftNodes[0];
				}
				else
				{
					switch (left.TrafficPiece.IntersectionType)
					{
					case 2:
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						RightNodes[1].Local = left.TrafficPiece.RightNodes[0];
						LeftNodes[5].Local = left.TrafficPiece.RightNodes[0];
						break;
					case 3:
						left.TrafficPiece.RightNodes[1].LaneChange.Clear();
						left.TrafficPiece.RightNodes[1].Local = null;
						left.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[6]);
						left.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[6]);
						RightNodes[1].Local = left.TrafficPiece.LeftNodes[0];
						LeftNodes[5].Local = left.TrafficPiece.LeftNodes[0];
						break;
					case 4:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.RightNodes[5].LaneChange.Add(RightNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					case 5:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.RightNodes[5].LaneChange.Add(RightNodes[6]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						break;
					case 7:
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					case 8:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.RightNodes[5].LaneChange.Add(RightNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					}
				}
				break;
			// Junction 7 (no back): only LeftNodes[6] is offered and only RightNodes[1] links out.
			case 7:
				if (left.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					left.TrafficPiece.RightNodes[0].LaneChange.Clear();
					left.TrafficPiece.RightNodes[0].Local = null;
					left.TrafficPiece.RightNodes[0].LaneChange.Add(LeftNodes[6]);
					RightNodes[1].Local = left.TrafficPiece.LeftNodes[0];
				}
				else
				{
					switch (left.TrafficPiece.IntersectionType)
					{
					case 2:
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						RightNodes[1].Local = left.TrafficPiece.RightNodes[0];
						break;
					case 3:
						left.TrafficPiece.RightNodes[1].LaneChange.Clear();
						left.TrafficPiece.RightNodes[1].Local = null;
						left.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[6]);
						RightNodes[1].Local = left.TrafficPiece.LeftNodes[0];
						break;
					case 4:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					case 5:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(LeftNodes[6]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						break;
					case 7:
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					case 8:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					}
				}
				break;
			// The four-way uses the same nodes as junction 6.
			case 8:
				if (left.TrafficPiece.RoadType == RoadType.NORMAL)
				{
					left.TrafficPiece.RightNodes[0].LaneChange.Clear();
					left.TrafficPiece.RightNodes[0].Local = null;
					left.TrafficPiece.RightNodes[0].LaneChange.Add(RightNodes[6]);
					left.TrafficPiece.RightNodes[0].LaneChange.Add(LeftNodes[6]);
					RightNodes[1].Local = left.TrafficPiece.LeftNodes[0];
					LeftNodes[5].Local = left.TrafficPiece.LeftNodes[0];
				}
				else
				{
					switch (left.TrafficPiece.IntersectionType)
					{
					case 2:
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						RightNodes[1].Local = left.TrafficPiece.RightNodes[0];
						LeftNodes[5].Local = left.TrafficPiece.RightNodes[0];
						break;
					case 3:
						left.TrafficPiece.RightNodes[1].LaneChange.Clear();
						left.TrafficPiece.RightNodes[1].Local = null;
						left.TrafficPiece.RightNodes[1].LaneChange.Add(RightNodes[6]);
						left.TrafficPiece.RightNodes[1].LaneChange.Add(LeftNodes[6]);
						RightNodes[1].Local = left.TrafficPiece.LeftNodes[0];
						LeftNodes[5].Local = left.TrafficPiece.LeftNodes[0];
						break;
					case 4:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.RightNodes[5].LaneChange.Add(RightNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					case 5:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.RightNodes[5].LaneChange.Add(RightNodes[6]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						break;
					case 7:
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					case 8:
						left.TrafficPiece.RightNodes[5].LaneChange.Clear();
						left.TrafficPiece.RightNodes[5].Local = null;
						left.TrafficPiece.RightNodes[5].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.RightNodes[5].LaneChange.Add(RightNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Clear();
						left.TrafficPiece.LeftNodes[1].Local = null;
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(LeftNodes[6]);
						left.TrafficPiece.LeftNodes[1].LaneChange.Add(RightNodes[6]);
						LeftNodes[5].LaneChange.Clear();
						LeftNodes[5].Local = null;
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						LeftNodes[5].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						RightNodes[1].LaneChange.Clear();
						RightNodes[1].Local = null;
						RightNodes[1].LaneChange.Add(left.TrafficPiece.LeftNodes[2]);
						RightNodes[1].LaneChange.Add(left.TrafficPiece.RightNodes[2]);
						break;
					}
				}
				break;
			}
		}

		/// <summary>
		/// Gives straight neighbours on opposite sides a direct Other link across this piece.
		/// front.LeftNodes[0] points to back.LeftNodes[0], and back.RightNodes[0] points to
		/// front.RightNodes[0]. Both neighbours must exist, have a TrafficPiece and be NORMAL. A
		/// pair failing any check is skipped without clearing earlier links. RemoveStraightPaths
		/// resets these same fields.
		/// </summary>
		public void SetStraightPaths(Road.Piece front, Road.Piece right, Road.Piece back, Road.Piece left)
		{
			if (front != null && back != null && front.TrafficPiece != null && back.TrafficPiece != null && front.TrafficPiece.RoadType == RoadType.NORMAL && back.TrafficPiece.RoadType == RoadType.NORMAL)
			{
				front.TrafficPiece.LeftNodes[0].Other = back.TrafficPiece.LeftNodes[0];
				back.TrafficPiece.RightNodes[0].Other = front.TrafficPiece.RightNodes[0];
			}
			// The right/left pair follows the same pattern, with right in the front role, and is
			// checked independently of the front/back pair.
			if (right != null && left != null && right.TrafficPiece != null && left.TrafficPiece != null && right.TrafficPiece.RoadType == RoadType.NORMAL && left.TrafficPiece.RoadType == RoadType.NORMAL)
			{
				right.TrafficPiece.LeftNodes[0].Other = left.TrafficPiece.LeftNodes[0];
				left.TrafficPiece.RightNodes[0].Other = right.TrafficPiece.RightNodes[0];
			}
		}

		/// <summary>
		/// Clears the Other links SetStraightPaths may have set around a three- or four-way piece.
		/// Neighbours are probed from this object's transform position, not from the road piece's
		/// Center used when linking. The direction, rotation argument 0 and distance 6 are the
		/// same.
		/// </summary>
		public void RemoveStraightPaths()
		{
			Road.Piece pieceAt = GetPieceAt(Brivenexf.Step(Direction.FORWARD, base.transform.position, 0, 6f));
			Road.Piece pieceAt2 = GetPieceAt(Brivenexf.Step(Direction.RIGHT, base.transform.position, 0, 6f));
			Road.Piece pieceAt3 = GetPieceAt(Brivenexf.Step(Direction.BACKWARD, base.transform.position, 0, 6f));
			Road.Piece pieceAt4 = GetPieceAt(Brivenexf.Step(Direction.LEFT, base.transform.position, 0, 6f));
			// Each case clears the pair that passes straight through. Codes 5 and 7 (no front or
			// no back) clear the right/left pair, codes 4 and 6 (no left or no right) clear
			// front/back, and four-way 8 clears both. Turn codes and 9 clear nothing.
			switch (IntersectionType)
			{
			case 5:
				// Both neighbours of the pair must have a TrafficPiece and a false Intersection
				// flag; otherwise neither link is touched.
				if (pieceAt2 != null && !pieceAt2.Intersection && pieceAt2.TrafficPiece != null && pieceAt4 != null && !pieceAt4.Intersection && pieceAt4.TrafficPiece != null)
				{
					pieceAt2.TrafficPiece.LeftNodes[0].Other = null;
					pieceAt4.TrafficPiece.RightNodes[0].Other = null;
				}
				break;
			case 6:
				if (pieceAt != null && !pieceAt.Intersection && pieceAt.TrafficPiece != null && pieceAt3 != null && !pieceAt3.Intersection && pieceAt3.TrafficPiece != null)
				{
					pieceAt.TrafficPiece.LeftNodes[0].Other = null;
					pieceAt3.TrafficPiece.RightNodes[0].Other = null;
				}
				break;
			case 7:
				if (pieceAt2 != null && !pieceAt2.Intersection && pieceAt2.TrafficPiece != null && pieceAt4 != null && !pieceAt4.Intersection && pieceAt4.TrafficPiece != null)
				{
					pieceAt2.TrafficPiece.LeftNodes[0].Other = null;
					pieceAt4.TrafficPiece.RightNodes[0].Other = null;
				}
				break;
			case 4:
				if (pieceAt != null && !pieceAt.Intersection && pieceAt.TrafficPiece != null && pieceAt3 != null && !pieceAt3.Intersection && pieceAt3.TrafficPiece != null)
				{
					pieceAt.TrafficPiece.LeftNodes[0].Other = null;
					pieceAt3.TrafficPiece.RightNodes[0].Other = null;
				}
				break;
			case 8:
				if (pieceAt2 != null && !pieceAt2.Intersection && pieceAt2.TrafficPiece != null && pieceAt4 != null && !pieceAt4.Intersection && pieceAt4.TrafficPiece != null)
				{
					pieceAt2.TrafficPiece.LeftNodes[0].Other = null;
					pieceAt4.TrafficPiece.RightNodes[0].Other = null;
				}
				// The front/back pair is checked separately from the right/left pair above, so
				// either one can be cleared alone.
				if (pieceAt != null && !pieceAt.Intersection && pieceAt.TrafficPiece != null && pieceAt3 != null && !pieceAt3.Intersection && pieceAt3.TrafficPiece != null)
				{
					pieceAt.TrafficPiece.LeftNodes[0].Other = null;
					pieceAt3.TrafficPiece.RightNodes[0].Other = null;
				}
				break;
			}
		}

		/// <summary>
		/// Tears this traffic piece down in order: straight-through links first, then pending
		/// invokes, then the GameObject.
		/// </summary>
		public void Remove()
		{
			// Codes 4 to 8 are junctions. A NORMAL piece reports 9, so it also enters
			// RemoveStraightPaths, where no case matches and only the four lookups happen.
			if (IntersectionType >= 4)
			{
				RemoveStraightPaths();
			}
			// Stops a pending ConnectNodes on a piece that is being destroyed. Object.Destroy
			// takes effect at the end of the current frame, not immediately.
			CancelInvoke();
			UnityEngine.Object.Destroy(base.gameObject);
		}

		/// <summary>
		/// Empty here. Because it is virtual, derived classes can supply their own handling of the
		/// director data.
		/// </summary>
		public virtual void AddTrafficDirector(TrafficDirectorData trafficDirectorData)
		{
		}

		/// <summary>
		/// Single lookup point into the indexer of the Road.Road instance, shared by every
		/// neighbour probe in this class. Callers treat a null result as no road piece at that
		/// position.
		/// </summary>
		private Road.Piece GetPieceAt(Vector3 position)
		{
			return Road.Road.Instance[position];
		}
	}
}
