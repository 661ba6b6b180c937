// Stand-in for UnityEngine (engine not on this machine): immediate-mode GUI and Gizmos (OnGUI is sent each frame after LateUpdate, once per key pressed in the frame with Event.current a KeyDown of that key, then once for Repaint; controls draw nothing and return their values unchanged, a window calls its function).
namespace UnityEngine
{
    /// <summary>
    /// Event.current here is a shared object that always exists, unlike Unity, where it is null
    /// outside OnGUI.
    /// </summary>
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public class Event
    {
        public static Event current = new Event();
        public EventType type = EventType.Layout;
        public KeyCode keyCode;
    }

    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public class GUIStyle
    {
        /// <summary>
        /// Height here uses a fixed 15 per line and 7 per character, unlike Unity, which measures
        /// with the style's font; e.g. width 70 fits 10 characters, so "abcdefghijk" takes two
        /// lines, 30.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            const float line = 15f, charWidth = 7f;
            int perLine = Mathf.Max(1, (int)(width / charWidth));
            int lines = 0;
            foreach (string part in (content.text ?? "").Split('\n'))
            {
                lines += Mathf.Max(1, (part.Length + perLine - 1) / perLine);
            }
            return lines * line;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUIUtility
    {
        public static int hotControl;
        public static int keyboardControl;

        /// <summary>
        /// Does nothing here, unlike Unity, which rotates GUI.matrix about the pivot.
        /// </summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static int depth;
        public static string tooltip = "";
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, GUIContent content) { return false; }
        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return selected; }
        public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount) { return selected; }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
        public static string TextField(Rect position, string text) { return text; }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { func(id); return clientRect; }
        public static void DragWindow() { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position) { }
    }
}
