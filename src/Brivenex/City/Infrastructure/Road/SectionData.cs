/*
 * Holds the serialized state of one road section: its key, orientation, road type, turn type and
 * ordered piece list, plus a link to the Section object that draws them. Edits such as Add,
 * AddRoadStrip, Construct and ConvertToStrip change the pieces. UpdateMesh then sorts them along
 * the section's direction and passes them to Section.SetMeshValues, creating the Section on
 * demand. Unbuilt pieces get a construction frame and terrain reshaping when added, and most edits
 * end by storing this object as Road.Instance.UpdateAction. After loading, OnDeserialized
 * revalidates the pieces, and a section with no pieces or not listed in Road.Instance.SectionData
 * destroys itself.
 */
using System;
using DarkTonic.MasterAudio;
using Pathfinding;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Brivenex.Audio;
using Brivenex.TerrainEngineExpanded;

namespace Brivenex.City.Infrastructure.Road {
	[Serializable]
	public class SectionData {
		[SerializeField] public int Key;

		/// <summary>
		/// Marked DoNotSerialize; CreateSection fills it whenever it is null.
		/// </summary>
		[DoNotSerialize] public Section Section;

		/// <summary>
		/// Orientation in quarter turns: 0 is +Z, 1 is +X, 2 is -Z and 3 is -X, as AddRoadStrip and
		/// Sort use it.
		/// </summary>
		[SerializeField] public byte UnitRotation;
		[SerializeField] public byte TurnType;
		/// <summary>
		/// Backing field of Intersection; set it through the property so the Section's layer
		/// follows.
		/// </summary>
		[SerializeField] public bool intersection;

		[SerializeField] public RoadType RoadType; 
		[SerializeField] public List <Piece> Pieces = new List <Piece> ();

		public SectionData () {}

		public SectionData (int keyValue, RoadType roadType = RoadType.STRAIGHT, byte unitRotation = 0) {
			set_Key (keyValue);
			set_RoadType (roadType);
			UnitRotation = unitRotation;
		}

		//Unit representation of this road section
		[DoNotSerialize] public bool UnitDirection {
			// True for rotations 0 and 2, the sections that run along the Z axis.
			get { return UnitRotation == 0 || UnitRotation == 2; }
		}

		[DoNotSerialize] public Quaternion Rotation {
			// Each unit turns -90 degrees about Y, so UnitRotation 1 gives a yaw of -90 and 3
			// gives -270.
			get { return Quaternion.Euler (new Vector3 (0, UnitRotation * -90, 0)); }
		}

		[DoNotSerialize] public bool Intersection {
			get { return intersection; }
			set {
				intersection = value;
				if (Section != null) {
					// Non-intersections go on layer 17 and intersections on layer 18. With no
					// Section yet, only the field changes, and CreateSection applies the layer
					// later.
					Section.gameObject.layer = !value ? 17 : 18;
				}
			}
		}

		//Specialized Methods
		public void Initialize (int keyValue, RoadType roadType, byte unitRotation) {
			// Key and type go through their setters so every existing piece receives the new
			// section key and road type.
			set_Key (keyValue);
			set_RoadType (roadType);

			if (Section != null) {
				Section.gameObject.name = "Road_Section_" + roadType;
			}

			UnitRotation = unitRotation;
			if (Pieces.Count > 0) {
				for (int i = 0; i < Pieces.Count; i++) {
					Pieces[i].SetRoadType (roadType);
					Pieces[i].UnitRotation = unitRotation;

					// Unbuilt pieces keep a construction frame: an existing road frame for this
					// piece and section is updated, otherwise a new one is created.
					if (!Pieces[i].Constructed) {
						if (CityControl.Instance.Construction.HasFrame_Road (Pieces[i].get_Key (), Key)) {
							CityControl.Instance.Construction.UpdateFrame_Road (Pieces[i].get_Key (), Key);
						} else {
							CreateFrame (Pieces[i]);
						}
					}
				}
			}

			CreateSection ();
			Road.Instance.UpdateAction = this;
		}

		public void OnDeserialized () {
			// Passing true also lets every piece run its own OnDeserialized before its traffic
			// check.
			check_Pieces (true);
			UpdateMesh ();
		}

		public void CreateIntersection (Vector3 position) {
			Piece newIntersection = new Piece ();
			// The new piece gets this section's key and a random piece key not used by the other
			// pieces here.
			newIntersection.set_Keys (Key, GetKey ());
			newIntersection.SetIntersection (get_RoadType (), position);

			Add (newIntersection);
			UpdateMesh ();

			Road.Instance.UpdateAction = this;
		}

		public void CreateSection () {
			if (Section == null || Section.Equals (null)) {
				Section = Road.Instance.CreateSection ();
				// Reassigning Intersection to its own value applies the layer to the newly created
				// object.
				Intersection = intersection;
			}
			if (Section != null) {
				Section.Initialize (Key, get_RoadType ());
			}
		}

		public void Construct (Piece piece, bool ignoreStats = false) {
			if (piece != null) {
				piece.Construct (ignoreStats);
				UpdateMesh ();
			}

			Road.Instance.UpdateAction = this;
		}

		public void CreateFrame (Piece piece) {
			if (Section == null) {
				CreateSection ();
			}

			if (Section != null) {
				//Make sure this section doesn't already have a frame
				if (!CityControl.Instance.Construction.HasFrame_Road (piece.get_Key (), Key) && !CityControl.Instance.Construction.BuildTeam.HasFrame_Road (Key, piece.get_Key ())) {
					FrameData frameData = new FrameData (Key, piece.get_Key ());
					frameData.Initialize (piece.Center, Rotation, Section.transform);
					CityControl.Instance.Construction.AddFrame_Road (frameData);
				}
			}
		}

		public bool check_IsRelevant () {
			if (Pieces.Count > 0) {
				return true;
			}

			return false;
		}

		public bool check_WithinBounds (Vector3 position) {
			if (Section != null && Section.Mesh != null) {
				// A cheap test against the whole section's bounds runs first; only a hit leads to
				// the per-piece checks.
				if (Brivenexf.WithinBounds (Section.Mesh.Renderer.bounds, Vector3.up, position)) {
					for (int i = 0; i < Pieces.Count; i++) {
						if (Pieces[i].CheckBounds (position)) {
							return true;
						}
					}
				}
			} else {
				// Without a rendered mesh, the section bounds are computed from its centre, piece
				// count, axis and intersection flag.
				if (Brivenexf.WithinBounds (Brivenexf.GetBounds_RoadSection (get_Center (), Pieces.Count, UnitDirection, Intersection), Vector3.up, position)) {
					for (int i = 0; i < Pieces.Count; i++) {
						if (Pieces[i].CheckBounds (position)) {
							return true;
						}
					}
				}
			}
			return false;
		}

		public bool check_IsEmpty (Vector3 position) {
			for (int i = 0; i < Pieces.Count; i++) {
				if (Pieces[i].CheckBounds (position)) {
					return false;
				}
			}

			return true;
		}

		public void check_Pieces (bool onDeserialized = false) {
			// A section with no pieces, or one no longer listed in Road.Instance.SectionData, is
			// destroyed rather than redrawn.
			if (check_IsRelevant () && Road.Instance.SectionData.Contains (this)) {
				if (Section == null) {
					CreateSection ();
				}

				foreach (Piece piece in Pieces) {
					if (piece != null) {
						if (onDeserialized) {
							piece.OnDeserialized ();
						}
						piece.CheckPiece (Key, UnitRotation);
						piece.CheckTrafficPiece (onDeserialized);
					}
				}

				if (Section != null) {
					Section.SetMeshValues (Pieces.ToArray ());
				}
			} else {
				Destroy ();
			}
		}

		public RoadType get_RoadType () {
			return RoadType;
		}
    
		//Gets the center position of this road section
		public Vector3 get_Center () {
			// Averages the centres of non-null pieces; for pieces at z 0, 2 and 4 on one line the
			// centre is z 2.
			Vector3 center = Vector3.zero;
			int pieces = 0;
			for (int i = 0; i < Pieces.Count; i++) {
				if (Pieces[i] != null) {
					center += Pieces[i].Center;
					pieces++;
				}
			}
			return center / pieces;
		}

		public Piece get_Piece (int key) {
			if (Pieces == null || Pieces.Count <= 0) {
				return null;
			}
			for (int i = 0; i < Pieces.Count; i++) {
				if (Pieces[i].get_Key () == key) {
					return Pieces[i];
				} 
			}
			return null;
		}

		public Piece get_Piece (Vector3 position) {
			if (Pieces == null || Pieces.Count <= 0) {
				return null;
			} 

			for (int i = 0; i < Pieces.Count; i++) {
				if (Pieces[i].CheckBounds (position)) {
					return Pieces[i];
				}
			}
			return null;
		}

		public Piece this[int key] { get { return get_Piece (key); } }

		public Piece this[Vector3 position] { get { return get_Piece (position); } }

		public float get_Length () {
			// Counts only constructed pieces, 10 per intersection piece and 2 per other piece;
			// three built straight pieces and one built intersection give 16.
			float length = 0;

			for (int i = 0; i < Pieces.Count; i++) {
				if (Pieces[i].Constructed) {
					if (Pieces[i].Intersection) {
						length += 10;
					} else {
						length += 2;
					}
				}
			}

			return length;
		}

		public void set_Key (int value) {
			Key = value;
			// Pieces store their section key, so a new Key must be pushed to each of them.
			for (int i = 0; i < Pieces.Count; i++) {
				if (Pieces[i] != null) {
					Pieces[i].set_SectionKey (Key);
				}
			}
		}

		public void SetActive (bool state) {
			if (Section != null) {
				Section.gameObject.SetActive (state);
			}
		}

		public void set_RoadType (RoadType roadType) {
			RoadType = roadType;
			// The intersection flag follows from the type. STRAIGHT and CROSSWALK clear it, and
			// TURN, THREEWAY and FOURWAY set it. Other types leave it unchanged.
			switch (roadType) {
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
			default:
				break;
			}

			for (int i = 0; i < Pieces.Count; i++) {
				Pieces[i].SetRoadType (roadType);
			}
		}

		public void set_TurnType (byte value) {
			// Redraws only when the value really changes, but records the update action either
			// way.
			if (TurnType != value) {
				TurnType = value;
				UpdateMesh ();
			}
			Road.Instance.UpdateAction = this;
		}

		public void Add (Piece piece) {
			// Unbuilt pieces get a construction frame and terrain reshaping, while built ones only
			// refresh their traffic data. The list is re-sorted after every add, but the mesh is
			// not redrawn here; the callers in this class follow with UpdateMesh.
			piece.set_SectionKey (Key);
			Pieces.Add (piece);
      
			if (!piece.Constructed) {
				CreateFrame (piece);
				ModifyTerrain (piece);
			} else {
				piece.CheckTrafficPiece (false);
			}

			Sort ();
			Road.Instance.UpdateAction = this;
		}

		public Piece Add (Vector3 position, byte unitDirection) {
			// Returns null and adds nothing when an existing piece already covers the position.
			if (!check_IsEmpty (position)) {
				return null;
			}

			Piece newPiece = new Piece ();
			newPiece.set_Keys (Key, GetKey ());
			newPiece.SetPosition (get_RoadType (), position, unitDirection);

			Add (newPiece);

			newPiece.CheckTrafficPiece(false);
			
			UpdateMesh ();

			Road.Instance.UpdateAction = this;

			return newPiece;
		}

		public void AddRoadStrip (Vector3 position, byte unitDirection, int distance) {

			// Lays a piece every 2 units from the start position in the given direction while the
			// offset is below distance. Distance 10 gives 5 pieces, at offsets 0, 2, 4, 6 and 8.
			// An unknown direction returns before any redraw.
			switch (unitDirection) {
			case 0:
				//+Z
				for (int i = 0; i < distance; i += 2) {
					Piece newPiece = new Piece ();
					newPiece.set_Keys (Key, GetKey ());
					newPiece.SetPosition (get_RoadType (), new Vector3 (position.x, position.y, position.z + i), unitDirection);

					Add (newPiece);
				}
				break;
			case 1:
				//+X
				for (int i = 0; i < distance; i += 2) {
					//Spawn pieces
					Piece newPiece = new Piece ();
					newPiece.set_Keys (Key, GetKey ());
					newPiece.SetPosition (get_RoadType (), new Vector3 (position.x + i, position.y, position.z), unitDirection);
					Add (newPiece);
				}
				break;
			case 2:
				//-Z
				for (int i = 0; i < distance; i += 2) {
					//Spawn pieces
					Piece newPiece = new Piece ();
					newPiece.set_Keys (Key, GetKey ());
					newPiece.SetPosition (get_RoadType (), new Vector3 (position.x, position.y, position.z - i), unitDirection);
					Add (newPiece);
				}
				break;
			case 3:
				//-X
				for (int i = 0; i < distance; i += 2) {
					//Spawn pieces
					Piece newPiece = new Piece ();
					newPiece.set_Keys (Key, GetKey ());
					newPiece.SetPosition (get_RoadType (), new Vector3 (position.x - i, position.y, position.z), unitDirection);
					Add (newPiece);
				}
				break;
			default:
				return;
			}

			UpdateMesh ();

			Road.Instance.UpdateAction = this;
		}

		public void Remove (Piece piece) {
			if (piece == null) {
				return;
			} 
      
			// Removes by reference first, otherwise the first piece with the same key; the mesh is
			// not redrawn here.
			if (Pieces.Contains (piece)) {
				Pieces.Remove (piece);
				Road.Instance.UpdateAction = this;
			} else {
				for (int i = 0; i < Pieces.Count; i++) {
					if (Pieces[i].get_Key () == piece.get_Key ()) {
						Pieces.RemoveAt (i);
						Road.Instance.UpdateAction = this;
						break;
					}
				}
			}
		}

		public void Destroy () {
			// Each piece is told to remove itself before the drawing object is destroyed and the
			// section leaves the Road registry.
			for (int i = 0; i < Pieces.Count; i++) {
				Pieces[i].Remove ();
			}

			if (Section != null) {
				Section.Destroy ();
			}

			if (Road.Instance.SectionData.Contains (this)) {
				Road.Instance.SectionData.Remove (this);
			}
		}
    
		public void ConvertToStrip (Vector3 position) {
			set_RoadType (RoadType.STRAIGHT);
			Intersection = false;

			//Destroy any pieces
			for (int i = 0; i < Pieces.Count; i++) {
				Pieces[i].Remove ();
			}
			Pieces.Clear ();
      
			// Replaces every piece with a fresh five-piece strip, shifting the start so the strip
			// covers the given position. For UnitRotation 0 and z 10 the start is z 6 and pieces
			// land at z 6 to 14. For UnitRotation 2 the start is z 16 and the pieces run down to z
			// 8.
			switch (UnitRotation) {
			case 0:
				position.z -= 4;
				AddRoadStrip (position, UnitRotation, 10);
				break;
			case 1:
				position.x -= 4;
				AddRoadStrip (position, UnitRotation, 10);
				break;
			case 2:
				position.z += 6;
				AddRoadStrip (position, UnitRotation, 10);
				break;
			case 3:
				position.x += 6;
				AddRoadStrip (position, UnitRotation, 10);
				break;
			default:
				break;
			}

			Road.Instance.UpdateAction = this;
		}

		public void ModifyTerrain (Piece piece) {
			GameObject spawnedTerraformer = GameManager.Instance.Spawner.Instantiate ("Tools/TerrainModification/Terraformer");
			Terraformer tf = spawnedTerraformer.GetComponent<Terraformer> ();

			// The terraformer sits at the floor of the piece's centre height plus 2. Intersections
			// pass 12, 4, 12 to Initialize, UnitRotation 1 passes 4, 4, 12, and any other rotation
			// passes 12, 4, 4.
			spawnedTerraformer.transform.position = new Vector3 (piece.Center.x, Mathf.Floor(piece.Center.y + 2), piece.Center.z);
			if (piece.Intersection) {
				tf.Initialize (piece.Center, 12, 4, 12);
			} else if (piece.UnitRotation == 1) {
				tf.Initialize (piece.Center, 4, 4, 12);
			} else {
				tf.Initialize (piece.Center, 12, 4, 4);
			}
		}

		public void Sort () {
			//Check that there are enough pieces
			if (Pieces.Count <= 1) {
				return;
			}

			List <Piece> newList = new List <Piece> ();
      
			// Orders pieces along the direction of travel: ascending z for 0, ascending x for 1,
			// descending z for 2 and descending x for 3. The list is refilled in place, so
			// references to Pieces stay valid.
			switch (UnitRotation) {
			case 0:
				newList = Pieces.OrderBy (piece => piece.Center.z).ToList ();
				break;
			case 1:
				newList = Pieces.OrderBy (piece => piece.Center.x).ToList ();
				break;
			case 2:
				newList = Pieces.OrderByDescending (piece => piece.Center.z).ToList ();
				break;
			case 3:
				newList = Pieces.OrderByDescending (piece => piece.Center.x).ToList ();
				break;
			default:
				break;
			}

			Pieces.Clear ();
			Pieces.AddRange (newList);
			newList.Clear ();
		}

		public void UpdateMesh () {
			if (Section == null) {
			 	CreateSection ();
			}
			if (Section != null) {
			 	Sort ();
			 	Section.SetMeshValues (Pieces.ToArray ());
			}
		}
		
		public int GetKey () {
			// Draws random keys until one is unused by any piece in this section; uniqueness is
			// checked only within this section. Unity's integer Range excludes its maximum, so
			// int.MaxValue is never returned.
			int key = UnityEngine.Random.Range (int.MinValue, int.MaxValue);
			while (Contains (key)) {
				key = UnityEngine.Random.Range (int.MinValue, int.MaxValue);
			}

			return key;
		}

		public bool Contains (int key) {
			for (int i = Pieces.Count - 1; i >= 0; i--) {
				if (Pieces[i].get_Key () == key) {
					return true;
				}
			}
			return false;
		}
	}
}
