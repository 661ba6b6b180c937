/*
 * Shows a rotating model of a character on the build team screen. DisplayCharacter replaces any
 * previous model with a freshly spawned one under RotatorContainer. Rotation input from MenuInput
 * adds to the Rotation angles, and LateUpdate adds a constant yaw and writes Rotation to the
 * container every frame. The input subscriptions are attached in OnEnable and removed in
 * OnDisable.
 */
using UnityEngine;

using Brivenex.Data;
using Brivenex.Input;
using Brivenex.Customization;
using Brivenex.UserInterface.Item;


namespace Brivenex.UserInterface.BuildTeam.Preview
{
    public class Preview : MonoBehaviour
    {
        [SerializeField]
        public BuildTeam BuildTeam;

        [SerializeField]
        public UnityEngine.Camera Camera;

        [SerializeField]
        public Transform PositionContainer, RotatorContainer;

        [SerializeField]
        public bool HasInput;
        [SerializeField]
        public Vector3 Rotation;

        [SerializeField]
        public GameObject PreviewObject;

        /// <summary>
        /// Scales every rotation input, including the automatic spin in LateUpdate.
        /// </summary>
        [SerializeField]
        public float RotationMultiplier = 2f;

        void OnEnable()
		{
            MenuInput.OnRotateVertical += RotateVertical;
            MenuInput.OnRotateHorizontal += RotateHorizontal;
        }
		void OnDisable()
		{
            MenuInput.OnRotateVertical -= RotateVertical;
            MenuInput.OnRotateHorizontal -= RotateHorizontal;
        }

        void LateUpdate()
        {
            // Automatic spin: -0.125 times the default multiplier of 2 turns the model 0.25
            // degrees per frame, so its speed follows the frame rate rather than time.
            RotateHorizontal(-0.125f);

            RotatorContainer.localRotation = Quaternion.Euler(Rotation);
        }

        private void Rotate(float horizontal, float vertical)
        {
            // Horizontal input takes precedence, so when both values are non-zero only yaw
            // changes. HasInput is true after any non-zero input and false otherwise. Angles
            // accumulate without wrapping, and Quaternion.Euler accepts values beyond 360.
            if (horizontal != 0)
            {
                float newY = Rotation.y;
                newY += horizontal;

                Rotation.y = newY;

                HasInput = true;
            }
            else if (vertical != 0)
            {
                float newX = Rotation.x;
                newX += vertical;

                Rotation.x = newX;

                HasInput = true;
            }
            else
            {
                HasInput = false;
            }
        }

        private void RotateVertical(float value)
        {
            Rotate(0f, value * RotationMultiplier);
        }
        private void RotateHorizontal(float value)
        {
            Rotate(value * RotationMultiplier, 0f);
        }

        public void DisplayCharacter(CharacterSheet characterSheet)
        {
            // Rotation is reset along with the container's angles; otherwise LateUpdate would
            // reapply the previous model's angle.
            Rotation = Vector3.zero;

            RotatorContainer.eulerAngles = Vector3.zero;

            if (PreviewObject != null)
            {
                Destroy(PreviewObject);
            }
            PreviewObject = null;

            PreviewObject = CharacterSpawner.Instance.Spawn(characterSheet, false).gameObject;

            if (PreviewObject != null)
            {
                // The model sits 0.85 units below the container's origin, turned 180 degrees about
                // Y, at unit scale.
                PreviewObject.transform.parent = RotatorContainer;
                PreviewObject.transform.localPosition = new Vector3(0.0f, -0.85f, 0.0f);
                PreviewObject.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                PreviewObject.transform.localScale = Vector3.one;

                // GetComponentsInChildren includes the root, so every object in the model, root
                // included, is moved to layer 30.
                Transform[] Transforms = PreviewObject.transform.GetComponentsInChildren<Transform>();

                for (int i = 0; i < Transforms.Length; i++)
                {
                    Transforms[i].gameObject.layer = 30;
                }
            }
        }

        /// <summary>
        /// Uses the object's own Renderer bounds when it has one. Otherwise the box starts at the
        /// average of the child renderer centers and grows to enclose each of them; for example,
        /// child centers (0,0,0) and (2,0,0) start the box at (1,0,0).
        /// </summary>
        private Bounds GetBounds(GameObject t_object)
        {
            Renderer childRender = null;

            childRender = t_object.GetComponent(typeof(Renderer)) as Renderer;
            if (childRender != null)
            {
                return childRender.bounds;
            }
            else
            {
                Vector3 center = Vector3.zero;

                Renderer[] renderers = t_object.GetComponentsInChildren<Renderer>();

                for (int i = 0; i < renderers.Length; i++)
                {
                    center += renderers[i].bounds.center;
                }

                center /= renderers.Length;

                Bounds bounds = new Bounds(center, Vector3.zero);

                for (int i = 0; i < renderers.Length; i++)
                {
                    bounds.Encapsulate(renderers[i].bounds);
                }

                return bounds;
            }
        } 
    }
}
