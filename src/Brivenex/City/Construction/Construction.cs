/*
 * Coordinates city construction work by holding queues of road and sidewalk frames, a list of
 * structure sites, and timed actions that builders complete over time. Builders ask SetNextAction
 * or GetNextSection for work, and each Section handed out is taken from its queue or site. When
 * work is done, PerformAction queues an Action, Update counts it down, and DoAction applies the
 * result to the right site or builds the road or sidewalk piece. Keys from GetKey tie frames and
 * sites to sections, and static piece-key events keep frame keys in step when pieces are
 * renumbered. After a save is loaded, OnDeserialized rebuilds frames and then drops frames whose
 * pieces are gone or already built.
 */
namespace Brivenex.City.Construction {
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using Brivenex;
	using Brivenex.BuildTeam;
	using Brivenex.City;
	using Brivenex.City.Construction.Structure;
	using Brivenex.City.Design;
	using Brivenex.City.Infrastructure;
	using Brivenex.City.Infrastructure.Road;
	using Piece = Brivenex.City.Infrastructure.Road.Piece;
	using Brivenex.Effects;
	
	/// <summary>
	/// Unity component that owns all pending construction work for the city.
	/// </summary>
	public class Construction : MonoBehaviour {
		/// <summary>
		/// Team told how much work is queued each time a frame or site is added; created on demand
		/// in Initialize if not assigned.
		/// </summary>
		[SerializeField]
		public Brivenex.BuildTeam.BuildTeam BuildTeam;
		[DoNotSerialize]
		public Transform ConstructionSiteContainer;
		/// <summary>
		/// Pending timed actions; Update applies and removes each one once it reports completion.
		/// </summary>
		[SerializeField]
		public List<Action> Actions = new List<Action>();
		/// <summary>
		/// Structure sites in arrival order; GetNextSection only offers sections from the first two
		/// entries.
		/// </summary>
		[SerializeField]
		public List<SiteData> ConstructionSiteData = new List<SiteData>();
		/// <summary>
		/// Road frames used as a first-in, first-out queue through the RoadFrame property.
		/// </summary>
		[SerializeField]
		public List<Section> RoadFrames = new List<Section>();
		/// <summary>
		/// Sidewalk frames, queued the same way as RoadFrames through the SidewalkFrame property.
		/// </summary>
		[SerializeField]
		public List<Section> SidewalkFrames = new List<Section>();
		
		/// <summary>
		/// Initialize is skipped while the level is being restored from a save; restored state is
		/// handled in OnDeserialized.
		/// </summary>
		private void Start () {
			/* Return */
			if(LevelSerializer.IsDeserializing) { return; }
			
			// Ensures BuildTeam exists before it is used by AddFrame_Road, AddFrame_Sidewalk or
			// Construct_Structure.
			Initialize();
		}
		
		/*
		 *  Initialize
		 */
		private void Initialize () {
			/* BuildTeam */
			if(BuildTeam == null) {
				// Only created when no team was assigned, so an assigned team is kept and just
				// initialized.
				BuildTeam = new Brivenex.BuildTeam.BuildTeam();
			}
			BuildTeam.Initialize();
		}
		
		/*
		 * OnDeserialized
		 */
		public delegate void ConstructionFrameEvent (int sectionKey, int pieceKey);
		
		/// <summary>
		/// Raised by RemoveFrame_Road with the piece's section key and piece key; nothing happens
		/// if there are no subscribers.
		/// </summary>
		public static event ConstructionFrameEvent OnRemoveRoadFrame;
		public static event ConstructionFrameEvent OnRemoveSidewalkFrame;
		
		/// <summary>
		/// Restores state after loading: sites first, then frames are recreated with
		/// CreateFrame(true), and only then cleaned, so frames for missing or finished pieces are
		/// built and then removed.
		/// </summary>
		private void OnDeserialized () {
			/* Structures */
			if(ConstructionSiteData.Count > 0) {
        		for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(ConstructionSiteData[i] != null) {
						// Null entries in the restored list are skipped rather than removed.
						ConstructionSiteData[i].OnDeserialized();
					}
				}
			}
			
			/* Sidewalks */
			if(SidewalkFrames.Count > 0) {
				for(int i = 0; i < SidewalkFrames.Count; i++) {
					if(SidewalkFrames[i] != null && SidewalkFrames[i].SidewalkFrameData != null) {
						SidewalkFrames[i].SidewalkFrameData.CreateFrame(true);
					}
				}
				// Runs after every sidewalk frame is recreated, so Remove in the cleanup acts on
				// the recreated frame.
				CleanSidewalkFrames();
			}
			
			/* Roads */
			if(RoadFrames.Count > 0) {
				for(int i = 0; i < RoadFrames.Count; i++) {
					if(RoadFrames[i] != null && RoadFrames[i].RoadFrameData != null) {
						RoadFrames[i].RoadFrameData.CreateFrame(true);
					}
				}
				CleanRoadFrames();
			}
		}
		
		/*
		 * Event Handler
		 */
		private void OnEnable () {
			/* Road Piece */
			Piece.PieceKeyUpdate += OnRoadPieceKeyUpdate;
			
			/* Sidewalk Piece */
			Brivenex.City.Infrastructure.Sidewalk.Piece.PieceKeyUpdate += OnSidewalkPieceKeyUpdate;
		}
		
		/// <summary>
		/// Unsubscribes from the static events so they do not keep calling this component after it
		/// is disabled or destroyed.
		/// </summary>
		private void OnDisable () {
			/* Road Piece */
			Piece.PieceKeyUpdate -= OnRoadPieceKeyUpdate;
			
			/* Sidewalk Piece */
			Brivenex.City.Infrastructure.Sidewalk.Piece.PieceKeyUpdate -= OnSidewalkPieceKeyUpdate;
		}
		
		/// <summary>
		/// Update in charge of managing the actions over time.
		/// </summary>
		private void Update () {
			// Walks backward so removing a finished action does not skip the one after it.
			if(Actions.Count > 0) {
				for(int i = Actions.Count - 1; i >= 0; i--) {
					// Each action is given this frame's Time.deltaTime; when check_Complete
					// returns true the section's result is applied and the action is dropped.
					if(Actions[i].check_Complete(Time.deltaTime)) {
						/* Do Action */
						DoAction(Actions[i].Section);
						
						/* Remove */Actions.Remove(Actions[i]);
					}
				}
			}
		}
		
		/*
		 * Create
		 */
		/// <summary>
		/// Gets the next construction action to set the builderdata. This will be used to control the construction path and animation.
		/// </summary>
		public void SetNextAction (Data data) {
			// Taking a section removes it from its queue or site, so one section goes to only one
			// builder.
			Section section = GetNextSection(data.Type);
			if(section != null) {
				data.SetSection(section);
			} else {
				// With no work left, an active builder's Buildanaut is told its job is complete;
				// an inactive one is left as it is.
				if(data.IsActive) {
					data.Buildanaut.JobComplete();
				}
			}
		}
		
		/// <summary>
		/// Chooses work by builder type: ROAD and SIDEWALK take only their own queue;
		/// INFRASTRUCTURE takes roads before sidewalks; STRUCTURE takes from the first site, or
		/// from the second if the first has no sections left; BUILDANAUT tries infrastructure first
		/// and then structures. Returns null when nothing fits.
		/// </summary>
		public Section GetNextSection (BuilderType type) {
			if(type == BuilderType.ROAD) {
				if(RoadFrames.Count > 0) {
					// Count is checked first because the RoadFrame getter reads index 0 and would
					// throw on an empty list.
					return RoadFrame;
				}
			} else if (type == BuilderType.SIDEWALK) {
				if(SidewalkFrames.Count > 0) {
					return SidewalkFrame;
				}
			} else if (type == BuilderType.STRUCTURE) {
				if(ConstructionSiteData.Count > 0) {
					if(ConstructionSiteData[0].Sections.Count > 0) {
						return ConstructionSiteData[0].get_Section();
	        		} else {
						// Only the second site is tried as a fallback; sites beyond index 1 wait
						// until earlier ones are removed.
						if(ConstructionSiteData.Count > 1 && ConstructionSiteData[1].Sections.Count > 0) {
							return ConstructionSiteData[1].get_Section();
						}
	        		}
				}
			} else if (type == BuilderType.INFRASTRUCTURE) {
				if(RoadFrames.Count > 0) {
					return RoadFrame;
				} else if(SidewalkFrames.Count > 0) {
					return SidewalkFrame;
				}
      		} else if (type == BuilderType.BUILDANAUT) {
				/* Infrastructure */
				if(RoadFrames.Count > 0) {
					return RoadFrame;
				} else if(SidewalkFrames.Count > 0) {
					return SidewalkFrame;
				}
				
				/* Structures */
				if(ConstructionSiteData.Count > 0) {
					if(ConstructionSiteData[0].Sections.Count > 0) {
						return ConstructionSiteData[0].get_Section();
	        		} else {
						if(ConstructionSiteData.Count > 1 && ConstructionSiteData[1].Sections.Count > 0) {
							return ConstructionSiteData[1].get_Section();
						}
	        		}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Generates unique key to avoid collusion.
		/// </summary>
		public int GetKey (byte state) {
			// Unity's integer Random.Range excludes the upper bound, so int.MaxValue itself is
			// never returned.
			int key = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
			bool found = true;
			
			// State picks the pool to check: 0 checks road frame keys, 1 sidewalk frame keys, 2
			// site keys; any other value returns the random key without checking.
			if(state == 0) {
				while(found) {
					found = false;
					for(int i = RoadFrames.Count - 1; i >= 0; i--) {
						if(RoadFrames[i].Key == key) {
							// A collision draws a new key and restarts the scan from the end, so
							// the loop ends only when a full pass finds no match.
							found = true;
							
							/* New key */
							key = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
							break;
						}
					}
				}
			} else if (state == 1) {
				while(found) {
					found = false;
					for(int i = SidewalkFrames.Count - 1; i >= 0; i--) {
						if(SidewalkFrames[i].Key == key) {
							found = true;
							
							/* New key */
							key = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
							break;
						}
					}
				}
			} else if (state == 2) {
				while(found) {
					found = false;
					for(int i = ConstructionSiteData.Count - 1; i >= 0; i--) {
						if(ConstructionSiteData[i].Key == key) {
							found = true;
							
							/* New key */
							key = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
							break;
						}
					}
				}
			}
			
			return key;
		}
		
		/*
		 * Build
		 */
		private void Construct_Piece (Section section) {
			// Completes a queued road, intersection or sidewalk section by building its target
			// piece, counting it in stats.
			if(section == null) { return; }
			
			/* Has Target */
			if(section.HasTarget()) {
				if(section.SectionType == SectionType.ROAD_FRAME) {
					FrameData roadFrame = section.GetRoadFrame();
					Construct_Piece(roadFrame, false);
	            } else if(section.SectionType == SectionType.SIDEWALK_FRAME) {
					Brivenex.City.Infrastructure.Sidewalk.FrameData sidewalkFrame = section.GetSidewalkFrame();
					Construct_Piece(sidewalkFrame, false);
	            }
			}
			
			// Called whether or not the section had a target, so a section without one still ends.
			section.Complete();
		}
		
		/*
		 * Structures
		 */
		/// <summary>
		/// Builds a constructed structure
		/// </summary>
		public void Construct_Structure (Brivenex.City.Construction.Structure.Structure structure, Brivenex.City.Design.Barrier.BarrierData barrierData, Vector3 position, Quaternion rotation, Vector3[] path, float baseHeight) {
			// The site gets a key not used by any current site.
			SiteData siteData = new SiteData(GetKey(2), structure, barrierData, position, rotation, path, baseHeight);
		}
		
		/// <summary>
		/// Builds a deserialized structure by the structure itself
		/// </summary>
		public void Construct_Structure (SiteData siteData) {
			// Adds a site, for example one restored from a save, unless a site with the same key
			// is already present.
			if(siteData == null) { return; }
			
			if(ConstructionSiteData.Count > 0) {
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(ConstructionSiteData[i].Key == siteData.Key) {
						// A duplicate key returns early, so the same site is never queued or
						// counted twice.
						return;
					}
				}
      		}
			
			/* Add */
			ConstructionSiteData.Add(siteData);
			// The team is told how many sections this site holds.
			BuildTeam.Construct(BuilderType.STRUCTURE, siteData.Sections.Count);
		}
		
		public void Remove (SiteData siteData) {
			ConstructionSiteData.Remove(siteData);
			// Clear only runs once the list is already empty.
			if(ConstructionSiteData.Count <= 0) {
				ConstructionSiteData.Clear();
			}
		}
		
		/*
		 * Roads
		 */
		public void Construct_Piece (FrameData frameData, bool ignoreStats = false) {
			// Builds the road piece named by the frame's section key and piece key.
			if(frameData == null) { return; }
			
			Infrastructure.Road.SectionData sectionData = Road.Instance.get_Section(frameData.SectionKey);
			Piece piece = Road.Instance.get_Piece(frameData.SectionKey, frameData.PieceKey);
			// If the section or piece no longer exists the frame is removed instead, since there
			// is nothing left to build.
			if(sectionData != null && piece != null) {
				sectionData.Construct(piece, ignoreStats);
				// Traffic capacity is recalculated after each road piece, as a new piece can
				// change it.
				CityControl.Instance.Traffic.UpdateCapacity();
			} else {
				/* Remove it */
				frameData.Remove();
			}
		}
		
		/// <summary>
		/// Reading takes and removes the oldest road frame (first in, first out) and throws if the
		/// queue is empty; writing appends a frame unless it is already queued.
		/// </summary>
		public Section RoadFrame {
			get {
				Section section = RoadFrames[0];
				RoadFrames.RemoveAt(0);
				return section;
			}
			set {
				if(!RoadFrames.Contains(value)) {
					RoadFrames.Add(value);
				}
			}
		}
		
		public void AddFrame_Road (FrameData frameData) {
			if(frameData == null) { return; }
			
			// Wraps the frame in a new Section with a fresh key from GetKey(0) and queues it as a
			// ROAD action.
			Section section = new Section();
			section.Initialize(GetKey(0), SectionAction.ROAD, frameData);
			RoadFrame = section;
			
			// Passes the queue length after adding, so the team sees the total road work, not just
			// this frame.
			BuildTeam.Construct(BuilderType.ROAD, RoadFrames.Count);
			
			/* Play construction effect */
			PlayFrameEffect(section);
		}
		
		/// <summary>
		/// Parameters are piece key then section key; only frames with a target count as a match.
		/// </summary>
		public bool HasFrame_Road (int pieceKey, int sectionKey) {
			for(int i = 0; i < RoadFrames.Count; i++) {
				Section section = RoadFrames[i];
				if(section != null && section.RoadFrameData != null && section.HasTarget()) {
					if(section.RoadFrameData.SectionKey == sectionKey &&
					section.RoadFrameData.PieceKey == pieceKey) {
						return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Matches by reference, so an equal but different FrameData is not found.
		/// </summary>
		public bool HasFrame_Road (FrameData frameData) {
			if(frameData != null) {
				for(int i = 0; i < RoadFrames.Count; i++) {
					if(RoadFrames[i].RoadFrameData != null && RoadFrames[i].RoadFrameData == frameData) {
						return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Marks the first matching frame with SetState(false) and stops; if no frame matches, the
		/// road queue is cleaned instead.
		/// </summary>
		public void UpdateFrame_Road (int pieceKey, int sectionKey) {
			for(int i = 0; i < RoadFrames.Count; i++) {
				Section section = RoadFrames[i];
				if(section != null && section.RoadFrameData != null && section.HasTarget()) {
					if(section.RoadFrameData.SectionKey == sectionKey &&
					section.RoadFrameData.PieceKey == pieceKey) {
						section.RoadFrameData.SetState(false);
						return;
					}
				}
			}
			
			/* Clean */
			CleanRoadFrames();
		}
		
		/// <summary>
		/// Does not touch the queue itself; it only raises OnRemoveRoadFrame so listeners can drop
		/// the frame.
		/// </summary>
		public void RemoveFrame_Road (Piece piece) {
			if(piece == null) { return; }
			
			/* Remove Frame */
			if(OnRemoveRoadFrame != null) { OnRemoveRoadFrame(piece.SectionKey, piece.Key); }
		}
		
		/// <summary>
		/// Removes one stale frame per pass and restarts from a fresh copy, until a full pass
		/// removes none.
		/// </summary>
		public void CleanRoadFrames () {
			Section[] frames;
			bool found = true;
			
			while(found) {
				found = false;
				frames = RoadFrames.ToArray();
				
				for(int i = 0; i < frames.Length; i++) {
					Piece piece = Road.Instance.get_Piece(frames[i].RoadFrameData.SectionKey, frames[i].RoadFrameData.PieceKey);
					// A frame is stale when its piece no longer exists or is already constructed;
					// its frame data is removed along with the queue entry.
					if(piece == null || piece.Constructed) {
						if(frames[i].RoadFrameData != null) {
							frames[i].RoadFrameData.Remove();
						}
						RoadFrames.Remove(frames[i]);
						
						found = true;
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the first queued road frame data matching both keys, or null; a copy of the list
		/// is searched.
		/// </summary>
		public FrameData GetFrame_Road (int sectionKey, int pieceKey) {
			Section[] frames = RoadFrames.ToArray();
			foreach(Section frame in frames) {
				if(frame != null && frame.RoadFrameData != null) {
					if(frame.RoadFrameData.SectionKey == sectionKey && frame.RoadFrameData.PieceKey == pieceKey) {
						return frame.RoadFrameData;
					}
				}
			}
			return null;
		}
		
		/*
		 * Sidewalks
		 */
		public void Construct_Piece ( Brivenex.City.Infrastructure.Sidewalk.FrameData frameData, bool ignoreStats = false) {
			// Same as the road overload but looks pieces up in the sidewalk system and does not
			// update traffic capacity.
			if(frameData == null) { return; }
			
			Brivenex.City.Infrastructure.Sidewalk.SectionData sectionData = Brivenex.City.Infrastructure.Sidewalk.Sidewalk.Instance.get_Section(frameData.SectionKey);
			Brivenex.City.Infrastructure.Sidewalk.Piece piece = Brivenex.City.Infrastructure.Sidewalk.Sidewalk.Instance.get_Piece(frameData.SectionKey, frameData.PieceKey);
			if(sectionData != null && piece != null) {
				sectionData.Construct(piece, ignoreStats);
			} else {
				/* Remove it */
				frameData.Remove();
			}
		}
		
		/// <summary>
		/// Same first-in, first-out queue behavior as RoadFrame, applied to SidewalkFrames.
		/// </summary>
		public Section SidewalkFrame {
			get {
				Section section = SidewalkFrames[0];
				SidewalkFrames.RemoveAt(0);
				return section;
			}
			set {
				if(!SidewalkFrames.Contains(value)) {
					SidewalkFrames.Add(value);
				}
			}
		}
		
		/// <summary>
		/// Queues a sidewalk frame the same way AddFrame_Road queues a road frame, tagged as a
		/// SIDEWALK action.
		/// </summary>
		public void AddFrame_Sidewalk ( Brivenex.City.Infrastructure.Sidewalk.FrameData frameData) {
			if(frameData == null) { return; }
			
			Section section = new Section();
			section.Initialize(GetKey(0), SectionAction.SIDEWALK, frameData);
			SidewalkFrame = section;
			
			BuildTeam.Construct(BuilderType.SIDEWALK, SidewalkFrames.Count);
			
			/* Play construction effect */
			PlayFrameEffect(section);
		}
		
		/// <summary>
		/// Parameters are piece key then section key, as in HasFrame_Road.
		/// </summary>
		public bool HasFrame_Sidewalk (int pieceKey, int sectionKey) {
			for(int i = 0; i < SidewalkFrames.Count; i++) {
				Section section = SidewalkFrames[i];
				if(section != null && section.SidewalkFrameData != null && section.HasTarget()) {
					if(section.SidewalkFrameData.SectionKey == sectionKey &&
					section.SidewalkFrameData.PieceKey == pieceKey) {
						return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Matches by reference, as in the road overload.
		/// </summary>
		public bool HasFrame_Sidewalk ( Brivenex.City.Infrastructure.Sidewalk.FrameData frameData) {
			if(frameData != null) {
				for(int i = 0; i < SidewalkFrames.Count; i++) {
					if(SidewalkFrames[i].SidewalkFrameData != null && SidewalkFrames[i].SidewalkFrameData == frameData) {
						return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Mirrors UpdateFrame_Road for sidewalk frames.
		/// </summary>
		public void UpdateFrame_Sidewalk (int pieceKey, int sectionKey) {
			for(int i = 0; i < SidewalkFrames.Count; i++) {
				Section section = SidewalkFrames[i];
				if(section != null && section.SidewalkFrameData != null && section.HasTarget()) {
					if(section.SidewalkFrameData.SectionKey == sectionKey &&
					section.SidewalkFrameData.PieceKey == pieceKey) {
						section.SidewalkFrameData.SetState(false);
						return;
					}
				}
			}
			
			/* Clean */
			CleanSidewalkFrames();
		}
		
		/// <summary>
		/// Raises OnRemoveSidewalkFrame only; nothing happens if there are no subscribers.
		/// </summary>
		public void RemoveFrame_Sidewalk (Brivenex.City.Infrastructure.Sidewalk.Piece piece) {
			if(piece == null) { return; }
			
			/* Remove Frame */
			if(OnRemoveSidewalkFrame != null) { OnRemoveSidewalkFrame(piece.SectionKey, piece.Key); }
		}
		
		/// <summary>
		/// Removes stale sidewalk frames with the same restart-per-removal loop as CleanRoadFrames.
		/// </summary>
		public void CleanSidewalkFrames () {
			Section[] frames;
			bool found = true;
			
			while(found) {
				found = false;
				frames = SidewalkFrames.ToArray();
				
				for(int i = 0; i < frames.Length; i++) {
					Brivenex.City.Infrastructure.Sidewalk.Piece piece = Brivenex.City.Infrastructure.Sidewalk.Sidewalk.Instance.get_Piece(frames[i].SidewalkFrameData.SectionKey, frames[i].SidewalkFrameData.PieceKey);
					if(piece == null || piece.Constructed) {
						if(frames[i].SidewalkFrameData != null) {
							frames[i].SidewalkFrameData.Remove();
						}
						SidewalkFrames.Remove(frames[i]);
						
						found = true;
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the first queued sidewalk frame data matching both keys, or null.
		/// </summary>
		public Brivenex.City.Infrastructure.Sidewalk.FrameData GetFrame_Sidewalk (int sectionKey, int pieceKey) {
			Section[] frames = SidewalkFrames.ToArray();
			foreach(Section frame in frames) {
				if(frame != null && frame.SidewalkFrameData != null) {
					if(frame.SidewalkFrameData.SectionKey == sectionKey && frame.SidewalkFrameData.PieceKey == pieceKey) {
						return frame.SidewalkFrameData;
					}
				}
			}
			return null;
		}
		
		/*
		 * Event
		 */
		private void OnRoadPieceKeyUpdate (int originalSectionKey, int newSectionKey, int originalPieceKey, int newPieceKey) {
			for(int i = 0; i < RoadFrames.Count; i++) {
				if(RoadFrames[i].RoadFrameData != null) {
					RoadFrames[i].RoadFrameData.OnPieceKeyUpdate(originalSectionKey, newSectionKey, originalPieceKey, newPieceKey);
				}
			}
		}
		
		/// <summary>
		/// Same renumbering pass for sidewalk frames.
		/// </summary>
		private void OnSidewalkPieceKeyUpdate (int originalSectionKey, int newSectionKey, int originalPieceKey, int newPieceKey) {
			for(int i = 0; i < SidewalkFrames.Count; i++) {
				if(SidewalkFrames[i].SidewalkFrameData != null) {
					SidewalkFrames[i].SidewalkFrameData.OnPieceKeyUpdate(originalSectionKey, newSectionKey, originalPieceKey, newPieceKey);
				}
			}
		}
		
		/// <summary>
		/// Plays the frame's visual effect: ROAD and INTERSECTION sections use road frame data,
		/// SIDEWALK uses sidewalk frame data, and other actions play nothing.
		/// </summary>
		private void PlayFrameEffect (Section section) {
			if(section == null) { return; }
			
			if(section.HasTarget()) {
				if(section.SectionAction == SectionAction.ROAD && section.RoadFrameData != null && section.RoadFrameData.Frame != null) {
					section.RoadFrameData.Frame.Play();
				} else if(section.SectionAction == SectionAction.INTERSECTION && section.RoadFrameData != null && section.RoadFrameData.Frame != null) {
					section.RoadFrameData.Frame.Play();
				} else if(section.SectionAction == SectionAction.SIDEWALK && section.SidewalkFrameData != null && section.SidewalkFrameData.Frame != null) {
					section.SidewalkFrameData.Frame.Play();
				}
			}
		}
		
		/*
		 * Actions
		 */
		public void DissolveIn (int index) {
		}
		
		/* Particles */
		public void CreateParticle (Section section, float duration) {
			// Spawns a particle effect at the site whose key matches the section's key; nothing is
			// spawned if there is no mesh or no matching site.
			Brivenex.Mesh.Data meshData = section.GetMeshData();
			
			/* Check */
			if(meshData != null) {
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(ConstructionSiteData[i].Key == section.Key) {
						/* Determine which Effect Path to use */
						string effectPath = "Construction/Particles/ConstructionParticle_Smoke";
						// Shorter actions get lighter effects: for example 0.3 picks sparks, 0.7
						// picks advanced smoke, and 1.0 or more picks plain smoke.
						if(duration < 0.5f) {
							effectPath = "Construction/Particles/ConstructionParticle_Sparks";
						} else if(duration < 1.0f) {
							effectPath = "Construction/Particles/ConstructionParticle_AdvancedSmoke";
						} else {
							effectPath = "Construction/Particles/ConstructionParticle_Smoke";
						}
						
						/* New Effect */
						ParticleEffect particles = GameObject.Instantiate(Resources.Load(effectPath, typeof(ParticleEffect))) as ParticleEffect;
						if(particles != null) {
							// The effect is placed at the site's position, not at the section's
							// own location.
							particles.transform.position = ConstructionSiteData[i].Position;
							particles.Initialize(meshData, duration);
						}
						
						/* Set values */
  						break;
					}
				}
			}
		}
		
		/* Action */
		public void PerformAction (Section section, float delay) {
			/* Add new Action */
			Actions.Add(new Action(section, delay));
			
			/* Particles */
			if(section.SectionType == SectionType.MESH) {
				// Only MESH sections get particles, and the action delay doubles as the effect's
				// duration.
				CreateParticle(section, delay);
			}
		}
		
		/// <summary>
		/// Applies a finished action: structure parts are added to the site whose key equals the
		/// section's key and that site's section is marked complete, while road, intersection and
		/// sidewalk sections build their piece.
		/// </summary>
		private void DoAction (Section section) {
       		/* Null */
			if(section == null) { return; }
			
			/* Check */
			bool found = false;
			
			switch(section.SectionAction) {
				/* Structure */
				case SectionAction.FOUNDATION:
				// FOUNDATION sections finish with no change to any site.
				break;
				
				#region Mesh
				case SectionAction.SOLE_PLATE:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					// The found flag limits each action to the first site with a matching key; if
					// none matches, nothing happens.
					if(!found && ConstructionSiteData[i].Key == section.Key) {
  						ConstructionSiteData[i].AddMeshData(section.GetMeshData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				
				case SectionAction.TOP_PLATE:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
  						ConstructionSiteData[i].AddMeshData(section.GetMeshData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				
				case SectionAction.CORNER_STUD:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
  						ConstructionSiteData[i].AddMeshData(section.GetMeshData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				
				case SectionAction.STUD:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
  						ConstructionSiteData[i].AddMeshData(section.GetMeshData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				
				case SectionAction.KING_STUD:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
  						ConstructionSiteData[i].AddMeshData(section.GetMeshData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				
				case SectionAction.TRIMMER:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
  						ConstructionSiteData[i].AddMeshData(section.GetMeshData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				
				case SectionAction.HEADER:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
  						ConstructionSiteData[i].AddMeshData(section.GetMeshData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				
				case SectionAction.CRIPPLE_STUD:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
  						ConstructionSiteData[i].AddMeshData(section.GetMeshData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				
				case SectionAction.SILL:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
  						ConstructionSiteData[i].AddMeshData(section.GetMeshData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				#endregion
				
				#region Item
				case SectionAction.ITEM:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
						ConstructionSiteData[i].AddItem(section.GetDesignData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				#endregion
				
				/* Detail */
				#region Mesh
				case SectionAction.WALL_COVER:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
  						ConstructionSiteData[i].AddMeshData(section.GetMeshData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				
				case SectionAction.FLOOR_COVER:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
  						ConstructionSiteData[i].AddMeshData(section.GetMeshData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				#endregion
				
				#region Mesh - Painted
				case SectionAction.WALL_PAINT:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
						// Painted surfaces use AddMesh with the section's path rather than
						// AddMeshData.
						ConstructionSiteData[i].AddMesh(section.GetMeshData(), section.GetPath());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				#endregion
				
				#region Mesh - Painted
				case SectionAction.FLOOR_PAINT:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
						ConstructionSiteData[i].AddMesh(section.GetMeshData(), section.GetPath());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				#endregion
				
				#region Roof
				case SectionAction.ROOF:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
						ConstructionSiteData[i].AddRoof(section.GetRoofData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				#endregion
				
				#region Staircase
				case SectionAction.STAIRCASE:
				for(int i = 0; i < ConstructionSiteData.Count; i++) {
					if(!found && ConstructionSiteData[i].Key == section.Key) {
						ConstructionSiteData[i].AddStaircase(section.GetDesignData());
						ConstructionSiteData[i].CompleteSection();
				  		found = true;
      				}
					if(found) { break; }
				}
				break;
				#endregion
				
				/* Road */
				case SectionAction.ROAD:
				// Road, intersection and sidewalk all go through Construct_Piece(Section), which
				// picks the right system from the section type.
				Construct_Piece(section);
				break;
				
				case SectionAction.INTERSECTION:
				Construct_Piece(section);
				break;
				
				/* Sidewalk */
				case SectionAction.SIDEWALK:
				Construct_Piece(section);
				break;
			}
		}
	}
}
