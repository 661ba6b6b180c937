// Stand-in for Rewired (input asset not on this machine): ReInput, its players and the host's device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired.Dev;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<int, string> categories = new Dictionary<int, string>();
        static bool scanned;

        public static PlayerHelper players { get; } = new PlayerHelper();

        // Host: the device of player 0. A press holds the value for the next frame only; an axis stays until set again.
        public static void HostPress(string actionName) => HostPress(ActionId(actionName), 1f);

        public static void HostPress(int actionId) => HostPress(actionId, 1f);

        public static void HostPress(string actionName, float value) => HostPress(ActionId(actionName), value);

        public static void HostPress(int actionId, float value) => players.GetPlayer(0).pulse[actionId] = value;

        public static void HostSetAxis(string actionName, float value) => HostSetAxis(ActionId(actionName), value);

        public static void HostSetAxis(int actionId, float value) => players.GetPlayer(0).held[actionId] = value;

        public static void HostSetController(ControllerType type) => players.GetPlayer(0).controllers.last = new Controller(type);

        public static int ActionId(string actionName)
        {
            if (!ids.ContainsKey(actionName) || !scanned)
            {
                Scan();
            }
            if (!ids.TryGetValue(actionName, out int id))
            {
                throw new ArgumentException("No Rewired action named " + actionName);
            }
            return id;
        }

        internal static string Category(int actionId)
        {
            if (!scanned)
            {
                Scan();
            }
            return categories.TryGetValue(actionId, out string c) ? c : null;
        }

        static void Scan()
        {
            scanned = true;
            string self = typeof(ReInput).Assembly.GetName().Name;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm != typeof(ReInput).Assembly && !asm.GetReferencedAssemblies().Any(a => a.Name == self))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type t in types)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        ActionIdFieldInfoAttribute a = f.GetCustomAttribute<ActionIdFieldInfoAttribute>();
                        if (a != null && f.FieldType == typeof(int))
                        {
                            int id = (int)f.GetValue(null);
                            ids[f.Name] = id;
                            categories[id] = a.categoryName;
                        }
                    }
                }
            }
        }

        public sealed class PlayerHelper
        {
            readonly List<Player> list = new List<Player>();

            public Player GetPlayer(int playerId)
            {
                EngineHost.UpdateStart -= Advance;
                EngineHost.UpdateStart += Advance;
                // Any id adds players up to it here; Rewired has only the players set up in its
                // editor.
                while (list.Count <= playerId)
                {
                    list.Add(new Player(list.Count));
                }
                return list[playerId];
            }

            void Advance()
            {
                foreach (Player p in list.ToArray())
                {
                    p.Advance();
                }
            }
        }
    }
}
