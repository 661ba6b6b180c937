/*
 * Turns the cursor into a snapped world-space reticle for a building design tool, and sends press
 * and release input to an action chosen by State: dragging out a square or diagonal region to edit
 * foundations and walls, painting floor or siding sections, or previewing and placing items.
 * Initialize must run first, because it builds the reticle root, the Pencil container, a
 * ReticleMesh and a PaintMesh, and most methods use these directly. SetState then picks the
 * raycast layers and which visuals show. Input events subscribed in OnEnable reach Input: a press
 * sets Positioning and records InitialPosition, holding reshapes the drag mesh each frame from
 * Update, and release commits through Interaction. TruePosition and Moved are shared by the
 * snapping methods, so drags and paint strokes only redo work when the snapped point changes.
 */
#region

using Brivenex.Camera;
using Brivenex.Data;
using Brivenex.Input;
using Brivenex.Items;
using Brivenex.Items.Staircase;
using Brivenex.Mesh;
using Brivenex.UserInterface;
using UnityEngine;

#endregion

namespace Brivenex.City.Design.Reticle
{
	public class Reticle : MonoBehaviour
	{
		/// <summary>
		/// Parameterless callback type for the two static events below.
		/// </summary>
		public delegate void ReticleEvent();

		/// <summary>
		/// Raised by ScanForItems when the hovered item's data has a Removal of 0; being static, it
		/// reports for every Reticle instance.
		/// </summary>
		public static event ReticleEvent OnReticleItem;
		/// <summary>
		/// Raised by ScanForItems in each other case: nothing on layer 28 was hit, the hit has no
		/// Item component, no data was found for its key, or Removal is nonzero.
		/// </summary>
		public static event ReticleEvent OnNothing;

		public ReticleMesh ReticleMesh;
		public PaintMesh PaintMesh;

		/// <summary>
		/// Read by Update, Input and PositionReticle; change it through SetState so Layers and the
		/// visible objects stay in step with it.
		/// </summary>
		public State State;

		/// <summary>
		/// Instance of the Pencil prefab parented under DesignReticle; it is hidden whenever an
		/// item preview or the paint preview is shown.
		/// </summary>
		public Transform Container;

		/// <summary>
		/// Root that PositionReticle and PositionPaint move to the snapped point; its position is
		/// also the end point of a drag.
		/// </summary>
		public Transform DesignReticle;

		/// <summary>
		/// Preview for the ITEMS state, created by SetItem and destroyed by SetItem or SetState.
		/// </summary>
		public DesignPlacement Item;

		/// <summary>
		/// Layer mask for every raycast except the sphere cast in ScanForItems; bit n selects layer
		/// n.
		/// </summary>
		public LayerMask Layers;

		/// <summary>
		/// Selects diagonal mode: a 12-vertex drag mesh, GetVertices mode 1 (or 3),
		/// Modify_Diagonal, and snapping without the 0.25 offset.
		/// </summary>
		public bool Alternate;

		/// <summary>
		/// When true, edits remove instead of add, the drag mesh gets SetUvs(false), and ITEMS
		/// presses place nothing.
		/// </summary>
		public bool Remove;

		/// <summary>
		/// True when the last snap produced a point different from TruePosition; it gates drag-mesh
		/// rebuilds and repeat painting.
		/// </summary>
		public bool Moved;

		public int Region;

		/// <summary>
		/// True from the press that starts a drag or paint stroke until its release, or until input
		/// arrives outside design mode.
		/// </summary>
		public bool Positioning;

		/// <summary>
		/// Last snapped point, compared against new snaps to set Moved.
		/// </summary>
		public Vector3 TruePosition;
		/// <summary>
		/// Drag start point, recorded by ResetPosition on press.
		/// </summary>
		public Vector3 InitialPosition;
		/// <summary>
		/// Screen-space cursor; it follows the mouse or is stepped by axis input.
		/// </summary>
		public Vector3 CursorPosition;

		/// <summary>
		/// Cleared while a paint press is handled and set again when the stroke ends.
		/// </summary>
		public bool UpdateRoof = true;

		/// <summary>
		/// Builds the reticle objects; call it before enabling input or setting a state, since
		/// other methods use these objects directly.
		/// </summary>
		public void Initialize(Vector3 position)
		{
			GameObject buffer;

			buffer = new GameObject("Reticle");

			DesignReticle = buffer.transform;

			Container = Instantiate(Resources.Load("Design/Reticle/Pencil", typeof(Transform))) as Transform;
			Container.parent = DesignReticle;
			Container.transform.localPosition = Vector3.zero;
			Container.transform.localRotation = Quaternion.identity;

			// The ReticleMesh object stays unparented at the origin with identity rotation, so the
			// coordinates written by SetVertices land at the same world points.
			buffer = new GameObject("ReticleMesh");
			buffer.transform.position = Vector3.zero;
			buffer.transform.rotation = Quaternion.identity;
			ReticleMesh = buffer.AddComponent(typeof (ReticleMesh)) as ReticleMesh;
			ReticleMesh.Initialize();

			// Moved after the container is attached with zero local offset, so the pencil follows
			// to the start point.
			DesignReticle.position = position;

			buffer = new GameObject("PaintMesh");
			buffer.transform.parent = DesignReticle;
			buffer.transform.localPosition = Vector3.zero;
			buffer.transform.localRotation = Quaternion.identity;
			PaintMesh = buffer.AddComponent(typeof (PaintMesh)) as PaintMesh;
			PaintMesh.Initialize();
			// Starts hidden; SetState(PAINT) or a paint hover shows it.
			PaintMesh.gameObject.SetActive(false);
		}

		/// <summary>
		/// Both the mouse action and the right action feed Input; the left action goes through
		/// Input_Remove. OnDisable removes the same handlers.
		/// </summary>
		private void OnEnable()
		{
			DesignInput.OnAlternative += SetAlternate;
			DesignInput.OnMouseAction += Input;

			InterfaceInput.OnActionRight += Input;
			InterfaceInput.OnActionLeft += Input_Remove;
		}

		/// <summary>
		/// Besides unsubscribing, this destroys all four objects Initialize created, so Initialize
		/// must run again before reuse.
		/// </summary>
		private void OnDisable()
		{
			DesignInput.OnAlternative -= SetAlternate;
			DesignInput.OnMouseAction -= Input;

			InterfaceInput.OnActionRight -= Input;
			InterfaceInput.OnActionLeft -= Input_Remove;

			if (DesignReticle != null)
			{
				Destroy(DesignReticle.gameObject);
			}

			if (PaintMesh != null)
			{
				Destroy(PaintMesh.gameObject);
			}

			if (Container != null)
			{
				Destroy(Container.gameObject);
			}

			if (ReticleMesh != null)
			{
				Destroy(ReticleMesh.gameObject);
			}
		}

		/// <summary>
		/// Per-frame driver. In FOUNDATION and WALLS, Input(true) is replayed only while a drag is
		/// held, so the mesh follows the reticle. PAINT shows a hover preview between strokes and
		/// repaints during one. ITEMS always updates the preview or hover selection. NONE does
		/// nothing.
		/// </summary>
		private void Update()
		{
			if (State == State.FOUNDATION || State == State.WALLS)
			{
				if (Positioning)
				{
					Input(true);
				}
			}
			else if (State == State.PAINT)
			{
				if (!Positioning)
				{
					Update_Paint();
				}
				else
				{
					Input(true);
				}
			}
			else if (State == State.ITEMS)
			{
				Update_Items();
			}
		}

		/// <summary>
		/// CursorPosition follows the mouse even over UI; only the reticle move is skipped there.
		/// </summary>
		public void PositionCursor()
		{
			CursorPosition = UnityEngine.Input.mousePosition;

			if (!UIManager.instance.DidAnyPointerHitUI())
			{
				UpdateReticle();
			}
		}

		/// <summary>
		/// Axis-driven cursor: each call steps twice the axis value and clamps to the screen, e.g.
		/// x 100 with horizontal 0.5 becomes 101. Unlike the mouse overload, nothing moves while
		/// the pointer is over UI.
		/// </summary>
		public void PositionCursor(float verticle, float horizontal)
		{
			if (!UIManager.instance.DidAnyPointerHitUI())
			{
				CursorPosition.x = Mathf.Clamp(CursorPosition.x + horizontal*2, 0, Screen.width);
				CursorPosition.y = Mathf.Clamp(CursorPosition.y + verticle*2, 0, Screen.height);
			
				UpdateReticle();
			}
		}

		/// <summary>
		/// PAINT positions the reticle through PositionPaint instead, so it returns early. A
		/// raycast miss leaves the reticle and Moved as they were.
		/// </summary>
		private void UpdateReticle()
		{
			if (State == State.PAINT)
			{
				return;
			}
		
			Ray ray;
			ray = GameCamera.Instance.Camera.ScreenPointToRay(CursorPosition);

			RaycastHit raycast;

			if (UnityEngine.Physics.Raycast(ray, out raycast, float.PositiveInfinity, Layers))
			{
				if (!ReticleMesh.enabled)
				{
					ReticleMesh.SetRenderState(true);
				}

				PositionReticle(raycast.point);
			}
		}

		/// <summary>
		/// With a preview Item, it moves the preview to the level under the hit. With no Item, it
		/// looks for an existing item under the cursor to select.
		/// </summary>
		private void Update_Items()
		{
			if (!UIManager.instance.DidAnyPointerHitUI())
			{
				Ray ray;
				ray = GameCamera.Instance.Camera.ScreenPointToRay(CursorPosition);

				RaycastHit raycast;

				if (UnityEngine.Physics.Raycast(ray, out raycast, float.PositiveInfinity, Layers))
				{
					if (!ReticleMesh.enabled)
					{
						ReticleMesh.SetRenderState(true);
					}

					PositionReticle(raycast.point);

					if (Item != null)
					{
						// The level is chosen from the raw hit height, not from the snapped
						// reticle.
						int level = Design.Instance.GetLevelIndexAt(raycast.point.y);

						// On layer 27 the item faces along the surface normal and is placed at the
						// exact hit point, with the extra flags set for stairs.
						if (raycast.collider.gameObject.layer == 27)
						{
							// Yaw that turns this object's forward onto the hit normal, rounded to
							// whole degrees. With identity rotation and normal (1,0,0), this gives
							// 90.
							int rotation = Mathf.RoundToInt(
								(Quaternion.FromToRotation(transform.forward, raycast.normal)*transform.rotation)
									.eulerAngles.y);
							Item.SetRotation(rotation);

							if (Item.Data.ItemType == ItemType.STAIRS)
							{
								Item.SetPosition(level, raycast.point, true, true);
								Item.ScanPlacement(level, true);
							}
							else
							{
								Item.SetPosition(level, raycast.point, true, false);
								Item.ScanPlacement(level, false);
							}
						}
						else
						{
							// On other layers the preview sits at the snapped reticle point and
							// keeps its rotation.
							Vector3 position = DesignReticle.transform.position;

							if (Item.Data.ItemType == ItemType.STAIRS)
							{
								// Stairs are lifted half a unit above the snapped point.
								position.y += 0.5f;

								Item.SetPosition(level, position, false, false);
							}
							else
							{
								Item.SetPosition(level, position, false, false);
							}
						}
					}
					else
					{
						ScanForItems(ray);
					}
				}
			}
		}

		/// <summary>
		/// Hover preview between paint strokes. A hit on layer 8 hides the preview. Any other hit
		/// shows it, hides the pencil and picks the material by layer: 26 uses the flooring choice,
		/// 27 the siding choice, and other layers keep the last one.
		/// </summary>
		private void Update_Paint()
		{
			if (!UIManager.instance.DidAnyPointerHitUI())
			{
				Ray ray;
				ray = GameCamera.Instance.Camera.ScreenPointToRay(CursorPosition);

				RaycastHit raycast;

				if (UnityEngine.Physics.Raycast(ray, out raycast, float.PositiveInfinity, Layers))
				{
					if (!ReticleMesh.enabled)
					{
						ReticleMesh.SetRenderState(true);
					}

					if (raycast.collider.gameObject.layer == 8)
					{
						PaintMesh.gameObject.SetActive(false);
					}
					else
					{
						PaintMesh.gameObject.SetActive(true);
						Container.gameObject.SetActive(false);

						if (raycast.collider.gameObject.layer == 26)
						{
							PaintMesh.SetMaterial(Design.Instance.Materials.SelectedFlooring);
						}
						else if (raycast.collider.gameObject.layer == 27)
						{
							PaintMesh.SetMaterial(Design.Instance.Materials.SelectedSiding);
						}

						int rotation = Mathf.RoundToInt(
							(Quaternion.FromToRotation(transform.forward, raycast.normal)*transform.rotation).eulerAngles.y);

						PositionPaint(raycast.point, rotation);
					}
				}
			}
		}

		/// <summary>
		/// Order matters. In ITEMS, Remove is set first, so neither the press nor the release
		/// places an item. Elsewhere Input runs first: the release commits the drag while Remove is
		/// still true from the press, and only then is Remove cleared.
		/// </summary>
		private void Input_Remove(bool state)
		{
			if(!UserInterface.UserInterface.Instance.is_DesignMode())
			{
				Positioning = false;
				return;
			}

			if (State == State.ITEMS)
			{
				Remove = state;
				Input(state);
			}
			else
			{
				Input(state);
				Remove = state;
			}
		}

		/// <summary>
		/// Outside design mode, any drag is dropped without committing. In ITEMS, only a press with
		/// Remove false places the preview.
		/// </summary>
		private void Input(bool state)
		{
			if (!UserInterface.UserInterface.Instance.is_DesignMode())
			{
				Positioning = false;
				return;
			}

			switch (State)
			{
				case State.NONE:
					break;
				case State.FOUNDATION:
					Input_Modification(state);
					break;
				case State.WALLS:
					Input_Modification(state);
					break;
				case State.ITEMS:
					if (state && !Remove)
					{
						PlaceItem();
					}
					break;
				case State.PAINT:
					Input_Paint(state);
					break;
			}
		}

		/// <summary>
		/// Three phases. A press starts the drag at the reticle. Repeated presses while held
		/// rebuild the mesh from start to reticle, but only after a move. A release commits and
		/// collapses the mesh. Alternate picks GetVertices mode 1 over mode 0. A release with no
		/// drag does nothing.
		/// </summary>
		private void Input_Modification(bool state)
		{
			// Refreshed on every call so the mesh UVs follow Remove, which Input_Remove changes
			// after a drag begins.
			CheckMaterial();

			if (state && !Positioning)
			{
				Positioning = true;

				ResetPosition();
			}
			else if (state && Positioning)
			{
				if (Moved)
				{
					Vector3 position;
					position = DesignReticle.transform.position;

					if (Alternate)
					{
						SetVertices(Utility.GetVertices(1, position.x, position.z, InitialPosition.x, InitialPosition.z));
						ReticleMesh.UpdateMesh();
					}
					else
					{
						SetVertices(Utility.GetVertices(0, position.x, position.z, InitialPosition.x, InitialPosition.z));
						ReticleMesh.UpdateMesh();
					}
				}
			}
			else if (!state && Positioning)
			{
				// Drags under 0.25 units from the start make no edit, but the mesh is still
				// collapsed.
				if (CheckReticleDistance(false))
				{
					Interaction();
				}

				ResetVertices();
				ReticleMesh.UpdateMesh();

				Positioning = false;
			}
		}

		/// <summary>
		/// Same press, hold and release steps as Input_Modification, with the same GetVertices
		/// modes.
		/// </summary>
		private void Input_Foundation(bool state)
		{
			CheckMaterial();

			if (state && !Positioning)
			{
				Positioning = true;

				ResetPosition();
			}
			else if (state && Positioning)
			{
				if (Moved)
				{
					Vector3 position;
					position = DesignReticle.transform.position;

					if (Alternate)
					{
						SetVertices(Utility.GetVertices(1, position.x, position.z, InitialPosition.x, InitialPosition.z));
						ReticleMesh.UpdateMesh();
					}
					else
					{
						SetVertices(Utility.GetVertices(0, position.x, position.z, InitialPosition.x, InitialPosition.z));
						ReticleMesh.UpdateMesh();
					}
				}
			}
			else if (!state && Positioning)
			{
				if (CheckReticleDistance(false))
				{
					Interaction();
				}

				ResetVertices();
				ReticleMesh.UpdateMesh();

				Positioning = false;
			}
		}

		/// <summary>
		/// Same steps again, but with GetVertices modes 2 and 3, reading DesignReticle.position
		/// directly.
		/// </summary>
		private void Input_Wall(bool state)
		{
			CheckMaterial();

			if (state && !Positioning)
			{
				Positioning = true;

				ResetPosition();
			}
			else if (state && Positioning)
			{
				if (Moved)
				{
					if (Alternate)
					{
						SetVertices(Utility.GetVertices(3, DesignReticle.position.x, DesignReticle.position.z,
							InitialPosition.x, InitialPosition.z));
						ReticleMesh.UpdateMesh();
					}
					else
					{
						SetVertices(Utility.GetVertices(2, DesignReticle.position.x, DesignReticle.position.z,
							InitialPosition.x, InitialPosition.z));
						ReticleMesh.UpdateMesh();
					}
				}
			}
			else if (!state && Positioning)
			{
				if (CheckReticleDistance(false))
				{
					Interaction();
				}

				ResetVertices();
				ReticleMesh.UpdateMesh();

				Positioning = false;
			}
		}

		/// <summary>
		/// A press paints the section under the cursor. While held, it repaints only when the
		/// snapped point moved, so holding still does not repaint. A release ends the stroke and
		/// flags the design and roof for update. A press that misses or hits layer 8 paints
		/// nothing, but the stroke stays open.
		/// </summary>
		private void Input_Paint(bool state)
		{
			UpdateRoof = false;

			if (state)
			{
				Ray ray;
				ray = GameCamera.Instance.Camera.ScreenPointToRay(CursorPosition);

				RaycastHit raycast;

				if (UnityEngine.Physics.Raycast(ray, out raycast, float.PositiveInfinity, Layers))
				{
					if (!ReticleMesh.enabled)
					{
						ReticleMesh.SetRenderState(true);
					}

					if (raycast.collider.gameObject.layer == 8)
					{
						PaintMesh.gameObject.SetActive(false);
					}
					else
					{
						PaintMesh.gameObject.SetActive(true);
						Container.gameObject.SetActive(false);

						if (raycast.collider.gameObject.layer == 26)
						{
							PaintMesh.SetMaterial(Design.Instance.Materials.SelectedFlooring);
						}
						else if (raycast.collider.gameObject.layer == 27)
						{
							PaintMesh.SetMaterial(Design.Instance.Materials.SelectedSiding);
						}

						int rotation = Mathf.RoundToInt(
							(Quaternion.FromToRotation(transform.forward, raycast.normal)*transform.rotation).eulerAngles.y);

						PositionPaint(raycast.point, rotation);

						// The first press of a stroke paints at once, without waiting for Moved.
						if (!Positioning && state)
						{
							Positioning = true;

							PaintSection(raycast.point, rotation);
						}
						else if (Positioning && state)
						{
							if (Moved)
							{
								PaintSection(raycast.point, rotation);
							}
						}
						else if (Positioning && !state)
						{
							Positioning = false;

							Design.Instance.UpdateRequired = true;
							UpdateRoof = true;
						}
					}
				}
			}
			else
			{
				// Release path: it runs whether or not a stroke was open.
				Positioning = false;

				Design.Instance.UpdateRequired = true;
				UpdateRoof = true;
			}
		}

		/// <summary>
		/// Outside design mode, Alternate is left unchanged and any drag is cancelled.
		/// </summary>
		public void SetAlternate(bool state)
		{
			if (!UserInterface.UserInterface.Instance.is_DesignMode())
			{
				Positioning = false;
				return;
			}

			Alternate = state;
		}

		public void ToggleRemove()
		{
			Remove = !Remove;
		}

		/// <summary>
		/// Always discards the item preview and hides the paint and pencil visuals, then sets up
		/// the new state. Masks: FOUNDATION hits layer 8 only (1 &lt;&lt; 8 = 256), WALLS adds 26,
		/// ITEMS and PAINT add 27. NONE calls ResetReticle, which sets State to FOUNDATION but
		/// leaves Layers at 0, so raycasts hit nothing until SetState is called again.
		/// </summary>
		public void SetState(State state)
		{
			Debug.Log("<color=lime>SetState</color>: " + state);

			State = state;
			Layers = 0;

			if (Item != null)
			{
				Destroy(Item.gameObject);
				Item = null;
			}

			if (DesignReticle != null)
			{
				DesignReticle.gameObject.SetActive(true);
			}

			if (PaintMesh != null)
			{
				PaintMesh.gameObject.SetActive(false);
			}

			if (Container != null)
			{
				Container.gameObject.SetActive(false);
			}

			switch (State)
			{
				case State.NONE:
					Layers = 0;
					ResetReticle();
					break;
				case State.FOUNDATION:
					Layers = 1 << 8;

					if (Container != null)
					{
						Container.gameObject.SetActive(true);
					}
					break;
				case State.WALLS:
					Layers = (1 << 8) | (1 << 26);

					if (Container != null)
					{
						Container.gameObject.SetActive(true);
					}
					break;
				case State.ITEMS:
					Layers = (1 << 8) | (1 << 26) | (1 << 27);
					break;
				case State.PAINT:
					Layers = (1 << 8) | (1 << 26) | (1 << 27);
					// Collapses any drag outline before showing the paint preview.
					ReticleMesh.Clear();
					PaintMesh.gameObject.SetActive(true);
					

					break;
			}
		}

		/// <summary>
		/// Hides the reticle root and drag mesh and clears Remove; State becomes FOUNDATION without
		/// updating Layers.
		/// </summary>
		public void ResetReticle()
		{
			DesignReticle.gameObject.SetActive(false);
			State = State.FOUNDATION;
			Remove = false;

			ReticleMesh.SetRenderState(false);
		}

		/// <summary>
		/// Equivalent to ReticleMesh.SetUvs(!Remove).
		/// </summary>
		public void CheckMaterial()
		{
			if (Remove)
			{
				ReticleMesh.SetUvs(false);
			}
			else
			{
				ReticleMesh.SetUvs(true);
			}
		}

		/// <summary>
		/// True when the reticle is at least 0.25 units from the drag start, e.g. (0,0,0) to
		/// (0.25,0,0). Both branches use the same threshold, so the argument does not change the
		/// result.
		/// </summary>
		public bool CheckReticleDistance(bool foundation)
		{
			if (foundation)
			{
				if (Vector3.Distance(InitialPosition, DesignReticle.position) >= 0.25f)
				{
					return true;
				}
			}
			else
			{
				if (Vector3.Distance(InitialPosition, DesignReticle.position) >= 0.25f)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Destroying the component runs OnDisable, which removes the other objects Initialize
		/// created.
		/// </summary>
		public void Destroy()
		{
			Destroy(Container.gameObject);
			Destroy(this);
		}

		/// <summary>
		/// True adds layer 30 to the ITEMS/PAINT mask and hides the preview; PlaceItem puts placed
		/// staircases on layer 30. False restores the three-layer mask whatever the current State.
		/// </summary>
		public void SetRemoveState(bool state)
		{
			if (state == true)
			{
				Layers = 0;
				Layers = (1 << 8) | (1 << 26) | (1 << 27) | (1 << 30);

				if (Item != null)
				{
					Item.gameObject.SetActive(false);
				}

				Remove = true;
			}
			else
			{
				Layers = 0;
				Layers = (1 << 8) | (1 << 26) | (1 << 27);

				if (Item != null)
				{
					Item.gameObject.SetActive(true);
				}

				Remove = false;
			}
		}

		/// <summary>
		/// Only FOUNDATION and WALLS have a commit step; other states ignore it.
		/// </summary>
		public void Interaction()
		{
			if (State == State.FOUNDATION || State == State.WALLS)
			{
				Modify();
			}
		}

		private void Modify()
		{
			if (!Alternate)
			{
				Modify_Square();
			}
			else
			{
				Modify_Diagonal();
			}
		}

		/// <summary>
		/// Skips the edit when vertices 1 and 5 share an x or share a z, meaning the box has no
		/// extent on an axis. The corners are converted into the Design transform's local space
		/// before editing.
		/// </summary>
		private void Modify_Square()
		{
			if (ReticleMesh.GetVertex(1, 0) != ReticleMesh.GetVertex(5, 0) &&
			    ReticleMesh.GetVertex(1, 2) != ReticleMesh.GetVertex(5, 2))
			{
				Design.Instance.Modified = true;

				Vector3 end = Design.Instance.transform.InverseTransformPoint(DesignReticle.position);
				Vector3 start = Design.Instance.transform.InverseTransformPoint(InitialPosition);

				Design.Instance.GetLevel().ModifyVertices_Straight(start.x, end.x, start.z, end.z, Remove);

				Design.Instance.UpdateRequired = true;
			}
		}

		/// <summary>
		/// Each mesh coordinate is snapped to the nearest 0.25 by round(v*4)/4, and two values get
		/// a further 0.25. For example, 1.13 gives round(4.52)=5, then 1.25, or 1.5 with the
		/// offset. Unlike the square path, there is no extent check.
		/// </summary>
		private void Modify_Diagonal()
		{
			Design.Instance.Modified = true;

			Design.Instance.GetLevel().ModifyVertices_Diagonal(
				Mathf.Round(ReticleMesh.GetVertex(3, 0)*4f)*0.25f,
				Mathf.Round(ReticleMesh.GetVertex(1, 2)*4f)*0.25f + 0.25f,
				Mathf.Round(ReticleMesh.GetVertex(3, 2)*4f)*0.25f,
				Mathf.Round(ReticleMesh.GetVertex(5, 2)*4f)*0.25f + 0.25f,
				Mathf.Round(ReticleMesh.GetVertex(7, 2)*4f)*0.25f, Remove);

			Design.Instance.UpdateRequired = true;
		}

		/// <summary>
		/// DesignReticle has no parent, so localPosition equals its world position. Collapsing the
		/// mesh there starts the drag with no area.
		/// </summary>
		public void ResetPosition()
		{
			InitialPosition = DesignReticle.localPosition;

			SetVertices(InitialPosition);
		}

		/// <summary>
		/// A null position only clears Moved. ceil(2v)*0.5 rounds up to the next multiple of 0.5,
		/// and the -0.25 variants give cell centres. For example, x 1.1 gives 1.5 or 1.25, and x
		/// 1.0 gives 1.0 or 0.75. Height keeps the raw hit y. In NONE the point stays at zero.
		/// </summary>
		public void PositionReticle(Vector3? position)
		{
			if (position == null)
			{
				Moved = false;

				return;
			}

			Vector3 point = Vector3.zero;

			switch (State)
			{
				case State.NONE:
					break;
				case State.FOUNDATION:
					if (Alternate)
					{
						point.x = Mathf.Ceil(2f*position.Value.x)*0.5f;
						point.y = position.Value.y;
						point.z = Mathf.Ceil(2f*position.Value.z)*0.5f;
					}
					else
					{
						point.x = Mathf.Ceil(2f*position.Value.x)*0.5f - 0.25f;
						point.y = position.Value.y;
						point.z = Mathf.Ceil(2f*position.Value.z)*0.5f - 0.25f;
					}
					break;
				case State.WALLS:
					if (Alternate)
					{
						point.x = Mathf.Ceil(2f*position.Value.x)*0.5f;
						point.y = position.Value.y;
						point.z = Mathf.Ceil(2f*position.Value.z)*0.5f;
					}
					else
					{
						point.x = Mathf.Ceil(2f*position.Value.x)*0.5f - 0.25f;
						point.y = position.Value.y;
						point.z = Mathf.Ceil(2f*position.Value.z)*0.5f - 0.25f;
					}
					break;
				case State.ITEMS:
					point.x = Mathf.Ceil(2f*position.Value.x)*0.5f - 0.25f;
					point.y = position.Value.y;
					point.z = Mathf.Ceil(2f*position.Value.z)*0.5f - 0.25f;
					break;
				case State.PAINT:
					point.x = Mathf.Ceil(2f*position.Value.x)*0.5f - 0.25f;
					point.y = position.Value.y;
					point.z = Mathf.Ceil(2f*position.Value.z)*0.5f - 0.25f;
					break;
			}

			if (point != TruePosition)
			{
				Moved = true;
			}
			else
			{
				Moved = false;
			}
			TruePosition = point;

			if (DesignReticle != null)
			{
				DesignReticle.position = point;
			}
		}

		/// <summary>
		/// Collapses the drag mesh onto the origin column.
		/// </summary>
		public void ResetVertices()
		{
			SetVertices(Vector3.zero);
		}

		/// <summary>
		/// Places every vertex at one x,z, alternating bottom at the structure height (even
		/// indices) and top 0.01 above (odd indices). The count, 12 or 8, follows Alternate. In
		/// each list, the leading triangles use only odd indices to form the top cap, and the rest
		/// join bottom to top to form the sides.
		/// </summary>
		public void SetVertices(Vector3 position)
		{
			Vector3 top = new Vector3(position.x, Design.Instance.GetStructureHeight() + 0.01f, position.z);
			Vector3 bottom = new Vector3(position.x, Design.Instance.GetStructureHeight(), position.z);

			Vector3[] vertices;

			if (Alternate)
			{
				vertices = new Vector3[12];

				vertices[0] = bottom;
				vertices[1] = top;
				vertices[2] = bottom;
				vertices[3] = top;
				vertices[4] = bottom;
				vertices[5] = top;
				vertices[6] = bottom;
				vertices[7] = top;
				vertices[8] = bottom;
				vertices[9] = top;
				vertices[10] = bottom;
				vertices[11] = top;

				int[] triangles;

				triangles = new int[]
				{
					1, 3, 11,
					11, 3, 5,
					5, 9, 11,
					9, 5, 7,

					0, 11, 10,
					0, 1, 11,
					1, 0, 3,
					0, 2, 3,
					3, 2, 4,
					4, 5, 3,
					5, 4, 6,
					6, 7, 5,
					7, 6, 9,
					6, 8, 9,
					10, 9, 8,
					10, 11, 9
				};

				ReticleMesh.Vertices = vertices;
				ReticleMesh.Triangles = triangles;
			}
			else
			{
				vertices = new Vector3[8];

				vertices[0] = bottom;
				vertices[1] = top;
				vertices[2] = bottom;
				vertices[3] = top;
				vertices[4] = bottom;
				vertices[5] = top;
				vertices[6] = bottom;
				vertices[7] = top;

				int[] triangles;
				triangles = new int[]
				{
					1, 3, 7,
					7, 3, 5,
					7, 5, 6,
					6, 5, 4,
					5, 3, 4,
					4, 3, 2,
					3, 1, 2,
					2, 1, 0,
					1, 7, 0,
					0, 7, 6
				};

				ReticleMesh.Vertices = vertices;
				ReticleMesh.Triangles = triangles;
			}

			ReticleMesh.SetUvs(!Remove);
		}

		/// <summary>
		/// The triangle list depends only on the array length: exactly 12 gets the twelve-vertex
		/// list, and any other length gets the eight-vertex list, whose indices run up to 7.
		/// </summary>
		public void SetVertices(Vector3[] vertices)
		{
			int[] triangles;

			int verticleCount = vertices.Length;

			if (verticleCount == 12)
			{
				triangles = new int[]
				{
					1, 3, 11,
					11, 3, 5,
					5, 9, 11,
					9, 5, 7,

					0, 11, 10,
					0, 1, 11,
					1, 0, 3,
					0, 2, 3,
					3, 2, 4,
					4, 5, 3,
					5, 4, 6,
					6, 7, 5,
					7, 6, 9,
					6, 8, 9,
					10, 9, 8,
					10, 11, 9
				};
			}
			else
			{
				triangles = new int[]
				{
					1, 3, 7,
					7, 3, 5,
					7, 5, 6,
					6, 5, 4,
					5, 3, 4,
					4, 3, 2,
					3, 1, 2,
					2, 1, 0,
					1, 7, 0,
					0, 7, 6
				};
			}

			ReticleMesh.Vertices = vertices;
			ReticleMesh.Triangles = triangles;

			ReticleMesh.SetUvs(!Remove);
		}

		/// <summary>
		/// Replaces the preview, or just clears it when data is null. Stairs start from an empty
		/// object, and other items are loaded from data.Path under Resources.
		/// </summary>
		public void SetItem(Items.Data data)
		{
			if (Item != null)
			{
				Destroy(Item.gameObject);
				Item = null;
			}

			if (data != null)
			{
				GameObject obj;

				if (data.ItemType == ItemType.STAIRS)
				{
					obj = new GameObject();
				}
				else
				{
					obj = Instantiate(Resources.Load(data.Path)) as GameObject;
				}

				obj.name = data.Name;

				Item = obj.AddComponent(typeof (DesignPlacement)) as DesignPlacement;
				Item.Initialize(data);

				Container.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Does nothing unless a preview exists and allows placement. Either branch copies the
		/// preview's position, rotation and scale, registers the result with Design, then resets
		/// the preview for the next placement.
		/// </summary>
		public void PlaceItem()
		{
			if (Item != null && Item.AllowPlacement)
			{
				if (Item.Data.ItemType == ItemType.STAIRS)
				{
					GameObject obj = new GameObject(Item.Data.Name);
					obj.transform.position = Item.transform.position;
					obj.transform.rotation = Item.transform.rotation;
					obj.transform.localScale = Item.transform.localScale;

					Staircase stairs = obj.AddComponent(typeof (Staircase)) as Staircase;
					stairs.Initialize();

					int count = Item.Staircase.ActiveCount;

					stairs.ActiveCount = count;

					// Diagonal stairs are used only when the preview's DiagonalState is false and
					// its Mesh is valid. The new staircase stores the inverse of that choice in
					// DiagonalState.
					bool diagonals = false;

					if (Item.Staircase.DiagonalState)
					{
						diagonals = false;
					}
					else
					{
						if (!Item.Staircase.Mesh.IsValid())
						{
							diagonals = false;
						}
						else
						{
							diagonals = true;
						}
					}

					stairs.DiagonalState = !diagonals;
					stairs.LeftState = Item.Staircase.LeftState;
					stairs.RightState = Item.Staircase.RightState;

					for (int i = 0; i < count; i++)
					{
						stairs.Create(Item.Data.Path, Item.Data.Name);

						stairs.Sections[i].Complete();
					}

					Material material;
					// The shared material is taken from the first section, so this expects the
					// preview to have at least one active section.
					material = stairs.Sections[0].GetComponentInChildren<Renderer>().material;

					if (diagonals)
					{
						stairs.SetStairMesh(Item.Staircase.Mesh, material);
					}
					else
					{
						stairs.Mesh.SetMaterial(material);
					}

					stairs.Complete();

					// Layer 30 is the extra layer SetRemoveState adds to the mask.
					obj.layer = 30;

					Items.Design design = obj.AddComponent(typeof (Items.Design)) as Items.Design;

					design.Initialize(Item.Data);

					ItemCollider[] colliders;
					// The true argument includes inactive children, so every ItemCollider points
					// back to the new Design component.
					colliders = design.GetComponentsInChildren<ItemCollider>(true);

					for (int i = 0; i < colliders.Length; i++)
					{
						colliders[i].Parent = design;
					}

					Design.Instance.AddStaircase(design, stairs);
				}
				else
				{
					Items.Design design = Instantiate(Resources.Load(Item.Data.Path, typeof (Items.Design))) as Items.Design;
					design.Initialize(Item.Data);

					design.transform.position = Item.transform.position;
					design.transform.rotation = Item.transform.rotation;
					design.transform.localScale = Item.transform.localScale;

					Design.Instance.AddItem(design);
				}

				Item.Reset();
			}
		}

		private void ScanForItems(Ray ray)
		{
			RaycastHit raycast;

			// A sphere cast of radius 0.25 against layer 28 only, independent of Layers, so small
			// items are easier to hit.
			if (UnityEngine.Physics.SphereCast(ray, 0.25f, out raycast, float.PositiveInfinity, 1 << 28))
			{
				Item item;
				item = raycast.collider.gameObject.GetComponent(typeof (Item)) as Item;

				if (item != null)
				{
					Items.Data data;
					data = DataManager.GetData(item.GetKey());

					if (data != null)
					{
						if (data.Removal == 0)
						{
							item.Select(true);

							if (OnReticleItem != null)
							{
								OnReticleItem();
							}
						}
						else
						{
							item.Select(false);

							if (OnNothing != null)
							{
								OnNothing();
							}
						}
					}
					else
					{
						if (OnNothing != null)
						{
							OnNothing();
						}
					}
				}
				else
				{
					if (OnNothing != null)
					{
						OnNothing();
					}
				}
			}
			else
			{
				if (OnNothing != null)
				{
					OnNothing();
				}
			}
		}

		/// <summary>
		/// Passes whatever Item component the preview object carries to Design for removal.
		/// </summary>
		public void RemoveItem()
		{
			if (Item != null)
			{
				Design.Instance.RemoveItem(Item.gameObject.GetComponent(typeof (Item)) as Item);
			}
		}

		/// <summary>
		/// Flooring snaps to the centre of the 0.5 cell holding the point, via floor(2v)*0.5+0.25:
		/// x 1.1 gives 1.25. It lifts the preview 0.001 to sit just above the floor. The level is
		/// taken 0.05 below the hit.
		/// </summary>
		public void PositionPaint(Vector3 position, int rotation)
		{
			if (PaintMesh != null)
			{
				int level = Design.Instance.GetLevelIndexAt(position.y - 0.05f);

				Vector3 point = position;

				if (PaintMesh.Flooring)
				{
					point.x = Mathf.Floor(2f*position.x)*0.5f + 0.25f;
					point.y = position.y + 0.001f;
					point.z = Mathf.Floor(2f*position.z)*0.5f + 0.25f;

					Block block;
					// The block is sampled just below the preview so its value shapes the flat
					// preview.
					block = Design.Instance.GetBlockAt_WorldPoint(level, new Vector3(point.x, point.y - 0.05f, point.z), true);

					if (block != null)
					{
						PaintMesh.SetFlat(block.Value);
					}

					if (point != TruePosition)
					{
						Moved = true;
					}
					else
					{
						Moved = false;
					}
					TruePosition = point;

					DesignReticle.position = point;
					DesignReticle.eulerAngles = new Vector3(0, rotation, 0);
				}
				else
				{
					// Siding snaps to the cell corner, and height comes from the level's structure
					// height minus 3 rather than the hit.
					point.x = Mathf.Floor(2f*position.x)*0.5f;
					point.y = Design.Instance.GetStructureHeight_World(level) - 3f;
					point.z = Mathf.Floor(2f*position.z)*0.5f;

					// Rotation is a rounded yaw, so only exact multiples of 45 get an offset,
					// moving 0.25 along the wall and about 0.001 off it. Other angles use the bare
					// corner.
					switch (rotation)
					{
						case 0:
							point.x += 0.25f;
							point.z += 0.001f;
							break;
						case 45:
							point.x += 0.251f;
							point.z += 0.251f;
							break;
						case 90:
							point.x += 0.001f;
							point.z += 0.25f;
							break;
						case 135:
							point.x += 0.251f;
							point.z += 0.249f;
							break;
						case 180:
							point.x += 0.25f;
							point.z -= 0.001f;
							break;
						case 225:
							point.x += 0.249f;
							point.z += 0.249f;
							break;
						case 270:
							point.x -= 0.001f;
							point.z += 0.25f;
							break;
						case 315:
							point.x += 0.25f;
							point.z += 0.251f;
							break;
						case 360:
							point.x += 0.25f;
							point.z += 0.001f;
							break;
					}

					if (point != TruePosition)
					{
						Moved = true;
					}
					else
					{
						Moved = false;
					}

					TruePosition = point;

					PaintMesh.Rotate(rotation);

					DesignReticle.position = point;
					DesignReticle.eulerAngles = new Vector3(0, rotation, 0);
				}
			}
		}

		/// <summary>
		/// Flooring sets section 8 of the block just below the hit. Siding picks the section from
		/// the rotation: 0 and 360 give 1, 45 gives 2, 90 gives 3, 135 gives 4, 180 gives 5, 225
		/// gives 6, 270 gives 7, and 315 gives 0. Axis-aligned walls step 0.25 into the block
		/// behind them. Only a successful set rebuilds the level mesh and cost.
		/// </summary>
		public void PaintSection(Vector3 position, int rotation)
		{
			if (PaintMesh == null)
			{
				return;
			}

			Vector3 placement = position;
			// The level comes from the unadjusted hit height, before the sampling offsets below.
			int levelIndex = Design.Instance.GetLevelIndexAt(placement.y);

			int material = -1;
			Block block = null;

			bool set = false;

			if (PaintMesh.Flooring)
			{
				placement.y = placement.y - 0.01f;

				material = Design.Instance.Materials.SelectedFlooring.Key;
				block = Design.Instance.GetBlockAt_WorldPoint(levelIndex, placement, true);

				if (block != null)
				{
					block.SetSectionMaterial(8, material);
					set = true;
				}
			}
			else
			{
				material = Design.Instance.Materials.SelectedSiding.Key;

				switch (rotation)
				{
					case 0:
						placement.z -= 0.25f;
						block = Design.Instance.GetBlockAt_WorldPoint(levelIndex, placement, true);

						if (block != null)
						{
							block.SetSectionMaterial(1, material);
							set = true;
						}
						break;
					case 45:
						block = Design.Instance.GetBlockAt_WorldPoint(levelIndex, placement, true);

						if (block != null)
						{
							block.SetSectionMaterial(2, material);
							set = true;
						}
						break;
					case 90:
						placement.x -= 0.25f;
						block = Design.Instance.GetBlockAt_WorldPoint(levelIndex, placement, true);

						if (block != null)
						{
							block.SetSectionMaterial(3, material);
							set = true;
						}
						break;
					case 135:
						block = Design.Instance.GetBlockAt_WorldPoint(levelIndex, placement, true);

						if (block != null)
						{
							block.SetSectionMaterial(4, material);
							set = true;
						}
						break;
					case 180:
						placement.z += 0.25f;
						block = Design.Instance.GetBlockAt_WorldPoint(levelIndex, placement, true);

						if (block != null)
						{
							block.SetSectionMaterial(5, material);
							set = true;
						}
						break;
					case 225:
						placement.y = placement.y - 0.05f;
						block = Design.Instance.GetBlockAt_WorldPoint(levelIndex, placement, true);

						if (block != null)
						{
							block.SetSectionMaterial(6, material);
							set = true;
						}
						break;
					case 270:
						placement.x += 0.25f;
						block = Design.Instance.GetBlockAt_WorldPoint(levelIndex, placement, true);

						if (block != null)
						{
							block.SetSectionMaterial(7, material);
							set = true;
						}
						break;
					case 315:
						block = Design.Instance.GetBlockAt_WorldPoint(levelIndex, placement, true);

						if (block != null)
						{
							block.SetSectionMaterial(0, material);
							set = true;
						}
						break;
					case 360:
						placement.z -= 0.25f;
						block = Design.Instance.GetBlockAt_WorldPoint(levelIndex, placement, true);

						if (block != null)
						{
							block.SetSectionMaterial(1, material);
							set = true;
						}
						break;
				}
			}

			if (set)
			{
				Design.Instance.Blueprint.Levels[levelIndex].UpdateMesh();
				Design.Instance.UpdateDesignCost();
			}
		}
	}
}
