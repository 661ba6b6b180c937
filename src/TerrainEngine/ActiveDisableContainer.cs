/*
 * Applies inspector-set scene changes when Call runs, either at once or after Delay seconds of
 * real time. A delayed Call stores the due time in CallTime and registers the container with one
 * shared hidden DelayedCalls component. Each frame, that component calls Update until the due time
 * has passed. Update then resets CallTime to -1 and runs Apply, which walks the lists in a fixed
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Inspector list of scene changes made by Call: objects to activate, to deactivate and to
    /// toggle, behaviours to enable and disable. With Delay, Call arms it and it is applied once the
    /// delay has passed, each frame's check made by DelayedCalls (owners may call Update as well).
    /// InverseStates swaps the activate and deactivate lists.
    /// </summary>
    [Serializable]
    public class ActiveDisableContainer
    {
        public List<GameObject> GoToActive = new List<GameObject>();
        public List<GameObject> GoToDisable = new List<GameObject>();
        public List<GameObject> GoToInvertState = new List<GameObject>();
        public List<Behaviour> BehavioursToEnable = new List<Behaviour>();
        public List<Behaviour> BehavioursToDisable = new List<Behaviour>();
        public float Delay;

        /// <summary>
        /// -1 means not armed; otherwise it holds the realtimeSinceStartup value at which Apply is
        /// due. It is kept out of serialization, so it is not stored with the container's inspector
        /// data.
        /// </summary>
        [NonSerialized]
        private float CallTime = -1f;

        public void Call()
        {
            // A Delay of zero or below applies in the same call, without waiting a frame. Calling
            // again while armed moves the due time later.
            if (Delay > 0f)
            {
                // Real time is not scaled by Time.timeScale. For example, Delay 2 at real time 10
                // gives a due time of 12, even while the game is paused.
                CallTime = Time.realtimeSinceStartup + Delay;
                DelayedCalls.Arm(this);
            }
            else
                Apply();
        }

        public void Update()
        {
            // The CallTime >= 0 test is needed because -1 would always be at or below the real
            // time, so an unarmed container would apply on every Update.
            if (CallTime >= 0f && Time.realtimeSinceStartup >= CallTime)
            {
                // CallTime is reset before Apply so that further Update calls do not apply again.
                // The value below zero is also what tells DelayedCalls to drop the container.
                CallTime = -1f;
                Apply();
            }
        }

        public void InverseStates()
        {
            // This swaps the list references, not their contents, and leaves GoToInvertState
            // alone. Calling it twice restores the original lists.
            List<GameObject> Go = GoToActive;
            GoToActive = GoToDisable;
            GoToDisable = Go;
            List<Behaviour> B = BehavioursToEnable;
            BehavioursToEnable = BehavioursToDisable;
            BehavioursToDisable = B;
        }

        /// <summary>
        /// Checks the armed containers every frame until each has fired.
        /// </summary>
        private class DelayedCalls : MonoBehaviour
        {
            /// <summary>
            /// Created on the first Arm. If the object has been destroyed, Unity's overloaded ==
            /// null reports it as null, so Arm creates a new one.
            /// </summary>
            private static DelayedCalls Instance;
            private readonly List<ActiveDisableContainer> Armed = new List<ActiveDisableContainer>();

            public static void Arm(ActiveDisableContainer Container)
            {
                if (Instance == null)
                    Instance = new GameObject("DelayedCalls").AddComponent<DelayedCalls>();
                // A repeated Call before firing only replaces the due time, so each container is
                // listed at most once.
                if (!Instance.Armed.Contains(Container))
                    Instance.Armed.Add(Container);
            }

            private void Update()
            {
                // The loop walks backwards so that removing the current entry does not shift the
                // entries still to be visited.
                for (int i = Armed.Count - 1; i >= 0; i--)
                {
                    ActiveDisableContainer Container = Armed[i];
                    Container.Update();
                    if (Container.CallTime < 0f)
                        Armed.Remove(Container);
                }
            }
        }

        /// <summary>
        /// The order matters: an object in both GoToActive and GoToDisable ends up inactive, and
        /// one also in GoToInvertState is flipped after both. Null lists and destroyed entries are
        /// skipped.
        /// </summary>
        private void Apply()
        {
            if (GoToActive != null)
                foreach (GameObject Obj in GoToActive)
                    if (Obj != null)
                        Obj.SetActive(true);
            if (GoToDisable != null)
                foreach (GameObject Obj in GoToDisable)
                    if (Obj != null)
                        Obj.SetActive(false);
            if (GoToInvertState != null)
                foreach (GameObject Obj in GoToInvertState)
                    if (Obj != null)
                        Obj.SetActive(!Obj.activeSelf);
            if (BehavioursToEnable != null)
                foreach (Behaviour B in BehavioursToEnable)
                    if (B != null)
                        B.enabled = true;
            if (BehavioursToDisable != null)
                foreach (Behaviour B in BehavioursToDisable)
                    if (B != null)
                        B.enabled = false;
        }
    }
}
