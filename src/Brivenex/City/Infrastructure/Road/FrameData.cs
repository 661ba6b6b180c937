/*
 * Keeps the data for road pieces and for the placement frames shown over pieces that are not yet
 * built. A FrameData record refers to its Piece only by section and piece key, so it looks the
 * piece up through Road.Instance whenever it needs it. FrameData puts a GameObject carrying a
 * Frame component at the piece's centre. It then picks a frame style from the piece's road type
 * and neighbour flags, and spawns the matching resource. Piece holds the geometry, neighbour
 * flags, saved traffic directors and live traffic piece. Piece raises PieceKeyUpdate before its
 * keys change, reports neighbour changes to the construction manager while it is unbuilt, and
 * builds its traffic piece only once Constructed is set.
 */
namespace Brivenex.City.Infrastructure.Road
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	using Brivenex.City.Traffic;

	/// <summary>
	/// Holds the placement frame for one unbuilt road piece. Only the keys and the chosen style are
	/// saved; the Frame component is rebuilt at runtime.
	/// </summary>
	[System.Serializable]
	public class FrameData
	{
		[SerializeField]
		public int SectionKey;
		[SerializeField]
		public int PieceKey;

		[SerializeField]
		public int FrameStyle;

		[DoNotSerialize]
		public Frame Frame;

		public FrameData ()
		{

		}

		public FrameData (int sectionKey, int pieceKey)
		{
			SectionKey = sectionKey;
			PieceKey = pieceKey;
		}

		public void Initialize (Vector3 position, Quaternion rotation, Transform parent)
		{
			CreateFrame (position, rotation, parent);
		}

		/// <summary>
		/// Its signature matches Piece.RoadPieceKeyEvent. The keys are rewritten only when both old
		/// keys match this record, so one event can be sent to every frame and only the matching
		/// frame takes the new keys.
		/// </summary>
		public void OnPieceKeyUpdate (int originalSectionKey, int newSectionKey, int originalPieceKey, int newPieceKey)
		{
			if (SectionKey == originalSectionKey && PieceKey == originalPieceKey)
			{
				SectionKey = newSectionKey;
				PieceKey = newPieceKey;
			}
		}

		/// <summary>
		/// With force, the old frame is destroyed and the section is rebuilt before a new frame is
		/// made; without force, nothing happens while a frame already exists.
		/// </summary>
		public void CreateFrame (bool force = false)
		{
			if (force)
			{
				if (Frame != null)
				{
					Frame.Destroy ();
				}

				Frame = null;
			}

			// The second check also treats a Unity component that has been destroyed, but whose
			// reference is still held, as missing.
			if (Frame == null || Frame.Equals (null))
			{
				SectionData sectionData = Road.Instance.get_Section (SectionKey);

				if(force && sectionData != null)
				{
					sectionData.CreateSection ();
				}

				if(sectionData != null && sectionData.Section != null)
				{
					Piece piece = sectionData.get_Piece (PieceKey);

					if (piece != null)
					{
						// A piece that is already built needs no frame, so this record clears
						// itself away instead of making one.
						if(piece.Constructed)
						{
							Remove ();
						}
						else
						{
							// The frame sits at the piece centre, takes the section's rotation and
							// is parented under the section object, so it moves with that section.
							CreateFrame (piece.Center, sectionData.Rotation, sectionData.Section.transform, force);
						}
					}
				}
			}
		}

		/// <summary>
		/// Frame.Initialize gets this record before SetState runs, so the style is chosen and
		/// spawned on a Frame that already points back here.
		/// </summary>
		public void CreateFrame (Vector3 position, Quaternion rotation, Transform parent, bool force = false)
		{
			GameObject go = new GameObject ("Road_Frame-(" + PieceKey + ")");
				go.transform.position = position;
				go.transform.rotation = rotation;
				go.transform.parent = parent;

			Frame = go.AddComponent<Frame> ();
			Frame.Initialize (this);

			SetState(force);
		}

		/// <summary>
		/// Neighbours is indexed 0 front, 1 right, 2 back, 3 left. Example: a STRAIGHT piece whose
		/// only neighbour is at index 1 gets style 3, which Spawn maps to Frame_1_1. When the piece
		/// cannot be found the style stays -1, which Spawn sends to the default Frame_4.
		/// </summary>
		public void SetState(bool force = false)
		{
			Piece piece = Road.Instance.get_Piece (SectionKey, PieceKey);
			int frameStyle = -1;

			if(piece != null)
			{
				int neighbourCount = piece.NeighbourCount;

				if(piece.RoadType == RoadType.STRAIGHT || piece.RoadType == RoadType.CROSSWALK)
				{
					if(neighbourCount == 1)
					{
						// FRONT
						if (piece.Neighbours [0])
						{
							frameStyle = 2;
						}
						// RIGHT
						else if (piece.Neighbours [1])
						{
							frameStyle = 3;
						}
						// BACK
						else if (piece.Neighbours [2])
						{
							frameStyle = 4;
						}
						// LEFT
						else if (piece.Neighbours [3])
						{
							frameStyle = 5;
						}
						else if (piece.UnitRotation == 0 || piece.UnitRotation == 1)
						{
							frameStyle = 0;
						}
						else
						{
							frameStyle = 1;
						}
					}
					else if(neighbourCount == 2)
					{
						// LEFT:FRONT
						if (piece.Neighbours [3] && piece.Neighbours [0])
						{
							frameStyle = 9;
						}
						// FRONT:BACK
						else if (piece.Neighbours [0] && piece.Neighbours [2])
						{
							frameStyle = 10;
						}
						else if (piece.UnitRotation == 0 || piece.UnitRotation == 1)
						{
							frameStyle = 0;
						}
						else
						{
							frameStyle = 1;
						}
					}
					else if (piece.UnitRotation == 0 || piece.UnitRotation == 1)
					{
						frameStyle = 0;
					}
					else
					{
						frameStyle = 1;
					}

				}
				else if(piece.RoadType == RoadType.TURN)
				{
					// FRONT:RIGHT
					if (piece.Neighbours [0] && piece.Neighbours [1])
					{
						frameStyle = 6;
					}
					// RIGHT:BACK
					else if (piece.Neighbours [1] && piece.Neighbours [2])
					{
						frameStyle = 7;
					}
					// BACK:LEFT
					else if (piece.Neighbours [2] && piece.Neighbours [3])
					{
						frameStyle = 8;
					}
					// LEFT:FRONT
					else if (piece.Neighbours [3] && piece.Neighbours [0])
					{
						frameStyle = 9;
					}
					else
					{
						frameStyle = 16;
					}
				}
				else if(piece.RoadType == RoadType.THREEWAY)
				{
					if(!piece.Neighbours [3])
					{
						frameStyle = 12;
					}
					else if(!piece.Neighbours [0])
					{
						frameStyle = 13;
					}
					else if(!piece.Neighbours [1])
					{
						frameStyle = 14;
					}
					else if(!piece.Neighbours [2])
					{
						frameStyle = 15;
					}
					else
					{
						frameStyle = 16;
					}
				}
				else
				{
					frameStyle = 16;
				}
			}

			// Respawning happens only when there is no frame or no body yet (a new frame whose style
			// equals the default FrameStyle), the style changed, or it is forced.
			if (Frame == null || Frame.Body == null || FrameStyle != frameStyle || force)
			{
				FrameStyle = frameStyle;

				Spawn();
			}
		}

		/// <summary>
		/// If no frame exists yet, CreateFrame() is called first. That call can itself reach
		/// SetState and Spawn when the section and an unbuilt piece are found, so the resource may
		/// be spawned twice in one call.
		/// </summary>
		public void Spawn()
		{
			if(Frame == null || Frame.Equals(null))
			{
				CreateFrame();
			}

			string resource = string.Empty;

			// Each style number maps to one resource path; any value without its own case,
			// including -1 and 16, loads Frame_4.
			switch (FrameStyle)
			{
			case 0:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_0_0";
				break;
			case 1:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_0_1";
				break;
			case 2:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_1_0";
				break;
			case 3:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_1_1";
				break;
			case 4:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_1_2";
				break;
			case 5:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_1_3";
				break;
			case 6:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_2_0";
				break;
			case 7:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_2_1";
				break;
			case 8:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_2_2";
				break;
			case 9:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_2_3";
				break;
			case 10:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_2_4";
				break;
			case 11:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_2_5";
				break;
			case 12:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_3_0";
				break;
			case 13:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_3_1";
				break;
			case 14:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_3_2";
				break;
			case 15:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_3_3";
				break;
			default:
				resource = "Infrastructure/Roads/Frames/Styles/Frame_4";
				break;
			}
			
			// Frame can still be null here when CreateFrame() found no section or piece; in that
			// case nothing is spawned.
			if (Frame != null)
			{
				Frame.Spawn (resource);
			}
		}

		public void Remove (int sectionKey, int pieceKey)
		{
			if(SectionKey == sectionKey && PieceKey == pieceKey)
			{
				Remove();
			}
		}

		/// <summary>
		/// The piece's traffic is checked before the frame object is destroyed; that check does
		/// nothing unless the piece is already constructed.
		/// </summary>
		public void Remove()
		{
			Piece piece = Road.Instance.get_Piece (SectionKey, PieceKey);

			if(piece != null)
			{
				piece.CheckTrafficPiece (false);
			}

			if(Frame != null)
			{
				Frame.Destroy ();
			}
		}
	}


	/// <summary>
	/// One road tile. Its centre and corners are kept twice, as Vector3 for runtime use and as
	/// SerializableVector3 for saving. Neighbours holds one flag per side, in the order front,
	/// right, back, left.
	/// </summary>
	[System.Serializable]
	public class Piece
	{
		public delegate void RoadPieceKeyEvent (int originalSectionKey, int newSectionKey, int originalPieceKey, int newPieceKey);
		/// <summary>
		/// Static, so one subscription hears key changes from every piece. It is raised before the
		/// fields change, so listeners can still match on the old keys.
		/// </summary>
		public static event RoadPieceKeyEvent PieceKeyUpdate;

		[SerializeField]
		public int Key;
		[SerializeField]
		public int SectionKey;

		[SerializeField]
		private RoadType roadType;

		[SerializeField]
		public bool Intersection;

		[SerializeField]
		public SerializableVector3 serializable_Center;
		[DoNotSerialize]
		public Vector3 Center;

		[SerializeField]
		public SerializableVector3[] serializable_Vertices = new SerializableVector3[4];
		[DoNotSerialize]
		public Vector3[] Vertices = new Vector3[4];

		[SerializeField]
		public bool[] Neighbours = new bool[4];

		/// <summary>
		/// Raw stored value; read and write it through UnitRotation, which limits it to 0 or 1.
		/// </summary>
		[SerializeField]
		public byte m_unitRotation;
		/// <summary>
		/// Turns orientations 0 and 2 into 0 and any other value into 1. For example, setting 3
		/// stores 1, and reading after setting 2 gives 0.
		/// </summary>
		[DoNotSerialize]
		public byte UnitRotation
		{
			get
			{
				if (m_unitRotation == 0 || m_unitRotation == 2)
					return 0;
				else
					return 1;
			}
			set
			{
				if (value == 0 || value == 2)
					m_unitRotation = 0;
				else
					m_unitRotation = 1;
			}
		}

		[SerializeField]
		public bool Constructed;

		[SerializeField]
		public List<TrafficDirectorData> TrafficDirectorData = new List<TrafficDirectorData>();

		[DoNotSerialize]
		public Brivenex.City.Traffic.Piece TrafficPiece;

		/// <summary>
		/// Mean of the corner heights. With four corners at y = 0, 0, 2, 2 it returns 1.
		/// </summary>
		[DoNotSerialize]
		public float AverageHeight
		{
			get
			{
				float height = 0.0f;

				for (int i = 0; i < Vertices.Length; i++)
				{
					height += Vertices [i].y;
				}

				return height / Vertices.Length;
			}
		}

		public Piece ()
		{

		}

		/// <summary>
		/// Rebuilds the runtime Vector3 centre and corners from the saved copies. It must run after
		/// loading, before any code that reads Center or Vertices.
		/// </summary>
		public void OnDeserialized ()
		{
			Center = serializable_Center;
			Vertices = SerializableVector3.ToVector3Array (serializable_Vertices);
		}

		[DoNotSerialize]
		public int NeighbourCount
		{
			get
			{
				int count = 0;

				for(int i = 0; i < Neighbours.Length; i++)
				{
					if(Neighbours[i])
					{
						count += 1;
					}
				}

				return count;
			}
		}

		/// <summary>
		/// Setting the type also sets Intersection: false for STRAIGHT and CROSSWALK, true for
		/// TURN, THREEWAY and FOURWAY. A value not listed leaves the flag unchanged.
		/// </summary>
		public RoadType RoadType
		{
			get
			{
				return roadType;
			}
			set
			{
				roadType = value;

				switch (roadType)
				{
					case RoadType.STRAIGHT:
						Intersection = false;
						break;

					case RoadType.CROSSWALK:
						Intersection = false;
						break;

					case RoadType.TURN:
						Intersection = true;
						break;

					case RoadType.THREEWAY:
						Intersection = true;
						break;

					case RoadType.FOURWAY:
						Intersection = true;
						break;
				}
			}
		}

		public int get_Key ()
		{
			return Key;
		}

		public int get_SectionKey ()
		{
			return SectionKey;
		}

		/// <summary>
		/// Sends the unchanged section key as both old and new values, so listeners match only on
		/// the piece key.
		/// </summary>
		public void set_Key (int pieceKey)
		{
			if (Piece.PieceKeyUpdate != null)
			{
				Piece.PieceKeyUpdate (SectionKey, SectionKey, Key, pieceKey);
			}

			Key = pieceKey;
		}

		public void set_SectionKey (int sectionKey)
		{
			if (Piece.PieceKeyUpdate != null)
			{
				Piece.PieceKeyUpdate (SectionKey, sectionKey, Key, Key);
			}

			SectionKey = sectionKey;
		}

		public void set_Keys (int sectionKey, int pieceKey)
		{
			if (Piece.PieceKeyUpdate != null)
			{
				Piece.PieceKeyUpdate (SectionKey, sectionKey, Key, pieceKey);
			}

			SectionKey = sectionKey;
			Key = pieceKey;
		}

		/// <summary>
		/// Orientations 0 and 2 lay a 10 by 2 rectangle along x; 1 and 3 lay it along z. Example:
		/// centre (0,0,0) with orientation 0 gives corners (-5,0,1), (5,0,1), (5,0,-1), (-5,0,-1).
		/// Any other orientation leaves the corners as they were, but still writes the saved
		/// copies.
		/// </summary>
		public void SetPosition (RoadType type, Vector3 position, byte unitRotation)
		{
			SetRoadType (type);

			Center = position;

			switch (unitRotation)
			{
				case 0:
					UnitRotation = 0;

					Vertices[0] = new Vector3(position.x - 5, position.y, position.z + 1);
					Vertices[1] = new Vector3(position.x + 5, position.y, position.z + 1);
					Vertices[2] = new Vector3(position.x + 5, position.y, position.z - 1);
					Vertices[3] = new Vector3(position.x - 5, position.y, position.z - 1);
				break;

				case 1:
					UnitRotation = 1;

					Vertices[0] = new Vector3(position.x - 1, position.y, position.z + 5);
					Vertices[1] = new Vector3(position.x + 1, position.y, position.z + 5);
					Vertices[2] = new Vector3(position.x + 1, position.y, position.z - 5);
					Vertices[3] = new Vector3(position.x - 1, position.y, position.z - 5);
				break;

				//Turn
				case 2:
					UnitRotation = 0;

					Vertices[0] = new Vector3(position.x - 5, position.y, position.z + 1);
					Vertices[1] = new Vector3(position.x + 5, position.y, position.z + 1);
					Vertices[2] = new Vector3(position.x + 5, position.y, position.z - 1);
					Vertices[3] = new Vector3(position.x - 5, position.y, position.z - 1);
				break;
				case 3:
					UnitRotation = 1;

					Vertices[0] = new Vector3(position.x - 1, position.y, position.z + 5);
					Vertices[1] = new Vector3(position.x + 1, position.y, position.z + 5);
					Vertices[2] = new Vector3(position.x + 1, position.y, position.z - 5);
					Vertices[3] = new Vector3(position.x - 1, position.y, position.z - 5);
				break;
			}

			// The saved copies are refreshed here, so the next save reflects the new geometry.
			serializable_Center = Center;
			serializable_Vertices = SerializableVector3.ToSerializableVector3Array (Vertices);
		}

		/// <summary>
		/// Intersections are a 10 by 10 square with orientation 0. Any existing traffic piece is
		/// dropped so that it can be rebuilt for the new layout.
		/// </summary>
		public void SetIntersection (RoadType type, Vector3 position)
		{
			SetRoadType (type);

			Center = position;
			Intersection = true;
			UnitRotation = 0;

			Vertices [0] = new Vector3 (position.x - 5, position.y, position.z + 5);
			Vertices [1] = new Vector3 (position.x + 5, position.y, position.z + 5);
			Vertices [2] = new Vector3 (position.x + 5, position.y, position.z - 5);
			Vertices [3] = new Vector3 (position.x - 5, position.y, position.z - 5);

			serializable_Center = Center;
			serializable_Vertices = SerializableVector3.ToSerializableVector3Array (Vertices);

			if (TrafficPiece != null)
			{
				TrafficPiece.Remove ();
				TrafficPiece = null;
			}
		}

		public void SetVertexHeight(int index, float value)
		{
			Vertices [index].y = value;
		}

		/// <summary>
		/// check_TrafficDirectors has to run first, because it compares the type still stored
		/// against the new one. Leaving CROSSWALK forces the traffic piece to be rebuilt.
		/// </summary>
		public void SetRoadType (RoadType type)
		{
			check_TrafficDirectors (type);

			if (RoadType != type)
			{
				if (RoadType == RoadType.CROSSWALK)
				{
					RoadType = type;
					CheckTrafficPiece (true);
				}
				else
				{
					RoadType = type;
				}
			}
		}

		/// <summary>
		/// Constructed is set before CheckTrafficPiece, because that method returns early on
		/// unbuilt pieces. With ignoreStats false, an intersection costs 500 and any other piece
		/// costs 100.
		/// </summary>
		public void Construct (bool ignoreStats = false)
		{
			Constructed = true;

			CheckTrafficPiece (false);
			CityControl.Instance.Construction.RemoveFrame_Road (this);

			if (!ignoreStats)
			{
				if (Intersection)
				{
					CityControl.Instance.Wallet.AdjustWallet (-500);
					CityControl.Instance.Wallet.AdjustWallet (Center, Vector3.up, -500, false);
					CityControl.Instance.Jobs.JobAction(Brivenex.City.Jobs.Type.CONSTRUCTION, this, 1);

					if (Brivenex.Steam.SteamManager.Instance != null)
					{
						Brivenex.Steam.SteamManager.Instance.update_Roads_Placed (10);
						Brivenex.Steam.SteamManager.Instance.CheckAchievement (Brivenex.Steam.Achievement.ACHIEVEMENT_CROSSROADS);
					}
				}
				else
				{
					CityControl.Instance.Wallet.AdjustWallet (-100);
					CityControl.Instance.Wallet.AdjustWallet (Center, Vector3.up, -100, false);
					CityControl.Instance.Jobs.JobAction(Brivenex.City.Jobs.Type.CONSTRUCTION, this, 1);

					if (Brivenex.Steam.SteamManager.Instance != null)
					{
						Brivenex.Steam.SteamManager.Instance.update_Roads_Placed (2);
					}
				}
			}
		}

		public void AddTrafficDirector (int itemKey, int socketIndex)
		{
			Debug.Log ("<color=yellow>AddTrafficDirector</color>: " + itemKey + ", " + socketIndex);

			TrafficDirectorData.Add(new TrafficDirectorData(itemKey, socketIndex));
		}

		/// <summary>
		/// Passing true rebuilds the traffic piece even when one exists. Otherwise an existing
		/// piece only reconnects its nodes.
		/// </summary>
		public void CheckTrafficPiece (bool onDeserialized = false)
		{
			if(!Constructed)
			{
				return;
			}

			if (TrafficPiece == null || onDeserialized)
			{
				CreateTrafficPiece ();
			}
			else
			{
				TrafficPiece.ConnectNodes ();
			}
		}

		/// <summary>
		/// Intersections pass the section's TurnType and other pieces pass the section's
		/// UnitRotation. When the section cannot be found, nothing happens.
		/// </summary>
		public void CreateTrafficPiece ()
		{
			SectionData section = Road.Instance.get_Section(SectionKey);

			if (section != null)
			{
				if (Intersection)
				{
					CreateTrafficPiece (section.TurnType);
				} else {
					CreateTrafficPiece (section.UnitRotation);
				}
			}
		}

		public void CreateTrafficPiece (byte unitRotation)
		{
			// The old traffic piece is always removed first, even when the piece is unbuilt and no
			// new one will be made.
			RemoveTraffic ();

			if (Constructed)
			{
				TrafficPiece = CityControl.Instance.Traffic.CreatePiece (this, unitRotation);

				// Each neighbour whose flag is set and that has its own traffic piece is told to
				// update, so it can link to the piece just made.
				if (Neighbours [0])
				{
					Piece neighbour = GetNeighbour (0);

					if (neighbour != null && neighbour.TrafficPiece != null)
					{
						neighbour.TrafficPiece.UpdateTraffic ();
					}
				}

				if (Neighbours [1])
				{
					Piece neighbour = GetNeighbour (1);

					if (neighbour != null && neighbour.TrafficPiece != null)
					{
						neighbour.TrafficPiece.UpdateTraffic ();
					}
				}

				if (Neighbours [2])
				{
					Piece neighbour = GetNeighbour (2);

					if (neighbour != null && neighbour.TrafficPiece != null)
					{
						neighbour.TrafficPiece.UpdateTraffic ();
					}
				}

				if (Neighbours [3])
				{
					Piece neighbour = GetNeighbour (3);

					if (neighbour != null && neighbour.TrafficPiece != null)
					{
						neighbour.TrafficPiece.UpdateTraffic ();
					}
				}
			}

			// Place Traffic Directors
			if (TrafficPiece != null && TrafficDirectorData.Count > 0)
			{
				for (int i = 0; i < TrafficDirectorData.Count; i++)
				{
					TrafficPiece.AddTrafficDirector (TrafficDirectorData[i]);
				}
			}
		}

		/// <summary>
		/// Only the first entry with the matching socket index is removed.
		/// </summary>
		public void RemoveTrafficDirector (int socketIndex)
		{
			for (int i = 0; i < TrafficDirectorData.Count; i++)
			{
				if(TrafficDirectorData[i].SocketIndex == socketIndex)
				{
					TrafficDirectorData.RemoveAt (i);

					return;
				}
			}
		}

		private void RemoveTraffic ()
		{
			if(TrafficPiece != null)
			{
				TrafficPiece.Remove ();
				TrafficPiece = null;
			}
		}

		/// <summary>
		/// UpdateNeighbours sits on the left of the ||, so it always runs and refreshes the flags
		/// even when the orientation has changed.
		/// </summary>
		public void CheckPiece (int sectionKey, byte unitRotation)
		{
			SectionKey = sectionKey;

			// Check if Update Neighbours results in a new state for Piece
			if (UpdateNeighbours () || UnitRotation != unitRotation)
			{
				UnitRotation = unitRotation;

				// Adjust Frame State when Road hasn't been constructed yet
				if(!Constructed)
				{
					FrameData frameData = CityControl.Instance.Construction.GetFrame_Road (SectionKey, Key);

					if(frameData != null)
					{
						frameData.SetState();
					}
				}
			}

			CheckTrafficPiece ();
		}

		/// <summary>
		/// Tests the point against the box returned by GetBounds_Road for this centre, orientation
		/// and intersection flag.
		/// </summary>
		public bool CheckBounds(Vector3 position)
		{
			if(Brivenexf.GetBounds_Road(Center, UnitRotation, Intersection).Contains (position))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool CheckOverlap (Bounds bounds)
		{
			Debug.DrawLine(bounds.center, bounds.center + (Vector3.up * 2), Color.magenta);
				
			return  Brivenexf.GetBounds_Road(Center, UnitRotation, Intersection).Intersects(bounds);
		}

		/// <summary>
		/// Saved directors survive a change only between FOURWAY and THREEWAY. For example, FOURWAY
		/// to STRAIGHT clears them, while a change away from any other type keeps them.
		/// </summary>
		public void check_TrafficDirectors (RoadType type)
		{
			if (RoadType != type)
			{
				if (TrafficDirectorData.Count > 0)
				{
					if ((RoadType == RoadType.FOURWAY && type != RoadType.THREEWAY) || (RoadType == RoadType.THREEWAY && type != RoadType.FOURWAY))
					{
						TrafficDirectorData.Clear ();
					}
				}
			}
		}

		/// <summary>
		/// Valid only for a plain piece that is not already a crosswalk, when rays cast from 6
		/// units to its right and to its left, starting 0.25 up and reaching 0.5 down, both hit the
		/// given layers.
		/// </summary>
		public bool check_ValidCrosswalk ()
		{
			if(Intersection || RoadType == RoadType.CROSSWALK)
			{
				return false;
			}

			if (!Physics.Raycast (Brivenexf.Step(Direction.RIGHT, Center, UnitRotation, 6) + new Vector3(0, 0.25f, 0), Vector3.down, 0.5f, 1572864))
			{
				return false;
			}

			if (!Physics.Raycast (Brivenexf.Step(Direction.LEFT, Center, UnitRotation, 6) + new Vector3(0, 0.25f, 0), Vector3.down, 0.5f, 1572864))
			{
				return false;
			}

			return true;
		}

		#region Slopes
			/// <summary>
			/// Directions 0 to 3 each compare the heights at the two ends of one edge of the corner
			/// layout; 4 reports a slope on any edge. Heights are compared exactly, and unknown
			/// direction values return false.
			/// </summary>
			public bool HasSlope (byte direction)
			{
				switch (direction)
				{
					case 0:
						if (Vertices [3].y != Vertices [2].y)
						{
							return true;
						}
					break;

					case 1:
						if (Vertices [0].y != Vertices [3].y)
						{
							return true;
						}
					break;

					case 2:
						if (Vertices [0].y != Vertices [1].y)
						{
							return true;
						}
					break;

					case 3:
						if (Vertices [1].y != Vertices [2].y)
						{
							return true;
						}
					break;

					case 4:
						if (HasSlope (0))
						{
							return true;
						}

						if (HasSlope (1))
						{
							return true;
						}

						if (HasSlope (2))
						{
							return true;
						}

						if (HasSlope (3))
						{
							return true;
						}
					break;
				}

				return false;
			}

			// Direction: 0 = UP; up means that UP slope goes to Front
			public byte GetSlope ()
			{
				// Front:Right
				if (Vertices [3].y != Vertices [2].y)
				{
					if (Vertices [3].y > Vertices [2].y)
					{
						// Goes up to first direction
						return 1;
					} else {
						// goes up to second direction
						return 3;
					}
				}
				// Right:Back
				else if (Vertices [0].y != Vertices [3].y)
				{
					if (Vertices [0].y > Vertices [3].y)
					{
						// Goes up to first direction
						return 2;
					} else {
						// goes up to second direction
						return 0;
					}
				}
				// Back:Left
				else if (Vertices [0].y != Vertices [1].y)
				{
					if (Vertices [0].y > Vertices [1].y)
					{
						// Goes up to first direction
						return 1;
					} else {
						// goes up to second direction
						return 3;
					}
				}
				// Left:Front
				else if (Vertices [1].y != Vertices [2].y)
				{
					if (Vertices [1].y > Vertices [2].y)
					{
						// Goes up to first direction
						return 2;
					} else {
						// goes up to second direction
						return 0;
					}
				}
				else
				{
					return 4;
				}
			}
		#endregion

		#region Neighbours
		/// <summary>
		/// The construction manager is notified only when at least one flag actually changed and
		/// the piece is still unbuilt.
		/// </summary>
		public void SetNeighbours (bool front, bool right, bool back, bool left)
		{
			bool dirty = false;

			if (Neighbours [0] != front || Neighbours [1] != right || Neighbours [2] != back || Neighbours [3] != left)
			{
				dirty = true;
			}

			Neighbours [0] = front;
			Neighbours [1] = right;
			Neighbours [2] = back;
			Neighbours [3] = left;

			if (dirty && !Constructed)
			{
				CityControl.Instance.Construction.UpdateFrame_Road (Key, SectionKey);
			}
		}

		/// <summary>
		/// Does nothing when the flag already has that value, so repeated calls do not trigger
		/// frame updates.
		/// </summary>
		public void SetNeighbour (int index, bool state)
		{
			if (Neighbours [index] != state)
			{
				Neighbours [index] = state;

				if (!Constructed)
				{
					CityControl.Instance.Construction.UpdateFrame_Road (Key, SectionKey);
				}
			}
		}

		/// <summary>
		/// Casts down 3 units from 1.5 above a point next to the centre. The step is 6 along the
		/// piece's long axis, or on any side for an intersection, and 2 across it. That is one unit
		/// past each edge: 5 + 1 and 1 + 1. A hit sets the flag even if no piece is found at the
		/// hit point.
		/// </summary>
		public Piece GetNeighbour(byte direction)
		{
			RaycastHit hit;
			Vector3 scanPosition = Center;

			scanPosition.y += 1.5f;

			switch (direction)
			{
			case 0:
				if(Intersection || UnitRotation == 1)
				{
					scanPosition.z += 6;
				}
				else
				{
					scanPosition.z += 2;
				}

				if(Physics.Raycast (scanPosition, Vector3.down, out hit, 3, 393216))
				{
					SetNeighbour (0, true);
					return Road.Instance.get_Piece (hit.point);
				}
				break;
			case 1:
				scanPosition.x += Intersection || UnitRotation == 0 ? 6 : 2;

				if(Physics.Raycast (scanPosition, Vector3.down, out hit, 3, 393216))
				{
					SetNeighbour (1, true);
					return Road.Instance.get_Piece (hit.point);
				}
				break;
			case 2:
				if(Intersection || UnitRotation == 1)
				{
					scanPosition.z -= 6;
				}
				else
				{
					scanPosition.z -= 2;
				}

				if(Physics.Raycast (scanPosition, Vector3.down, out hit, 3, 393216))
				{
					SetNeighbour (2, true);
					return Road.Instance.get_Piece (hit.point);
				}
				break;
			case 3:
				scanPosition.x -= Intersection || UnitRotation == 0 ? 6 : 2;

				if(Physics.Raycast (scanPosition, Vector3.down, out hit, 3, 393216))
				{
					SetNeighbour (3, true);
					return Road.Instance.get_Piece (hit.point);
				}
				break;
			}

			// Reached only on a miss or an unknown direction; for an unknown direction
			// SetNeighbour may index outside the four flags.
			SetNeighbour (direction, false);
			return null;
		}

		/// <summary>
		/// Uses the same offsets as GetNeighbour, but finds pieces by position lookup instead of
		/// raycasts. Returns true if any of the four flags changed.
		/// </summary>
		public bool UpdateNeighbours()
		{
			bool dirty = false;

			Vector3 position = Center;

			if(Intersection || UnitRotation == 1)
			{
				position.z += 6;
			}
			else
			{
				position.z += 2;
			}

			if(Road.Instance.get_Piece (position) != null)
			{
				if (!Neighbours [0])
				{
					dirty = true;
				}

				SetNeighbour (0, true);
			}
			else
			{
				if (Neighbours [0])
				{
					dirty = true;
				}

				SetNeighbour (0, false);
			}

			position = Center;
			position.x += Intersection || UnitRotation == 0 ? 6 : 2;

			if(Road.Instance.get_Piece (position) != null)
			{
				if (!Neighbours [1])
				{
					dirty = true;
				}

				SetNeighbour (1, true);
			}
			else
			{
				if (Neighbours [1])
				{
					dirty = true;
				}
				
				SetNeighbour (1, false);
			}

			position = Center;

			if(Intersection || UnitRotation == 1)
			{
				position.z -= 6;
			}
			else
			{
				position.z -= 2;
			}

			if(Road.Instance.get_Piece (position) != null)
			{
				if (!Neighbours [2])
				{
					dirty = true;
				}
				
				SetNeighbour (2, true);
			}
			else
			{
				if (Neighbours [2])
				{
					dirty = true;
				}
				
				SetNeighbour (2, false);
			}

			position = Center;
			position.x -= Intersection || UnitRotation == 0 ? 6 : 2;

			if(Road.Instance.get_Piece (position) != null)
			{
				if (!Neighbours [3])
				{
					dirty = true;
				}

				SetNeighbour (3, true);
			}
			else
			{
				if (Neighbours [3])
				{
					dirty = true;
				}
				
				SetNeighbour (3, false);
			}

			return dirty;
		}
		#endregion

		/// <summary>
		/// Unbuilt pieces also take their frame off the construction manager; in every case the
		/// traffic piece is torn down.
		/// </summary>
		public void Remove ()
		{
			if(!Constructed)
			{
				CityControl.Instance.Construction.RemoveFrame_Road (this);
			}

			RemoveTraffic ();
		}
	}
}
