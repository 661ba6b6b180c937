/*
 * Keeps the minimap camera's culling mask and orthographic size matched to the simple or complex
 * minimap setting, reapplying it when options close and stepping the size by 5 on Minimap's zoom
 * events.
 */
using Brivenex.UserInterface.Options;

namespace Brivenex.UserInterface.Minimap
{
    using UnityEngine;

    public class MinimapCamera : MonoBehaviour
    {
        public Camera Camera;
        float Scale = 10;
        public LayerMask SimpleMask;
        public LayerMask ComplexMask;



        void OnEnable()
        {
            Options.Options.OnOptionsClose += ApplyMinimapSettings;
            // These static events are unsubscribed in OnDisable so a disabled camera stops
            // reacting.
            Minimap.OnZoomIn += OnZoomIn;
            Minimap.OnZoomOut += OnZoomOut;
        }

        void OnDisable()
        {
            Options.Options.OnOptionsClose -= ApplyMinimapSettings;
            Minimap.OnZoomIn -= OnZoomIn;
            Minimap.OnZoomOut -= OnZoomOut;
        }

        // Use this for initialization
        void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            ApplyMinimapSettings();
        }

        void ApplyMinimapSettings()
        {
            SetState(Brivenex.Data.DataManager.GameSettings.SimpleMinimap);
        }

        void OnZoomIn()
        {
            SetScale(Scale - 5);
        }

        void OnZoomOut()
        {
            SetScale(Scale + 5);
        }

        /// <summary>
        /// Simple mode uses SimpleMask with size 10, complex uses ComplexMask with size 100,
        /// matching the complex Minimap's starting Scale.
        /// </summary>
        void SetState(bool state)
        {
            if (state)
            {
                Camera.cullingMask = -2;
                Camera.cullingMask = SimpleMask;
                SetScale(10f);
            }
            else
            {
                Camera.cullingMask = -2;
                Camera.cullingMask = ComplexMask;
                SetScale(100f);
            }
        }

        /// <summary>
        /// No bounds are applied here; the range depends on when Minimap raises its zoom events.
        /// </summary>
        void SetScale(float value)
        {
            Scale = value;
            Camera.orthographicSize = Scale;
        }
    }
}
