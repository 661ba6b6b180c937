/*
 * Stores a roof mesh in serializable form: material keys, vertices, UVs and one triangle list per
 * submesh. Initialize copies these from a construction-time roof. Build later turns them back into
 * a Unity mesh with one shared material per key, then computes its bounds, normals and tangents.
 */
using System;
using Brivenex.Mesh;
using Brivenex.City.Construction.Structure;


namespace Brivenex.City.Structure
{
	[Serializable]
	public class Roof
	{
	#region VARIABLES
		[UnityEngine.SerializeField]
		public int[] MaterialKeys;
		[UnityEngine.SerializeField]
		public SerializableVector3[] serializable_Vertices;
		[UnityEngine.SerializeField]
		public SerializableVector2[] serializable_UVs;
		[UnityEngine.SerializeField]
		public SubmeshTriangles[] SubmeshTriangles;
	#endregion VARIABLES

		public Roof() {}

		/// <summary>
		/// The submesh count comes from the number of material keys, and any index without an entry
		/// in SubTriangles leaves that slot null.
		/// </summary>
		public void Initialize(Brivenex.City.Construction.Structure.Roof roof)
		{
			MaterialKeys = roof.MaterialKeys;
			AddRange_Vertices(roof.Vertices.ToArray());
			AddRange_UVs(roof.UVs.ToArray());
			
			int submeshCount = MaterialKeys.Length;
			SubmeshTriangles = new SubmeshTriangles[submeshCount];
			int triangleCount = 0;
			for (int i = 0; i < submeshCount; i++)
			{
				if (roof.SubTriangles.ContainsKey(i))
				{
					int[] triangles = roof.SubTriangles[i].ToArray();
					SubmeshTriangles[i] = new SubmeshTriangles(triangles);
					triangleCount += 1;
				}
			}
		}

		public void AddRange_Vertices(UnityEngine.Vector3[] vector3)
		{
			UnityEngine.Debug.Log("<color=orange>AddRange_Vertices</color>: " + vector3.Length);
			serializable_Vertices = SerializableVector3.ToSerializableVector3Array(vector3);
		}

		public void AddRange_Vertices(SerializableVector3[] vector3)
		{
			serializable_Vertices = vector3;
		}

		public UnityEngine.Vector3[] ToArray_Vertices()
		{
			return SerializableVector3.ToVector3Array(serializable_Vertices);
		}
		
		public void AddRange_UVs(UnityEngine.Vector2[] vector2)
		{
			serializable_UVs = SerializableVector2.ToSerializableVector2Array(vector2);
		}
		
		public void AddRange_UVs(SerializableVector2[] vector2)
		{
			serializable_UVs = vector2;
		}
		
		public UnityEngine.Vector2[] ToArray_UVs()
		{
			return SerializableVector2.ToVector2Array(serializable_UVs);
		}
		
		public int Count_UVs()
		{
			return serializable_UVs.Length;
		}

		public void Build(UnityEngine.Mesh mesh, UnityEngine.Renderer renderer)
		{
			UnityEngine.Debug.Log("Roof.Build");

			int submeshCount = MaterialKeys.Length;
			UnityEngine.Debug.Log("submeshCount: " + submeshCount);

			UnityEngine.Material[] mats = new UnityEngine.Material[submeshCount];
			// A key that DataManager cannot resolve leaves a null material in that slot.
			for (int i = 0; i < MaterialKeys.Length; i++)
			{
				Items.Data itemData = Brivenex.Data.DataManager.GetData(MaterialKeys[i]);

				if (itemData != null)
				{
					mats[i] = itemData.GetMaterial();
				}
			}

			renderer.sharedMaterials = mats;

			// Clearing first drops the old triangles before the new vertices are assigned, and
			// setting uv2 to an empty array leaves no secondary UVs.
			mesh.Clear();
			mesh.vertices = ToArray_Vertices();
			mesh.uv = ToArray_UVs();
			mesh.uv2 = new UnityEngine.Vector2[0];
			mesh.subMeshCount = submeshCount;

			int input = 0;
			
			// Triangle list i goes to submesh i, so it pairs with material i.
			for (int i = 0; i < submeshCount; i++)
			{
				int[] triArray = SubmeshTriangles[i].Array;
				mesh.SetTriangles(triArray, input);
				input += 1;
			}

			// Normals are recalculated before tangents because CalculateMeshTangents reads
			// Mesh.normals.
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();
			
			CalculateMeshTangents(mesh);
		}

		public void CalculateMeshTangents(UnityEngine.Mesh Mesh)
	   {
		  // Should only be called once per mesh.
		  // "Lengyel's Method"
		  int[] triangles = Mesh.triangles;
		  UnityEngine.Vector3[] vertices = Mesh.vertices;
		  UnityEngine.Vector2[] uvs = Mesh.uv;
		  UnityEngine.Vector3[] normals = Mesh.normals;
		 
		  //variable definitions
		  int triangleCount = triangles.Length;
		  int vertexCount = vertices.Length;
		 
		  UnityEngine.Vector3[] tan1 = new UnityEngine.Vector3[vertexCount];
		  UnityEngine.Vector3[] tan2 = new UnityEngine.Vector3[vertexCount];
		 
		  UnityEngine.Vector4[] tangents = new UnityEngine.Vector4[vertexCount];
		 
			// For each triangle, the position edges and UV edges give the directions in which U
			// and V increase across the face. These directions are added to all three corners, so
			// a vertex shared by several faces sums their contributions.
			for (long a = 0; a < triangleCount; a += 3)
			{
			 	long i1 = triangles[a + 0];
				long i2 = triangles[a + 1];
				long i3 = triangles[a + 2];
					
				UnityEngine.Vector3 v1 = vertices[i1];
				UnityEngine.Vector3 v2 = vertices[i2];
				UnityEngine.Vector3 v3 = vertices[i3];
			 
				UnityEngine.Vector2 w1 = uvs[i1];
				UnityEngine.Vector2 w2 = uvs[i2];
				UnityEngine.Vector2 w3 = uvs[i3];
			 
				float x1 = v2.x - v1.x;
				float x2 = v3.x - v1.x;
				float y1 = v2.y - v1.y;
				float y2 = v3.y - v1.y;
				float z1 = v2.z - v1.z;
				float z2 = v3.z - v1.z;
			 
				float s1 = w2.x - w1.x;
				float s2 = w3.x - w1.x;
				float t1 = w2.y - w1.y;
				float t2 = w3.y - w1.y;
			 
				// r is the inverse of the determinant of the two UV edges.
				float r = 1.0f / (s1 * t2 - s2 * t1);
			
				UnityEngine.Vector3 sdir = new UnityEngine.Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
				UnityEngine.Vector3 tdir = new UnityEngine.Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);
			 
				tan1[i1] += sdir;
				tan1[i2] += sdir;
				tan1[i3] += sdir;
			 
				tan2[i1] += tdir;
				tan2[i2] += tdir;
				tan2[i3] += tdir;
			}
			
			

			for (long a = 0; a < vertexCount; ++a)
			{
				UnityEngine.Vector3 n = normals[a];
				UnityEngine.Vector3 t = tan1[a];
			
				// Makes the summed U direction perpendicular to the normal and unit length.
				UnityEngine.Vector3.OrthoNormalize(ref n, ref t);
				
				tangents[a].x = t.x;
				tangents[a].y = t.y;
				tangents[a].z = t.z;

				// w is -1 when the V direction summed in tan2 points against the cross product of
				// normal and tangent, and 1 otherwise, which records the handedness of the tangent
				// frame.
				tangents[a].w = ((UnityEngine.Vector3.Dot(UnityEngine.Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f);
			}
			Mesh.tangents = tangents;
	   }
	}
}
