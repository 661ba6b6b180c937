/*
 * Builds and holds the geometry for a staircase's solid base. CalculateMesh casts rays down from
 * rectangles under a step position and appends wall quads, through the two CreateSection methods,
 * into the Vertices, UVs and Triangles lists. UpdateMesh then copies those lists into StairMesh,
 * and Clear empties both sides. SetMesh and SetRenderer find or add the MeshFilter and
 * MeshRenderer on demand, and most methods call them first, so the component works even when those
 * fields were never assigned.
 */
namespace Brivenex.Items.Staircase
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Object=System.Object;

	public class Mesh:
		MonoBehaviour
	{
		#region Variables

		[SerializeField]
		public UnityEngine.Mesh StairMesh;
		[SerializeField]
		public Renderer Renderer;

		/// <summary>
		/// These are working buffers filled by the CreateSection methods; they only reach StairMesh
		/// when UpdateMesh runs.
		/// </summary>
		public List<Vector3> Vertices = new List<Vector3>();
		public List<Vector2> UVs = new List<Vector2>();
		public List<Int32> Triangles = new List<Int32>();

		/// <summary>
		/// This holds the index of the next free vertex: each quad adds four vertices and raises it
		/// by 4.
		/// </summary>
		public Int32 FaceCount;

		#endregion

		#region Initialize

		private void Awake()
		{
			this.Initialize();
		}

		private void Initialize()
		{
			this.gameObject.layer = Layers.ToInt(Layers.Ignore_Raycast);
			this.SetMesh();
			this.SetRenderer();
		}

		#endregion

		#region Setup

		private void SetMesh()
		{
			if(this.StairMesh != null)
			{
				return;
			}

			MeshFilter mesh = this.gameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
			if(mesh != null)
			{
				// Reading MeshFilter.mesh returns a mesh instance owned by this filter, so later
				// edits do not change a shared mesh asset.
				this.StairMesh = mesh.mesh;
			}

			if(this.StairMesh == null)
			{
				mesh = this.gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;

				this.StairMesh = mesh.mesh;
			}
		}

		private void SetRenderer()
		{
			if(this.Renderer != null)
			{
				return;
			}

			MeshRenderer meshRenderer = this.gameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
			if(meshRenderer != null)
			{
				this.Renderer = meshRenderer.GetComponent(typeof(Renderer)) as Renderer;
			}

			if(this.Renderer == null)
			{
				meshRenderer = this.gameObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
				this.Renderer = meshRenderer.GetComponent(typeof(Renderer)) as Renderer;
			}
		}

		/// <summary>
		/// SetMesh(Mesh, Material) runs this after UpdateMesh, so the convex collider takes the
		/// finished geometry; each call adds one more collider.
		/// </summary>
		private void AddCollider()
		{
			this.SetMesh();

			MeshCollider collider = this.gameObject.AddComponent(typeof(MeshCollider)) as MeshCollider;
			collider.convex = true;
			collider.sharedMesh = this.StairMesh;
		}

		public void AddBoxCollider()
		{
			BoxCollider collider = this.gameObject.AddComponent(typeof(BoxCollider)) as BoxCollider;
			// The box hangs 0.25 below the origin and is 0.5 wide per reticle point, e.g. 4 points
			// give a 2 x 0.5 x 0.5 box.
			collider.center = Vector3.down * 0.25f;
			collider.size = new Vector3(Brivenex.City.Design.Design.Instance.Reticle.Item.Points.Length * 0.5f, 0.5f, 0.5f);
		}

		#endregion

		#region Operations

		public void UpdateMesh()
		{
			this.SetMesh();

			// With empty buffers the existing StairMesh is left as it is, which after Clear means
			// empty.
			if(this.Vertices.Count > 0)
			{
				this.StairMesh.vertices = this.Vertices.ToArray();
				this.StairMesh.uv = this.UVs.ToArray();
				this.StairMesh.triangles = this.Triangles.ToArray();
				this.StairMesh.RecalculateBounds();
				this.StairMesh.RecalculateNormals();
				this.StairMesh.tangents = Brivenex.Mesh.Utility.GetMeshTangents(this.StairMesh);
			}
		}

		public void Clear()
		{
			this.FaceCount = 0;

			// StairMesh is cleared too, so a shorter vertex array can later be assigned without
			// stale triangles indexing past it.
			if(this.StairMesh != null)
			{
				this.StairMesh.Clear();
			}

			this.Vertices.Clear();
			this.UVs.Clear();
			this.Triangles.Clear();
		}

		public void SetMesh(Mesh mesh, Material material)
		{
			this.Clear();
			this.SetMaterial(material);

			// The lists are taken by reference, not copied, so this mesh and the source share them
			// and later changes to either show in both.
			this.Vertices = mesh.Vertices;
			this.UVs = mesh.UVs;
			this.Triangles = mesh.Triangles;

			this.UpdateMesh();
			this.AddCollider();
		}

		#endregion

		#region Evaluation

		public Boolean IsValid()
		{
			// Valid means at least one vertex is buffered, whether or not UpdateMesh has pushed it
			// into StairMesh yet.
			if(this.Vertices.Count > 0)
			{
				return true;
			}
			return false;
		}

		#endregion

		#region Removal

		public void Remove()
		{
			// Only this component is destroyed; the MeshFilter, renderer and any colliders it
			// added stay on the object.
			MonoBehaviour.Destroy(this);
		}

		#endregion

		#region Effects

		public void SetMaterial(Material material)
		{
			this.SetRenderer();

			this.Renderer.material = material;
		}

		#endregion

		#region Construction

		public Boolean CalculateMesh(Transform section, Vector3 position)
		{
			Single height = 0;
			RaycastHit hit;
			Vector3 slicePoint_0 = position;
			Vector3 slicePoint_1 = position;
			Vector3 slicePoint_2 = position;
			Vector3 slicePoint_3 = position;

			// The first rectangle is 2 wide in x and 0.25 deep in z, 0.25 below position. Position
			// is in this object's local space, so the corners go to world space for the rays and
			// come back afterwards.
			slicePoint_0.x += 1;
			slicePoint_0.y -= 0.25f;
			slicePoint_1.x -= 1;
			slicePoint_1.y -= 0.25f;
			slicePoint_2.x -= 1;
			slicePoint_2.y -= 0.25f;
			slicePoint_2.z += 0.25f;
			slicePoint_3.x += 1;
			slicePoint_3.y -= 0.25f;
			slicePoint_3.z += 0.25f;

			slicePoint_0 = this.transform.TransformPoint(slicePoint_0);
			slicePoint_1 = this.transform.TransformPoint(slicePoint_1);
			slicePoint_2 = this.transform.TransformPoint(slicePoint_2);
			slicePoint_3 = this.transform.TransformPoint(slicePoint_3);

			// All four downward rays must hit within 50 units on the item library layers, or no
			// base is built for this step.
			if(Physics.Raycast(slicePoint_0, Vector3.down, out hit, 50f, Layers.ItemLibrary_Mask))
			{
				height += hit.distance;
			}
			else
			{
				return false;
			}

			if(Physics.Raycast(slicePoint_1, Vector3.down, out hit, 50f, Layers.ItemLibrary_Mask))
			{
				height += hit.distance;
			}
			else
			{
				return false;
			}

			if(Physics.Raycast(slicePoint_2, Vector3.down, out hit, 50f, Layers.ItemLibrary_Mask))
			{
				height += hit.distance;
			}
			else
			{
				return false;
			}

			if(Physics.Raycast(slicePoint_3, Vector3.down, out hit, 50f, Layers.ItemLibrary_Mask))
			{
				height += hit.distance;
			}
			else
			{
				return false;
			}

			slicePoint_0 = this.transform.InverseTransformPoint(slicePoint_0);
			slicePoint_1 = this.transform.InverseTransformPoint(slicePoint_1);
			slicePoint_2 = this.transform.InverseTransformPoint(slicePoint_2);
			slicePoint_3 = this.transform.InverseTransformPoint(slicePoint_3);

			// This averages the four distances, e.g. hits of 2.0, 2.5, 3.0 and 3.5 give 2.75.
			height *= 0.25f;

			if(Mathf.Ceil(height) >= 50)
			{
				return false;
			}

			Int32 step = 0;
			// The wall is stacked in slabs of at most 1.25, each ring one step lower. For example,
			// a height of 2.75 gives full slabs at offsets 0 and 1.25, then a final 0.25 slab at
			// 2.5.
			while(height > 1.25f)
			{
				// Wide sections run along the 2-unit x edges and narrow ones along the 0.25 z
				// edges, closing the rectangle 0 to 1 to 2 to 3 and back to 0.
				this.CreateSection_Wide(slicePoint_0, slicePoint_1, 1.25f, (1.25f * step));
				this.CreateSection_Narrow(slicePoint_1, slicePoint_2, 1.25f, (1.25f * step));
				this.CreateSection_Wide(slicePoint_2, slicePoint_3, 1.25f, (1.25f * step));
				this.CreateSection_Narrow(slicePoint_3, slicePoint_0, 1.25f, (1.25f * step));

				height -= 1.25f;
				++step;
			}
			this.CreateSection_Wide(slicePoint_0, slicePoint_1, height, (1.25f * step));
			this.CreateSection_Narrow(slicePoint_1, slicePoint_2, height, (1.25f * step));
			this.CreateSection_Wide(slicePoint_2, slicePoint_3, height, (1.25f * step));
			this.CreateSection_Narrow(slicePoint_3, slicePoint_0, height, (1.25f * step));

			height = 0;
			Int32 hitCount = 0;
			slicePoint_0 = position;
			slicePoint_1 = position;
			slicePoint_2 = position;
			slicePoint_3 = position;

			// The second rectangle sits 0.5 below position, spanning z 0.25 to 0.5. Unlike the
			// first, misses are allowed and only hits are averaged.
			slicePoint_0.x += 1;
			slicePoint_0.y -= 0.5f;
			slicePoint_0.z += 0.25f;
			slicePoint_1.x -= 1;
			slicePoint_1.y -= 0.5f;
			slicePoint_1.z += 0.25f;
			slicePoint_2.x -= 1;
			slicePoint_2.y -= 0.5f;
			slicePoint_2.z += 0.5f;
			slicePoint_3.x += 1;
			slicePoint_3.y -= 0.5f;
			slicePoint_3.z += 0.5f;

			slicePoint_0 = this.transform.TransformPoint(slicePoint_0);
			slicePoint_1 = this.transform.TransformPoint(slicePoint_1);
			slicePoint_2 = this.transform.TransformPoint(slicePoint_2);
			slicePoint_3 = this.transform.TransformPoint(slicePoint_3);

			if(Physics.Raycast(slicePoint_0, Vector3.down, out hit, 50f, Layers.ItemLibrary_Mask))
			{
				height += hit.distance;
				++hitCount;
			}

			if(Physics.Raycast(slicePoint_1, Vector3.down, out hit, 50f, Layers.ItemLibrary_Mask))
			{
				height += hit.distance;
				++hitCount;
			}

			if(Physics.Raycast(slicePoint_2, Vector3.down, out hit, 50f, Layers.ItemLibrary_Mask))
			{
				height += hit.distance;
				++hitCount;
			}

			if(Physics.Raycast(slicePoint_3, Vector3.down, out hit, 50f, Layers.ItemLibrary_Mask))
			{
				height += hit.distance;
				++hitCount;
			}

			slicePoint_0 = this.transform.InverseTransformPoint(slicePoint_0);
			slicePoint_1 = this.transform.InverseTransformPoint(slicePoint_1);
			slicePoint_2 = this.transform.InverseTransformPoint(slicePoint_2);
			slicePoint_3 = this.transform.InverseTransformPoint(slicePoint_3);

			// Zero hits make this 0 / 0, which is NaN for floats and fails the Ceil test, so
			// hitCount == 0 is checked separately below.
			height /= hitCount;

			if(Mathf.Ceil(height) >= 50 || hitCount == 0)
			{
				// With no usable ground, a thin 0.25 ring is emitted at the top instead of
				// failing.
				this.CreateSection_Wide(slicePoint_0, slicePoint_1, 0.25f, 0);
				this.CreateSection_Narrow(slicePoint_1, slicePoint_2, 0.25f, 0);
				this.CreateSection_Wide(slicePoint_2, slicePoint_3, 0.25f, 0);
				this.CreateSection_Narrow(slicePoint_3, slicePoint_0, 0.25f, 0);
			}
			else
			{
				// This uses the same slab stacking as above. For example, hits of 1.0 and 2.0
				// average 1.5, giving one 1.25 slab and a 0.25 slab at 1.25.
				step = 0;
				while(height > 1.25f)
				{
					this.CreateSection_Wide(slicePoint_0, slicePoint_1, 1.25f, (1.25f * step));
					this.CreateSection_Narrow(slicePoint_1, slicePoint_2, 1.25f, (1.25f * step));
					this.CreateSection_Wide(slicePoint_2, slicePoint_3, 1.25f, (1.25f * step));
					this.CreateSection_Narrow(slicePoint_3, slicePoint_0, 1.25f, (1.25f * step));

					height -= 1.25f;
					++step;
				}
				this.CreateSection_Wide(slicePoint_0, slicePoint_1, height, (1.25f * step));
				this.CreateSection_Narrow(slicePoint_1, slicePoint_2, height, (1.25f * step));
				this.CreateSection_Wide(slicePoint_2, slicePoint_3, height, (1.25f * step));
				this.CreateSection_Narrow(slicePoint_3, slicePoint_0, height, (1.25f * step));
			}

			return true;
		}

		/// <summary>
		/// Appends one vertical quad from position_0 to position_1, shifted down by step and depth
		/// tall. The top and bottom vertices go at each end, and the triangles (2,1,3) and (0,1,2)
		/// are offset by FaceCount.
		/// </summary>
		private void CreateSection_Narrow(Vector3 position_0, Vector3 position_1, Single depth, Single step)
		{
			this.Vertices.Add(new Vector3(position_0.x, position_0.y - step, position_0.z));
			this.Vertices.Add(new Vector3(position_0.x, position_0.y - step - depth, position_0.z));
			this.Vertices.Add(new Vector3(position_1.x, position_1.y - step, position_1.z));
			this.Vertices.Add(new Vector3(position_1.x, position_1.y - step - depth, position_1.z));

			this.UVs.Add(new Vector2(0, 0.8f));
			// The v coordinate shrinks by 0.64 per unit of depth from 0.8, clamped at 0: depth
			// 1.25 reaches 0 and depth 0.5 gives 0.48, within u 0 to 0.2.
			this.UVs.Add(new Vector2(0, Mathf.Clamp(0.8f - (depth * 0.64f), 0, 0.8f)));
			this.UVs.Add(new Vector2(0.2f, 0.8f));
			this.UVs.Add(new Vector2(0.2f, Mathf.Clamp(0.8f - (depth * 0.64f), 0, 0.8f)));

			this.Triangles.Add(this.FaceCount + 2);
			this.Triangles.Add(this.FaceCount + 1);
			this.Triangles.Add(this.FaceCount + 3);
			this.Triangles.Add(this.FaceCount);
			this.Triangles.Add(this.FaceCount + 1);
			this.Triangles.Add(this.FaceCount + 2);

			this.FaceCount += 4;
		}

		private void CreateSection_Wide(Vector3 position_0, Vector3 position_1, Single depth, Single step)
		{
			this.Vertices.Add(new Vector3(position_0.x, position_0.y - step, position_0.z));
			this.Vertices.Add(new Vector3(position_0.x, position_0.y - step - depth, position_0.z));
			this.Vertices.Add(new Vector3(position_1.x, position_1.y - step, position_1.z));
			this.Vertices.Add(new Vector3(position_1.x, position_1.y - step - depth, position_1.z));

			// Wide quads always map to the fixed strip u 0.8 to 1, v 0 to 1, whatever their depth;
			// u runs top to bottom and v runs along the edge.
			this.UVs.Add(new Vector2(0.8f, 0));
			this.UVs.Add(new Vector2(1f, 0));
			this.UVs.Add(new Vector2(0.8f, 1f));
			this.UVs.Add(new Vector2(1f, 1f));

			this.Triangles.Add(this.FaceCount + 2);
			this.Triangles.Add(this.FaceCount + 1);
			this.Triangles.Add(this.FaceCount + 3);
			this.Triangles.Add(this.FaceCount);
			this.Triangles.Add(this.FaceCount + 1);
			this.Triangles.Add(this.FaceCount + 2);

			this.FaceCount += 4;
		}

		#endregion
	}
}
