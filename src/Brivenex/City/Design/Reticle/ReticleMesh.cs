/*
 * Builds and shows a quad-based reticle mesh on its GameObject. Initialize finds or adds a
 * MeshFilter and MeshRenderer, caches their mesh and renderer, and loads a material from
 * Resources. UpdateMesh, SetRenderState, GetVertex and Clear use Mesh or Renderer without a null
 * check, so Initialize runs first unless those fields are set beforehand. Callers fill Vertices
 * and Triangles, call SetUvs to build matching UVs, then call UpdateMesh to copy all three arrays
 * into the mesh. GetVertex reads a stored vertex back in the local space of Design.Instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Brivenex.City.Design.Reticle
{
	public class ReticleMesh : MonoBehaviour
	{
		// #############################################################################################

		public UnityEngine.Mesh Mesh; 

		[DoNotSerializeAttribute] public Renderer Renderer;

		/// <summary>
		/// Read in groups of four, one quad per group, which is the grouping SetUvs assumes when
		/// building UVs.
		/// </summary>
		[SerializeField] public Vector3[] Vertices;
		[DoNotSerializeAttribute] public Vector2[] UVs;
		[DoNotSerializeAttribute] public int[] Triangles;

		// #############################################################################################


		public void Initialize()
		{
			// mesh
			if (Mesh == null)
			{
				// Runs only when Mesh is null, so a mesh assigned beforehand is kept.
				var mf = gameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
				if (mf != null)
				{
					Mesh = mf.mesh;
				}
				else
				{
					mf = gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
					Mesh = mf.mesh;
				}
			}

			// renderer
			if (Renderer == null)
			{
				var mr = gameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
				if (mr != null)
				{
					Renderer = mr.GetComponent(typeof(Renderer)) as Renderer;
				}
				else
				{
					mr = gameObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
					Renderer = mr.GetComponent(typeof(Renderer)) as Renderer;
				}
			}

			// material
			SetMaterial("Tools/Materials/TransparentReticleMaterial");

		}

		// #############################################################################################

		public void UpdateMesh()
		{
			// Clearing first drops the old triangles, so a shorter Vertices array can be assigned
			// without old indices pointing past its end.
			Mesh.Clear();

			Mesh.vertices = Vertices;
			Mesh.uv = UVs;
			Mesh.triangles = Triangles;

			Mesh.RecalculateBounds();
			Mesh.RecalculateNormals();
			// Tangents are derived from the filled mesh, so this step stays last.
			Mesh.tangents = Brivenex.Mesh.Utility.GetMeshTangents(Mesh);
		}

		// #############################################################################################

		public void SetRenderState(bool state)
		{
			// Renderer must already be set, normally by Initialize.
			Renderer.enabled = state;
		}

		// #############################################################################################

		public void SetMaterial(string path)
		{
			if (Renderer != null)
			{
				// If no Material exists at the path, the renderer's material becomes null.
				Renderer.material = Resources.Load(path, typeof(Material)) as Material;
			}
		}

		// #############################################################################################

		public void SetUvs(bool state)
		{
			if (Vertices == null || Vertices.Length < 4)
				return;

			// The four corners of one texture cell: true picks the cell spanning 0 to 0.25 in x,
			// false the next cell from 0.25 to 0.5, both 0 to 0.25 in y.
			Vector2[] _texUVs = new Vector2[4];

			if (state == true)
			{
				_texUVs[0] = new Vector2(0, 0.25f);
				_texUVs[1] = new Vector2(0.25f, 0.25f);
				_texUVs[2] = new Vector2(0.25f, 0);
				_texUVs[3] = new Vector2(0, 0);
			}
			else
			{
				_texUVs[0] = new Vector2(0.25f, 0.25f);
				_texUVs[1] = new Vector2(0.5f, 0.25f);
				_texUVs[2] = new Vector2(0.5f, 0);
				_texUVs[3] = new Vector2(0.25f, 0);
			}

			var uvs = new List<Vector2>();
			// Integer division: 8 vertices give 2 copies and 8 UVs, and 10 vertices also give 8.
			var loops = Vertices.Length / 4;

			for (int i = 0; i < loops; i++)
			{
				uvs.AddRange(_texUVs);
			}

			// Only the field changes; the mesh picks up the new UVs at the next UpdateMesh.
			UVs = uvs.ToArray();

		}
		// #############################################################################################

		public float GetVertex(int index, int direction)
		{
			if (index >= Vertices.Length)
				return 0;

			var pos = Vertices[index];
			// The stored vertex is treated as a world position and converted into
			// Design.Instance's local space.
			pos = Design.Instance.transform.InverseTransformPoint(pos);

			if (direction == 0)
			{
				return pos.x;
			}

			if (direction == 1)
			{
				return pos.y;
			}

			if (direction == 2)
			{
				return pos.z;
			}

			// Any direction other than 0, 1 or 2 yields 0.
			return 0;
		}

		// #############################################################################################

		public void Clear()
		{
			Mesh.Clear();
		}
		// #############################################################################################
	}
}
