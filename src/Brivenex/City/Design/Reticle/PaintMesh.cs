using Brivenex.Items;
using UnityEngine;

namespace Brivenex.City.Design.Reticle
{
	/// <summary>
	/// The paint brush shown under the cursor, a child of the DesignReticle that PositionPaint
	/// moves and turns. On floors it is the shape of the block below (a quad, or the corner
	/// triangle Section draws for that Value); on walls it is a storey-high panel facing the hit
	/// normal, wider on diagonal walls. The mesh is rebuilt only when the shape changes.
	/// </summary>
	public class PaintMesh : MonoBehaviour
	{
		public bool Flooring = true;

		public Brivenex.Items.Data Data;

		public UnityEngine.Mesh Mesh;

		public Renderer Renderer;

		private int Shape = int.MinValue;

		public void Initialize()
		{
			MeshFilter filter = gameObject.AddComponent(typeof (MeshFilter)) as MeshFilter;
			Mesh = filter.mesh;
			Renderer = gameObject.AddComponent(typeof (MeshRenderer)) as Renderer;

			SetFlat((int) DesignBlock.WALL);
		}

		/// <summary>
		/// A flooring item paints floors; any other item (walls) paints wall faces.
		/// </summary>
		public void SetMaterial(Brivenex.Items.Data data)
		{
			if (data == null)
				return;

			Flooring = data.ItemType == ItemType.FLOORING;

			if (data != Data)
			{
				Data = data;
				Renderer.material = data.GetMaterial();
			}
		}

		public void SetFlat(int blockValue)
		{
			// The floor piece keeps to the design grid, whatever yaw the reticle took from the hit.
			if (Design.Instance != null)
				transform.rotation = Design.Instance.transform.rotation;

			int shape = (blockValue >= (int) DesignBlock.CORNER_0 && blockValue <= (int) DesignBlock.CORNER_3) ? blockValue : (int) DesignBlock.WALL;
			if (shape == Shape)
				return;
			Shape = shape;

			// Corners as Block.Vertex_0..3 around the cell centre, with Section's UVs.
			Vector3[] corners =
			{
				new Vector3(-0.25f, 0f, 0.25f), new Vector3(0.25f, 0f, 0.25f),
				new Vector3(0.25f, 0f, -0.25f), new Vector3(-0.25f, 0f, -0.25f)
			};
			Vector2[] uvs = { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f) };

			int[] triangles;
			switch (shape)
			{
				case (int) DesignBlock.CORNER_0:
					triangles = new int[] { 0, 1, 3 };
					break;
				case (int) DesignBlock.CORNER_1:
					triangles = new int[] { 0, 1, 2 };
					break;
				case (int) DesignBlock.CORNER_2:
					triangles = new int[] { 1, 2, 3 };
					break;
				case (int) DesignBlock.CORNER_3:
					triangles = new int[] { 0, 2, 3 };
					break;
				default:
					triangles = new int[] { 0, 1, 3, 1, 2, 3 };
					break;
			}

			Build(corners, uvs, triangles);
		}

		/// <summary>
		/// yaw is the wall normal's heading. Straight walls (multiples of 90) are half a cell wide,
		/// diagonal walls the diagonal of a half cell. The panel hangs from the reticle, which sits
		/// at the bottom of the storey's walls, up 3 units, just in front of the wall.
		/// </summary>
		public void Rotate(int yaw)
		{
			transform.localRotation = Quaternion.identity;

			int shape = (yaw % 90 == 0) ? 100 : 101;
			if (shape == Shape)
				return;
			Shape = shape;

			float half = (shape == 100 ? 0.5f : 0.5f * Mathf.Sqrt(2f)) * 0.5f;
			Vector3[] corners =
			{
				new Vector3(-half, 0f, 0.005f), new Vector3(-half, 3f, 0.005f),
				new Vector3(half, 3f, 0.005f), new Vector3(half, 0f, 0.005f)
			};
			Vector2[] uvs = { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };

			// Both windings, so the panel shows from either side.
			Build(corners, uvs, new int[] { 0, 2, 1, 0, 3, 2, 0, 1, 2, 0, 2, 3 });
		}

		private void Build(Vector3[] vertices, Vector2[] uvs, int[] triangles)
		{
			Mesh.Clear();
			Mesh.vertices = vertices;
			Mesh.uv = uvs;
			Mesh.triangles = triangles;
			Mesh.RecalculateBounds();
			Mesh.RecalculateNormals();
		}
	}
}
