// Stand-in for Steamworks.NET, a platform service (not rebuilt): init, callbacks, app and user ids, and stats and achievements kept in memory; no network.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
    public static class SteamAPI
    {
        static readonly Queue<Action> pending = new Queue<Action>();
        static ulong lastCall;

        internal static bool Ready { get; private set; }

        /// <summary>
        /// Always true here; Steam's Init returns false when its client is not running.
        /// </summary>
        public static bool Init()
        {
            Ready = true;
            return true;
        }

        public static void Shutdown()
        {
            Ready = false;
            pending.Clear();
        }

        /// <summary>
        /// Always false here; Steam may return true and relaunch the game through its client.
        /// </summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        // Results posted since the last call are delivered here, as Steam does.
        public static void RunCallbacks()
        {
            for (int n = pending.Count; n > 0; n--)
            {
                pending.Dequeue()();
            }
        }

        internal static SteamAPICall_t Post<T>(T result)
        {
            SteamAPICall_t call = new SteamAPICall_t(++lastCall);
            pending.Enqueue(() =>
            {
                CallResult<T>.Deliver(call, result);
                // Each result also reaches Callback<T> listeners here; Steam hands many call
                // results only to their CallResult.
                Callback<T>.Deliver(result);
            });
            return call;
        }
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> listeners = new List<Callback<T>>();
        DispatchDelegate func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> c = new Callback<T> { func = func };
            listeners.Add(c);
            return c;
        }

        public void Unregister()
        {
            listeners.Remove(this);
        }

        internal static void Deliver(T value)
        {
            foreach (Callback<T> c in listeners.ToArray())
            {
                c.func(value);
            }
        }
    }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        static readonly List<CallResult<T>> waiting = new List<CallResult<T>>();
        APIDispatchDelegate func;
        SteamAPICall_t call;

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T> { func = func };
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
            {
                this.func = func;
            }
            call = hAPICall;
            if (!waiting.Contains(this))
            {
                waiting.Add(this);
            }
        }

        public bool IsActive()
        {
            return waiting.Contains(this);
        }

        public void Cancel()
        {
            waiting.Remove(this);
        }

        internal static void Deliver(SteamAPICall_t call, T value)
        {
            foreach (CallResult<T> r in waiting.ToArray())
            {
                if (r.call == call)
                {
                    waiting.Remove(r);
                    r.func?.Invoke(value, false);
                }
            }
        }
    }

    public static class SteamUtils
    {
        // Steam reads the app id of an unpublished game from steam_appid.txt in the working folder.
        public static AppId_t GetAppID()
        {
            return new AppId_t(File.Exists("steam_appid.txt") && uint.TryParse(File.ReadAllText("steam_appid.txt").Trim(), out uint id) ? id : 0);
        }
    }

    public static class SteamUser
    {
        // The one local user: the first individual account id.
        public static CSteamID GetSteamID()
        {
            return new CSteamID(76561197960265729UL);
        }
    }

    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        static readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        static readonly HashSet<string> achieved = new HashSet<string>();

        public static bool RequestCurrentStats()
        {
            if (SteamAPI.Ready)
            {
                SteamAPI.Post(new UserStatsReceived_t { m_nGameID = SteamUtils.GetAppID().m_AppId, m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamUser.GetSteamID() });
            }
            return SteamAPI.Ready;
        }

        public static bool StoreStats()
        {
            if (SteamAPI.Ready)
            {
                SteamAPI.Post(new UserStatsStored_t { m_nGameID = SteamUtils.GetAppID().m_AppId, m_eResult = EResult.k_EResultOK });
            }
            return SteamAPI.Ready;
        }

        /// <summary>
        /// Any name gives true here and an unknown one reads 0; Steam returns false for a stat the
        /// app does not define.
        /// </summary>
        public static bool GetStat(string pchName, out int pData)
        {
            ints.TryGetValue(pchName, out pData);
            return SteamAPI.Ready;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            floats.TryGetValue(pchName, out pData);
            return SteamAPI.Ready;
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (SteamAPI.Ready)
            {
                ints[pchName] = nData;
            }
            return SteamAPI.Ready;
        }

        public static bool SetStat(string pchName, float fData)
        {
            if (SteamAPI.Ready)
            {
                floats[pchName] = fData;
            }
            return SteamAPI.Ready;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = achieved.Contains(pchName);
            return SteamAPI.Ready;
        }

        public static bool SetAchievement(string pchName)
        {
            if (SteamAPI.Ready)
            {
                achieved.Add(pchName);
            }
            return SteamAPI.Ready;
        }

        public static bool ClearAchievement(string pchName)
        {
            if (SteamAPI.Ready)
            {
                achieved.Remove(pchName);
            }
            return SteamAPI.Ready;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            ints.Clear();
            floats.Clear();
            if (bAchievementsToo)
            {
                achieved.Clear();
            }
            return SteamAPI.Ready;
        }
    }
}
