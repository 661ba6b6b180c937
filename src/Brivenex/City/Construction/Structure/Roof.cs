using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.City.Construction.Structure
{
	/// <summary>
	/// Copy of a design roof's mesh, with one triangle list and material key per submesh.
	/// </summary>
	[System.Serializable]
	public class Roof
	{
		[SerializeField]
		public int[] MaterialKeys = new int[0];
		[SerializeField]
		public List<Vector3> Vertices = new List<Vector3>();
		[SerializeField]
		public List<Vector2> UVs = new List<Vector2>();
		[SerializeField]
		public Dictionary<int, List<int>> SubTriangles = new Dictionary<int, List<int>>();

		public Roof() { }

		public void Initialize(Brivenex.City.Design.Roof.Roof roof)
		{
			Vertices = new List<Vector3>(roof.Vertices);
			UVs = new List<Vector2>(roof.UVs);

			int count = roof.MaterialList.Count;
			foreach (int key in roof.SubTriangles.Keys)
			{
				count = Mathf.Max(count, key + 1);
			}

			// Every submesh gets a list, empty when its material drew nothing, so no slot is null.
			MaterialKeys = new int[count];
			SubTriangles = new Dictionary<int, List<int>>();
			for (int i = 0; i < count; i++)
			{
				MaterialKeys[i] = roof.GetKey(i);
				List<int> triangles;
				SubTriangles.Add(i, roof.SubTriangles.TryGetValue(i, out triangles) ? new List<int>(triangles) : new List<int>());
			}
		}

		/// <summary>
		/// Draws through the saved roof record, so a site roof and a finished building's roof match.
		/// </summary>
		public void Build(UnityEngine.Mesh mesh, Renderer renderer)
		{
			Brivenex.City.Structure.Roof roof = new Brivenex.City.Structure.Roof();
			roof.Initialize(this);
			roof.Build(mesh, renderer);
		}
	}
}
