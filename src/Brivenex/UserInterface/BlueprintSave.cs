/*
 * Runs the dialog for saving or uploading the blueprint currently open in the shared Design
 * instance. Start fills the labels from that design, shows the local-save layout and places an
 * orbit camera for the preview. While the dialog is enabled, MenuInput rotation events turn the
 * camera container, and filter input zooms. Name and comment come from VirtualKeyboard events.
 * Save or Upload captures the RenderTexture as PNG bytes, passes them to the blueprint and closes.
 * Disabling the dialog detaches its handlers and destroys the detached camera container.
 */
using UnityEngine;
using Brivenex.Input;
using Brivenex.City.Design;
using Brivenex.UserInterface.VirtualKeyboard;
using Brivenex.UserInterface.Text;

namespace Brivenex.UserInterface
{
    public class BlueprintSave : Interface
    {
        [SerializeField]
        public Text.Text StructureName;
        [SerializeField]
        public Text.Text StructureType;
        [SerializeField]
        public Text.Text StructureCost;
        [SerializeField]
        public Text.Text StructureDimensions;
        [SerializeField]
        public Text.Text WorkshopComment;
        [SerializeField]
        public bool WorkshopUpload;
        [SerializeField]
        public GameObject UploadContainer_Active;
        [SerializeField]
        public GameObject UploadContainer_Inactive;
        [SerializeField]
        public Transform ContainerPreviewCamera;
        [SerializeField]
        public UnityEngine.Camera PreviewCamera;
        /// <summary>
        /// These values are filled by PositionCamera and bound Zoom and Move_Vertical.
        /// </summary>
        public float ZoomMinimum;
        public float ZoomMaximum;
        public float VerticalMovementMinimum;
        public float VerticalMovementMaximum;
        [SerializeField]
        public RenderTexture RenderTexture;

        /// <summary>
        /// These flags record which static handlers are attached, so each is added at most once and
        /// removed only if present.
        /// </summary>
        private bool subscribed_OnConfirm_Name;
        private bool subscribed_OnConfirm_Comment;
        private bool subscribed_OnCancel;

        private bool subscribed_OnRotateVertical;
        private bool subscribed_OnRotateHorizontal;

        /// <summary>
        /// Holds the confirmed keyboard text that Upload sends. It stays empty until SetComment
        /// receives text.
        /// </summary>
        private string Comment = string.Empty;

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            SetContent();
            SetUploadState();
            PositionCamera();
        }

        private void OnEnable()
        {
            // Rotation is subscribed on enable and removed in OnDisable, so only an enabled dialog
            // turns the camera.
            if (!subscribed_OnRotateVertical)
            {
                MenuInput.OnRotateVertical += Rotate_Vertical;
                subscribed_OnRotateVertical = true;
            }

            if (!subscribed_OnRotateHorizontal)
            {
                MenuInput.OnRotateHorizontal += Rotate_Horizontal;
                subscribed_OnRotateHorizontal = true;
            }
        }

        public override void OnDisable()
        {
            if (subscribed_OnRotateVertical)
            {
                MenuInput.OnRotateVertical -= Rotate_Vertical;
                subscribed_OnRotateVertical = false;
            }

            if (subscribed_OnRotateHorizontal)
            {
                MenuInput.OnRotateHorizontal -= Rotate_Horizontal;
                subscribed_OnRotateHorizontal = false;
            }

            // PositionCamera unparents this container, so it is not destroyed with the dialog. It
            // has to be destroyed here.
            Destroy(ContainerPreviewCamera.gameObject);

            if (subscribed_OnConfirm_Name)
            {
                VirtualKeyboard.VirtualKeyboard.OnConfirm -= SetName;
                subscribed_OnConfirm_Name = false;
            }

            if (subscribed_OnConfirm_Comment)
            {
                VirtualKeyboard.VirtualKeyboard.OnConfirm -= SetComment;
                subscribed_OnConfirm_Comment = false;
            }

            if (subscribed_OnCancel)
            {
                VirtualKeyboard.VirtualKeyboard.OnCancel -= Refocus;
                subscribed_OnCancel = false;
            }

            base.OnDisable();
        }

        public void SetContent()
        {
            StructureName.SetText(string.Empty + City.Design.Design.Instance.Blueprint.Name);
            StructureType.SetText(string.Empty + City.Design.Design.Instance.Blueprint.StructureType);
            StructureCost.SetText("$" + string.Format("{0:n0}", City.Design.Design.Instance.GetDesignCost()));
            // Dimensions read as width x length x level count. For example, a 6 by 4 design with 3
            // levels shows "6x4x3".
            StructureDimensions.SetText(string.Empty + City.Design.Design.Instance.AreaWidth + "x" + City.Design.Design.Instance.AreaLength + "x" + City.Design.Design.Instance.Blueprint.Levels.Count);
        }

        /// <summary>
        /// With no argument, the dialog shows the inactive upload layout. Only one of the two
        /// containers is active at a time.
        /// </summary>
        public void SetUploadState(bool state = false)
        {
            WorkshopUpload = state;

            if (WorkshopUpload == true)
            {
                UploadContainer_Active.SetActive(true);
                UploadContainer_Inactive.SetActive(false);
            }
            else
            {
                UploadContainer_Active.SetActive(false);
                UploadContainer_Inactive.SetActive(true);
            }
        }

        public void PositionCamera()
        {
            // Detaching the container lets it sit at the design's world centre, independent of
            // where the dialog sits.
            ContainerPreviewCamera.parent = null;
            float width = City.Design.Design.Instance.AreaWidth;
            float length = City.Design.Design.Instance.AreaLength;
            float height = 0f;
            // The height grows with level count: up to 2 levels gives 2, 3 gives 4, 4 gives 6.5,
            // and 5 or more gives 8.
            if(City.Design.Design.Instance.Blueprint.Levels.Count <= 2)
            {
                height = 2f;
            }
            else if(City.Design.Design.Instance.Blueprint.Levels.Count == 3)
            {
                height = 4f;
            }
            else if (City.Design.Design.Instance.Blueprint.Levels.Count == 4)
            {
                height = 6.5f;
            }
            else
            {
                height = 8f;
            }
            Vector3 position = City.Design.Design.Instance.transform.position + City.Design.Design.Instance.GetCenter_World();
            // The container is raised by height minus 3. For 3 levels that is 4 - 3 = 1 above the
            // centre.
            position.y += height - 3f;
            ContainerPreviewCamera.position = position;
            position = Vector3.zero;

            // The camera backs off along local z by the largest of width, length and height, plus
            // 2. Height is at least 2, so z is always negative and ZoomMinimum becomes the negated
            // dimension. For example, width 6, length 4 and 3 levels give z = -8 and ZoomMinimum =
            // -6.
            if (width > length && width > height)
            {
                position.z -= width + 2f;
                ZoomMinimum = position.z >= 0 ? width : -width;
            }
            else if (length > height)
            {
                position.z -= length + 2f;
                ZoomMinimum = position.z >= 0 ? length : -length;
            }
            else
            {
                position.z -= height + 2f;
                ZoomMinimum = position.z >= 0 ? height : -height;
            }

            // Because ZoomMinimum is negative, 1.5 times it is smaller, and the swap always runs.
            // In the example that gives a range of -9 to -6, with the camera starting at -8.
            ZoomMaximum = ZoomMinimum * 1.5f;

            if (ZoomMinimum > ZoomMaximum)
            {
                float swap = ZoomMinimum;
                ZoomMinimum = ZoomMaximum;
                ZoomMaximum = swap;
            }

            // The local y is 0 here, so the range is plus or minus 1.5 per level. Three levels
            // allow -4.5 to 4.5.
            VerticalMovementMinimum = position.y - City.Design.Design.Instance.Blueprint.Levels.Count * 1.5f;
            VerticalMovementMaximum = position.y + City.Design.Design.Instance.Blueprint.Levels.Count * 1.5f;

            PreviewCamera.transform.localPosition = position;
            // The camera pitches down 30 degrees. Yaw follows the design's rotation in 90-degree
            // steps, offset by -30; for example, UnitRotation 1 gives a yaw of 60.
            ContainerPreviewCamera.eulerAngles = new Vector3(30f, (City.Design.Design.Instance.UnitRotation * 90f) - 30f, 0f);
        }

        public override void FilterNext(bool state)
        {
            if (state == true)
            {
                // The filter buttons are reused to zoom. Each press moves local z by 0.5 within
                // the zoom range, so from -8 a press gives -7.5.
                Zoom(0.5f);
            }
        }

        public override void FilterPrevious(bool state)
        {
            if (state == true)
            {
                Zoom(-0.5f);
            }
        }

        public void Save()
        {
            // The capture happens before Close, while the preview camera and RenderTexture are
            // still in place.
            City.Design.Design.Instance.Blueprint.Save(ScreenCapture());
            Close();
        }

        public void Upload()
        {
            City.Design.Design.Instance.Blueprint.Upload(Comment, ScreenCapture());
            Close();
        }

        /// <summary>
        /// The design's display layers are turned back on and the interface returns to the design
        /// state before this dialog unregisters and destroys itself.
        /// </summary>
        public void Close()
        {
            City.Design.Design.Instance.SetDisplayLayers(true);
            UserInterface.Instance.SetState(InterfaceState.DESIGN, false);
            UserInterface.Instance.RemoveInterface(this);
            Destroy(gameObject);
        }

        /// <summary>
        /// The interface switches to the keyboard state, and SetName waits for the keyboard's
        /// confirm. Refocus on keyboard cancel, or OnDisable, detaches the keyboard handlers. The
        /// flags keep repeated calls from adding duplicates.
        /// </summary>
        public void NameInput()
        {
            UserInterface.Instance.SetState(InterfaceState.KEYBOARD, false);

            if (!subscribed_OnConfirm_Name)
            {
                VirtualKeyboard.VirtualKeyboard.OnConfirm += SetName;
                subscribed_OnConfirm_Name = true;
            }

            if (!subscribed_OnCancel)
            {
                VirtualKeyboard.VirtualKeyboard.OnCancel += Refocus;
                subscribed_OnCancel = true;
            }
        }

        public void CommentInput()
        {
            UserInterface.Instance.SetState(InterfaceState.KEYBOARD, false);

            if (!subscribed_OnConfirm_Comment)
            {
                VirtualKeyboard.VirtualKeyboard.OnConfirm += SetComment;
                subscribed_OnConfirm_Comment = true;
            }

            if (!subscribed_OnCancel)
            {
                VirtualKeyboard.VirtualKeyboard.OnCancel += Refocus;
                subscribed_OnCancel = true;
            }
        }

        public void SetName(string text)
        {
            // Null or empty text clears both the label and the blueprint name to an empty string.
            if (string.IsNullOrEmpty(text))
            {
                StructureName.SetText(string.Empty);
                City.Design.Design.Instance.Blueprint.Name = string.Empty;
            }
            else
            {
                StructureName.SetText(string.Empty + text);
                City.Design.Design.Instance.Blueprint.Name = string.Empty + text;
            }
        }

        public void SetComment(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                WorkshopComment.SetText(string.Empty);
                Comment = string.Empty;
            }
            else
            {
                WorkshopComment.SetText(string.Empty + text);
                Comment = string.Empty + text;
            }
        }

        /// <summary>
        /// This runs on keyboard cancel and detaches every keyboard handler this dialog added,
        /// whether it was waiting for a name or a comment.
        /// </summary>
        public void Refocus()
        {
            Debug.Log("Refocus");
            if (subscribed_OnConfirm_Name)
            {
                VirtualKeyboard.VirtualKeyboard.OnConfirm -= SetName;
                subscribed_OnConfirm_Name = false;
            }

            if (subscribed_OnConfirm_Comment)
            {
                VirtualKeyboard.VirtualKeyboard.OnConfirm -= SetComment;
                subscribed_OnConfirm_Comment = false;
            }

            if (subscribed_OnCancel)
            {
                VirtualKeyboard.VirtualKeyboard.OnCancel -= Refocus;
                subscribed_OnCancel = false;
            }
        }

        public void Rotate_Horizontal(float value)
        {
            // Yaw is not bounded, so repeated input can turn the camera fully around the design.
            Vector3 rotation = ContainerPreviewCamera.eulerAngles;
            rotation.y += value;
            ContainerPreviewCamera.eulerAngles = rotation;
        }

        public void Rotate_Vertical(float value)
        {
            Vector3 rotation = ContainerPreviewCamera.eulerAngles;
            // Pitch is clamped to between 0 and 60 degrees, so the camera never goes below level
            // or past a steep top-down angle.
            rotation.x = Mathf.Clamp(rotation.x + value, 0f, 60f);
            ContainerPreviewCamera.eulerAngles = rotation;
        }

        public void Zoom(float value)
        {
            Vector3 position = PreviewCamera.transform.localPosition;
            position.z = Mathf.Clamp(position.z + value, ZoomMinimum, ZoomMaximum);
            PreviewCamera.transform.localPosition = position;
        }

        public void Move_Vertical(float value)
        {
            Vector3 position = PreviewCamera.transform.localPosition;
            // Moves the camera up or down, clamped to the vertical range set by PositionCamera.
            position.y = Mathf.Clamp(position.y + value, VerticalMovementMinimum, VerticalMovementMaximum);
            PreviewCamera.transform.localPosition = position;
        }

        public byte[] ScreenCapture()
        {
            // ReadPixels copies from the active render target, so the RenderTexture is made active
            // for the read and then reset to null. The temporary texture is destroyed once it has
            // been encoded to PNG.
            RenderTexture.active = RenderTexture;
            Texture2D texture = new Texture2D(RenderTexture.width, RenderTexture.height, TextureFormat.ARGB32, false);
            texture.ReadPixels(new Rect(0, 0, RenderTexture.width, RenderTexture.height), 0, 0);
            RenderTexture.active = null;
            byte[] bytes = texture.EncodeToPNG();
            Destroy(texture);
            return bytes;
        }
    }
}
