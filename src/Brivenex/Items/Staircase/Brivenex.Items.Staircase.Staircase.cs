/*
 * Grows a staircase from repeated prefab sections and fits it to the space in front of it. Scan
 * measures a distance with rays and calls Build, which shows, hides or creates sections through
 * Create. With the diagonal off, AdjustDisplay has the Mesh component fill a solid base under the
 * active sections. SetMaterial and AdjustDisplay use Mesh without a null check, so Initialize or
 * SetStairMesh must run first.
 */
namespace Brivenex.Items.Staircase
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Object=System.Object;

	public class Staircase:
		MonoBehaviour
	{
		#region Variables

		[SerializeField]
		public Material Material;
		[SerializeField]
		public String Path;
		[SerializeField]
		public String Name;
		[SerializeField]
		public Int32 ActiveCount;

		[SerializeField] 
		public Boolean DiagonalState;
		[SerializeField]
		public Boolean LeftState;
		[SerializeField]
		public Boolean RightState;

		[SerializeField]
		public Mesh Mesh;

		[SerializeField]
		public List<Section> Sections = new List<Section>();
		#endregion

		#region Initialize

		public void Initialize()
		{
			this.SetStairMesh();
		}

		private void SetStairMesh()
		{
			if(this.Mesh != null)
			{
				return;
			}

			this.Mesh = this.gameObject.AddComponent(typeof(Mesh)) as Mesh;
		}

		#endregion

		#region Construction

		public void Create(String path, String name)
		{
			this.Path = path;
			this.Name = name;

			Int32 nextSection = this.Sections.Count;
			GameObject section = GameObject.Instantiate(Resources.Load(this.Path)) as GameObject;
			section.gameObject.name = this.Name + "_" + nextSection;

			// The first section created without a material lends its first renderer's material to
			// the whole staircase.
			if(this.Material == null)
			{
				this.SetMaterial(section);
			}

			section.transform.parent = this.transform;
			section.transform.localRotation = Quaternion.identity;
			// Each section sits 0.5 down and 0.5 forward from the last, e.g. index 3 sits at (0,
			// -1.5, 1.5).
			section.transform.localPosition = new Vector3(0, -0.5f, 0.5f) * nextSection;

			Section sectionScript = section.AddComponent(typeof(Section)) as Section;
			sectionScript.Initialize(this.Material, this.DiagonalState, this.LeftState, this.RightState);

			this.Sections.Add(sectionScript);
		}

		public void SetMaterial(GameObject t_object)
		{
			Renderer renderer = t_object.GetComponentInChildren<Renderer>(true) as Renderer;
			if(renderer != null)
			{
				this.SetMaterial(renderer.material);
			}
		}

		public void SetMaterial(Material material)
		{
			this.Material = material;

			for(Int32 i = 0; i < this.Sections.Count; ++i)
			{
				this.Sections[i].SetMaterial(this.Material);
			}
			this.Mesh.SetMaterial(this.Material);
		}

		public void AdjustDisplay(Int32 target, Boolean state)
		{
			switch(target)
			{
				case 0:
					this.DiagonalState = state;
					// Turning the diagonal on, or failing to build the square base, clears the
					// mesh and shows every section base; a successful square base hides them
					// instead.
					if(state || !this.SquareBaseDisplay())
					{
						this.Mesh.Clear();
						for(Int32 i = 0; i < this.Sections.Count; ++i)
						{
							this.Sections[i].AdjustDisplay(0, true);
						}
					}
					else
					{
						for(Int32 i = 0; i < this.Sections.Count; ++i)
						{
							this.Sections[i].AdjustDisplay(0, false);
						}
					}
					break;
				case 1:
					this.LeftState = state;
					for(Int32 i = 0; i < this.Sections.Count; ++i)
					{
						this.Sections[i].AdjustDisplay(1, this.LeftState);
					}
					break;
				case 2:
					this.RightState = state;
					for(Int32 i = 0; i < this.Sections.Count; ++i)
					{
						this.Sections[i].AdjustDisplay(2, this.RightState);
					}
					break;
			}
		}

		private Boolean SquareBaseDisplay()
		{
			this.Mesh.Clear();
			// Only the first ActiveCount sections get base geometry. One failed step discards
			// everything and forces DiagonalState off.
			for(Int32 i = 0; i < this.ActiveCount; ++i)
			{
				if(!this.Mesh.CalculateMesh(this.Sections[i].transform, this.Sections[i].transform.localPosition))
				{
					this.Mesh.Clear();
					this.DiagonalState = false;
					return false;
				}
			}
			this.Mesh.UpdateMesh();
			return true;
		}

		public Boolean Scan(Transform[] points)
		{
			Int32 rayCount = points.Length;
			RaycastHit[] hits = new RaycastHit[rayCount];
			Single maxDistance = 0;
			for(Int32 i = 0; i < rayCount; ++i)
			{
				if(Physics.Raycast(points[i].position, points[i].forward, out hits[i], Mathf.Infinity, (1 << 8) | (1 << 26) | (1 << 27)))
				{
					// A miss, or a hit on another object outside the two item library layers,
					// rejects the placement.
					if(hits[i].collider.gameObject != this.gameObject && hits[i].collider.gameObject.layer != Layers.ToInt(Layers.ItemLibrary_Collider) && hits[i].collider.gameObject.layer != Layers.ToInt(Layers.ItemLibrary_Ignore_Raycast))
					{
						return false;
					}
					else if(hits[i].collider.gameObject.layer == Layers.ToInt(Layers.ItemLibrary_Collider) && Brivenex.City.Design.Design.Instance.GetBlockAt_WorldPoint(BlockLayers.Primary, hits[i].point, false) == null)
					{
						this.Build(0);
						return false;
					}
				}
				else
				{
					return false;
				}

				if(i == 0)
				{
					maxDistance = hits[i].distance;
				}
				else if(Mathf.Abs(hits[0].distance - hits[i].distance) > 0.25f)
				{
					return false;
				}

				if(i > 0 && hits[i].distance > maxDistance)
				{
					maxDistance = hits[i].distance;
				}
			}

			Single minHeight = hits[0].point.y;
			Single maxHeight = minHeight;
			for(Int32 i = 1; i < rayCount; ++i)
			{
				if(minHeight > hits[i].point.y)
				{
					minHeight = hits[i].point.y;
				}
				if(maxHeight < hits[i].point.y)
				{
					maxHeight = hits[i].point.y;
				}
			}
			// The hit points must also be level, with heights spanning at most 0.25.
			if(maxHeight - minHeight > 0.25f)
			{
				return false;
			}

			// The farthest distance times sin 45° times 2 (about 1.414) sets the count beyond the
			// first section, e.g. 2.2 gives 3.11, floored to 3.
			this.Build(Mathf.FloorToInt(maxDistance * Mathf.Sin(45 * Mathf.Deg2Rad) * 2f));
			return true;
		}

		/// <summary>
		/// distance counts sections after the first, so distance + 1 end up active when one exists.
		/// For example, 2 sections with distance 4 show section 1 and create three more, for 5
		/// active. With none yet, only distance sections are created. Section 0 is never hidden.
		/// </summary>
		public void Build(Int32 distance)
		{
			this.ActiveCount = 0;
			Int32 sectionCount = this.Sections.Count;

			if(sectionCount > distance)
			{
				for(Int32 i = 0; i < sectionCount; ++i)
				{
					if(i > 0 && i > distance)
					{
						this.Sections[i].gameObject.SetActive(false);
					}
					else 
					{
						this.ActiveCount ++;
						this.Sections[i].gameObject.SetActive(true);
					}
				}
			}
			else
			{
				this.ActiveCount = Math.Min(sectionCount, 1);
				for(Int32 i = 1; i <= distance; ++i)
				{
					if(i < sectionCount)
					{
						this.ActiveCount ++;
						this.Sections[i].gameObject.SetActive(true);
					}
					else
					{
						this.ActiveCount ++;
						this.Create(this.Path, this.Name);
					}
				}
			}

			if(!this.DiagonalState)
			{
				this.AdjustDisplay(0, false);
			}
		}

		public void SetStairMesh(Mesh mesh, Material material)
		{
			this.SetStairMesh();

			this.Mesh.SetMesh(mesh, material);
		}
		#endregion

		#region Removal

		public void Complete()
		{
			// Completion leaves a box collider sized from the reticle point count and removes the
			// Mesh and Staircase components, keeping the sections and generated geometry.
			if(this.Mesh != null)
			{
				this.Mesh.AddBoxCollider();
				this.Mesh.Remove();
			}

			MonoBehaviour.Destroy(this);
		}
		#endregion
	}
}
