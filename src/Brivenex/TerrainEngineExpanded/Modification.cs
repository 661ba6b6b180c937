/*
 * Drives a voxel-editing reticle. Every frame it follows the game camera's cast onto layer 8 and
 * snaps to the terrain's voxel grid. Action then applies the active cube or sphere modifier and
 * removes world items inside the edited shape. The style, scale and modification-type setters keep
 * both modifiers in step and raise static events afterwards. ValidPosition is switched through
 * SetValid and picks the reticle material's texture offset. Remove waits for the active modifier's
 * pending flush, then resets the camera target and destroys this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Brivenex.Input;
using Brivenex.Items;
using Brivenex.Player;
using Brivenex.Camera;
using Brivenex.City;
using Brivenex.City.Traffic;

namespace Brivenex.TerrainEngineExpanded
{
    public class Modification : MonoBehaviour
    {
        /// <summary>
        /// Local offset given to the cube modifier while the height is locked. SetScale overwrites
        /// it from the chosen ModificationScale.
        /// </summary>
        public Vector3  LockedOffset = new Vector3(0, 0.5f, 0);

        [SerializeField]
        public ModificationStyle    ModificationStyle;
        [SerializeField]
        public VoxelModificationType    VoxelModificationType;
        /// <summary>
        /// Set through SetValid. While it is false, Action does nothing and the reticle shows the
        /// invalid texture offset.
        /// </summary>
        [SerializeField]
        public bool ValidPosition = true;
        [SerializeField]
        public bool LockHeight;

        [SerializeField]
        public Transform    container_Cube;
        [SerializeField]
        public CubeModifier CubeModifier;
        [SerializeField]
        public Transform    transform_Cube;

        [SerializeField]
        public SphereModifier   SphereModifier;

        [SerializeField]
        public Material Material;
        /// <summary>
        /// Layer mask that PlayerLocator tests trigger colliders against to decide validity.
        /// </summary>
        [SerializeField]
        public LayerMask    InvalidLayers;

        [SerializeField]
        public float    Speed = 2.0f;

        /// <summary>
        /// Set by UpdateStrictVoxel when the snapped position differs from PreviousPosition, and
        /// cleared after a successful edit. A second Action on the same voxel therefore does
        /// nothing until the reticle moves.
        /// </summary>
        [SerializeField]
        public bool HasMoved = false;
        [SerializeField]
        public Vector3  PreviousPosition;

        /// <summary>
        /// Presets addressed by index in SetScale. Initialize uses index 0, so the array needs at
        /// least one entry whenever either modifier is assigned.
        /// </summary>
        [SerializeField]
        public ModificationScale[]  ModificationScale;

        public bool DebugBreak;


        // Event Management
        //
		public delegate void TerrainModificationChange ();             
		/// <summary>
		/// The three events carry no arguments. Each is raised after the matching change has been
		/// applied to the modifiers.
		/// </summary>
		public static event TerrainModificationChange OnTerrainModificationStyleChange;
		public static event TerrainModificationChange OnTerrainModificationScaleChange;
		public static event TerrainModificationChange OnTerrainModificationTypeChange;



        /// <summary>
        /// Initialize runs on every enable, so re-enabling resets the style, scale, type and
        /// terrain type. The sprint input's bool goes straight to SetHeightLock.
        /// </summary>
        void OnEnable()
        {
            Initialize ();

            BuildanautInput.OnSprintEvent += SetHeightLock;
        }

        void OnDisable()
        {
            BuildanautInput.OnSprintEvent -= SetHeightLock;
        }

        /// <summary>
        /// Settings are applied in order: cube style, scale preset 0, remove-volume type and
        /// terrain type 1. The camera target height is then set to 4. If CubeModifier is missing,
        /// SetStyle switches to the sphere instead.
        /// </summary>
        public void Initialize ()
        {
            LockHeight = false;

            SetStyle (ModificationStyle.CUBE);
            SetScale (0);
            SetModificationType (VoxelModificationType.REMOVE_VOLUME);
            SetTerrainType (1);

            Player.Player.Instance.CameraTarget.SetHeight (4.0f, false);
        }

        void Update ()
        {
            Position ();
        }

        /// <summary>
        /// If the camera cast finds nothing, the reticle stays where it is and HasMoved keeps its
        /// last value.
        /// </summary>
        private void Position ()
        {
            if (Brivenex.Camera.GameCamera.Instance != null)
            {
                Vector3? target = Brivenex.Camera.GameCamera.Instance.CameraCast (50f, 3f, (1 << 8));

                if (target != null)
                {
                    // While locked, x and z follow the hit but y keeps the current height, rounded
                    // up. For example, a y of 12.3 becomes 13 and then holds, so the reticle
                    // slides level across slopes. The cube modifier gets LockedOffset each frame,
                    // which replaces the local position SetScale gave it.
                    if (LockHeight == true)
                    {
                        if (CubeModifier != null)
                        {
                            this.CubeModifier.transform.localPosition = LockedOffset;
                        }
                        this.transform.position = new Vector3 (Mathf.Round (target.Value.x), Mathf.Ceil (this.transform.position.y), Mathf.Round (target.Value.z));

                        UpdateStrictVoxel ();
                    }
                    else
                    {
                        if (CubeModifier != null)
                        {
                            this.CubeModifier.transform.localPosition = Vector3.zero;
                        }
                        // Unlocked, all three axes are rounded from the hit point and the cube
                        // modifier sits at its parent's origin.
                        this.transform.position = new Vector3 (Mathf.Round (target.Value.x), Mathf.Round (target.Value.y), Mathf.Round (target.Value.z));

                        UpdateStrictVoxel ();
                    }
                }
            }
        }

        /// <summary>
        /// The engine's strict voxel position replaces the rounded one. The result is then compared
        /// with PreviousPosition, which is only updated after a successful edit.
        /// </summary>
        public void UpdateStrictVoxel ()
        {
            Vector3 strictPosition = TerrainManager.Instance.Informations.GetStrictVoxelPosition (this.transform.position);

            this.transform.position = strictPosition;

            if (object.Equals (PreviousPosition, this.transform.position) == false)
            {
                HasMoved = true;
            }
            else
            {
                HasMoved = false;
            }
        }

        /// <summary>
        /// An edit needs three things: a valid position, a move since the last edit, and a height
        /// above 10. For example, a reticle at y 10 does nothing. It is also skipped while the
        /// active modifier's previous flush is unfinished. On success the position is recorded and
        /// items in the shape are removed. DebugBreak pauses the editor whether or not an edit
        /// happened.
        /// </summary>
        public void Action ()
        {
            if (ValidPosition == true)
            {
                if (HasMoved == true)
                {
                    if (this.transform.position.y > 10f)
                    {
                        switch (ModificationStyle)
                        {
                        case ModificationStyle.CUBE:

                            if (CubeModifier.IsFlushing () == false)
                            {
                                CubeModifier.ModifyVoxel ();
                                PreviousPosition = this.transform.position;
                                HasMoved = false;

                                RemoveItems ();
                            }
		
                            break;

                        case ModificationStyle.SPHERE:

                            if (SphereModifier.IsFlushing () == false)
                            {
                                SphereModifier.ModifyVoxel ();
                                PreviousPosition = this.transform.position;
                                HasMoved = false;

                                RemoveItems ();
                            }

                            break;
                        }
                    }
                }
            }
            
            if (DebugBreak == true)
            {
                Debug.Log ("<color=magenta>Debug.Break ()</color>");
                Debug.Break ();
            }
        }

        /// <summary>
        /// With only two styles, next and previous both toggle between cube and sphere. The two
        /// methods differ only in their fallback for an unknown style.
        /// </summary>
        public void NextStyle()
        {
            switch (ModificationStyle)
            {
            case ModificationStyle.CUBE:
                SetStyle (ModificationStyle.SPHERE);
                break;
            case ModificationStyle.SPHERE:
                SetStyle (ModificationStyle.CUBE);
                break;
            default:
                SetStyle (ModificationStyle.CUBE);
                break;
            }
        }

        public void PreviousStyle ()
        {
            switch (ModificationStyle)
            {
            case ModificationStyle.CUBE:
                SetStyle (ModificationStyle.SPHERE);
                break;
            case ModificationStyle.SPHERE:
                SetStyle (ModificationStyle.CUBE);
                break;
            default:
                SetStyle (ModificationStyle.SPHERE);
                break;
            }
        }

        /// <summary>
        /// If the requested style's modifier is missing, the method switches to the other style.
        /// The other modifier's object is deactivated so only one reticle shows. The style event is
        /// raised only when a style is actually applied.
        /// </summary>
        public void SetStyle (ModificationStyle style)
        {
            switch (style)
            {
            case ModificationStyle.CUBE:

                if (CubeModifier == null)
                {
                    SetStyle (ModificationStyle.SPHERE);
                    return;
                }

                ModificationStyle = ModificationStyle.CUBE;

                CubeModifier.gameObject.SetActive (true);
                if (SphereModifier != null)
                {
                    SphereModifier.gameObject.SetActive (false);
                }
        
                if (OnTerrainModificationStyleChange != null)
                {
                    OnTerrainModificationStyleChange ();
                }

                break;

            case ModificationStyle.SPHERE:

                if (SphereModifier == null)
                {
                    SetStyle (ModificationStyle.CUBE);
                    return;
                }

                ModificationStyle = ModificationStyle.SPHERE;

                SphereModifier.gameObject.SetActive (true);
                if (CubeModifier != null)
                {
                    CubeModifier.gameObject.SetActive (false);
                }
        
                if (OnTerrainModificationStyleChange != null)
                {
                    OnTerrainModificationStyleChange ();
                }

                break;

            default:
                SetStyle (ModificationStyle.CUBE);
                break;
            }
        }

        /// <summary>
        /// Cube width, height and depth and the reticle transforms come from the preset. The cube
        /// modifier's local position is reset to (0, -0.5, 0), but Position overrides it each frame
        /// the camera cast hits. The sphere takes Size and its reticle scale. The scale event fires
        /// even if neither modifier is set.
        /// </summary>
        public void SetScale (int value)
        {
            if (CubeModifier != null)
            {
                CubeModifier.Width      = ModificationScale [value].Width;
                CubeModifier.Height     = ModificationScale [value].Height;
                CubeModifier.Depth      = ModificationScale [value].Depth;

                container_Cube.localPosition            = ModificationScale [value].position_Container_Cube;
                transform_Cube.localPosition            = ModificationScale [value].position_Reticle_Cube;
                CubeModifier.transform.localPosition    = new Vector3 (0f, -0.5f, 0f);
                CubeModifier.transform.localScale       = ModificationScale [value].scale_Reticle_Cube;

                LockedOffset = ModificationScale [value].LockedOffset;
            }

            if (SphereModifier != null)
            {
                SphereModifier.Size                 = ModificationScale [value].Size;
                SphereModifier.transform.localScale = ModificationScale [value].scale_Reticle_Sphere;
            }

            if (OnTerrainModificationScaleChange != null)
            {
                OnTerrainModificationScaleChange ();
            }
        }

        /// <summary>
        /// Cycles SET_TYPE_SET_VOLUME, then REMOVE_VOLUME, then SET_TYPE, then
        /// REMOVE_VOLUME_IF_TYPE, then back to the start. Any other type is left unchanged, and no
        /// event is raised for it.
        /// </summary>
        public void NextModificationType ()
        {
            switch (VoxelModificationType)
            {
            case VoxelModificationType.SET_TYPE_SET_VOLUME:
                SetModificationType (VoxelModificationType.REMOVE_VOLUME);
                break;

            case VoxelModificationType.REMOVE_VOLUME:
                SetModificationType (VoxelModificationType.SET_TYPE);
                break;

            case VoxelModificationType.SET_TYPE:
                SetModificationType (VoxelModificationType.REMOVE_VOLUME_IF_TYPE);
                break;

            case VoxelModificationType.REMOVE_VOLUME_IF_TYPE:
                SetModificationType (VoxelModificationType.SET_TYPE_SET_VOLUME);
                break;

            default:
                break;
            }
        }

        /// <summary>
        /// Walks the same four-type cycle as NextModificationType in the opposite direction.
        /// </summary>
        public void PreviousModificationType ()
        {
            switch (VoxelModificationType)
            {
            case VoxelModificationType.SET_TYPE_SET_VOLUME:
                SetModificationType (VoxelModificationType.REMOVE_VOLUME_IF_TYPE);
                break;

            case VoxelModificationType.REMOVE_VOLUME:
                SetModificationType (VoxelModificationType.SET_TYPE_SET_VOLUME);
                break;

            case VoxelModificationType.SET_TYPE:
                SetModificationType (VoxelModificationType.REMOVE_VOLUME);
                break;

            case VoxelModificationType.REMOVE_VOLUME_IF_TYPE:
                SetModificationType (VoxelModificationType.SET_TYPE);
                break;

            default:
                break;
            }
        }

        /// <summary>
        /// Volume starts at 1. While the position is valid, SET_TYPE_SET_VOLUME keeps volume 1 and
        /// the other three types use 10. Each type also moves the material texture's vertical
        /// offset to its own row: 0, 0.25, 0.5 or 0.75. While invalid, the switch is skipped, so
        /// both modifiers get volume 1 and the invalid offset stays shown.
        /// </summary>
        public void SetModificationType (VoxelModificationType type)
        {
            float volume = 1.0f;

            VoxelModificationType = type;

            if (ValidPosition == true)
            {
                switch (VoxelModificationType)
                {
                case VoxelModificationType.SET_TYPE_SET_VOLUME:
                    volume = 1f;
                    Material.SetTextureOffset ("_MainTex", new Vector2 (0f, 0f));
                    break;

                case VoxelModificationType.REMOVE_VOLUME:
                    volume = 10f;
                    Material.SetTextureOffset ("_MainTex", new Vector2 (0f, 0.25f));
                    break;

                case VoxelModificationType.SET_TYPE:
                    volume = 10f;
                    Material.SetTextureOffset ("_MainTex", new Vector2 (0f, 0.5f));
                    break;

                case VoxelModificationType.REMOVE_VOLUME_IF_TYPE:
                    volume = 10f;
                    Material.SetTextureOffset ("_MainTex", new Vector2 (0f, 0.75f));
                    break;

                default:
                    break;
                }
            }

            if (CubeModifier != null)
            {
                CubeModifier.Volume = volume;
                CubeModifier.ModType = type;
            }

            if (SphereModifier != null)
            {
                SphereModifier.Volume = volume;
                SphereModifier.ModType = type;
            }

            if (OnTerrainModificationTypeChange != null)
            {
                OnTerrainModificationTypeChange ();
            }
        }

        /// <summary>
        /// The same voxel type index goes to both modifiers, so switching style keeps the chosen
        /// terrain type.
        /// </summary>
        public void SetTerrainType (int index)
        {
            if (CubeModifier != null)
            {
                CubeModifier.VoxelType = index;
            }

            if (SphereModifier != null)
            {
                SphereModifier.VoxelType = index;
            }
        }

        public void SetHeightLock (bool state)
        {
            LockHeight = state;
        }

        /// <summary>
        /// The method acts only on a real change. Repeated calls from PlayerLocator's OnTriggerStay
        /// therefore do nothing after the first. Invalid shows the (0.25, 0) offset for every type;
        /// valid restores the offset row of the current type.
        /// </summary>
        public void SetValid (bool state)
        {
            if (ValidPosition != state)
            {
                ValidPosition = state;

                if (ValidPosition == true)
                {
                    switch (VoxelModificationType)
                    {
                    case VoxelModificationType.SET_TYPE_SET_VOLUME:
                        Material.SetTextureOffset ("_MainTex", new Vector2 (0f, 0f));
                        break;

                    case VoxelModificationType.REMOVE_VOLUME:
                        Material.SetTextureOffset ("_MainTex", new Vector2 (0f, 0.25f));
                        break;

                    case VoxelModificationType.SET_TYPE:
                        Material.SetTextureOffset ("_MainTex", new Vector2 (0f, 0.5f));
                        break;

                    case VoxelModificationType.REMOVE_VOLUME_IF_TYPE:
                        Material.SetTextureOffset ("_MainTex", new Vector2 (0f, 0.75f));
                        break;

                    default:
                        break;
                    }
                }
                else
                {
                    Material.SetTextureOffset ("_MainTex", new Vector2 (0.25f, 0f));
                }
            }
        }

        /// <summary>
        /// If the active modifier has no FlushAction, the coroutine finishes before its first
        /// yield, so the object is destroyed at once.
        /// </summary>
        public void Remove ()
        {
            StartCoroutine (Removal ());
        }

        /// <summary>
        /// Polls once per frame until the active style's flush reports done, so the object is not
        /// destroyed while its edit is still being applied.
        /// </summary>
        IEnumerator Removal ()
        {
            switch (ModificationStyle)
            {
            case ModificationStyle.CUBE:
                {
                    if (CubeModifier.FlushAction != null)
                    {
                        while (CubeModifier.FlushAction.IsDone () == false)
                        {
                            yield return null;
                        }
                    }

                    break;
                }

            case ModificationStyle.SPHERE:
                {
                    if (SphereModifier.FlushAction != null)
                    {
                        while (SphereModifier.FlushAction.IsDone () == false)
                        {
                            yield return null;
                        }
                    }

                    break;
                }

            default:
                break;
            }

            Destroy ();
        }

        /// <summary>
        /// The camera target is reset before the GameObject is destroyed.
        /// </summary>
        void Destroy ()
        {
            Player.Player.Instance.CameraTarget.Reset (true);

            GameObject.Destroy (this.gameObject);
        }

        /// <summary>
        /// Items are left alone when there is no CityControl or when the type is SET_TYPE. Both
        /// casts have zero length on layer 13, so only colliders overlapping the shape are
        /// returned. The box uses half the cube reticle's local scale as its half extents. The
        /// sphere's radius is the reticle's local y scale, for example 2 with the default preset.
        /// Objects with a Director in their children are kept.
        /// </summary>
        void RemoveItems ()
        {
            if (CityControl.Instance == null)
            {
                return;
            }

            if (VoxelModificationType == VoxelModificationType.SET_TYPE)
            {
            }
            else
            {
                RaycastHit[] hits;

                if (ModificationStyle == ModificationStyle.CUBE)
                {
                    hits = Physics.BoxCastAll (transform_Cube.position, CubeModifier.transform.localScale / 2f, Vector3.up, Quaternion.identity, 0f, 1 << 13);
                }
                else if (ModificationStyle == ModificationStyle.SPHERE)
                {
                    hits = Physics.SphereCastAll (SphereModifier.transform.position, SphereModifier.transform.localScale.y, Vector3.up, 0f, 1 << 13);
                }
                else
                {
                    return;
                }
			
                if (hits.Length > 0)
                {
                    foreach (RaycastHit hit in hits)
                    {
                        if (hit.collider != null)
                        {
                            if (hit.collider.gameObject.GetComponentInChildren<Director> () == null)
                            {
                                RemoveItem (hit.collider.gameObject);
                            }
                        }
                    }
                }
            }
        }

        void RemoveItem (GameObject t_object)
        {
            if (t_object != null)
            {
                Item item;
                ItemCollider itemCollider;
			
                // A hit on an ItemCollider is resolved to its parent Item; otherwise an Item on
                // the hit object itself is used.
                itemCollider = t_object.GetComponent<ItemCollider> ();
			
                if (itemCollider != null)
                {
                    item = itemCollider.Parent;
                }
                else
                {
                    item = t_object.GetComponent<Item> ();
                }
			
                if (item != null)
                {
                    // Data is refreshed before its type is read. Only items of the world (NATURE
                    // to TRAFFIC) are removed.
                    item.Data = item.GetData ();
				
                    if (item.Data.ItemType <= ItemType.TRAFFIC)
                    {
                        CityControl.Instance.ItemControl.Remove (item, true, true);
                    }
                }
            }
        }










    }

    /// <summary>
    /// One scale preset. Width, Height and Depth size the cube modifier, and Size sizes the sphere
    /// modifier. The vectors place and scale the reticles. LockedOffset replaces
    /// Modification.LockedOffset when the preset is applied.
    /// </summary>
    [System.Serializable]
    public class ModificationScale
    {
        public int    Width = 2;
        public int    Height = 2;
        public int    Depth = 2;

        public Vector3  position_Container_Cube = new Vector3 (0f, 0f, 0f);
        public Vector3  position_Reticle_Cube = new Vector3 (0f, 0.5f, 0f);
        public Vector3  scale_Reticle_Cube = new Vector3 (1f, 1f, 1f);

        public int     Size = 2;
        public Vector3  scale_Reticle_Sphere = new Vector3 (2f, 2f, 2f);
        public Vector3  LockedOffset = new Vector3 (0, 0.5f, 0);
    }
}
