// Stand-in for UnityEngine (engine not on this machine): legacy Input and KeyCode, driven by the host (HostSet* calls).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly object s_Lock = new object();
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> s_Pending = new List<KeyValuePair<KeyCode, bool>>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>(), s_PendingAxes = new Dictionary<string, float>();
        static Touch[] s_Touches = new Touch[0], s_PendingTouches;

        public static Vector3 mousePosition { get; private set; }

        static void Hook()
        {
            EngineHost.FrameStart -= Advance;
            EngineHost.FrameStart += Advance;
        }

        static void Advance()
        {
            lock (s_Lock)
            {
                s_Down.Clear();
                s_Up.Clear();
                foreach (KeyValuePair<KeyCode, bool> e in s_Pending)
                {
                    if (e.Value && s_Held.Add(e.Key))
                    {
                        s_Down.Add(e.Key);
                    }
                    else if (!e.Value && s_Held.Remove(e.Key))
                    {
                        s_Up.Add(e.Key);
                    }
                }
                s_Pending.Clear();
                foreach (string axis in new List<string>(s_Axes.Keys))
                {
                    if (axis.StartsWith("Mouse"))
                    {
                        s_Axes.Remove(axis);
                    }
                }
                foreach (KeyValuePair<string, float> a in s_PendingAxes)
                {
                    s_Axes[a.Key] = a.Value;
                }
                s_PendingAxes.Clear();
                // Touches set by the host show from the next frame; later frames keep them, a
                // began touch as stationary, and drop the ended ones.
                List<Touch> touches = new List<Touch>();
                foreach (Touch t in s_PendingTouches ?? s_Touches)
                {
                    Touch held = t;
                    if (s_PendingTouches == null && (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled))
                    {
                        continue;
                    }
                    if (s_PendingTouches == null && t.phase == TouchPhase.Began)
                    {
                        held.phase = TouchPhase.Stationary;
                    }
                    touches.Add(held);
                }
                s_Touches = touches.ToArray();
                s_PendingTouches = null;
            }
        }

        public static void HostSetTouches(params Touch[] touches)
        {
            Hook();
            lock (s_Lock)
            {
                s_PendingTouches = touches;
            }
        }

        public static int touchCount
        {
            get { lock (s_Lock) return s_Touches.Length; }
        }

        public static Touch[] touches
        {
            get { lock (s_Lock) return (Touch[])s_Touches.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            lock (s_Lock) return s_Touches[index];
        }

        public static void HostSetKey(KeyCode key, bool down)
        {
            Hook();
            lock (s_Lock)
            {
                s_Pending.Add(new KeyValuePair<KeyCode, bool>(key, down));
            }
        }

        public static void HostSetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        public static void HostSetAxis(string axisName, float value)
        {
            Hook();
            lock (s_Lock)
            {
                s_PendingAxes[axisName] = value;
            }
        }

        public static void HostReset()
        {
            lock (s_Lock)
            {
                s_Held.Clear();
                s_Down.Clear();
                s_Up.Clear();
                s_Pending.Clear();
                s_Axes.Clear();
                s_PendingAxes.Clear();
                s_Touches = new Touch[0];
                s_PendingTouches = null;
            }
            mousePosition = Vector3.zero;
        }

        public static bool GetKey(KeyCode key)
        {
            lock (s_Lock) return s_Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (s_Lock) return s_Down.Contains(key);
        }

        // The keyboard keys pressed this frame, each sent to OnGUI as a KeyDown event.
        internal static List<KeyCode> KeysDown()
        {
            lock (s_Lock) return s_Down.Where(k => k < KeyCode.Mouse0).ToList();
        }

        public static bool GetKeyUp(KeyCode key)
        {
            lock (s_Lock) return s_Up.Contains(key);
        }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static bool anyKey
        {
            get { lock (s_Lock) return s_Held.Count > 0; }
        }

        public static bool anyKeyDown
        {
            get { lock (s_Lock) return s_Down.Count > 0; }
        }

        public static float GetAxis(string axisName)
        {
            lock (s_Lock)
            {
                float v;
                if (s_Axes.TryGetValue(axisName, out v))
                {
                    return v;
                }
                // With no value set by the host, Horizontal and Vertical read the held keys
                // directly, so they jump between -1, 0 and 1 with no smoothing, unlike Unity,
                // whose default axes ease toward the target; holding A and D together gives 1 - 1
                // = 0.
                if (axisName == "Horizontal")
                {
                    return (s_Held.Contains(KeyCode.D) || s_Held.Contains(KeyCode.RightArrow) ? 1f : 0f) - (s_Held.Contains(KeyCode.A) || s_Held.Contains(KeyCode.LeftArrow) ? 1f : 0f);
                }
                if (axisName == "Vertical")
                {
                    return (s_Held.Contains(KeyCode.W) || s_Held.Contains(KeyCode.UpArrow) ? 1f : 0f) - (s_Held.Contains(KeyCode.S) || s_Held.Contains(KeyCode.DownArrow) ? 1f : 0f);
                }
                // Any other axis the host has not set reads 0 here, unlike Unity, which throws for
                // an axis not set up in its Input Manager.
                return 0f;
            }
        }
    }
}
