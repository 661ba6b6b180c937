// Stand-in for Rewired (input asset not on this machine): a player's actions, event delegates, controllers, maps and vibration.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum UpdateLoopType
    {
        Update
    }

    public enum InputActionEventType
    {
        ButtonJustPressed,
        ButtonJustReleased,
        NegativeButtonJustPressed,
        NegativeButtonJustReleased,
        AxisActive,
        NegativeAxisActive
    }

    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }

    public struct InputActionEventData
    {
        public int playerId;
        public int actionId;
        public InputActionEventType eventType;
    }

    public class Controller
    {
        internal Controller(ControllerType type)
        {
            this.type = type;
        }

        public ControllerType type { get; }
    }

    public class Player
    {
        readonly List<(Action<InputActionEventData> callback, InputActionEventType type, int id)> handlers = new List<(Action<InputActionEventData>, InputActionEventType, int)>();
        internal readonly Dictionary<int, float> held = new Dictionary<int, float>();
        internal readonly Dictionary<int, float> pulse = new Dictionary<int, float>();
        Dictionary<int, float> previous = new Dictionary<int, float>();
        Dictionary<int, float> current = new Dictionary<int, float>();
        readonly float[] motorLevel = new float[2];
        readonly float[] motorTime = new float[2];

        internal Player(int id)
        {
            this.id = id;
            controllers = new ControllerHelper();
        }

        public int id { get; }

        public ControllerHelper controllers { get; }

        public float GetAxis(int actionId) => current.TryGetValue(actionId, out float v) ? v : 0f;

        public bool GetButton(int actionId) => GetAxis(actionId) > 0f;

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, int actionId)
        {
            // The updateLoop argument is ignored, and handlers run only from Advance, whereas
            // Rewired calls them in the update loop they were added for.
            handlers.Add((callback, eventType, actionId));
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback)
        {
            handlers.RemoveAll(h => h.callback == callback);
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, int actionId)
        {
            handlers.RemoveAll(h => h.callback == callback && h.type == eventType && h.id == actionId);
        }

        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            this.motorLevel[motorIndex] = Mathf.Clamp01(motorLevel);
            motorTime[motorIndex] = duration;
        }

        public void StopVibration()
        {
            Array.Clear(motorLevel, 0, 2);
            Array.Clear(motorTime, 0, 2);
        }

        public float GetVibration(int motorIndex) => motorLevel[motorIndex];

        internal void Advance()
        {
            for (int m = 0; m < 2; m++)
            {
                if (motorTime[m] > 0f && (motorTime[m] -= Time.unscaledDeltaTime) <= 0f)
                {
                    motorLevel[m] = 0f;
                }
            }
            previous = current;
            current = new Dictionary<int, float>();
            foreach (int actionId in held.Keys.Union(pulse.Keys))
            {
                float v = pulse.TryGetValue(actionId, out float p) ? p : held[actionId];
                if (v != 0f && controllers.maps.Enabled(ReInput.Category(actionId)))
                {
                    current[actionId] = v;
                }
            }
            pulse.Clear();
            foreach (var h in handlers.ToArray())
            {
                float was = previous.TryGetValue(h.id, out float w) ? w : 0f;
                float now = GetAxis(h.id);
                if (h.callback.Target is UnityEngine.Object o && o == null)
                {
                    handlers.Remove(h);
                }
                else if (Fires(h.type, was, now) && handlers.Contains(h))
                {
                    try
                    {
                        h.callback(new InputActionEventData { playerId = id, actionId = h.id, eventType = h.type });
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        static bool Fires(InputActionEventType type, float was, float now)
        {
            switch (type)
            {
                case InputActionEventType.ButtonJustPressed: return was <= 0f && now > 0f;
                case InputActionEventType.ButtonJustReleased: return was > 0f && now <= 0f;
                case InputActionEventType.NegativeButtonJustPressed: return was >= 0f && now < 0f;
                case InputActionEventType.NegativeButtonJustReleased: return was < 0f && now >= 0f;
                case InputActionEventType.AxisActive: return now > 0f;
                default: return now < 0f;
            }
        }

        public sealed class ControllerHelper
        {
            internal Controller last = new Controller(ControllerType.Keyboard);

            public MapHelper maps { get; } = new MapHelper();

            public Controller GetLastActiveController() => last;
        }

        public sealed class MapHelper
        {
            readonly Dictionary<string, bool> enabled = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            bool all = true;

            public void SetMapsEnabled(bool state, string categoryName) => enabled[categoryName] = state;

            public void SetAllMapsEnabled(bool state)
            {
                enabled.Clear();
                all = state;
            }

            internal bool Enabled(string categoryName) => categoryName != null && enabled.TryGetValue(categoryName, out bool e) ? e : all;
        }
    }
}
