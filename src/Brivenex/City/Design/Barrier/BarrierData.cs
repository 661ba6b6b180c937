using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.City.Design.Barrier
{
	/// <summary>
	/// The fence around a plot, from design to the finished structure. The scanner reports the
	/// border cells of the buildable area (Add) and then the whole grid (Place); a fence panel is
	/// put on every side of a border cell that faces a cell outside the area. The panels are kept
	/// as end points, local to the plot's position and rotation, so a loaded construction site
	/// can rebuild the Barrier object with CreateBarrier and Spawn.
	/// </summary>
	[System.Serializable]
	public class BarrierData
	{
		public const float Height = 1.0f;

		[SerializeField] public Vector3 Position;
		[SerializeField] public Quaternion Rotation;
		[SerializeField] public int UnitRotation;
		[SerializeField] public List<Vector2> Cells = new List<Vector2>();
		[SerializeField] public List<Vector3> Segments = new List<Vector3>();

		[DoNotSerialize] public GameObject Barrier;

		public BarrierData()
		{
		}

		public BarrierData(Vector3 position, Quaternion rotation)
		{
			Position = position;
			Rotation = rotation;
		}

		/// <summary>
		/// Creates the empty Barrier object at the plot's position under parent, if there is none.
		/// </summary>
		public void CreateBarrier(Transform parent)
		{
			if (Barrier == null)
			{
				Barrier = new GameObject("Barrier");
				Barrier.AddComponent(typeof (MeshFilter));
				Renderer renderer = Barrier.AddComponent(typeof (MeshRenderer)) as Renderer;
				renderer.material = Resources.Load("Design/Barrier/BarrierMaterial", typeof (Material)) as Material;
			}

			Barrier.transform.position = Position;
			Barrier.transform.rotation = Rotation;
			Barrier.transform.parent = parent;
		}

		/// <summary>
		/// A border cell of the buildable area, by its grid index [x, z].
		/// </summary>
		public void Add(Vector2 cellIndex)
		{
			if (!Cells.Contains(cellIndex))
				Cells.Add(cellIndex);
		}

		/// <summary>
		/// positions holds the cell centres [x, z], local to the plot; placement marks the area
		/// with 1 (inside) and 3 (border), anything else lies outside.
		/// </summary>
		public void Place(byte unitRotation, Vector3[,] positions, byte[,] placement)
		{
			UnitRotation = unitRotation;
			Segments.Clear();

			int width = positions.GetLength(0), length = positions.GetLength(1);

			// One cell step along each grid axis; a one-cell axis takes the perpendicular of the
			// other (its sign does not matter, as both of its sides are fenced).
			Vector3 stepX = width > 1 ? positions[1, 0] - positions[0, 0] : Vector3.zero;
			Vector3 stepZ = length > 1 ? positions[0, 1] - positions[0, 0] : Vector3.zero;
			if (stepX == Vector3.zero)
				stepX = stepZ == Vector3.zero ? Vector3.right : Vector3.Cross(Vector3.up, stepZ);
			if (stepZ == Vector3.zero)
				stepZ = Vector3.Cross(stepX, Vector3.up);

			int[,] sides = { { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 } };

			for (int i = 0; i < Cells.Count; i++)
			{
				int x = (int) Cells[i].x, z = (int) Cells[i].y;
				if (x < 0 || z < 0 || x >= width || z >= length)
					continue;

				for (int s = 0; s < 4; s++)
				{
					int nx = x + sides[s, 0], nz = z + sides[s, 1];
					bool inside = nx >= 0 && nz >= 0 && nx < width && nz < length && (placement[nx, nz] == 1 || placement[nx, nz] == 3);
					if (inside)
						continue;

					Vector3 outward = (sides[s, 0] * stepX + sides[s, 1] * stepZ) * 0.5f;
					Vector3 along = (sides[s, 0] != 0 ? stepZ : stepX) * 0.5f;
					Vector3 centre = positions[x, z] + outward;
					Segments.Add(centre - along);
					Segments.Add(centre + along);
				}
			}

			Spawn(true);
		}

		/// <summary>
		/// Builds the fence mesh from the segments; animate raises it out of the ground.
		/// </summary>
		public void Spawn(bool animate)
		{
			if (Barrier == null)
				return;

			// Each panel stands from half a unit under the cell centre (the plot's ground, as the
			// design sits 0.5 above it) up Height, faced both ways.
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> triangles = new List<int>();
			for (int i = 0; i + 1 < Segments.Count; i += 2)
			{
				Vector3 a = Segments[i] + Vector3.down * 0.5f, b = Segments[i + 1] + Vector3.down * 0.5f;
				int n = vertices.Count;
				vertices.Add(a);
				vertices.Add(a + Vector3.up * Height);
				vertices.Add(b + Vector3.up * Height);
				vertices.Add(b);
				uvs.Add(new Vector2(0f, 0f));
				uvs.Add(new Vector2(0f, 1f));
				uvs.Add(new Vector2(1f, 1f));
				uvs.Add(new Vector2(1f, 0f));
				triangles.AddRange(new int[] { n, n + 1, n + 2, n, n + 2, n + 3, n, n + 2, n + 1, n, n + 3, n + 2 });
			}

			MeshFilter filter = Barrier.GetComponent(typeof (MeshFilter)) as MeshFilter;
			UnityEngine.Mesh mesh = filter.mesh;
			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.triangles = triangles.ToArray();
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();

			if (animate)
			{
				Barrier.transform.localScale = new Vector3(1f, 0f, 1f);
				Hashtable hashtable = new Hashtable();
				hashtable.Add("scale", Vector3.one);
				hashtable.Add("time", 0.5f);
				hashtable.Add("easetype", iTween.EaseType.easeOutBack);
				iTween.ScaleTo(Barrier, hashtable);
			}
			else
			{
				Barrier.transform.localScale = Vector3.one;
			}
		}

		/// <summary>
		/// Takes the fence down: animate lowers it into the ground before it is destroyed.
		/// </summary>
		public void Remove(bool animate)
		{
			if (Barrier == null)
				return;

			if (animate)
			{
				Hashtable hashtable = new Hashtable();
				hashtable.Add("scale", new Vector3(1f, 0f, 1f));
				hashtable.Add("time", 0.5f);
				hashtable.Add("easetype", iTween.EaseType.easeInBack);
				iTween.ScaleTo(Barrier, hashtable);
				Object.Destroy(Barrier, 0.55f);
			}
			else
			{
				Object.Destroy(Barrier);
			}

			Barrier = null;
		}
	}
}
