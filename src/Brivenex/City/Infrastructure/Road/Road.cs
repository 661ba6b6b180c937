using UnityEngine;
using System.Collections.Generic;

namespace Brivenex.City.Infrastructure.Road {
	/// <summary>
	/// Singleton that owns every road SectionData, the placement queues and the placed and removed
	/// statistics. The road twin of Sidewalk: strips are 10 wide and 2 long (UnitRotation 0 runs
	/// along z, 1 along x), intersections are 10 by 10 and replace five strip pieces.
	/// </summary>
	public class Road : MonoBehaviour {
		public static Road Instance { get; private set; }

		void Awake () {
			if (Instance == null) {
				Instance = this;
			} else if (this != Instance) {
				Destroy (gameObject);
			}
		}

		/// <summary>
		/// Reading dequeues the first Action (check Actions.Count first); writing appends.
		/// </summary>
		[DoNotSerialize] public Action Action {
			get {
				Action action = Actions[0];
				Actions.RemoveAt (0);
				return action;
			}
			set {
				if (!Actions.Contains (value)) {
					Actions.Add (value);
				}
			}
		}

		/// <summary>
		/// Piece centres to re-evaluate. Positions rather than pieces, because a re-evaluation can
		/// replace the pieces around it.
		/// </summary>
		[DoNotSerialize] public Vector3 SecondaryAction {
			get {
				Vector3 position = SecondaryActions[0];
				SecondaryActions.RemoveAt (0);
				return position;
			}
			set {
				if (!SecondaryActions.Contains (value)) {
					SecondaryActions.Add (value);
				}
			}
		}

		/// <summary>
		/// Deduplicated queue that LateUpdate drains one entry per frame.
		/// </summary>
		[DoNotSerialize] public SectionData UpdateAction {
			get {
				SectionData sectionData = UpdateActions[0];
				UpdateActions.RemoveAt (0);
				return sectionData;
			}
			set {
				if (value != null && !UpdateActions.Contains (value)) {
					UpdateActions.Add (value);
				}
			}
		}

		[DoNotSerialize] public Transform Container;

		[SerializeField] public float stats_Placed;
		[SerializeField] public float stats_Removed;

		[SerializeField] public List<SectionData> SectionData = new List<SectionData> ();

		[DoNotSerialize] public List<Action> Actions = new List<Action> ();
		[DoNotSerialize] public List<Vector3> SecondaryActions = new List<Vector3> ();
		[DoNotSerialize] public List<SectionData> UpdateActions = new List<SectionData> ();

		/// <summary>
		/// Built road length: 2 per strip piece and 10 per intersection.
		/// </summary>
		[DoNotSerialize] public float Count {
			get {
				float count = 0;
				for (int i = 0; i < SectionData.Count; i++) {
					count += SectionData[i].get_Length ();
				}
				return count;
			}
		}

		public SectionData this[int sectionKey] {
			get { return get_Section (sectionKey); }
		}

		public Piece this[int sectionKey, int pieceKey] {
			get { return get_Piece (sectionKey, pieceKey); }
		}

		public Piece this[Vector3 position] {
			get { return get_Piece (position); }
		}

		public void OnDeserialized () {
			// Section objects are not saved: those of the state before the load go.
			for (int i = 0; Container != null && i < Container.childCount; i++) {
				Destroy (Container.GetChild (i).gameObject);
			}

			SectionData[] sections = SectionData.ToArray ();
			for (int i = 0; i < sections.Length; i++) {
				if (sections[i] != null) {
					sections[i].OnDeserialized ();
				}
			}
		}

		void LateUpdate () {
			if (UpdateActions != null && UpdateActions.Count > 0) {
				UpdateAction.check_Pieces (false);
			}
		}

		#region Placement
		/// <summary>
		/// Places one strip piece per position (the scanner's section centres) along unitRotation,
		/// then joins, merges and turns pieces into intersections.
		/// </summary>
		public void Place (Vector3[] positions, byte unitRotation) {
			Actions.Clear ();
			SecondaryActions.Clear ();

			for (int i = 0; i < positions.Length; i++) {
				Action = new Action (positions[i], unitRotation);
			}

			Build ();
		}

		public void Build () {
			// Each re-evaluation can queue its neighbours again, so the secondary pass has a budget.
			int safeIndex = (Actions.Count + 4) * 10;

			while (Actions.Count > 0) {
				PerformAction (Action);
			}

			while (SecondaryActions.Count > 0 && safeIndex > 0) {
				UpdatePiece (get_Piece (SecondaryAction));
				safeIndex -= 1;
			}

			Actions.Clear ();
			SecondaryActions.Clear ();
		}

		public void PerformAction (Action action) {
			byte axis = action.UnitDirection;

			if (!AllowPiece (action.Position, axis)) {
				return;
			}

			Vector3 along = Axis (axis);
			Vector3 across = Axis ((byte)(1 - axis));

			Piece ahead = get_Piece (action.Position + along * 2);
			Piece behind = get_Piece (action.Position - along * 2);

			bool joinAhead = IsStrip (ahead, axis);
			bool joinBehind = IsStrip (behind, axis);

			// The piece extends an aligned strip in front or behind, or starts a section of its own.
			if (joinAhead) {
				AddToSection (ahead, action.Position, action.UnitRotation);
			} else if (joinBehind) {
				AddToSection (behind, action.Position, action.UnitRotation);
			} else {
				Add (action.Position, action.UnitRotation);
			}

			if (joinAhead && joinBehind) {
				Merge (ahead, behind);
			}

			SecondaryAction = action.Position;
			Enqueue (ahead);
			Enqueue (behind);
			Enqueue (get_Piece (action.Position + across * 6));
			Enqueue (get_Piece (action.Position - across * 6));
		}

		/// <summary>
		/// A strip fits where its footprint (shrunk so touching edges pass) meets no road piece and
		/// no sidewalk (layers 19 and 20).
		/// </summary>
		public bool AllowPiece (Vector3 position, byte axis) {
			Bounds bounds = new Bounds (position, axis == 0 ? new Vector3 (9.6f, 4f, 1.6f) : new Vector3 (1.6f, 4f, 9.6f));

			for (int i = 0; i < SectionData.Count; i++) {
				for (int j = 0; j < SectionData[i].Pieces.Count; j++) {
					if (SectionData[i].Pieces[j].CheckOverlap (bounds)) {
						return false;
					}
				}
			}

			return Physics.OverlapBox (bounds.center, bounds.extents, Quaternion.identity, (1 << 19) | (1 << 20), QueryTriggerInteraction.Ignore).Length == 0;
		}

		/// <summary>
		/// Re-derives a piece from what lies around it. A strip with a perpendicular road ending at
		/// its side becomes an intersection; otherwise it merges with aligned strips and takes its
		/// end heights from them. An intersection takes its shape (TURN, THREEWAY, FOURWAY and the
		/// TurnType) from its open sides, or turns back into a strip.
		/// </summary>
		public void UpdatePiece (Piece piece) {
			if (piece == null) {
				return;
			}

			SectionData sectionData = get_Section (piece.SectionKey);
			if (sectionData == null) {
				return;
			}

			if (piece.Intersection) {
				UpdateIntersection (piece, sectionData);
				return;
			}

			byte axis = piece.UnitRotation;
			Vector3 along = Axis (axis);
			Vector3 across = Axis ((byte)(1 - axis));

			Piece ahead = get_Piece (piece.Center + along * 2);
			Piece behind = get_Piece (piece.Center - along * 2);
			Piece sideA = get_Piece (piece.Center + across * 6);
			Piece sideB = get_Piece (piece.Center - across * 6);

			bool linkSideA = sideA != null && !sideA.Intersection && sideA.UnitRotation != axis;
			bool linkSideB = sideB != null && !sideB.Intersection && sideB.UnitRotation != axis;

			if (linkSideA && CreateIntersection (piece, sideA)) {
				return;
			}

			if (linkSideB && CreateIntersection (piece, sideB)) {
				return;
			}

			bool linkAhead = ahead != null && ahead != piece && (ahead.Intersection || ahead.UnitRotation == axis);
			bool linkBehind = behind != null && behind != piece && (behind.Intersection || behind.UnitRotation == axis);

			if (IsStrip (ahead, axis) && ahead.SectionKey != piece.SectionKey) {
				Merge (piece, ahead);
			}

			if (IsStrip (behind, axis) && behind.SectionKey != piece.SectionKey) {
				Merge (piece, behind);
			}

			// Neighbours are world sides: front +z, right +x, back -z, left -x.
			if (axis == 0) {
				piece.SetNeighbours (linkAhead, linkSideA, linkBehind, linkSideB);
			} else {
				piece.SetNeighbours (linkSideA, linkAhead, linkSideB, linkBehind);
			}

			// A shared edge sits halfway between the two centres; an intersection stays flat, so the
			// strip meets it at its height.
			float front = linkAhead ? EdgeHeight (piece, ahead) : piece.Center.y;
			float back = linkBehind ? EdgeHeight (piece, behind) : piece.Center.y;

			bool changed;
			if (axis == 0) {
				changed = SetEdge (piece, 0, 1, front) | SetEdge (piece, 3, 2, back);
			} else {
				changed = SetEdge (piece, 1, 2, front) | SetEdge (piece, 0, 3, back);
			}

			if (changed) {
				piece.serializable_Vertices = SerializableVector3.ToSerializableVector3Array (piece.Vertices);
			}

			UpdateAction = get_Section (piece.SectionKey);
		}

		private void UpdateIntersection (Piece piece, SectionData sectionData) {
			bool[] links = GetLinks (piece.Center, piece);

			RoadType roadType;
			byte turnType;

			if (!GetJunction (links, out roadType, out turnType)) {
				// Fewer than two sides, or two opposite ones: back to a strip along the open axis.
				sectionData.UnitRotation = (byte)((links[1] || links[3]) && !(links[0] || links[2]) ? 1 : 0);

				Vector3 along = Axis (sectionData.UnitRotation);
				Vector3 center = piece.Center;

				sectionData.ConvertToStrip (center);
				sectionData.CreateSection ();

				// A built intersection leaves built road behind.
				if (piece.Constructed) {
					Piece[] pieces = sectionData.Pieces.ToArray ();
					for (int i = 0; i < pieces.Length; i++) {
						sectionData.Construct (pieces[i], true);
					}
				}

				sectionData.UpdateMesh ();

				SecondaryAction = center + along * 4;
				SecondaryAction = center - along * 4;
				return;
			}

			if (sectionData.RoadType != roadType || sectionData.TurnType != turnType) {
				sectionData.set_RoadType (roadType);
				sectionData.TurnType = turnType;
				// Section keeps its own copy of the road type, so it is initialized again.
				sectionData.CreateSection ();
				sectionData.UpdateMesh ();

				piece.CheckTrafficPiece (true);

				if (!piece.Constructed) {
					CityControl.Instance.Construction.UpdateFrame_Road (piece.Key, piece.SectionKey);
				}
			}

			piece.SetNeighbours (links[0], links[1], links[2], links[3]);

			UpdateAction = sectionData;
		}

		/// <summary>
		/// Open sides of an intersection centred at position, probed 6 out: front (+z) and back
		/// take z-running strips, right (+x) and left x-running ones, and any side takes another
		/// intersection.
		/// </summary>
		private bool[] GetLinks (Vector3 position, Piece self) {
			bool[] links = new bool[4];

			for (int i = 0; i < 4; i++) {
				Piece piece = get_Piece (position + Side (i) * 6);

				links[i] = piece != null && piece != self && (piece.Intersection || piece.UnitRotation == i % 2);
			}

			return links;
		}

		/// <summary>
		/// TURN by open pair (back+left 0, left+front 1, front+right 2, right+back 3), THREEWAY by
		/// closed side (left 0, front 1, right 2, back 3), FOURWAY 0: the same codes Traffic.Piece
		/// derives, so the traffic prefab turns with the mesh.
		/// </summary>
		private bool GetJunction (bool[] links, out RoadType roadType, out byte turnType) {
			int count = 0;
			for (int i = 0; i < 4; i++) {
				if (links[i]) {
					count++;
				}
			}

			roadType = RoadType.STRAIGHT;
			turnType = 0;

			if (count == 4) {
				roadType = RoadType.FOURWAY;
			} else if (count == 3) {
				roadType = RoadType.THREEWAY;
				turnType = (byte)(!links[3] ? 0 : !links[0] ? 1 : !links[1] ? 2 : 3);
			} else if (count == 2 && links[0] != links[2]) {
				roadType = RoadType.TURN;
				turnType = (byte)(links[2] && links[3] ? 0 : links[3] && links[0] ? 1 : links[0] && links[1] ? 2 : 3);
			} else {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Turns the five strip pieces around the point where side meets piece's road into one
		/// intersection. Refused when the square holds anything but that road's strips, or when the
		/// result would not be a junction.
		/// </summary>
		public bool CreateIntersection (Piece piece, Piece side) {
			byte axis = piece.UnitRotation;
			Vector3 center = piece.Center;

			if (axis == 0) {
				center.z = side.Center.z;
			} else {
				center.x = side.Center.x;
			}

			RoadType roadType;
			byte turnType;

			if (!GetJunction (GetLinks (center, null), out roadType, out turnType)) {
				return false;
			}

			Bounds square = new Bounds (center, new Vector3 (9.6f, 4f, 9.6f));
			List<SectionData> sections = new List<SectionData> ();

			for (int i = 0; i < SectionData.Count; i++) {
				for (int j = 0; j < SectionData[i].Pieces.Count; j++) {
					Piece other = SectionData[i].Pieces[j];

					if (other.CheckOverlap (square)) {
						if (other.Intersection || other.UnitRotation != axis || (axis == 0 ? other.Center.x != center.x : other.Center.z != center.z)) {
							return false;
						}

						if (!sections.Contains (SectionData[i])) {
							sections.Add (SectionData[i]);
						}
					}
				}
			}

			for (int i = 0; i < sections.Count; i++) {
				Split (sections[i], center, 5);
			}

			SectionData sectionData = CreateSection (roadType, 0);
			sectionData.TurnType = turnType;
			sectionData.CreateIntersection (center);

			// Built road stays built, as the sidewalk does it.
			if (piece.Constructed) {
				sectionData.Construct (sectionData.Pieces[0], true);
			}

			SecondaryAction = center;
			for (int i = 0; i < 4; i++) {
				Enqueue (get_Piece (center + Side (i) * 6));
			}

			return true;
		}

		public void Add (Vector3 position, byte unitRotation) {
			SectionData section = get_Section (position);

			if (section == null) {
				section = CreateSection (RoadType.STRAIGHT, unitRotation);
			}

			section.Add (position, unitRotation);
		}

		public void AddToSection (Piece piece, Vector3 position, byte unitRotation) {
			SectionData section = get_Section (piece.SectionKey);

			if (section == null) {
				section = CreateSection (RoadType.STRAIGHT, unitRotation);
			}

			section.Add (position, unitRotation);
		}

		/// <summary>
		/// Registers a new, empty section under a fresh key.
		/// </summary>
		public SectionData CreateSection (RoadType roadType, byte unitRotation) {
			SectionData sectionData = new SectionData (GetKey (), roadType, unitRotation);

			SectionData.Add (sectionData);

			return sectionData;
		}

		/// <summary>
		/// The scene object of a section; SectionData sets layer 18 for intersections.
		/// </summary>
		public Section CreateSection () {
			GameObject gameObject = new GameObject ("Road_Section");

			gameObject.transform.parent = Container;
			gameObject.layer = 17;

			return gameObject.AddComponent<Section> ();
		}

		/// <summary>
		/// Moves the pieces of the smaller strip section into the larger one.
		/// </summary>
		public void Merge (Piece a, Piece b) {
			SectionData section_A = get_Section (a.SectionKey);
			SectionData section_B = get_Section (b.SectionKey);

			if (section_A == null || section_B == null || section_A == section_B || section_A.Intersection || section_B.Intersection) {
				return;
			}

			if (section_A.Pieces.Count < section_B.Pieces.Count) {
				SectionData swap = section_A;
				section_A = section_B;
				section_B = swap;
			}

			Piece[] pieces = section_B.Pieces.ToArray ();
			section_B.Pieces.Clear ();

			Move (pieces, section_A);

			SectionData.Remove (section_B);
			section_B.Destroy ();
		}

		/// <summary>
		/// Cuts a strip section at position: pieces at least halfRange past it along the road form
		/// one new section, pieces at least halfRange before it another, and the pieces between are
		/// removed (1 cuts one piece, 5 an intersection's worth).
		/// </summary>
		public void Split (SectionData sectionData, Vector3 position, float halfRange) {
			Piece[] pieces = sectionData.Pieces.ToArray ();
			sectionData.Pieces.Clear ();

			List<Piece> piecesA = new List<Piece> ();
			List<Piece> piecesB = new List<Piece> ();

			for (int i = 0; i < pieces.Length; i++) {
				float offset = pieces[i].UnitRotation == 0 ? pieces[i].Center.z - position.z : pieces[i].Center.x - position.x;

				if (offset >= halfRange) {
					piecesA.Add (pieces[i]);
				} else if (offset <= -halfRange) {
					piecesB.Add (pieces[i]);
				} else {
					SecondaryActions.Remove (pieces[i].Center);
					pieces[i].Remove ();
				}
			}

			if (piecesA.Count > 0) {
				Move (piecesA.ToArray (), CreateSection (RoadType.STRAIGHT, sectionData.UnitRotation));
			}

			if (piecesB.Count > 0) {
				Move (piecesB.ToArray (), CreateSection (RoadType.STRAIGHT, sectionData.UnitRotation));
			}

			sectionData.SetActive (false);
			SectionData.Remove (sectionData);
			sectionData.Destroy ();
		}

		/// <summary>
		/// Hands pieces to another section without new frames or terrain work; unbuilt pieces keep
		/// their frame, re-keyed by PieceKeyUpdate and moved under the new section object.
		/// </summary>
		private void Move (Piece[] pieces, SectionData target) {
			for (int i = 0; i < pieces.Length; i++) {
				pieces[i].set_SectionKey (target.Key);
				target.Pieces.Add (pieces[i]);
			}

			target.UpdateMesh ();

			for (int i = 0; i < pieces.Length; i++) {
				if (!pieces[i].Constructed) {
					FrameData frameData = CityControl.Instance.Construction.GetFrame_Road (target.Key, pieces[i].Key);

					if (frameData != null && frameData.Frame != null && target.Section != null) {
						frameData.Frame.transform.parent = target.Section.transform;
					}
				}
			}

			UpdateAction = target;
		}
		#endregion

		#region Removal
		/// <summary>
		/// Demolishes one piece: a strip section is cut around it, an intersection's section is
		/// dropped. A built piece refunds half its price (50, intersection 250).
		/// </summary>
		public void Remove (Piece piece) {
			if (piece == null) {
				return;
			}

			Vector3 position = piece.Center;

			SectionData sectionData = get_Section (piece.SectionKey);

			if (sectionData == null) {
				sectionData = get_Section (position);
			}

			if (sectionData == null) {
				UnityEngine.Debug.Log ("<color=red>ERROR</color>: sectionData == null");
				return;
			}

			sectionData.Remove (piece);
			piece.Remove ();

			if (piece.Intersection) {
				SectionData.Remove (sectionData);
				sectionData.Destroy ();
			} else {
				Split (sectionData, position, 1);
			}

			if (piece.Constructed) {
				int refund = piece.Intersection ? 250 : 50;

				CityControl.Instance.Wallet.AdjustWallet (refund);
				CityControl.Instance.Wallet.AdjustWallet (position, Vector3.up, refund, false);
				stats_Removed += piece.Intersection ? 10f : 2f;

				CityControl.Instance.Jobs.JobAction (Brivenex.City.Jobs.Type.DESTRUCTION, piece, 1);
				CityControl.Instance.Traffic.UpdateCapacity ();
			}

			UpdateArea (piece);
		}

		/// <summary>
		/// Re-evaluates whatever joined the removed piece.
		/// </summary>
		public void UpdateArea (Piece piece) {
			SecondaryActions.Clear ();

			for (int i = 0; i < 4; i++) {
				bool along = !piece.Intersection && piece.UnitRotation == i % 2;

				Enqueue (get_Piece (piece.Center + Side (i) * (along ? 2 : 6)));
			}

			int safeIndex = 40;

			while (SecondaryActions.Count > 0 && safeIndex > 0) {
				UpdatePiece (get_Piece (SecondaryAction));
				safeIndex -= 1;
			}

			SecondaryActions.Clear ();
		}

		/// <summary>
		/// Before the sidewalk tile at sidewalkCenter goes: a crosswalk needs sidewalk 6 out on
		/// both sides, so a crosswalk beside the tile turns back into a plain road, with its item.
		/// </summary>
		public void RemoveCrosswalk_Sidewalk (Vector3 sidewalkCenter) {
			for (int i = 0; i < 4; i++) {
				Piece piece = get_Piece (sidewalkCenter + Side (i) * 6);

				// The tile must lie across the road, not along it.
				if (piece == null || piece.RoadType != RoadType.CROSSWALK || piece.UnitRotation == i % 2) {
					continue;
				}

				Brivenex.Items.Crosswalk[] items = FindObjectsOfType<Brivenex.Items.Crosswalk> ();

				for (int j = 0; j < items.Length; j++) {
					if (items[j].TrafficPiece != null && items[j].TrafficPiece.SectionKey == piece.SectionKey && items[j].TrafficPiece.PieceKey == piece.Key) {
						items[j].Remove ();
					}
				}

				if (piece.RoadType == RoadType.CROSSWALK) {
					piece.SetRoadType (RoadType.STRAIGHT);

					SectionData sectionData = get_Section (piece.SectionKey);
					if (sectionData != null) {
						sectionData.UpdateMesh ();
					}
				}
			}
		}

		/// <summary>
		/// Which debris fits the intersection at position; NONE for strips and empty ground.
		/// </summary>
		public FractureState get_FractureState (Vector3 position) {
			Piece piece = get_Piece (position);
			SectionData sectionData = piece != null ? get_Section (piece.SectionKey) : null;

			if (sectionData == null || !piece.Intersection) {
				return FractureState.NONE;
			}

			switch (piece.RoadType) {
			case RoadType.TURN:
				return FractureState.TURN_0 + (sectionData.TurnType & 3);
			case RoadType.THREEWAY:
				return FractureState.THREEWAY_0 + (sectionData.TurnType & 3);
			case RoadType.FOURWAY:
				return FractureState.FOURWAY;
			default:
				return FractureState.NONE;
			}
		}
		#endregion

		#region Lookup
		public Piece get_Piece (int sectionKey, int pieceKey) {
			SectionData sectionData = get_Section (sectionKey);

			if (sectionData != null) {
				return sectionData.get_Piece (pieceKey);
			}

			return null;
		}

		/// <summary>
		/// The piece of the first section whose bounds contain the position.
		/// </summary>
		public Piece get_Piece (Vector3 position) {
			for (int i = 0; i < SectionData.Count; i++) {
				if (SectionData[i].check_WithinBounds (position)) {
					Piece piece = SectionData[i].get_Piece (position);

					if (piece != null) {
						return piece;
					}
				}
			}

			return null;
		}

		public SectionData get_Section (int key) {
			for (int i = 0; i < SectionData.Count; i++) {
				if (SectionData[i].Key == key) {
					return SectionData[i];
				}
			}

			return null;
		}

		public SectionData get_Section (Vector3 position) {
			for (int i = 0; i < SectionData.Count; i++) {
				if (SectionData[i].check_WithinBounds (position)) {
					return SectionData[i];
				}
			}

			return null;
		}

		public void update_Count () {
			// Built length over 1000, as the sidewalk counts it.
			stats_Placed = Count / 1000;
		}

		/// <summary>
		/// A random key no current section uses.
		/// </summary>
		public int GetKey () {
			int key = UnityEngine.Random.Range (int.MinValue, int.MaxValue);

			while (Contains (key)) {
				key = UnityEngine.Random.Range (int.MinValue, int.MaxValue);
			}

			return key;
		}

		public bool Contains (int key) {
			for (int i = SectionData.Count - 1; i >= 0; i--) {
				if (SectionData[i].Key == key) {
					return true;
				}
			}

			return false;
		}
		#endregion

		#region Helpers
		private static Vector3 Axis (byte axis) {
			return axis == 0 ? Vector3.forward : Vector3.right;
		}

		// 0 front (+z), 1 right (+x), 2 back (-z), 3 left (-x).
		private static Vector3 Side (int side) {
			switch (side) {
			case 0:
				return Vector3.forward;
			case 1:
				return Vector3.right;
			case 2:
				return Vector3.back;
			default:
				return Vector3.left;
			}
		}

		private static bool IsStrip (Piece piece, byte axis) {
			return piece != null && !piece.Intersection && piece.UnitRotation == axis;
		}

		private void Enqueue (Piece piece) {
			if (piece != null) {
				SecondaryAction = piece.Center;
			}
		}

		private static float EdgeHeight (Piece piece, Piece neighbour) {
			return neighbour.Intersection ? neighbour.Center.y : (piece.Center.y + neighbour.Center.y) * 0.5f;
		}

		private static bool SetEdge (Piece piece, int a, int b, float height) {
			if (piece.Vertices[a].y == height && piece.Vertices[b].y == height) {
				return false;
			}

			piece.SetVertexHeight (a, height);
			piece.SetVertexHeight (b, height);

			return true;
		}
		#endregion
	}
}
