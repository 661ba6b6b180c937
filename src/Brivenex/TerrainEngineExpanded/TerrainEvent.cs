/*
 * Holds the inspector settings and runtime state of one terrain event. The settings cover the
 * trigger, event type, voxel type, volume range, compare type and distance and interval limits.
 * The runtime state covers the next update times, the last check positions, the enabled flag and
 * the created object. All of these are exposed as properties for the owning TerrainEvents to read
 * and update. Initialize must give the owner and the target transform before Instantiate runs,
 * because Instantiate reads both.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Brivenex.TerrainEngineExpanded
{
    [System.Serializable]
    public class TerrainEvent
    {
        [SerializeField] private string m_Name;
        [SerializeField] private VoxelTriggers m_Trigger;
        [SerializeField] private EventTypes m_EventType;
        [SerializeField] private int m_VoxelType = 1;

        [SerializeField] private GameObject m_EventObject;
        [SerializeField] private float m_DeactiveTime;
        [SerializeField] private float m_MinVolume;
        /// <summary>
        /// The volume range defaults to 0 to 1.
        /// </summary>
        [SerializeField] private float m_MaxVolume = 1;
        [SerializeField] private int m_PreviousType = -1;
        [SerializeField] private bool m_CheckActive = true;

        public float MinDistanceForActive;
        public float UpdateActiveInterval;
        public float MinDistanceForDisable;
        public float UpdateDisableInterval;
        public bool FollowParent;
        public bool FollowTerriainHeight;

        [HideInInspector] private GameObject m_CreatedObject;
        [HideInInspector] private float m_NextActiveUpdate;
        [HideInInspector] private float m_NextDisableUpdate;
        [HideInInspector] private Vector3 m_LastActiveCheck;
        [HideInInspector] private Vector3 m_LastDisableCheck;
        [HideInInspector] private bool m_IsEnabled;
        public bool IsActive; //External
        public bool OnlyOneObject;
        public float DestroyTimeAfterDisable;

        /// <summary>
        /// Set only by Initialize. Instantiate places the created object from this target's
        /// position, scale and parent.
        /// </summary>
        private Transform m_Target;
        private TerrainEvents m_TerrainEvents;

        [SerializeField] private UnityEvent m_Event;
        [SerializeField] private CompareType m_CompareType;

        public string Name { get { return m_Name; } set { m_Name = value; } }
        public VoxelTriggers Trigger { get { return m_Trigger; } set { m_Trigger = value; } }
        public EventTypes EventType { get { return m_EventType; } set { m_EventType = value; } }

        public GameObject EventObject { get { return m_EventObject; } set { m_EventObject = value; } }
        public float DeactiveTime { get { return m_DeactiveTime; } set { m_DeactiveTime = value; } }
        public UnityEvent Event { get { return m_Event; } set { m_Event = value; } }
        public CompareType CompareType { get { return m_CompareType; } set { m_CompareType = value; } }

        public int VoxelType { get { return m_VoxelType; } set { m_VoxelType = value; } }

        public float MinVolume { get { return m_MinVolume; } set { m_MinVolume = value; } }
        public float MaxVolume { get { return m_MaxVolume; } set { m_MaxVolume = value; } }
        public int PreviousType { get { return m_PreviousType; } set { m_PreviousType = value; } }
        public bool CheckActive { get { return m_CheckActive; } set { m_CheckActive = value; } }

        public GameObject CreatedObject { get { return m_CreatedObject; } set { m_CreatedObject = value; } }
        public Vector3 LastActiveCheck { get { return m_LastActiveCheck; } set { m_LastActiveCheck = value; } }
        public Vector3 LastDisableCheck { get { return m_LastDisableCheck; } set { m_LastDisableCheck = value; } }
        public float NextActiveUpdate { get { return m_NextActiveUpdate; } set { m_NextActiveUpdate = value; } }
        public float NextDisableUpdate { get { return m_NextDisableUpdate; } set { m_NextDisableUpdate = value; } }
        public bool IsEnabled { get { return m_IsEnabled; } set { m_IsEnabled = value; } }

        public void Initialize(TerrainEvents terrainEvents, Transform target)
        {
            m_TerrainEvents = terrainEvents;
            m_Target        = target;
        }

        /// <summary>
        /// The UnityEvent fires only when it has persistent listeners. Listeners added at runtime
        /// alone are not invoked.
        /// </summary>
        public void Invoke()
        {
            if (Event != null && Event.GetPersistentEventCount() > 0)
            {
                Event.Invoke();
            }
        }

        /// <summary>
        /// A new copy is made unless OnlyOneObject is set and an earlier copy still exists. After
        /// DeactiveTime, Unity destroys that copy and CreatedObject then compares equal to null, so
        /// the next call creates a fresh one. The copy takes the target's position and local scale,
        /// and its parent is the target's parent or none.
        /// </summary>
        public void Instantiate()
        {
            if (EventObject != null)
            {
                if (OnlyOneObject == false || CreatedObject == null)
                {
                    CreatedObject = GameObject.Instantiate(EventObject);
                }

                CreatedObject.transform.position    = m_Target.position;
                CreatedObject.transform.localScale  = m_Target.localScale;
                CreatedObject.transform.parent      = FollowParent == true ? m_Target.parent : null;

                if (FollowTerriainHeight == true)
                {
                    // The query point starts at the target's x and z with y set to int.MaxValue.
                    // Its height comes from the current block's lower height for the Ground voxel
                    // tag, and only y is replaced.
                    Vector3 position = m_Target.position;

                    position.y = int.MaxValue;

                    float height = m_TerrainEvents.TerrainObject.CurrentBlock.GetLowerHeight(position, (byte)VoxelTags.Ground).y;

                    CreatedObject.transform.position = new Vector3(CreatedObject.transform.position.x,
                                                                   height,
                                                                   CreatedObject.transform.position.z);
                }

                ActionProcessor.SetGameObjectState(CreatedObject, true, true);

                // A DeactiveTime of 0 leaves the copy alive indefinitely.
                if (DeactiveTime != 0)
                {
                    GameObject.Destroy(CreatedObject, DeactiveTime);
                }
            }
        }
    }

}
