/*
 * Wraps one instantiated stair prefab, finding its Steps, Base and railing child renderers by
 * exact name. The staircase can then tint them and switch the base and railings on or off, and
 * Complete prunes the hidden parts.
 */
namespace Brivenex.Items.Staircase
{
	using System;
	using UnityEngine;
	using Object=System.Object;

	public class Section:
		MonoBehaviour
	{
		#region Variables

		public Renderer StepRenderer;
		public Renderer BaseRenderer;
		public Renderer LeftRenderer;
		public Renderer RightRenderer;

		#endregion

		#region Constructors

		public void Initialize(Material material, Boolean diagonalState, Boolean leftState, Boolean rightState)
		{
			// GetComponentsInChildren includes this object itself. A field whose part is not found
			// keeps its previous value, and every later method skips null renderers.
			Transform[] subTransforms = this.GetComponentsInChildren<Transform>();
			foreach(Transform child in subTransforms)
			{
				if(child.name.Equals("Steps"))
				{
					this.StepRenderer = child.GetComponent(typeof(Renderer)) as Renderer;
				}
				else if(child.name.Equals("Base"))
				{
					this.BaseRenderer = child.GetComponent(typeof(Renderer)) as Renderer;
				}
				else if(child.name.Equals("Railing_Left"))
				{
					this.LeftRenderer = child.GetComponent(typeof(Renderer)) as Renderer;
				}
				else if(child.name.Equals("Railing_Right"))
				{
					this.RightRenderer = child.GetComponent(typeof(Renderer)) as Renderer;
				}
			}

			this.AdjustDisplay(0, diagonalState);
			this.AdjustDisplay(1, leftState);
			this.AdjustDisplay(2, rightState);

			this.SetMaterial(material);
		}
		#endregion

		#region Effects

		public void SetMaterial(Material material)
		{
			// A null material is ignored, leaving the prefab's own materials in place.
			if(material == null)
			{
				return;
			}

			if(this.StepRenderer != null)
			{
				this.StepRenderer.material = material;
			}

			if(this.BaseRenderer != null)
			{
				this.BaseRenderer.material = material;
			}

			if(this.LeftRenderer != null)
			{
				this.LeftRenderer.material = material;
			}

			if(this.RightRenderer != null)
			{
				this.RightRenderer.material = material;
			}
		}

		public void AdjustDisplay(Int32 target, Boolean state)
		{
			// Target 0 toggles the base, 1 the left railing and 2 the right railing; other values
			// do nothing, and the steps are never hidden.
			switch(target)
			{
				case 0:
					if(this.BaseRenderer != null)
					{
						this.BaseRenderer.gameObject.SetActive(state);
					}
					break;
				case 1:
					if(this.LeftRenderer != null)
					{
						this.LeftRenderer.gameObject.SetActive(state);
					}
					break;
				case 2:
					if(this.RightRenderer != null)
					{
						this.RightRenderer.gameObject.SetActive(state);
					}
					break;
			}
		}

		#endregion

		#region Removal

		public void Complete()
		{
			// Parts hidden at this point are destroyed and shown ones stay; then only this
			// component is removed, leaving the section's geometry behind.
			if(this.BaseRenderer != null && !this.BaseRenderer.gameObject.activeSelf)
			{
				GameObject.Destroy(this.BaseRenderer.gameObject);
			}

			if(this.LeftRenderer != null && !this.LeftRenderer.gameObject.activeSelf)
			{
				GameObject.Destroy(this.LeftRenderer.gameObject);
			}

			if(this.RightRenderer != null && !this.RightRenderer.gameObject.activeSelf)
			{
				GameObject.Destroy(this.RightRenderer.gameObject);
			}

			MonoBehaviour.Destroy(this);
		}
		#endregion
	}
}
