/*
 * Renders a rotatable 3D preview of one item. DisplayItem replaces the object on show: it loads
 * either a shared preview mesh carrying the item's material or the item's own prefab from
 * Resources, sets PositionContainer's z distance to fit the object's bounds, and parents the
 * object under RotatorContainer. Rotation angles build up in m_Rotation from MenuInput rotate
 * events and from a constant spin added every frame, and LateUpdate applies them to
 * RotatorContainer. ItemMenu reads Data back when the player confirms.
 */
using UnityEngine;
using Brivenex.Input;

namespace Brivenex.UserInterface.ItemMenu.Preview
{
    public class Preview : MonoBehaviour
    {
        [SerializeField]
        ItemMenu m_ItemMenu;

        [DoNotSerialize]
        public ItemMenu ItemMenu
        {
            get{return m_ItemMenu;}
            set{m_ItemMenu = value;}
        }


        [SerializeField]
        UnityEngine.Camera m_Camera;

        [DoNotSerialize]
        public UnityEngine.Camera Camera
        {
            get{return m_Camera;}
            set{m_Camera = value;}
        }


        [SerializeField]
        Transform m_PositionContainer;

        [DoNotSerialize]
        public Transform PositionContainer
        {
            get{return m_PositionContainer;}
            set{m_PositionContainer = value;}
        }


        [SerializeField]
        Transform m_RotatorContainer;

        [DoNotSerialize]
        public Transform RotatorContainer
        {
            get{return m_RotatorContainer;}
            set{m_RotatorContainer = value;}
        }


        [SerializeField]
        bool m_HasInput = false;

        [DoNotSerialize]
        public bool HasInput
        {
            get{return m_HasInput;}
            set{m_HasInput = value;}
        }


        /// <summary>
        /// Euler angles in degrees: x is driven by vertical input, y by horizontal input plus the
        /// per-frame spin, and z is never changed here.
        /// </summary>
        [SerializeField]
        Vector3 m_Rotation;

        [DoNotSerialize]
        public Vector3 Rotation
        {
            get{return m_Rotation;}
            set{m_Rotation = value;}
        }

        /// <summary>
        /// The setter wraps by a single 360, so 361 becomes 1 and -361 becomes -1, while values
        /// from -360 to 360 are kept as they are. The angle therefore stays within about one turn
        /// of zero as long as each change is smaller than 360.
        /// </summary>
        [DoNotSerialize]
        public float RotationX
        {
            get
            {
                return m_Rotation.x;
            }
            set
            {
                m_Rotation.x = value;
                if (m_Rotation.x > 360)
                {
                    m_Rotation.x -= 360;
                }
                else if (m_Rotation.x < -360)
                {
                    m_Rotation.x += 360;
                }
            }
        }

        [DoNotSerialize]
        public float RotationY
        {
            get
            {
                return m_Rotation.y;
            }
            set
            {
                m_Rotation.y = value;
                if (m_Rotation.y > 360)
                {
                    m_Rotation.y -= 360;
                }
                else if (m_Rotation.y < -360)
                {
                    m_Rotation.y += 360;
                }
            }
        }


        /// <summary>
        /// Scales every rotate value, the automatic spin included; with the default of 2,
        /// LateUpdate's -0.125 becomes -0.25 degrees per frame.
        /// </summary>
        [SerializeField]
        float m_RotationMultiplier = 2f;

        [DoNotSerialize]
        public float RotationMultiplier
        {
            get{return m_RotationMultiplier;}
            set{m_RotationMultiplier = value;}
        }


        [SerializeField]
        GameObject m_PreviewObject;

        [DoNotSerialize]
        public GameObject PreviewObject
        {
            get{return m_PreviewObject;}
            set{m_PreviewObject = value;}
        }



        [SerializeField]
        Items.Data m_Data;

        [DoNotSerialize]
        public Items.Data Data
        {
            get{return m_Data;}
            set{m_Data = value;}
        }

        void Start()
        {
        }

        void Initialize()
        {
        }

        /// <summary>
        /// Subscribed in OnEnable and removed in OnDisable, so a disabled or destroyed preview
        /// stops receiving the static rotate events.
        /// </summary>
        void OnEnable()
        {
            MenuInput.OnRotateVertical += this.RotateVertical;
            MenuInput.OnRotateHorizontal += this.RotateHorizontal;
        }

        void OnDisable()
        {
            MenuInput.OnRotateVertical -= this.RotateVertical;
            MenuInput.OnRotateHorizontal -= this.RotateHorizontal;
        }

        /// <summary>
        /// Runs after Update each frame: it adds the constant spin and then writes the whole
        /// accumulated angle to RotatorContainer, so input received earlier in the frame shows in
        /// the same frame. The spin is applied per frame, not scaled by time, so its speed follows
        /// the frame rate.
        /// </summary>
        void LateUpdate()
        {
            RotateHorizontal(-0.125f);

            RotatorContainer.localRotation = Quaternion.Euler(Rotation);
        }

        /// <summary>
        /// Horizontal takes precedence: if both values are non-zero, only the Y angle changes.
        /// HasInput records whether the last call changed an angle.
        /// </summary>
        void Rotate(float horizontal, float vertical)
        {
            if(horizontal != 0)
            {
                var val = RotationY;
                val += horizontal;
                RotationY = val;
                HasInput = true;
            }
            else if(vertical != 0)
            {
                var val = RotationX;
                val += vertical;
                RotationX = val;
                HasInput = true;
            }
            else
            {
                HasInput = false;
            }
        }

        void RotateVertical(float value)
        {
            Rotate(0, value * RotationMultiplier);
        }

        void RotateHorizontal(float value)
        {
            Rotate(value * RotationMultiplier, 0);
        }

        /// <summary>
        /// Returns early when the item has the same Key as the one on show, so reselecting it keeps
        /// the current object and its rotation. Otherwise position and rotation are reset to zero
        /// before the new object is built.
        /// </summary>
        public void DisplayItem(Items.Data data)
        {
            if(data.Key == this.Data.Key)
            {
                return;
            }

            PositionContainer.localPosition = Vector3.zero;
            RotatorContainer.rotation = Quaternion.identity;
            this.Data = data;
            Rotation = Vector3.zero;
            RotatorContainer.eulerAngles = Vector3.zero;

            if(PreviewObject != null)
            {
                Destroy(PreviewObject);
            }
            PreviewObject = null;

            // Flooring, walls, dormers and roofing share fixed preview meshes and differ only by
            // the material from Data.GetMaterial; every other type instantiates the prefab at
            // Data.Path.
            if(this.Data.ItemType == Items.ItemType.FLOORING)
            {
                PreviewObject = GetItem("Design/MaterialPreview/PreviewFlooring");

                var preview = PreviewObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
                preview.material = this.Data.GetMaterial();
            }
            else if(this.Data.ItemType == Items.ItemType.WALLS)
            {
                PreviewObject = GetItem("Design/MaterialPreview/PreviewSiding");

                var preview = PreviewObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
                preview.material = this.Data.GetMaterial();
            }
            else if(this.Data.ItemType == Items.ItemType.DORMERS)
            {
                PreviewObject = GetItem("Design/MaterialPreview/PreviewDormer");

                var preview = PreviewObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
                preview.material = this.Data.GetMaterial();
            }
            else if(this.Data.ItemType == Items.ItemType.ROOFING)
            {
                PreviewObject = GetItem("Design/MaterialPreview/PreviewRoof");

                var preview = PreviewObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
                preview.material = this.Data.GetMaterial();
            }
            else
            {
                // GetItem returns null when the path has no prefab, and the check below then skips
                // placement.
                PreviewObject = GetItem(this.Data.Path);
            }

            if (PreviewObject != null)
            {
                // Bounds are measured before reparenting and come from renderer bounds, which are
                // in world space.
                var pb = GetBounds(PreviewObject);
                PreviewObject.transform.parent = RotatorContainer;

                var position = new Vector3(0, 0, 15);

                // Framing distance is the larger of x and z plus 1 for an object that is wider or
                // deeper than it is tall, and 0.875 times the height plus 1.5 otherwise. For
                // example, size (4, 2, 3) gives z = 5, and size (1, 4, 1) gives 0.875 × 4 + 1.5 =
                // 5.
                if(pb.size.y < pb.size.x
                    || pb.size.y < pb.size.z)
                {
                    if(pb.size.x > pb.size.z)
                    {
                        position.z = pb.size.x + 1f;
                    }
                    else
                    {
                        position.z = pb.size.z + 1f;
                    }
                }
                else
                {
                    position.z = (0.875f * pb.size.y) + 1.5f;
                }
                PositionContainer.localPosition = position;

                // The object is turned half a turn about Y, its scale is reset to one, and it is
                // offset by the bounds centre with y negated.
                PreviewObject.transform.localEulerAngles = new Vector3(0, 180, 0);
                PreviewObject.transform.localScale = Vector3.one;
                PreviewObject.transform.localPosition = new Vector3(pb.center.x, -1 * pb.center.y, pb.center.z);

                // GetComponentsInChildren includes the root itself, so the whole hierarchy moves
                // to layer 30.
                Transform[] childrenTransforms = PreviewObject.transform.GetComponentsInChildren<Transform>();
                foreach(Transform t in childrenTransforms)
                {
                    t.gameObject.layer = 30;
                }

                // Looks on the root first and then in the children; only the first AutomaticLOD
                // found is disabled.
                AutomaticLOD automaticLOD = PreviewObject.GetComponent<AutomaticLOD>();
                if(automaticLOD == null)
                {
                    automaticLOD = PreviewObject.GetComponentInChildren<AutomaticLOD>();
                }

                if(automaticLOD != null)
                {
                    automaticLOD.enabled = false;
                }
            }
        }

        /// <summary>
        /// Resources.Load returns null for a missing path or for an asset that is not a GameObject;
        /// in that case nothing is instantiated, an error is logged and null is returned.
        /// </summary>
        GameObject GetItem(string path)
        {
            GameObject resource = Resources.Load(path, typeof(GameObject)) as GameObject;
            GameObject prefab = null;
            if(resource != null)
            {
                prefab = Instantiate(resource) as GameObject;
            }
            if(prefab == null)
            {
                Debug.Log("<color=red>ERROR</color>: Preview item not found -> " + path);
            }
            return prefab;
        }

        /// <summary>
        /// A Renderer on the root wins outright and its bounds are returned alone. Otherwise the
        /// bounds start as a zero-size box at the average of the child centres, and Encapsulate
        /// grows them to cover every child. For example, children of size 1 centred at x = 0 and x
        /// = 2 give a start at x = 1 and a final box spanning x from -0.5 to 2.5.
        /// </summary>
        Bounds GetBounds(GameObject t_object){
            Renderer childRender = null;

            childRender = t_object.GetComponent(typeof(Renderer)) as Renderer;
            if(childRender != null){ return childRender.bounds;}

            Vector3 center = Vector3.zero;
            Renderer[] renderers = t_object.GetComponentsInChildren<Renderer>();

            for(int i = 0; i < renderers.Length; i++){center += renderers[i].bounds.center;}
            center /= renderers.Length; //center is average center of children

            Bounds bounds = new Bounds(center, Vector3.zero);
            for(int i = 0; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            return bounds;
        }
    }
}
