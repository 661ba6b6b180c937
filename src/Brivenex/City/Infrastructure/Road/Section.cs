/*
 * Draws one road section as a single mesh on its GameObject. Initialize stores the key and type,
 * names the object and prepares a Mesh component. SetMeshValues then rebuilds all geometry from
 * the given pieces, choosing a generator in Brivenex.Mesh.Utility by the section's road type.
 * Intersection types read their turn type from Road.Instance's data for this Key.
 */
using Brivenex.Mesh;
using UnityEngine;
using System.Xml.Serialization;

namespace Brivenex.City.Infrastructure.Road {
	public class Section : MonoBehaviour {
		[SerializeField] public int Key;

		[SerializeField] private RoadType RoadType;
	
		[SerializeField] public Mesh.Mesh Mesh;

		public void Initialize (int key, RoadType roadType) {
			Key = key;
			RoadType = roadType;
			gameObject.name = "RoadSection_" + RoadType + "-(" + Key + ")";

			CreateMesh ();
		}

		/// <summary>
		/// Reuses a Mesh already on the object before adding one, so repeated calls do not stack
		/// components; the mesh's own Initialize still runs every time.
		/// </summary>
		public void CreateMesh () {
			if (Mesh == null) {
				Mesh = GetComponent (typeof(Mesh.Mesh)) as Mesh.Mesh;

				if (Mesh == null) {
					Mesh = gameObject.AddComponent (typeof(Mesh.Mesh)) as Mesh.Mesh;
				}
			}
			Mesh.Initialize ("Infrastructure/Roads/Materials/Road_Material_Default", true, true);
		}

		public void SetMeshValues (Piece[] pieces) {
			// Clearing first makes each call a full rebuild, so repeated calls never duplicate
			// geometry; DrawMesh is called once, after every piece has added its data.
			Mesh.Clear ();

			for (int i = 0; i < pieces.Length; i++) {
				DrawMesh (pieces[i]);
			}
			Mesh.DrawMesh ();
		}

		void DrawMesh (Piece piece) {
			// The section's type, not the piece's, picks the generator. Straight and crosswalk
			// sections still draw crosswalk pieces with the crosswalk flag set. Turn, three-way
			// and four-way sections draw every piece as that shape. Other types add nothing.
			// Constructed pieces pass 0.2 and unbuilt ones 0.
			switch (RoadType) {
			case RoadType.STRAIGHT:
				if (piece.RoadType == RoadType.CROSSWALK) {
					DrawCrosswalk (piece);
				} else {
					DrawRoad (piece);
				} 
				break;
			case RoadType.CROSSWALK:
				if (piece.RoadType == RoadType.CROSSWALK) {
					DrawCrosswalk (piece);
				} else {
					DrawRoad (piece);
				} 
				break;
			case RoadType.TURN:
				DrawTurn (piece, Road.Instance.get_Section (Key).TurnType);
				break;
			case RoadType.THREEWAY:
				DrawThreeWay (piece, Road.Instance.get_Section (Key).TurnType);
				break;
			case RoadType.FOURWAY:
				DrawFourWay (piece, Road.Instance.get_Section (Key).TurnType);
				break;
			default:
				break;
			}
		}

		void DrawRoad (Piece piece) {
			Mesh.AddData (Brivenex.Mesh.Utility.CreatePiece (piece, piece.Constructed ? 0.2f : 0, false));
		}

		void DrawCrosswalk (Piece piece) {
			Mesh.AddData (Brivenex.Mesh.Utility.CreatePiece (piece, piece.Constructed ? 0.2f : 0, true));
		}

		void DrawTurn (Piece piece, byte turnType) {
			if (piece.Constructed) {
				Mesh.AddData (Brivenex.Mesh.Utility.CreateIntersectionPiece_Turn (piece.Center, 0.2f, Vector3.zero, turnType));
			} else {
				Mesh.AddData (Brivenex.Mesh.Utility.CreateIntersectionPiece_Turn (piece.Center, 0f, Vector3.zero, turnType));
			}
		}

		void DrawThreeWay (Piece piece, byte turnType) {
			if (piece.Constructed) {
				Mesh.AddData (Brivenex.Mesh.Utility.CreateIntersectionPiece_Threeway (piece.Center, 0.2f, Vector3.zero, turnType));
			} else {
				Mesh.AddData (Brivenex.Mesh.Utility.CreateIntersectionPiece_Threeway (piece.Center, 0f, Vector3.zero, turnType));
			}
		}

		void DrawFourWay (Piece piece, byte turnType) {
			if (piece.Constructed) {
				Mesh.AddData (Brivenex.Mesh.Utility.CreateIntersectionPiece_Fourway (piece.Center, 0.2f, Vector3.zero, turnType));
			} else {
				Mesh.AddData (Brivenex.Mesh.Utility.CreateIntersectionPiece_Fourway (piece.Center, 0f, Vector3.zero, turnType));
			}
		}

		public void Destroy () {
			Destroy (gameObject);
		}
	}
}
