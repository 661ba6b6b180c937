/*
 * Drives one construction worker in a Unity scene: it spawns a body with a jetpack and a hand
 * tool, flies a short curved path to the current build position of its Data.Section, runs a timed
 * work animation, then asks the construction system for the next step. Update runs a state machine
 * over ActionState: SetSection sets BEGIN_ACTION, BeginAction teleports closer or plans a path and
 * enters MOVE_TO, MoveTo follows the spline until OnPathComplete starts the timed action in
 * DO_ACTION, and DoAction waits that out before CompleteAction calls Construction.SetNextAction.
 * Initialize must run before motion updates so the animator hashes exist.
 */
using System.Collections.Generic;

using UnityEngine;
using DarkTonic.MasterAudio;

using Brivenex.Customization;

using Brivenex.Equipment;

using Brivenex;
using Brivenex.Audio;
using Brivenex.City;
using Brivenex.City.Construction;
using Brivenex.Effects;
using Brivenex.BuildTeam;
using Brivenex.City.Infrastructure.Road;
using Brivenex.City.Infrastructure.Sidewalk;

using RoadPiece = Brivenex.City.Infrastructure.Road.Piece;
using SidewalkPiece = Brivenex.City.Infrastructure.Sidewalk.Piece;

namespace Brivenex.BuildTeam {
	
	/// <summary>
	/// Fields marked SerializeField carry the job and movement state through save and load, while
	/// the DoNotSerialize references to the body, animator, node and tool are rebuilt by Spawn
	/// after loading.
	/// </summary>
	public class Buildanaut : MonoBehaviour {
	
		//Properties
		[SerializeField]
		public int 						Key;
		/// <summary>
		/// Key and Type are what OnDeserialized and SetSection pass to BuildTeam.GetData to look
		/// Data up again when it is missing.
		/// </summary>
		[SerializeField]													
		public Data 					Data;
		[SerializeField]
		public BuilderType 				Type;
	
		[SerializeField]
		public float 					Speed_Movement;
		[SerializeField]
		public float 					Speed_Action;
	
		/// <summary>
		/// Read by Update each frame to choose which of MoveTo, BeginAction or DoAction runs.
		/// </summary>
		[SerializeField]								
		public ActionState 				ActionState;
		/// <summary>
		/// A pending timed wait; a BlockState of zero or less is waited out in Update before any
		/// state runs, while the state-1 wait created by PerformAction is waited out inside
		/// DoAction.
		/// </summary>
		[SerializeField]
		public BlockAction 				BlockAction;
	
		/// <summary>
		/// Total seconds the current flight should take, set as spline length divided by movement
		/// speed.
		/// </summary>
		[SerializeField]
		public float 					moveTo_Time;
		[SerializeField]
	    public float 					moveTo_RunningTime;
		/// <summary>
		/// Fraction of the flight done, from 0 up to at least 1; reaching 1 ends the flight.
		/// </summary>
		[SerializeField]
		public float 					moveTo_Percentage;
		/// <summary>
		/// Slot 0 is the start rotation, slot 1 the end rotation facing the target, slot 2 scratch
		/// space for the blended rotation of the current frame.
		/// </summary>
		[SerializeField]
	    public SerializableVector3[] 	moveTo_Angles;
		[SerializeField]
	    public Spline 					moveTo_Spline;
	
		[DoNotSerialize]												
		public Animator 				Animator;
		[DoNotSerialize]
	    public GameObject 				Body;
		[DoNotSerialize]
		public Transform 				AttachmentNode;
		[DoNotSerialize]
		public Equipment.Equipment 		Tool;
		/// <summary>
		/// Position at the previous UpdateMotion, used to measure how far the worker moved during
		/// one frame.
		/// </summary>
		[DoNotSerialize]
	    public Vector3 					PreviousPosition;
	
		[SerializeField]
		public int 						HashMovementHorizontal;
		[SerializeField]
		public int 						HashMovementVertical;
		[SerializeField]
		public int 						HashMovementAscension;
		[SerializeField]
		public int 						HashLoopAnimation;
		[SerializeField]
		public int 						HashFlying;	
	
		/// <summary>
		/// Smoothed blend values in the range -1 to 1 fed to the animator, one per world axis.
		/// </summary>
		[SerializeField]
		public float 					Horizontal;
		[SerializeField]
		public float 					Vertical;
		[SerializeField]
		public float 					Ascension;
	
	
		/// <summary>
		/// Stores the job identity and caches the animator parameter hashes that UpdateMotion,
		/// BeginAction, PerformAction and CompleteAction use.
		/// </summary>
		public void Initialize(Data data, BuilderType type, int key) {
			Data 							= data;
			Type 							= type;
			Key								= key;
			
			HashMovementHorizontal 			= Animator.StringToHash("MovementHorizontal");
			HashMovementVertical 			= Animator.StringToHash("MovementVertical");
			HashMovementAscension 			= Animator.StringToHash("MovementAscension");
			
			HashFlying 						= Animator.StringToHash("Flying");
			HashLoopAnimation 				= Animator.StringToHash("LoopAnimation");	
		}
	
		public void OnEnable() {
		
			// The jetpack loop follows this transform and is stopped again by OnDisable, so the
			// sound lives exactly as long as the worker is enabled.
			MasterAudio.PlaySound3DFollowTransformAndForget(AudioData.Jetpack_Loop, transform);
			
			// Road and sidewalk pieces announce key changes through static events; subscribing
			// only while enabled keeps a disabled or destroyed worker from receiving them.
			RoadPiece.PieceKeyUpdate 		+= OnRoadPieceKeyUpdate;
			SidewalkPiece.PieceKeyUpdate 	+= OnSidewalkPieceKeyUpdate;
		}
	
		public void OnDisable() {
			
			MasterAudio.StopAllSoundsOfTransform(transform);
			
			RoadPiece.PieceKeyUpdate 		-= OnRoadPieceKeyUpdate;
			SidewalkPiece.PieceKeyUpdate 	-= OnSidewalkPieceKeyUpdate;
		}
		
		/// <summary>
		/// Restores a worker after loading: Data is looked up again by Type and Key if it was not
		/// kept, linked back to this worker, and the body and tool are spawned again.
		/// </summary>
		private void OnDeserialized() { 
			if (Data == null) 
				Data = CityControl.Instance.Construction.BuildTeam.GetData(Type, Key);
			if (Data != null) { 
				Data.Buildanaut = this;
				Spawn(Data.CharacterSheet, Data.EquipmentType);
			} 
		}	
		
	
		public void SetSpeed(float speed_Movement, float speed_Action) {
			Speed_Movement = speed_Movement;
			Speed_Action = speed_Action;
		}
	
		public void Spawn(CharacterSheet characterSheet, EquipmentType equipmentType) {
			
			// The body is created only once, so calling Spawn again reuses it and only refreshes
			// the jetpack, the attachment node and a missing tool.
			if (Body == null) {
				Body = CharacterSpawner.Instance.Spawn(characterSheet, true).gameObject;
				Body.transform.parent = transform;
				Body.transform.localPosition = Vector3.zero;
				Body.transform.localRotation = Quaternion.identity;
				Body.gameObject.SetActive(true);
				
				// A Container component on the spawned body, if there is one, has Remove called on
				// it once the body is parented here.
				Container container = Body.GetComponent(typeof(Container)) as Container;
				if (container != null) container.Remove();
			}
	
			if (Animator == null) {
				// Animator is the first one found under the body; Rebind resets it to the new
				// hierarchy, and layer 2 is weighted to 0.9.
				Animator = Body.gameObject.GetComponentInChildren(typeof(Animator)) as Animator;
				Animator.Rebind();
				Animator.SetLayerWeight(2, 0.9f);
				Animator.speed = 1.0f;
			}
			
			// Includes inactive children, so a hidden jetpack is switched on and an existing
			// attachment node is found even if disabled.
			foreach(Transform child in Body.GetComponentsInChildren<Transform>(true)) {
				if (child.name == "Jetpack")  child.gameObject.SetActive(true);
				else if (child.name == "Tool_Attachment_Node") AttachmentNode = child;
			}
			
			// SetTool needs AttachmentNode, which the loop above may already have filled in.
			if (Tool == null) SetTool(equipmentType);
		}
	
		private void Update() {
			// The motion blend runs every frame, before the BlockAction check can return early.
			if (Animator && Animator.isInitialized && gameObject.activeSelf) UpdateMotion();

			// Only blocks with BlockState of zero or less stop the state machine here, for example
			// the one-second wait after a teleport; when check_Complete reports done the block is
			// cleared and the state runs in the same frame.
			if (BlockAction != null && BlockAction.BlockState <= 0) {
				if (BlockAction.check_Complete(Time.deltaTime)) BlockAction = null;
				else return;
			}

			if (ActionState == ActionState.MOVE_TO) 		MoveTo();
			else if (ActionState == ActionState.BEGIN_ACTION) 	BeginAction();
			else if (ActionState == ActionState.DO_ACTION) 	DoAction();
		}
	
		private void UpdateMotion() {
		   // Measures this frame's movement per axis; beyond 0.05 units the blend value moves
		   // toward that direction at 2 per second, otherwise it eases back toward 0. For example,
		   // steady motion along +x takes Horizontal from 0 to 1 in half a second, and stopping
		   // returns it to 0 in another half second.
		   if (Animator && Animator.isInitialized) Animator.SetBool(HashFlying, true);
	
		   Vector3 deltaMovement = transform.position - PreviousPosition;
	
		   // HORTIZONTAL
		   if (deltaMovement.x > 0.05f)  Horizontal = Mathf.Clamp(Horizontal + Time.deltaTime * 2, -1, 1);
		   else if (deltaMovement.x < -0.05f) Horizontal = Mathf.Clamp(Horizontal - Time.deltaTime * 2, -1, 1);
		   else  Horizontal = Mathf.MoveTowards(Horizontal, 0, Time.deltaTime * 2);
	
		   // Vertical
		   if (deltaMovement.z > 0.05f) Vertical = Mathf.Clamp(Vertical + Time.deltaTime * 2, -1, 1);
		   else if (deltaMovement.z < -0.05f) Vertical = Mathf.Clamp(Vertical - Time.deltaTime * 2, -1, 1);
		   else Vertical = Mathf.MoveTowards(Vertical, 0, Time.deltaTime * 2);
	
		   // Ascension
		   if (deltaMovement.y > 0.05f) Ascension = Mathf.Clamp(Ascension + Time.deltaTime * 2, -1, 1);
		   else if (deltaMovement.y < -0.05f) Ascension = Mathf.Clamp(Ascension - Time.deltaTime * 2, -1, 1); 
		   else Ascension = Mathf.MoveTowards(Ascension, 0, Time.deltaTime * 2);
	
		   if (Animator && Animator.isInitialized) {
				Animator.SetFloat(HashMovementHorizontal, Horizontal);
				Animator.SetFloat(HashMovementVertical, Vertical);
				Animator.SetFloat(HashMovementAscension, Ascension);
		   }
	
		   // Must be stored last so the next frame measures only that frame's movement.
		   PreviousPosition = transform.position;
		}
	
		/// <summary>
		/// Relays a road piece key change to this worker's road frame data; assumes Data and
		/// Data.Section are set while the worker is enabled.
		/// </summary>
		private void OnRoadPieceKeyUpdate(int originalSectionKey, int newSectionKey, int originalPieceKey, int newPieceKey) { 
			if (Data.Section.RoadFrameData != null) Data.Section.RoadFrameData.OnPieceKeyUpdate(originalSectionKey, newSectionKey, originalPieceKey, newPieceKey);
		}

		private void OnSidewalkPieceKeyUpdate(int originalSectionKey, int newSectionKey, int originalPieceKey, int newPieceKey) { 
			if (Data.Section.SidewalkFrameData != null) Data.Section.SidewalkFrameData.OnPieceKeyUpdate(originalSectionKey, newSectionKey, originalPieceKey, newPieceKey);
		}
		
		
		
		/// <summary>
		/// Picks the upper-body clip name to play for the current tool; types with no clip give an
		/// empty string.
		/// </summary>
		private string GetAnimation() {
			
			string animation = string.Empty;
			
			switch(Tool.Type) {
				case EquipmentType.EMPTY:												animation = string.Empty; 																															break;
				case EquipmentType.LASER:												animation += "UpperBody.Equipment.LaserLevel.Start";																												break;
				case EquipmentType.PICKAXE:												animation += "UpperBody.Equipment.Pickaxe.Start"; 																													break;
				case EquipmentType.DECORATE:											animation = string.Empty; 																															break;
				case EquipmentType.HAMMER:												animation += "UpperBody.Equipment.Hammer.Start"; 																													break;
				case EquipmentType.TRAILER:												animation = string.Empty; 																															break;
				case EquipmentType.SHOVEL:												animation += "UpperBody.Equipment.Shovel.Start"; 																													break;
				case EquipmentType.RADIO:												animation = string.Empty; 																															break;
				case EquipmentType.AXE:													animation += "UpperBody.Equipment.Axe.Start"; 																														break;
				case EquipmentType.JACKHAMMER:											animation += "UpperBody.Equipment.Jackhammer.FromEmpty.Equip"; 																										break;
				
			}
			
			return animation;
		}
	
		/// <summary>
		/// Loads the tool prefab for the type; any type without a case here, such as TRAILER or
		/// RADIO, falls back to the hammer through the default branch.
		/// </summary>
		private void SetTool(EquipmentType equipmentType) {
		
			switch(equipmentType) {
				case EquipmentType.EMPTY:      											Tool = LoadTool("Construction/BuildTeam/Tools/0_Tool_Empty");																											break;
			    case EquipmentType.LASER:      	 										Tool = LoadTool("Construction/BuildTeam/Tools/1_Tool_Laser");																											break;
			    case EquipmentType.PICKAXE:    											Tool = LoadTool("Construction/BuildTeam/Tools/2_Tool_Pickaxe");																											break;
			    case EquipmentType.DECORATE:   											Tool = LoadTool("Construction/BuildTeam/Tools/3_Tool_Decorate");																										break;
			    case EquipmentType.HAMMER:    	 										Tool = LoadTool("Construction/BuildTeam/Tools/4_Tool_Hammer");																											break;																										
			    case EquipmentType.SHOVEL:     											Tool = LoadTool("Construction/BuildTeam/Tools/6_Tool_Shovel");																											break;
			    case EquipmentType.AXE:      											Tool = LoadTool("Construction/BuildTeam/Tools/8_Tool_Axe");																												break;																										
			    case EquipmentType.JACKHAMMER:  	 									Tool = LoadTool("Construction/BuildTeam/Tools/9_Tool_Jackhammer");																										break;
				default:																SetTool(EquipmentType.HAMMER);																																		break;
			}
		}
		
		/// <summary>
		/// Instantiates the prefab, parents it to the hand attachment node with zeroed local
		/// transform, and returns its Equipment component; if no node can be found, null is
		/// returned and the tool stays unparented.
		/// </summary>
		private Equipment.Equipment LoadTool(string path) {
			
			GameObject tool = Instantiate(Resources.Load(path, typeof(GameObject)) as GameObject);
			if (tool != null) {
				SetAttachmentNode();
				if (AttachmentNode == null) return null;
				
				tool.transform.parent = AttachmentNode;
				tool.transform.localPosition = Vector3.zero;
				tool.transform.localRotation = Quaternion.identity;
				tool.transform.localScale = Vector3.one;
			}
			
			return tool.GetComponent(typeof(Equipment.Equipment)) as Equipment.Equipment;
		}
		
		/// <summary>
		/// Finds or creates the node tools hang from, searching this object's whole hierarchy,
		/// which includes the spawned body.
		/// </summary>
		private void SetAttachmentNode() {
			if (AttachmentNode != null) return;
			
			Transform[] childrens 	= gameObject.GetComponentsInChildren<Transform>(true);
			Transform 	handNode 	= null;
			
			foreach (Transform child in childrens) { 
				// An existing node ends the search at once; otherwise the last right-hand bone
				// seen is kept as a place to create one.
				if (child.name == "Tool_Attachment_Node") { AttachmentNode = child; return; }
				if (child.name == "Bip01 R Hand") 					 handNode = child;
			}
			
			if (handNode != null) {
				GameObject node 		= new GameObject("Tool_Attachment_Node");
				AttachmentNode 				= node.transform;
				AttachmentNode.parent					= handNode;
				// Fixed local offset and rotation that place the tool in the hand bone's space.
				AttachmentNode.localPosition 			= new Vector3(-0.1114806f, 	0.06352558f, 	-0.003445816f);
				AttachmentNode.localEulerAngles 		= new Vector3(-0.00001525879f, 	-90.00003f, 	90f);
				AttachmentNode.localScale 				= Vector3.one;
			}
			
			if (AttachmentNode == null) Debug.Log("ERROR: No Tool_Attachment_Node found on Buildanaut");
			
			return;
		}
		
		/// <summary>
		/// Called to start a job: once Data and its Section exist, the next Update runs
		/// BeginAction.
		/// </summary>
		public void SetSection() {
			if (Data == null) Data = CityControl.Instance.Construction.BuildTeam.GetData(Type, Key);
			if (Data != null && Data.Section != null) ActionState = ActionState.BEGIN_ACTION;
		}
		
		public void BeginAction() {
			// Waits while the animator is missing, not yet initialized, or still looping the
			// previous action, which CompleteAction clears.
			if (Animator == null || (Animator != null && !Animator.isInitialized) || Animator.GetBool(HashLoopAnimation)) return;
	
			if (Data == null || Data.Section == null) { 
				JobComplete();
				return;
			}
			
			// Without build positions there is nowhere to go, so the job ends instead of indexing
			// an empty array.
			if (Data.Section.BuildPositions == null) {
				Debug.Log("<color=red>ERROR</color>: Section does not contain any BuildPositions -> " + Data.Section.SectionAction);
				JobComplete();
				return;
			}
			
			// More than 10 units from the first build position, the worker teleports there and
			// waits one second; ActionState stays BEGIN_ACTION, so BeginAction runs again after
			// the wait, now within range.
			if (Vector3.Distance(transform.position, (Vector3)Data.Section.BuildPositions[0]) > 10.0f) {
				TeleportTo((Vector3)Data.Section.BuildPositions[0], 1.0f);
				BlockAction = new BlockAction(1.0f, 0);
				return;
			}
			
			// ActiveCount minus one selects the build position for the current step; once it
			// reaches the array length the job ends. For example, ActiveCount 3 with two positions
			// gives 2, not less than 2, so JobComplete runs.
			if ((Data.Section.ActiveCount - 1) < Data.Section.BuildPositions.Length) FollowPath(GeneratePath(transform.position, (Vector3)Data.Section.BuildPositions[Data.Section.ActiveCount - 1]));
			else JobComplete();
		}
		
		/// <summary>
		/// Shows the worker near a spawn point, turned to face the target by yaw only, and after
		/// 1.5 seconds CompleteAction asks the construction system for its first action.
		/// </summary>
		public void Activate(Vector3 position, Vector3 lookTarget, float teleportDuration) {
			gameObject.SetActive(true);
			// TeleportTo adds its own random offset of up to one unit on x and z, so the two
			// offsets together can place the worker up to two units from the given position on
			// each of those axes.
			TeleportTo(new Vector3(position.x + Random.Range(-1.0f, 1.0f), position.y, position.z + Random.Range(-1.0f, 1.0f)), teleportDuration);
			transform.LookAt(lookTarget, Vector3.up);
			transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
			Invoke("CompleteAction", 1.5f);
		}

		private void DoAction() {
			if (Data == null || Data.Section == null) return;
			// Nothing advances until the section reports it is in progress.
			if (!Data.Section.InProgress) return;
			// This is where the state-1 block set by PerformAction is timed out; when it finishes,
			// the action completes in the same frame.
			if (BlockAction != null) {
				if (BlockAction.check_Complete(Time.deltaTime)) BlockAction = null;
				else return;
			}
			
			CompleteAction();
		}
		
		/// <summary>
		/// Sets the work duration for the section type as a base time in seconds divided by
		/// Speed_Action, for example a ROOF at 5.0 with Speed_Action 2 lasts 2.5 seconds; types
		/// without a case keep a duration of 0.
		/// </summary>
		private void PerformAction() {
			if (Data == null || Data.Section == null) return;
			
			float duration = 0.0f;
	
			switch(Data.Section.SectionAction) {
				case SectionAction.FOUNDATION:        									duration = 4.0f	/ Speed_Action;																							break;
			    case SectionAction.SOLE_PLATE:       									duration = 2.0f	/ Speed_Action;																							break;
			    case SectionAction.TOP_PLATE:       									duration = 2.5f	/ Speed_Action;																							break;
			    case SectionAction.CORNER_STUD:       									duration = 3.0f	/ Speed_Action;																							break;
			    case SectionAction.STUD:       											duration = 1.5f	/ Speed_Action;																							break;
			    case SectionAction.KING_STUD:       									duration = 1.75f / Speed_Action;																						break;
			    case SectionAction.TRIMMER:       										duration = 1.0f	/ Speed_Action;																							break;
			    case SectionAction.HEADER:       										duration = 1.5f	/ Speed_Action;																							break;
			    case SectionAction.CRIPPLE_STUD:       									duration = 1.5f	/ Speed_Action;																							break;
			    case SectionAction.SILL:       											duration = 1.0f	/ Speed_Action;																							break;
			    case SectionAction.ITEM:       											duration = 3.0f	/ Speed_Action;																							break;
			    case SectionAction.WALL_COVER:       									duration = 2.0f	/ Speed_Action;																							break;
			    case SectionAction.FLOOR_COVER:       									duration = 0.5f	/ Speed_Action;																							break;
			    case SectionAction.WALL_PAINT:       									duration = 5.0f	/ Speed_Action;																							break;
			    case SectionAction.FLOOR_PAINT:       									duration = 4.0f	/ Speed_Action;																							break;
			    case SectionAction.ROOF:       											duration = 5.0f	/ Speed_Action;																							break;
				case SectionAction.STAIRCASE:        									duration = 2.0f	/ Speed_Action;																							break;
				case SectionAction.ROAD:       											duration = 2.5f	/ Speed_Action;																							break;
				case SectionAction.INTERSECTION:       									duration = 5.0f	/ Speed_Action;																							break;
				case SectionAction.SIDEWALK:        									duration = 2.0f	/ Speed_Action;																							break;
				default:             													break;
			}
	
			PerformAction(duration);
		}
		
		private void PerformAction(float duration) {
			if (Data == null || Data.Section == null) return;
			
			// The block is set before BeginConstruction is checked, so DoAction waits out the
			// duration whether or not construction actually began.
			BlockAction = new BlockAction(duration, 1);
			
			if (Data.Section.BeginConstruction()) {
				if (Animator && Animator.isInitialized) {
					// ActionSpeed scales the looping clip by the same factor that shortened the
					// duration.
					Animator.Play(GetAnimation());
					Animator.SetBool(HashLoopAnimation, true);
					Animator.SetFloat("ActionSpeed", Speed_Action);
				}
				
				// BASE sections get only the animation; road and sidewalk frames also dissolve out
				// their spawn object over the action's duration and emit a construction particle
				// before the construction system runs the action.
				switch(Data.Section.SectionType) {
					case SectionType.BASE:              																																																														break;
				    case SectionType.MESH:                																																																														CityControl.Instance.Construction.PerformAction(Data.Section, duration);																break;
				    case SectionType.INDEXED:              																																																														CityControl.Instance.Construction.PerformAction(Data.Section, duration);																break;
				    case SectionType.ITEM:                																																																														CityControl.Instance.Construction.PerformAction(Data.Section, duration);																break;
				    case SectionType.ROOF:              																																																														    CityControl.Instance.Construction.PerformAction(Data.Section, duration);																break;
				    case SectionType.ROAD_FRAME:       																																																															GameManager.Instance.Spawner.Spawn(SpawnDirection.OUT, 	SpawnEffect.DISSOLVE, 	Data.Section.GetSpawnObject(),			duration, true);
								                       																																																															SpawnParticle(Data.Section);                      																	CityControl.Instance.Construction.PerformAction(Data.Section, duration);	break;  
				    case SectionType.SIDEWALK_FRAME:   																																																															GameManager.Instance.Spawner.Spawn(SpawnDirection.OUT, 	SpawnEffect.DISSOLVE, 	Data.Section.GetSpawnObject(),			duration, true); 
								                       																																																															SpawnParticle(Data.Section);                      																	CityControl.Instance.Construction.PerformAction(Data.Section, duration);	break;   
					default:                																																																															break;
				}
			}
		}
		
		/// <summary>
		/// Clearing the loop flag releases the guard in BeginAction; every sound on this transform
		/// is stopped and the jetpack loop restarted so action sounds do not carry over.
		/// </summary>
		private void CompleteAction() {
			if (Animator && Animator.isInitialized) {
				Animator.SetBool(HashLoopAnimation, false);
				MasterAudio.StopAllSoundsOfTransform(transform);
				MasterAudio.PlaySound3DFollowTransformAndForget(AudioData.Jetpack_Loop, transform);
				Animator.speed = 1.0f;
			}
			
			// Hands Data back to the construction system, which decides the worker's next step.
			CityControl.Instance.Construction.SetNextAction(Data);
		}
		
		/// <summary>
		/// The body is detached first so it survives destroying this object long enough to play its
		/// teleport-out effect.
		/// </summary>
		public void JobComplete() {
			if (Body != null) {
				Body.transform.parent = null;
				GameManager.Instance.Spawner.Spawn(SpawnDirection.OUT, SpawnEffect.TELEPORT, Body, 1.0f, true);
			}
			
	        Destroy(gameObject);
		}
		
		/// <summary>
		/// Lands at a random spot within one unit on x and z of the target and plays the
		/// teleport-in effect on the body over the given duration.
		/// </summary>
		private void TeleportTo(Vector3 position, float duration) {
			transform.position = new Vector3(position.x + Random.Range(-1.0f, 1.0f), position.y, position.z + Random.Range(-1.0f, 1.0f));
			GameManager.Instance.Spawner.Spawn(SpawnDirection.IN, SpawnEffect.TELEPORT, Body, duration, false);
			
			MasterAudio.PlaySound3DFollowTransformAndForget(AudioData.Jetpack_TakeOff, transform);
		}
		
		/// <summary>
		/// Builds a three-point arc: the midpoint lies 0.5 units from the start toward the end and
		/// 1.5 units above the end's height. For example, from (0,0,0) to (4,0,0) the midpoint is
		/// (0.5,1.5,0).
		/// </summary>
		private Vector3[] GeneratePath(Vector3 initial, Vector3 final) {
			Vector3 midpoint = Vector3.MoveTowards(initial, final, 0.5f);
			midpoint.y = final.y + 1.5f;
			
			return new Vector3[] { initial, midpoint, final };
		}
		
		
		/// <summary>
		/// Entering MOVE_TO before planning makes Update run the per-frame MoveTo from the next
		/// frame on.
		/// </summary>
		private void FollowPath(Vector3[] path) {
			if (Data == null || Data.Section == null) return;
			
			ActionState = ActionState.MOVE_TO;
		    MoveTo(path, (Vector3)Data.Section.Target, Speed_Movement);
		}
	
		/// <summary>
		/// Resets the flight, plans the rotation and builds the spline; the running values are kept
		/// in serialized fields so a flight can continue after loading.
		/// </summary>
		private void MoveTo(Vector3[] path, Vector3 lookTarget, float speed) {
	        moveTo_Time 		= 0;
	        moveTo_RunningTime 	= 0;
	        moveTo_Percentage 	= 0;
	        
	        moveTo_Angles 			= new SerializableVector3[3];
			moveTo_Angles[0] 		= (SerializableVector3)transform.eulerAngles;
			// LookAt is used only to read the facing angles; the original rotation is put back,
			// and the end angles keep the start pitch and roll so only yaw turns during flight.
			transform.LookAt(lookTarget, Vector3.up);
			moveTo_Angles[1] 		= (SerializableVector3)transform.eulerAngles;
			
			transform.eulerAngles   = (Vector3)moveTo_Angles[0];
			moveTo_Angles[1].x 		= moveTo_Angles[0].x;
			moveTo_Angles[1].z 		= moveTo_Angles[0].z;
			
			moveTo_Angles[1] 		= new SerializableVector3(Utility.clerp(moveTo_Angles[0].x, moveTo_Angles[1].x, 1.0f), 
																Utility.clerp(moveTo_Angles[0].y, moveTo_Angles[1].y, 1.0f), 
																Utility.clerp(moveTo_Angles[0].z, moveTo_Angles[1].z, 1.0f));
			
			// position
			Vector3[] 	newPath 				= new Vector3[3];
			bool 		modifiedPath;
			int 		modifiedPathInt;
			
			// When the worker is not already at the path start, its current position is inserted
			// as an extra first point, and two slots are added for padding points. A three-point
			// path gives 6 points here, or 5 if the worker is already at the start.
			if (transform.position != path[0]) 	{ modifiedPath = true;	modifiedPathInt = 3; } 
			else 								{ modifiedPath = false;	modifiedPathInt = 2; } 
			
			newPath = new Vector3[path.Length + modifiedPathInt];
			
			if (modifiedPath) 	{ newPath[1] = transform.position; 			modifiedPathInt = 2; }
			else 				{ 											modifiedPathInt = 1; } 
			
			System.Array.Copy(path, 0, newPath, modifiedPathInt, path.Length);
	
			// Each padding point mirrors its neighbour across the first or last real point, giving
			// the spline a control point before the start and after the end.
			newPath[0] 					 = newPath[1] + (newPath[1] - newPath[2]);
			newPath[(newPath.Length-1)]  = newPath[(newPath.Length-2)] + (newPath[(newPath.Length-2)] - newPath[(newPath.Length-3)]);
			
			// Is it a loop?
			if (newPath[1] == newPath[(newPath.Length-2)]) {
				
				// When the first and last real points coincide, the padding points take the real
				// points on either side of the join instead, so the curve passes through it
				// smoothly.
				Vector3[] firstLastAdjust = new Vector3[newPath.Length];
				System.Array.Copy(newPath, firstLastAdjust, newPath.Length);
				firstLastAdjust[0] = firstLastAdjust[firstLastAdjust.Length-3];
				firstLastAdjust[firstLastAdjust.Length-1] = firstLastAdjust[2];
			    newPath 							= new Vector3[firstLastAdjust.Length];
			    System.Array.Copy(firstLastAdjust, newPath, firstLastAdjust.Length);
			}
			
			moveTo_Spline 				= new Spline(newPath);
			float pathLength 			= Utility.PathLength(newPath);
			// Flight time is spline length over speed, for example a 6-unit path at speed 2 takes
			// 3 seconds.
			moveTo_Time 				= pathLength / speed;
		}
		
		/// <summary>
		/// Each frame blends the rotation and samples the spline at the current fraction, then
		/// advances the fraction from elapsed time; the frame after it reaches 1 ends the flight.
		/// </summary>
		public void MoveTo() {
			if (moveTo_Percentage < 1.0f) {
				moveTo_Angles[2].x 	 	= Mathf.Lerp(moveTo_Angles[0].x, moveTo_Angles[1].x, moveTo_Percentage);
			    moveTo_Angles[2].y 	  	= Mathf.Lerp(moveTo_Angles[0].y, moveTo_Angles[1].y, moveTo_Percentage);
			    moveTo_Angles[2].z 	  	= Mathf.Lerp(moveTo_Angles[0].z, moveTo_Angles[1].z, moveTo_Percentage);
			    transform.rotation 		= Quaternion.Euler((Vector3)moveTo_Angles[2]);
				
				float distancePercentage = Mathf.Lerp(0, 1, moveTo_Percentage);
				transform.position 		= moveTo_Spline.Interpolate(Mathf.Clamp(distancePercentage, 0, 1));
				
				moveTo_RunningTime 	   += Time.deltaTime;
			    moveTo_Percentage 	    = moveTo_RunningTime / moveTo_Time;
			} else OnPathComplete();
		}
		
		/// <summary>
		/// Starts the timed action at the destination and hands waiting and completion over to
		/// DoAction.
		/// </summary>
		public void OnPathComplete() {
			PerformAction();
			ActionState = ActionState.DO_ACTION;
		}
		
		/// <summary>
		/// Only road and sidewalk frame sections with a target spawn a particle prefab at the
		/// section's build position and rotation.
		/// </summary>
		private void SpawnParticle(City.Construction.Section section) {
			if (section == null) return;
			
			switch(section.SectionType) {
				case SectionType.BASE:              	                                                                                                    break;
			    case SectionType.MESH:               	                                                                                                    break;
			    case SectionType.INDEXED:              	                                                                                                    break;
			    case SectionType.ITEM:              	                                                                                                    break;
			    case SectionType.ROOF:      	                                                                                                            break;
				
				case SectionType.ROAD_FRAME:   																									
					if (section.HasTarget()) {
						string path = "Infrastructure/Roads/Particles/ConstructionParticle_";
						
						// The road particle name ends in Intersection only when the frame's piece
						// exists and is flagged as an intersection; a missing frame or piece gives
						// the plain Road particle.
						Brivenex.City.Infrastructure.Road.FrameData frameData = section.GetRoadFrame();
						if (frameData != null) {
							RoadPiece roadPiece = Brivenex.City.Infrastructure.Road.Road.Instance.get_Piece(frameData.SectionKey, frameData.PieceKey);
							if (roadPiece == null) path += "Road";
							else if (roadPiece.Intersection) path += "Intersection";
							else path += "Road";
						} else { 
							path += "Road";
						}
						
						Instantiate(Resources.Load(path), section.GetBuildPosition(), section.GetBuildRotation());
					}
					break;
					
				case SectionType.SIDEWALK_FRAME:   																																		
					if (section.HasTarget()) Instantiate(Resources.Load("Infrastructure/Sidewalks/Particles/ConstructionParticle_Sidewalk"), 	   section.GetBuildPosition(), section.GetBuildRotation());
					break;
					
				default:           			            							                                                                        break;
			}
		}
	
	}
	
}
