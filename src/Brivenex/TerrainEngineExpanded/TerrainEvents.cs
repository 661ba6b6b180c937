/*
 * Fires configurable TerrainEvent entries based on the voxel that the attached TerrainObject
 * currently occupies. Initialize turns on current-voxel updates and hands each event this
 * component and its transform. OnCurrentVoxelChange tests every event against the current voxel
 * type and volume, then calls SetEvent. SetEvent either fires the event through CallEvent or tears
 * down the event's created object. For active ON_MOVE events, Update also re-fires them after
 * enough travel and disables them when the object barely moves. Both of those checks are throttled
 * by per-event intervals measured in real time.
 */
using Brivenex.Audio;
using Brivenex.Equipment;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace Brivenex.TerrainEngineExpanded
{
    [RequireComponent(typeof(TerrainObject))]

    public class TerrainEvents : MonoBehaviour
    {
        /// <summary>
        /// Initialize, Update and OnCurrentVoxelChange all index this array directly, so a null
        /// array would throw in each of them.
        /// </summary>
        [SerializeField] private TerrainEvent[] m_Events;

        public TerrainEvent[] Events
        {
            get { return m_Events; }
            set { m_Events = value; }
        }

        private TerrainObject m_TerrainObject;

        public TerrainObject TerrainObject
        {
            get
            {
                // Resolved on first access and cached afterwards; RequireComponent keeps a
                // TerrainObject on the same GameObject for GetComponent to find.
                if (m_TerrainObject == null)
                    m_TerrainObject = gameObject.GetComponent(typeof(TerrainObject)) as TerrainObject;

                return m_TerrainObject;
            }
        }

        //****************************************************************************************************
        //****************************************************************************************************

        private void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            // OnCurrentVoxelChange reads CurrentVoxelType and CurrentVoxelVolume from this
            // TerrainObject, which this option asks it to keep updated.
            TerrainObject.SetOption(TerrainObjectOptions.UPDATE_CURRENT_VOXEL, true);

            // Initialize is public, so calling it again re-initializes every event in the array.
            for (int EventIndex = 0; EventIndex < Events.Length; EventIndex++)
                Events[EventIndex].Initialize(this, transform);
        }

        private void Update()
        {
            float Distance = 0f;

            for (int EventIndex = 0; EventIndex < Events.Length; EventIndex++)
            {
                // Only events switched on by OnCurrentVoxelChange are processed here, and of those
                // only ON_MOVE triggers do anything.
                if (Events[EventIndex].IsActive == false)
                    continue;

                if (Events[EventIndex].Trigger == VoxelTriggers.ON_MOVE)
                {
                    // A negative UpdateActiveInterval turns the re-fire check off;
                    // realtimeSinceStartup keeps the throttle independent of Time.timeScale.
                    if (Events[EventIndex].UpdateActiveInterval >= 0 && Time.realtimeSinceStartup >= Events[EventIndex].NextActiveUpdate)
                    {
                        Events[EventIndex].NextActiveUpdate = Time.realtimeSinceStartup + Events[EventIndex].UpdateActiveInterval;

                        Distance = Vector3.Distance(Events[EventIndex].LastActiveCheck, transform.position);

                        // A MinDistanceForActive of 0 fires on every interval. Otherwise distance
                        // is measured from the last fire, because LastActiveCheck only advances
                        // here. With a minimum of 2, two straight moves of 1.5 fire once, on the
                        // second check, at 3 units.
                        if (Events[EventIndex].MinDistanceForActive == 0 || Distance >= Events[EventIndex].MinDistanceForActive)
                        {
                            Events[EventIndex].IsEnabled = true;
                            Events[EventIndex].LastActiveCheck = transform.position;

                            CallEvent(Events[EventIndex]);
                        }
                    }

                    if (Events[EventIndex].UpdateDisableInterval >= 0 && Time.realtimeSinceStartup >= Events[EventIndex].NextDisableUpdate)
                    {
                        // There is nothing to disable until a re-fire has set IsEnabled; leaving
                        // here also leaves NextDisableUpdate unchanged.
                        if (Events[EventIndex].IsEnabled == false)
                            continue;

                        Events[EventIndex].NextDisableUpdate = Time.realtimeSinceStartup + Events[EventIndex].UpdateDisableInterval;

                        Distance = Vector3.Distance(Events[EventIndex].LastDisableCheck, transform.position);

                        // Unlike LastActiveCheck, this anchor advances on every check, so Distance
                        // is the travel during one interval. With an interval of 1 and
                        // MinDistanceForDisable of 0.5, moving 0.2 in about a second disables the
                        // event.
                        Events[EventIndex].LastDisableCheck = transform.position;

                        if (Events[EventIndex].MinDistanceForDisable != 0 && Distance < Events[EventIndex].MinDistanceForDisable)
                        {
                            Events[EventIndex].IsEnabled = false;
                            // Moving the active anchor to the current position means the object
                            // must travel MinDistanceForActive from where it slowed before the
                            // event fires again.
                            Events[EventIndex].LastActiveCheck = transform.position;

                            if (Events[EventIndex].CreatedObject != null)
                                ActionProcessor.SetGameObjectState(Events[EventIndex].CreatedObject, false, true);
                        }
                    }
                }
            }
        }

        //****************************************************************************************************

        public void OnCurrentVoxelChange(TerrainObject Object)
        {
            // IsActive is reset for each event, so a CompareType that matches none of the branches
            // below counts as not matching.
            bool IsActive = false;

            for (int EventIndex = 0; EventIndex < Events.Length; EventIndex++)
            {
                IsActive = false;

                if (Events[EventIndex].CompareType == CompareType.EQUAL)
                {
                    if (Events[EventIndex].VoxelType == Object.CurrentVoxelType)
                    {
                        if (Events[EventIndex].MinVolume <= Object.CurrentVoxelVolume)
                        {
                            IsActive = true;
                        }
                    }
                }

                else if (Events[EventIndex].CompareType == CompareType.DIFFFERENT)
                {
                    if (Events[EventIndex].VoxelType != Object.CurrentVoxelType)
                    {
                        if (Events[EventIndex].MinVolume <= Object.CurrentVoxelVolume)
                        {
                            IsActive = true;
                        }
                    }
                }

                else if (Events[EventIndex].CompareType == CompareType.DIFFERENT_OR_VOLUME)
                {
                    if (Events[EventIndex].VoxelType != Object.CurrentVoxelType)
                    {
                        IsActive = true;
                    }

                    else

                    if (Events[EventIndex].VoxelType == Object.CurrentVoxelType)
                    {
                        // The volume test flips here. EQUAL and DIFFFERENT need at least
                        // MinVolume, while this case matches the same type at or below it. With
                        // MinVolume 0.5, volume 0.3 matches but 0.8 does not.
                        if (Object.CurrentVoxelVolume <= Events[EventIndex].MinVolume)
                        {
                            IsActive = true;
                        }
                    }
                }

                else if (Events[EventIndex].CompareType == CompareType.EMPTY_OR_VOLUME)
                {
                    // Voxel type 0 matches whatever the event's VoxelType is. A different
                    // non-empty type never matches, and the same type uses the at-or-below volume
                    // test.
                    if (Object.CurrentVoxelType == 0)
                    {
                        IsActive = true;
                    }

                    else

                    if (Events[EventIndex].VoxelType == Object.CurrentVoxelType)
                    {
                        if (Object.CurrentVoxelVolume <= Events[EventIndex].MinVolume)
                        {
                            IsActive = true;
                        }
                    }
                }

                if (IsActive == true)
                {
                    // With CheckActive, only the change from inactive to active calls SetEvent.
                    // Without it, SetEvent(true) runs on every call while matching, so ON_ENTER
                    // events fire repeatedly.
                    if (Events[EventIndex].CheckActive == false || (Events[EventIndex].CheckActive == true && Events[EventIndex].IsActive == false))
                    {
                        Events[EventIndex].IsActive = true;

                        SetEvent(Events[EventIndex], true);
                    }
                }

                else

                if (Events[EventIndex].CheckActive == false || (Events[EventIndex].CheckActive == true && Events[EventIndex].IsActive == true))
                {
                    // This mirrors the enter case: with CheckActive, SetEvent(false) runs only if
                    // the event was active; without it, every non-matching call runs it.
                    Events[EventIndex].IsActive = false;

                    SetEvent(Events[EventIndex], false);
                }
            }
        }

        //****************************************************************************************************

        public void SetEvent(TerrainEvent Event, bool Active)
        {
            // Both movement anchors restart here, so Update measures travel from the moment the
            // event was entered or left.
            Event.LastActiveCheck = transform.position;
            Event.LastDisableCheck = transform.position;

            // Only the edge that matches the trigger fires. Every other combination falls through
            // to the CreatedObject teardown, including both edges of an ON_MOVE event.
            if ((Active == false && Event.Trigger == VoxelTriggers.ON_LEAVE) || (Active == true && Event.Trigger == VoxelTriggers.ON_ENTER))
            {
                CallEvent(Event);
            }

            else

            if (Event.CreatedObject != null)
            {
                // All effects on any TimedEffectContainer of the created object are disabled
                // before destruction is considered.
                TimedEffectContainer EffectContainer = Event.CreatedObject.GetComponent<TimedEffectContainer>();

                if (EffectContainer != null)
                {
                    if (EffectContainer.Effects.Count > 0)
                    {
                        foreach (TimedEffect Effect in EffectContainer.Effects)
                        {
                            Effect.Disable();
                        }
                    }
                }

                // A negative DestroyTimeAfterDisable keeps the object alive after its effects
                // stop; otherwise it is destroyed after that many seconds.
                if (Event.DestroyTimeAfterDisable >= 0)
                    Destroy(Event.CreatedObject, Event.DestroyTimeAfterDisable);
            }
        }

        //****************************************************************************************************

        public void CallEvent(TerrainEvent Event)
        {
            // Invoke runs first for every EventType, including NONE.
            Event.Invoke();

            switch (Event.EventType)
            {
                case EventTypes.NONE:

                    // NOTHING HAPPENS!

                    break;

                case EventTypes.ACTIVE:

                    if (Event.EventObject != null)
                        Event.EventObject.SetActive(true);

                    break;

                case EventTypes.DISABLE:

                    if (Event.EventObject != null)
                        Event.EventObject.SetActive(false);

                    break;

                case EventTypes.TOGGLE:

                    if (Event.EventObject != null)
                        Event.EventObject.SetActive(Event.EventObject.activeInHierarchy == false);

                    break;

                case EventTypes.INSTANTIATE:

                    // Creation is left entirely to TerrainEvent.Instantiate.
                    Event.Instantiate();

                    break;
            }
        }
    }
}
