// Stand-in for UnityEngine (engine not on this machine): the player loop the host steps, object lifecycle and destruction.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Stands in for Unity's player loop, which the host drives with Step: each frame advances
    /// time, loads a pending scene, runs fixed steps (Start, FixedUpdate, velocities, triggers,
    /// WaitForFixedUpdate coroutines), then Start, Update, Invoke calls, coroutines, LateUpdate,
    /// OnGUI and end-of-frame coroutines, and finally destroys objects whose time has come.
    /// Reconcile sends Awake, OnEnable and OnDisable as activity changes, and Reset clears all
    /// static state between runs.
    /// </summary>
    public static class EngineHost
    {
        internal const double FrameTime = 1.0 / 60.0;
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Component> s_Listed = new List<Component>();
        static readonly List<Component> s_PendingStart = new List<Component>();
        static readonly List<(Object obj, double due)> s_Doomed = new List<(Object, double)>();
        internal static readonly List<(string name, Action build)> s_Scenes = new List<(string, Action)>();
        internal static (int index, LoadSceneMode mode, AsyncOperation op)? s_PendingScene;
        internal static bool s_SceneLoaded, s_Stopped;

        public static event Action FrameStart;
        public static event Action UpdateStart;

        public static void RegisterScene(string name, Action build) => s_Scenes.Add((name, build));

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !s_Stopped; i++) Frame();
        }

        static void Frame()
        {
            Time.Advance();
            FrameStart?.Invoke();
            if (s_PendingScene == null && !s_SceneLoaded && s_Scenes.Count > 0) SceneManager.LoadScene(0);
            LoadPendingScene();
            while (Time.NextFixedStep())
            {
                RunStarts();
                Run("FixedUpdate");
                Rigidbody.ApplyVelocities();
                Physics.ProcessTriggers();
                Coroutines.Resume(Coroutines.Fixed);
                Time.s_InFixed = false;
            }
            RunStarts();
            UpdateStart?.Invoke();
            Run("Update");
            Invocations.Run();
            Coroutines.Resume(Coroutines.Update);
            Run("LateUpdate");
            // OnGUI gets one KeyDown event for each key pressed this frame and then one Repaint,
            // with no Layout or mouse events, unlike Unity, which also sends a Layout event before
            // each one.
            foreach (KeyCode key in Input.KeysDown())
            {
                Event.current = new Event { type = EventType.KeyDown, keyCode = key };
                Run("OnGUI");
            }
            Event.current = new Event { type = EventType.Repaint };
            Run("OnGUI");
            Coroutines.Resume(Coroutines.EndOfFrame);
            var doomed = s_Doomed.FindAll(d => d.due <= Time.s_Time + 1e-5);
            s_Doomed.RemoveAll(d => d.due <= Time.s_Time + 1e-5);
            foreach (var d in doomed) DestroyNow(d.obj);
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_Listed.RemoveAll(c => !(c.m_Listed = c.m_OnEnabled));
            Coroutines.Compact();
        }

        static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                Component[] batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (Component c in batch)
                {
                    if (c.m_Started || !c.m_OnEnabled || c.m_Destroyed) continue;
                    c.m_Started = true;
                    Messages.Call(c, "Start");
                }
            }
        }

        static void Run(string message)
        {
            foreach (Component c in s_Listed.ToArray())
                if (c.m_OnEnabled && c.m_Started && !c.m_Destroyed) Messages.Call(c, message);
        }

        static bool IsEnabled(Component c) => c is not Behaviour b || b.m_Enabled;

        internal static void Refresh(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray()) Reconcile(c);
            if (!go.activeInHierarchy) Coroutines.Stop(go);
            foreach (Transform t in go.m_Transform.m_Children.ToArray()) Refresh(t.m_GameObject);
        }

        internal static void Reconcile(Component c)
        {
            if (c.m_Destroyed || c.m_GameObject is null) return;
            if (!c.m_Awoken && c.m_GameObject.activeInHierarchy)
            {
                c.m_Awoken = true;
                Messages.Call(c, "Awake");
            }
            bool live = !c.m_Destroyed && IsEnabled(c) && c.m_GameObject.activeInHierarchy;
            if (live && !c.m_OnEnabled)
            {
                c.m_OnEnabled = true;
                if (!c.m_Started) s_PendingStart.Add(c);
                if (!c.m_Listed && Messages.HasFrameMessage(c.GetType()))
                {
                    c.m_Listed = true;
                    s_Listed.Add(c);
                }
                Messages.Call(c, "OnEnable");
            }
            else if (!live && c.m_OnEnabled)
            {
                c.m_OnEnabled = false;
                Messages.Call(c, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is not null && !obj.m_Destroyed) s_Doomed.Add((obj, Time.s_Time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            if ((obj as GameObject ?? (obj as Component)?.m_GameObject)?.m_Asset == true)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) tree.Add(t.m_GameObject);
                foreach (GameObject g in tree)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c.m_OnEnabled)
                        {
                            c.m_OnEnabled = false;
                            Messages.Call(c, "OnDisable");
                        }
                foreach (GameObject g in tree)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c.m_Awoken) Messages.Call(c, "OnDestroy");
                go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.m_Components) c.m_Destroyed = true;
                    g.m_Destroyed = true;
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                if (c.m_OnEnabled)
                {
                    c.m_OnEnabled = false;
                    Messages.Call(c, "OnDisable");
                }
                if (c.m_Awoken) Messages.Call(c, "OnDestroy");
                c.m_GameObject.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        static void LoadPendingScene()
        {
            if (s_PendingScene == null) return;
            var (index, mode, op) = s_PendingScene.Value;
            if (op != null && !op.allowSceneActivation)
            {
                op.m_Progress = 0.9f;
                return;
            }
            s_PendingScene = null;
            if (mode == LoadSceneMode.Single && s_SceneLoaded)
                foreach (GameObject go in s_Objects.ToArray())
                    if (!go.m_Destroyed && go.m_Transform.m_Parent is null && !go.m_DontDestroy) DestroyNow(go);
            s_SceneLoaded = true;
            SceneManager.s_Active = new Scene(s_Scenes[index].name, index);
            Time.s_Level = 0;
            s_Scenes[index].build();
            SceneManager.OnLoaded(mode);
            op?.Finish();
        }

        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent is null) DestroyNow(go);
            s_Objects.Clear();
            s_Listed.Clear();
            s_PendingStart.Clear();
            s_Doomed.Clear();
            s_Scenes.Clear();
            s_PendingScene = null;
            s_SceneLoaded = s_Stopped = false;
            FrameStart = null;
            UpdateStart = null;
            Application.ClearQuitting();
            SceneManager.Clear();
            Coroutines.Clear();
            Invocations.Clear();
            Time.Clear();
            PlayerPrefs.s_Values = null;
            Resources.s_Cache.Clear();
            Screen.SetResolution(1920, 1080, true);
        }

        public static void Quit()
        {
            if (s_Stopped) return;
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.activeInHierarchy)
                    foreach (Component c in go.m_Components.ToArray()) Messages.Call(c, "OnApplicationQuit");
            Application.OnQuit();
            PlayerPrefs.Save();
            s_Stopped = true;
        }
    }
}
