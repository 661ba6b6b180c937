using System.Collections.Generic;
using UnityEngine;


namespace Brivenex
{
    /// <summary>
    /// Shows the version on 3D text and survives scene loads. A second instance removes its own
    /// GameObject.
    /// </summary>
    public class BuildNumber : MonoBehaviour
    {
        // Variables
        // Singleton.
        public static BuildNumber Instance
        {
            get;
            private set;
        }

        public Renderer Renderer;           // 3D Renderer of the Build Text.
        public SpriteText SpriteText;       // 3D text for Build Text.

        public int Major = 1;               // Major revision.
        public int Minor;                   // Minor revision.
        public int Revision;                // Small drop for a section of work e.g. 4:1:2:30
        public int Number = 4;              // Number drop for each independent build since revision was last changed.

        // When instance has been awakened.
        private void Awake()
        {
            // Set singleton.
            if (Instance == null)
            {
                Instance = this;
            }
            else if (this != Instance)
            {
                Destroy(gameObject);

            }

            // Initialize.
            Initialize();
        }

        // Called on start of first frame.
        private void Start()
        {
            // Initialize.
            Initialize();
        }

        // Initialize.
        private void Initialize()
        {
            // Do not destroy.
            DontDestroyOnLoad(gameObject);

            string text = "Brivenex Version: " + Major + "." + Minor + "." + Revision + "." + Number;
            SpriteText.Text = text;
        }

        // Called once per frame.
        private void Update()
        {
            // Hide/show the build text to maximize the view.
            if (UnityEngine.Input.GetKeyDown(KeyCode.F7) == true)
            {
                // Only the renderer is toggled; the text stays set.
                Renderer.enabled = !Renderer.enabled;
            }
        }

        public bool     CompareVersion(string text)
        {
            List<int> values = SplitString(text, '.');
            if (values.Count < 4)
                return false;

            if (values[0] != Major)
                return false;

            if (values[1] != Minor)
                return false;

            if (values[2] != Revision)
                return false;

            if (values[3] != Number)
                return false;

            return true;
        }

        private List<int>   SplitString(string text, char separator)
        {
            // Every part must be an integer. Convert.ToInt32 throws FormatException for "1..0.4"
            // or for the displayed text with its prefix, so callers get an exception, not false.
            List<int> values = new List<int>(System.Array.ConvertAll(text.Split(separator), s => System.Convert.ToInt32(s)));
            return values;
        }
    }
}
