/*
 * Manages the player's hand-held tool. It tracks the selected equipment type, loads the matching
 * prefab from Resources and parents it to a hand attachment node, then scales it in or out with
 * iTween. Equip(type) only records the new type and starts an Animator crossfade; the model is
 * swapped later, when Equip() or SetTool() destroys the old instance and loads the new one.
 * EquipNext and EquipPrevious walk a fixed ring of types through Equip(type). The byte-driven
 * control methods act on the current Tool, and the jackhammer path breaks the road or sidewalk
 * piece under the player into a fractured prefab.
 */
namespace Brivenex.Player
{
	using System;
	using System.Collections;
	using Brivenex.City;
	using Brivenex.City.Infrastructure.Road;
	using Brivenex.City.Infrastructure.Sidewalk;
	using Brivenex.Equipment;
	using Brivenex.UserInterface;
	using UnityEngine;
	using Object = UnityEngine.Object;

	public class Equipment : MonoBehaviour
	{
		/// <summary>
		/// Found or created lazily by SetAttachmentNode and cached, so the child search runs only
		/// until a node is found.
		/// </summary>
		[DoNotSerialize]
		public Transform AttachmentNode;
		/// <summary>
		/// Filled by SetCarryNode the same way; CarryItem and RemoveCarryItem read it directly.
		/// </summary>
		[DoNotSerialize]
		public Transform CarryNode;
		/// <summary>
		/// The selected type. Equip(type) writes it before any model is loaded, so it can run ahead
		/// of Tool while an equip animation plays.
		/// </summary>
		[SerializeField]
		public EquipmentType EquipmentType;
		/// <summary>
		/// The live instance of the current tool prefab. SetTool, and LoadTool through it, replace
		/// it; a failed load leaves it null.
		/// </summary>
		[SerializeField]
		public Brivenex.Equipment.Equipment Tool;

		/// <summary>
		/// Gate for Equip(type). Once it is true, every later Equip(type) call returns at once, and
		/// nothing in this class sets it back to false.
		/// </summary>
		public bool Animating;
		/// <summary>
		/// Forwarded to the UI by SetMenuSubstate. It stays -1 unless a caller passes an index to
		/// Equip(type); EquipNext and EquipPrevious reset it to -1.
		/// </summary>
		public int InitialIndex = -1;

		/// <summary>
		/// Loads the model for the already recorded EquipmentType, then asks Player to show it. It
		/// does not check Animating or compare types, so calling it twice reloads the same prefab.
		/// </summary>
		public void Equip()
		{
			this.SetTool(this.EquipmentType);
			Player.Instance.EquipmentDisplay();
		}

		public void Equip(EquipmentType equipmentType, int initialIndex = -1)
		{
			// Requesting the type already held is ignored, which also stops repeated input from
			// restarting the crossfade.
			if (this.Animating || this.EquipmentType == equipmentType)
				return;

			// These are set even when the IsPlaying check below skips the crossfade; in that case
			// EquipmentType is left unchanged while Animating still becomes true.
			this.InitialIndex = initialIndex;
			this.Animating = true;

			// One of three animator start states is chosen by the transition: to EMPTY, from
			// EMPTY, or from one tool to another. Each crossfades in 0.1 s on layer 0.
			if (equipmentType == EquipmentType.EMPTY)
			{
				if (!Player.Instance.Animator.IsPlaying("Buildanaut.Equip.UnequipToEmpty.Start", 0))
				{
					// EquipmentType changes only together with the crossfade, so the model loaded
					// later matches the animation that was started.
					this.EquipmentType = EquipmentType.EMPTY;
					Player.Instance.Animator.CrossFade("Buildanaut.Equip.UnequipToEmpty.Start", 0.1f, 0);
				}
			}
			else if (this.EquipmentType == EquipmentType.EMPTY)
			{
				if (!Player.Instance.Animator.IsPlaying("Buildanaut.Equip.EmptyToEquip.Start", 0))
				{
					this.EquipmentType = equipmentType;
					Player.Instance.Animator.CrossFade("Buildanaut.Equip.EmptyToEquip.Start", 0.1f, 0);
				}
			}
			else
			{
				if (!Player.Instance.Animator.IsPlaying("Buildanaut.Equip.UnequipToEquip.Start", 0))
				{
					this.EquipmentType = equipmentType;
					Player.Instance.Animator.CrossFade("Buildanaut.Equip.UnequipToEquip.Start", 0.1f, 0);
				}
			}
		}

		public void EquipNext()
		{
			if (Player.Instance.AllowControl)
				Debug.Log("<color=green>EquipNext</color>");
			else
				Debug.Log("<color=red>EquipNext</color>");

			// The log line runs first, so a blocked request is still logged in red.
			if (!Player.Instance.AllowControl)
				return;

			this.InitialIndex = -1;

			// The forward ring is EMPTY, LASER, PICKAXE, DECORATE, HAMMER, TRAILER, SHOVEL, AXE,
			// then back to EMPTY. RADIO joins it at AXE, and JACKHAMMER has no case, so from
			// JACKHAMMER this call does nothing.
			switch (this.EquipmentType)
			{
				case EquipmentType.EMPTY:
					this.Equip(EquipmentType.LASER);
					break;
				case EquipmentType.LASER:
					this.Equip(EquipmentType.PICKAXE);
					break;
				case EquipmentType.PICKAXE:
					this.Equip(EquipmentType.DECORATE);
					break;
				case EquipmentType.DECORATE:
					this.Equip(EquipmentType.HAMMER);
					break;
				case EquipmentType.HAMMER:
					this.Equip(EquipmentType.TRAILER);
					break;
				case EquipmentType.TRAILER:
					this.Equip(EquipmentType.SHOVEL);
					break;
				case EquipmentType.SHOVEL:
					Debug.Log("<color=white><b>TODO>/b></color> Change when Vehicles added");
					this.Equip(EquipmentType.AXE);
					break;
				case EquipmentType.RADIO:
					this.Equip(EquipmentType.AXE);
					break;
				case EquipmentType.AXE:
					this.Equip(EquipmentType.EMPTY);
					break;
			}
		}

		public void EquipPrevious()
		{
			if (Player.Instance.AllowControl)
				Debug.Log("<color=green>EquipPrevious</color>");
			else
				Debug.Log("<color=red>EquipPrevious</color>");

			if (!Player.Instance.AllowControl)
				return;

			this.InitialIndex = -1;

			// This is the reverse of the EquipNext ring. AXE steps back to SHOVEL, and RADIO also
			// steps back to SHOVEL.
			switch (this.EquipmentType)
			{
				case EquipmentType.EMPTY:
					this.Equip(EquipmentType.AXE);
					break;
				case EquipmentType.LASER:
					this.Equip(EquipmentType.EMPTY);
					break;
				case EquipmentType.PICKAXE:
					this.Equip(EquipmentType.LASER);
					break;
				case EquipmentType.DECORATE:
					this.Equip(EquipmentType.PICKAXE);
					break;
				case EquipmentType.HAMMER:
					this.Equip(EquipmentType.DECORATE);
					break;
				case EquipmentType.TRAILER:
					this.Equip(EquipmentType.HAMMER);
					break;
				case EquipmentType.SHOVEL:
					this.Equip(EquipmentType.TRAILER);
					break;
				case EquipmentType.RADIO:
					this.Equip(EquipmentType.SHOVEL);
					break;
				case EquipmentType.AXE:
					Debug.Log("<color=white><b>TODO>/b></color> Change when Vehicles added");
					this.Equip(EquipmentType.SHOVEL);
					break;
			}
		}

		public void Display()
		{
			if (this.Tool != null)
				this.StartCoroutine(this.AnimateDisplay());
		}

		/// <summary>
		/// Shows the tool at zero scale, waits 0.1 s, then grows it to full size over 0.5 s with an
		/// easeOutBack overshoot.
		/// </summary>
		IEnumerator AnimateDisplay()
		{
			if (this.Tool != null)
			{
				// The object must be activated before scaling, because Hide leaves it shrunk to
				// zero but not deactivated.
				Tool.gameObject.SetActive(true);
				Tool.transform.localScale = Vector3.zero;

				yield return new WaitForSeconds(0.1f);

				Hashtable hash = new Hashtable();
				hash.Add("scale", Vector3.one);
				hash.Add("time", 0.5f);
				hash.Add("easetype", iTween.EaseType.easeOutBack);
				iTween.ScaleTo(Tool.gameObject, hash);
			}
		}

		/// <summary>
		/// Unlike Hide, this destroys the object after it shrinks. The coroutine checks Tool for
		/// null itself, so no guard is needed here.
		/// </summary>
		public void Unequip()
		{
			this.StartCoroutine(this.AnimateHide(true));
		}

		public void Hide()
		{
			if (this.Tool != null)
				this.StartCoroutine(this.AnimateHide(false));
		}

		/// <summary>
		/// The GameObject is captured before the first yield, so a later change to Tool, for
		/// example by SetTool, does not redirect the animation or the destroy to the new tool.
		/// </summary>
		IEnumerator AnimateHide(bool destroy)
		{
			if (this.Tool != null)
			{
				GameObject temp = Tool.gameObject;
				yield return null;

				Hashtable hash = new Hashtable();
				hash.Add("scale", Vector3.zero);
				hash.Add("time", 0.45f);
				hash.Add("easetype", iTween.EaseType.easeOutBack);
				iTween.ScaleTo(temp, hash);

				// The wait (0.5 s) is longer than the 0.45 s tween, so the shrink finishes before
				// the optional destroy.
				yield return new WaitForSeconds(0.5f);

				// Unity's overloaded null check is also true for an object destroyed elsewhere
				// during the wait, so Destroy is not called on it twice.
				if (destroy)
					if (temp != null)
						Object.Destroy(temp);
			}
		}

		public void SetTool()
		{
			this.SetTool(this.EquipmentType);
		}

		/// <summary>
		/// Destroys the current tool, then loads the prefab for the given type. The numeric prefix
		/// in each resource path follows the order of the switch cases.
		/// </summary>
		void SetTool(EquipmentType equipmentType)
		{
			// Object.Destroy takes effect at the end of the frame, so the old and new tools
			// briefly coexist in the same frame.
			if (this.Tool != null)
				Object.Destroy(this.Tool.gameObject);

			switch (equipmentType)
			{
				case EquipmentType.EMPTY:
					this.Tool = this.LoadTool("Tools/0_Tool_Empty");
					break;
				case EquipmentType.LASER:
					this.Tool = this.LoadTool("Tools/1_Tool_Laser");
					break;
				case EquipmentType.PICKAXE:
					this.Tool = this.LoadTool("Tools/2_Tool_Pickaxe");
					break;
				case EquipmentType.DECORATE:
					this.Tool = this.LoadTool("Tools/3_Tool_Decorate");
					break;
				case EquipmentType.HAMMER:
					this.Tool = this.LoadTool("Tools/4_Tool_Hammer");
					break;
				case EquipmentType.TRAILER:
					this.Tool = this.LoadTool("Tools/5_Tool_Trailer");
					break;
				case EquipmentType.SHOVEL:
					this.Tool = this.LoadTool("Tools/6_Tool_Shovel");
					break;
				case EquipmentType.RADIO:
					this.Tool = this.LoadTool("Tools/7_Tool_Radio");
					break;
				case EquipmentType.AXE:
					this.Tool = this.LoadTool("Tools/8_Tool_Axe");
					break;
				case EquipmentType.JACKHAMMER:
					this.Tool = this.LoadTool("Tools/9_Tool_Jackhammer");
					break;
				// Any type without a case falls back to EMPTY through one recursive call; EMPTY
				// has its own case, so the recursion stops there.
				default:
					this.SetTool(EquipmentType.EMPTY);
					break;
			}
		}

		/// <summary>
		/// Instantiates the prefab at path and snaps it to the attachment node with zero local
		/// position, identity rotation and unit scale. It returns the Equipment component, or null
		/// if no attachment node can be found or created.
		/// </summary>
		Brivenex.Equipment.Equipment LoadTool(string path)
		{
			GameObject temp = (GameObject)Object.Instantiate(Resources.Load(path, typeof(GameObject)) as GameObject);

			if (temp != null)
			{
				// The attachment node is resolved here, on first use, rather than at startup.
				this.SetAttachmentNode();

				if (this.AttachmentNode == null)
					return null;

				temp.transform.parent = this.AttachmentNode;
				temp.transform.localPosition = Vector3.zero;
				temp.transform.localRotation = Quaternion.identity;
				temp.transform.localScale = Vector3.one;
			}
			else
			{
				Debug.Log("<color=red>ERROR </color>: LoadTool( " + path + " -> returned a null tool");
			}

			return (Brivenex.Equipment.Equipment)temp.GetComponent(typeof(Brivenex.Equipment.Equipment));
		}

		/// <summary>
		/// Looks through every child transform, including inactive ones, for an exact name match.
		/// An existing Tool_Attachment_Node wins at once. Otherwise a new node is created under the
		/// hand bone; the hand variable is overwritten on each match, so the last hand bone in
		/// traversal order is used.
		/// </summary>
		void SetAttachmentNode()
		{
			if (this.AttachmentNode != null)
				return;

			Transform[] childTransforms = base.gameObject.GetComponentsInChildren<Transform>(true);

			Transform handTransform = null;

			foreach (Transform child in childTransforms)
			{
				if (child.name == "Tool_Attachment_Node")
				{
					this.AttachmentNode = child;
					return;
				}
				else if (child.name == "Bip01 R Hand")
				{
					handTransform = child;
				}
			}

			if (handTransform != null)
			{
				GameObject attachmentNode = new GameObject("Tool_Attachment_Node");

				this.AttachmentNode = attachmentNode.transform;
				this.AttachmentNode.parent = handTransform;

				// Fixed local pose of the created node relative to the hand bone; it is used only
				// when no node already exists in the hierarchy.
				this.AttachmentNode.localPosition = new Vector3(-0.1114806f, 0.06352558f, -0.003445816f);
				this.AttachmentNode.localEulerAngles = new Vector3(-0.00001525879f, -90.00003f, 90f);
				this.AttachmentNode.localScale = Vector3.one;
			}

			if (this.AttachmentNode == null)
				Debug.Log("<color=red>ERROR</color>: No Tool_Attachment_Node found on Buildanaut");

			return;
		}

		/// <summary>
		/// Same search-or-create pattern as SetAttachmentNode. An existing CarryNode is reused;
		/// otherwise one is created under the pelvis bone, 0.75 units up its local Y axis.
		/// </summary>
		void SetCarryNode()
		{
			if (this.CarryNode != null)
				return;

			Transform[] childTransforms = base.gameObject.GetComponentsInChildren<Transform>(true);

			Transform pelvisTransform = null;

			foreach (Transform child in childTransforms)
			{
				if (child.name == "CarryNode")
				{
					this.CarryNode = child;
					return;
				}
				else if (child.name == "Bip01 Pelvis")
				{
					pelvisTransform = child;
				}
			}

			if (pelvisTransform != null)
			{
				GameObject carryNode = new GameObject("CarryNode");

				this.CarryNode = carryNode.transform;
				this.CarryNode.parent = pelvisTransform;

				this.CarryNode.localPosition = new Vector3(0f, 0.75f, 0f);
				this.CarryNode.localEulerAngles = new Vector3(-90f, -90f, 0f);
				this.CarryNode.localScale = Vector3.one;
			}

			if (this.CarryNode == null)
				Debug.Log("<color=red>ERROR</color>: No CarryNode found on Buildanaut");

			return;
		}

		#region State
		/// <summary>
		/// State codes: 0 activates the tool, 1 detaches it to the scene root with its world pose
		/// kept, 2 reattaches it to the hand with zeroed local position and rotation, and 3
		/// deactivates it. Any other value and a null Tool are ignored.
		/// </summary>
		public void LaserControl(byte state)
		{
			if (this.Tool != null)
			{
				switch (state)
				{
					case 0:
						this.Tool.GetComponent<Brivenex.Equipment.Equipment>().Activate();
						break;
					case 1:
						// After this, the tool no longer follows the hand until state 2 reattaches
						// it.
						this.Tool.transform.parent = null;
						break;
					case 2:
						// Local scale is not reset here, unlike in LoadTool.
						this.Tool.transform.parent = this.AttachmentNode;
						this.Tool.transform.localPosition = Vector3.zero;
						this.Tool.transform.localRotation = Quaternion.identity;
						break;
					case 3:
						this.Tool.GetComponent<Brivenex.Equipment.Equipment>().Deactivate();
						break;
				}
			}
		}

		/// <summary>
		/// The jackhammer runs as a temporary model swap. State 0 loads the jackhammer model
		/// without changing EquipmentType, so state 3 can restore the model for the stored type.
		/// State 1 activates the tool, 2 breaks the infrastructure below, and 3 deactivates the
		/// tool and reloads the normal one.
		/// </summary>
		public void JackhammerControl(byte state)
		{
			if (this.Tool != null)
			{
				switch (state)
				{
					case 0:
						this.SetTool(EquipmentType.JACKHAMMER);
						break;
					case 1:
						RaycastHit hit;
						// The ray starts 1 unit above the tool and reaches 2 units down, so it
						// covers hits from 1 unit above to 1 unit below the tool. The mask holds
						// exactly the four layers that DestroyInfrastructure handles.
						if (Physics.Raycast(Tool.transform.position + Vector3.up, Vector3.down, out hit, 2f, (1 << 17) | (1 << 18) | (1 << 19) | (1 << 20)))
						{
							this.Tool.Activate(hit.point);
						}
						else
						{
							// With no infrastructure below, the effect is placed at the player's
							// position.
							this.Tool.Activate(this.transform.position);
						}
						break;
					case 2:
						this.DestroyInfrastructure();
						break;
					case 3:
						this.Tool.Deactivate();
						this.SetTool(EquipmentType);
						break;
				}
			}
		}
		#endregion // State

		/// <summary>
		/// Casts 3 units down from 1 unit above the player on layers 17 to 20. For the piece that
		/// is hit, it spawns a fractured prefab posed like that piece, explodes it from just below
		/// the hit point, and removes the real piece from its manager. A collider has only one
		/// layer, so at most one of the four branches runs.
		/// </summary>
		public void DestroyInfrastructure()
		{
			UnityEngine.Debug.Log("<color=red><b>DestroyInfrastructure</b></color>");

			RaycastHit hit;
			if (Physics.Raycast(this.transform.position + Vector3.up, Vector3.down, out hit, 3f, (1 << 17) | (1 << 18) | (1 << 19) | (1 << 20)))
			{
				UnityEngine.Debug.Log("<color=orange>rayHit</color>: " + hit.collider.gameObject.layer + ", " + hit.point);

				UnityEngine.GameObject fracturedRoadObject = null;
				FracturedObject fracturedObject = null;

				// Road (Dynamic) .. layer 17
				if (hit.collider.gameObject.layer == 17)
				{
					Brivenex.City.Infrastructure.Road.Piece p = Road.Instance.get_Piece(hit.point);

					if (p != null)
					{
						UnityEngine.Debug.Log("<color=magenta>piece != null</color>");

						// Slope value 4 takes the straight prefab at the piece centre, turned 90
						// degrees when UnitRotation is 1. Values 0 to 3 take the sloped prefab
						// rotated 90 degrees per step, so slope 2 gives 180. Any other value
						// spawns nothing, but the piece is still removed below.
						if (p.GetSlope() == 4)
						{
							if (p.UnitRotation == 1)
								fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedStraightRoadPiece", typeof(GameObject)) as GameObject), p.Center, Quaternion.Euler(new Vector3(0, 90, 0)));
							else
								fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedStraightRoadPiece", typeof(GameObject)) as GameObject), p.Center, Quaternion.identity);
						}
						else
						{
							Vector3 height = p.Center;
							// Sloped road prefabs sit at the piece's average height minus 0.1, not
							// at the centre height.
							height.y = p.AverageHeight - 0.1f;

							switch (p.GetSlope())
							{
								case 0:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedSlopedRoadStraightPiece", typeof(GameObject)) as GameObject), height, Quaternion.identity);
									break;
								case 1:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedSlopedRoadStraightPiece", typeof(GameObject)) as GameObject), height, Quaternion.Euler(Vector3.up * 90));
									break;
								case 2:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedSlopedRoadStraightPiece", typeof(GameObject)) as GameObject), height, Quaternion.Euler(Vector3.up * 180));
									break;
								case 3:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedSlopedRoadStraightPiece", typeof(GameObject)) as GameObject), height, Quaternion.Euler(Vector3.up * 270));
									break;
							}
						}

						if (fracturedRoadObject != null)
						{
							fracturedObject = (FracturedObject)fracturedRoadObject.GetComponent(typeof(FracturedObject));
							if (fracturedObject != null)
							{
								// The explosion origin is lowered 0.3 below the hit point. Destroy
								// is deferred to the end of the frame, so Explode runs on the live
								// object first.
								fracturedObject.Explode(new Vector3(hit.point.x, hit.point.y - 0.3f, hit.point.z), 30, 15, false, false, true, true);
								UnityEngine.Object.Destroy(fracturedObject.gameObject);
							}
							else
								UnityEngine.Object.Destroy(fracturedRoadObject);
						}

						// The road piece is removed even when no fractured prefab could be
						// spawned.
						Road.Instance.Remove(p);
					}
				}

				// Roadway Intersection (Static) .. layer 18
				if (hit.collider.gameObject.layer == 18)
				{
					Brivenex.City.Infrastructure.Road.Piece p = Road.Instance.get_Piece(hit.point);

					// For intersection pieces, the fractured shape and its rotation come from the
					// road's fracture state at the hit point, not from the piece's slope. A state
					// without a case leaves nothing spawned.
					FractureState state = Road.Instance.get_FractureState(hit.point);
					switch (state)
					{
						case FractureState.TURN_0:
							fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedRoadTurnPiece", typeof(GameObject)) as GameObject), p.Center, Quaternion.Euler(Vector3.up * 180));
							break;
						case FractureState.TURN_90:
							fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedRoadTurnPiece", typeof(GameObject)) as GameObject), p.Center, Quaternion.Euler(Vector3.up * 270));
							break;
						case FractureState.TURN_180:
							fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedRoadTurnPiece", typeof(GameObject)) as GameObject), p.Center, Quaternion.identity);
							break;
						case FractureState.TURN_270:
							fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedRoadTurnPiece", typeof(GameObject)) as GameObject), p.Center, Quaternion.Euler(Vector3.up * 90));
							break;
						case FractureState.THREEWAY_90:
							fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedThreewayIntersection", typeof(GameObject)) as GameObject), p.Center, Quaternion.Euler(Vector3.up * 90));
							break;
						case FractureState.THREEWAY_180:
							fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedThreewayIntersection", typeof(GameObject)) as GameObject), p.Center, Quaternion.Euler(Vector3.up * 180));
							break;
						case FractureState.THREEWAY_270:
							fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedThreewayIntersection", typeof(GameObject)) as GameObject), p.Center, Quaternion.Euler(Vector3.up * 270));
							break;
						case FractureState.THREEWAY_0:
							fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedThreewayIntersection", typeof(GameObject)) as GameObject), p.Center, Quaternion.identity);
							break;
						case FractureState.FOURWAY:
							fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Roads/Fractured/FracturedFourwayIntersection", typeof(GameObject)) as GameObject), p.Center, Quaternion.identity);
							break;
					}

					// Here the piece is removed before the explosion, the reverse of the dynamic
					// road branch. If no piece is found, the spawned prefab is discarded without
					// exploding.
					if (p != null)
					{
						UnityEngine.Debug.Log("<color=magenta>piece != null</color>");

						Road.Instance.Remove(p);

						if (fracturedRoadObject != null)
						{
							fracturedObject = (FracturedObject)fracturedRoadObject.GetComponent(typeof(FracturedObject));
							if (fracturedObject != null)
							{
								// Same origin offset as the dynamic road branch, but the second
								// numeric argument is 25 instead of 15.
								fracturedObject.Explode(new Vector3(hit.point.x, hit.point.y - 0.3f, hit.point.z), 30, 25, false, false, true, true);
								UnityEngine.Object.Destroy(fracturedObject.gameObject);
							}
							else
								UnityEngine.Object.Destroy(fracturedRoadObject);
						}
					}
					else
					{
						if (fracturedRoadObject != null)
							UnityEngine.Object.Destroy(fracturedRoadObject);
					}
				}

				// Sidewalk (Dynamic) .. layer 19
				if (hit.collider.gameObject.layer == 19)
				{
					Brivenex.City.Infrastructure.Sidewalk.Piece p = Brivenex.City.Infrastructure.Sidewalk.Sidewalk.Instance.get_Piece(hit.point);

					if (p != null)
					{
						UnityEngine.Debug.Log("<color=magenta>piece != null</color>");

						// Sidewalks use the same slope rule as roads, except the slope-4 prefab is
						// never rotated and sloped prefabs sit 0.2 below the average height.
						if (p.GetSlope() == 4)
						{
							fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Sidewalks/Fractured/FracturedSidewalkPiece", typeof(GameObject)) as GameObject), p.Center, Quaternion.identity);
						}
						else
						{
							Vector3 height = p.Center;
							height.y = p.AverageHeight - 0.2f;

							switch (p.GetSlope())
							{
								case 0:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Sidewalks/Fractured/FracturedSlopedSidewalkPiece", typeof(GameObject)) as GameObject), height, Quaternion.identity);
									break;
								case 1:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Sidewalks/Fractured/FracturedSlopedSidewalkPiece", typeof(GameObject)) as GameObject), height, Quaternion.Euler(Vector3.up * 90));
									break;
								case 2:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Sidewalks/Fractured/FracturedSlopedSidewalkPiece", typeof(GameObject)) as GameObject), height, Quaternion.Euler(Vector3.up * 180));
									break;
								case 3:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Sidewalks/Fractured/FracturedSlopedSidewalkPiece", typeof(GameObject)) as GameObject), height, Quaternion.Euler(Vector3.up * 270));
									break;
							}
						}

						// Order matters: any crosswalk at the piece centre is removed through the
						// road manager, then the sidewalk piece is removed, and only then is the
						// city rescan started, after both removals.
						Road.Instance.RemoveCrosswalk_Sidewalk(p.Center);
						Sidewalk.Instance.Remove(p);
						CityControl.Instance.BeginScan();

						if (fracturedRoadObject != null)
						{
							fracturedObject = (FracturedObject)fracturedRoadObject.GetComponent(typeof(FracturedObject));
							if (fracturedObject != null)
							{
								// The sidewalk explosion starts 0.5 below the hit point with
								// smaller numeric arguments (10, 3) than the road branches.
								fracturedObject.Explode(new Vector3(hit.point.x, hit.point.y - 0.5f, hit.point.z), 10, 3, false, false, true, true);
								UnityEngine.Object.Destroy(fracturedObject.gameObject);
							}
							else
								UnityEngine.Object.Destroy(fracturedRoadObject);
						}
					}
				}

				// Sidewalk Intersection (Static) .. layer 20
				if (hit.collider.gameObject.layer == 20)
				{
					// This repeats the layer 19 branch, using the same sidewalk manager lookup and
					// the same prefabs and offsets for static sidewalk intersections.
					Brivenex.City.Infrastructure.Sidewalk.Piece p = Brivenex.City.Infrastructure.Sidewalk.Sidewalk.Instance.get_Piece(hit.point);

					if (p != null)
					{
						UnityEngine.Debug.Log("<color=magenta>piece != null</color>");

						if (p.GetSlope() == 4)
						{
							fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Sidewalks/Fractured/FracturedSidewalkPiece", typeof(GameObject)) as GameObject), p.Center, Quaternion.identity);
						}
						else
						{
							Vector3 height = p.Center;
							height.y = p.AverageHeight - 0.2f;

							switch (p.GetSlope())
							{
								case 0:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Sidewalks/Fractured/FracturedSlopedSidewalkPiece", typeof(GameObject)) as GameObject), height, Quaternion.identity);
									break;
								case 1:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Sidewalks/Fractured/FracturedSlopedSidewalkPiece", typeof(GameObject)) as GameObject), height, Quaternion.Euler(Vector3.up * 90));
									break;
								case 2:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Sidewalks/Fractured/FracturedSlopedSidewalkPiece", typeof(GameObject)) as GameObject), height, Quaternion.Euler(Vector3.up * 180));
									break;
								case 3:
									fracturedRoadObject = (GameObject)UnityEngine.Object.Instantiate((Resources.Load("Infrastructure/Sidewalks/Fractured/FracturedSlopedSidewalkPiece", typeof(GameObject)) as GameObject), height, Quaternion.Euler(Vector3.up * 270));
									break;
							}
						}

						Road.Instance.RemoveCrosswalk_Sidewalk(p.Center);
						Sidewalk.Instance.Remove(p);
						CityControl.Instance.BeginScan();

						if (fracturedRoadObject != null)
						{
							fracturedObject = (FracturedObject)fracturedRoadObject.GetComponent(typeof(FracturedObject));
							if (fracturedObject != null)
							{
								fracturedObject.Explode(new Vector3(hit.point.x, hit.point.y - 0.5f, hit.point.z), 10, 3, false, false, true, true);
								UnityEngine.Object.Destroy(fracturedObject.gameObject);
							}
							else
								UnityEngine.Object.Destroy(fracturedRoadObject);
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the carried item. The previous one is cleared first, even when t_object is
		/// null, so passing null just empties the carry node.
		/// </summary>
		public void CarryItem(GameObject t_object)
		{
			this.RemoveCarryItem();

			if (t_object == null)
				return;

			// Assigning parent keeps the world pose; the position and rotation are then zeroed to
			// snap the item onto the node.
			t_object.transform.parent = this.CarryNode;
			t_object.transform.localPosition = Vector3.zero;
			t_object.transform.localRotation = Quaternion.identity;

			// The renderer is taken from the object itself, or else from its first child that has
			// one; without any renderer a fixed 0.1 scale is used.
			Renderer rend = (Renderer)t_object.GetComponent(typeof(Renderer));
			if (rend == null)
				rend = (Renderer)t_object.GetComponentInChildren(typeof(Renderer));
			if (rend != null)
			{
				// The largest half-extent of the world-space bounds sets the size. With extents
				// (2, 1, 0.5), size is 2 and scaleAmt is 0.5 / 2 = 0.25. The bounds are read
				// before the new scale is applied.
				float size = rend.bounds.extents.x;
				if (size < rend.bounds.extents.y)
					size = rend.bounds.extents.y;
				if (size < rend.bounds.extents.z)
					size = rend.bounds.extents.z;
				float scaleAmt = 0.5f / size;
				t_object.transform.localScale = new Vector3(scaleAmt, scaleAmt, scaleAmt);
			}
			else
				t_object.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		}

		/// <summary>
		/// Only the child at index 0 is destroyed. Destroy is deferred, so during the same frame
		/// that child still counts in childCount.
		/// </summary>
		public void RemoveCarryItem()
		{
			if (this.CarryNode.childCount > 0)
			{
				Object.Destroy(this.CarryNode.GetChild(0).gameObject);
			}
		}

		#region User Inteface
		/// <summary>
		/// Sends the UI the menu substate that matches the current type, along with InitialIndex.
		/// JACKHAMMER, and any type without a case, leaves the menu unchanged.
		/// </summary>
		public void SetMenuSubstate()
		{
			switch (this.EquipmentType)
			{
				case EquipmentType.EMPTY:
					UserInterface.Instance.SetMenuSubstate(Substate.EMPTY, InitialIndex);
					break;
				case EquipmentType.LASER:
					UserInterface.Instance.SetMenuSubstate(Substate.TOOL_LASER, InitialIndex);
					break;
				case EquipmentType.PICKAXE:
					UserInterface.Instance.SetMenuSubstate(Substate.TOOL_PICKAXE, InitialIndex);
					break;
				case EquipmentType.DECORATE:
					UserInterface.Instance.SetMenuSubstate(Substate.TOOL_DECORATE, InitialIndex);
					break;
				case EquipmentType.HAMMER:
					UserInterface.Instance.SetMenuSubstate(Substate.TOOL_HAMMER, InitialIndex);
					break;
				case EquipmentType.TRAILER:
					UserInterface.Instance.SetMenuSubstate(Substate.TOOL_TRAILER, InitialIndex);
					break;
				case EquipmentType.SHOVEL:
					UserInterface.Instance.SetMenuSubstate(Substate.TOOL_SHOVEL, InitialIndex);
					break;
				case EquipmentType.RADIO:
					UserInterface.Instance.SetMenuSubstate(Substate.TOOL_RADIO, InitialIndex);
					break;
				case EquipmentType.AXE:
					UserInterface.Instance.SetMenuSubstate(Substate.TOOL_AXE, InitialIndex);
					break;
				case EquipmentType.JACKHAMMER:
					break;
			}
		}
		#endregion // User Inteface
	}
}
