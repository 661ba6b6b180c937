using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Brivenex.Equipment;

namespace Brivenex.UserInterface
{
    /// <summary>
    /// Action bar of the Equipment and Design screens. Each Substate has a Bar: a container of
    /// items, active only while that substate is shown. The Main, Left and Right items answer the
    /// ActionMain, ActionLeft and ActionRight buttons; the container's other items are the targets,
    /// which the owning screen navigates and fires with ActionPrimary. Hiding and showing take
    /// HideTime and DisplayTime of real time (the game may be paused), while IsHiding or
    /// IsDisplaying is set.
    /// </summary>
    public class ActionBar : MonoBehaviour
    {
        [Serializable]
        public class Bar
        {
            public Substate Substate;
            public GameObject Container;
            public Item.Item Main;
            public Item.Item Left;
            public Item.Item Right;
        }

        [SerializeField] public List<Bar> Bars = new List<Bar>();
        [SerializeField] public float HideTime = 0.2f;
        [SerializeField] public float DisplayTime = 0.2f;

        public bool IsHiding { get; private set; }
        public bool IsDisplaying { get; private set; }
        public bool IsVisible { get; private set; }

        /// <summary>
        /// The bar shown; null for a substate without one.
        /// </summary>
        public Bar Current { get; private set; }

        private Coroutine m_Animation;

        private void OnEnable()
        {
            Inventory.OnActionBarTarget += OnActionBarTarget;
        }

        private void OnDisable()
        {
            Inventory.OnActionBarTarget -= OnActionBarTarget;
        }

        /// <summary>
        /// Shows the bar of substate with the target at index (the first target when index is out
        /// of range). With state true a visible bar is swapped at once; otherwise the old bar hides
        /// and the new one displays.
        /// </summary>
        public void Populate(Substate substate, bool state, int index)
        {
            Animate(Bars.Find(bar => bar.Substate == substate), index, state && IsVisible, false);
        }

        public void Display()
        {
            Animate(Current, -1, false, false);
        }

        public void Hide()
        {
            Animate(Current, -1, false, true);
        }

        public void ActionMain(bool state)
        {
            if (Current != null && Current.Main != null)
            {
                Current.Main.Action(state);
            }
        }

        public void ActionLeft(bool state)
        {
            if (Current != null && Current.Left != null)
            {
                Current.Left.Action(state);
            }
        }

        public void ActionRight(bool state)
        {
            if (Current != null && Current.Right != null)
            {
                Current.Right.Action(state);
            }
        }

        /// <summary>
        /// Placement validity enables or disables the Right item, the one that places.
        /// </summary>
        public void SetValid(bool state)
        {
            if (Current != null && Current.Right != null)
            {
                Current.Right.SetControl(state);
            }
        }

        /// <summary>
        /// The inventory wheel picked a sub-tool of the tool already held: target it.
        /// </summary>
        private void OnActionBarTarget(EquipmentType type, int index)
        {
            if (IsVisible && Player.Player.Instance != null && Player.Player.Instance.Equipment.EquipmentType == type)
            {
                SetTarget(index);
            }
        }

        private void Animate(Bar bar, int index, bool immediate, bool hide)
        {
            if (m_Animation != null)
            {
                StopCoroutine(m_Animation);
                m_Animation = null;
            }

            IsHiding = false;
            IsDisplaying = false;

            if (immediate || !gameObject.activeInHierarchy)
            {
                if (hide)
                {
                    Conceal();
                }
                else
                {
                    Show(bar, index);
                }
            }
            else
            {
                m_Animation = StartCoroutine(DoAnimate(bar, index, hide));
            }
        }

        private IEnumerator DoAnimate(Bar bar, int index, bool hide)
        {
            if (IsVisible)
            {
                IsHiding = true;
                yield return Wait(HideTime);
                IsHiding = false;
            }

            if (hide)
            {
                Conceal();
            }
            else
            {
                Show(bar, index);
                IsDisplaying = true;
                yield return Wait(DisplayTime);
                IsDisplaying = false;
            }

            m_Animation = null;
        }

        private IEnumerator Wait(float seconds)
        {
            for (float time = 0.0f; time < seconds; time += Time.unscaledDeltaTime)
            {
                yield return null;
            }
        }

        private void Show(Bar bar, int index)
        {
            if (Current != null && Current != bar && Current.Container != null)
            {
                Current.Container.SetActive(false);
            }

            Current = bar;
            IsVisible = true;

            if (bar != null && bar.Container != null)
            {
                bar.Container.SetActive(true);
            }

            SetTarget(index);
        }

        /// <summary>
        /// The bar stays Current, so Display brings it back; a hidden bar gives no target.
        /// </summary>
        private void Conceal()
        {
            if (Current != null && Current.Container != null)
            {
                Current.Container.SetActive(false);
            }

            IsVisible = false;

            Interface owner = GetComponentInParent<Interface>();

            if (owner != null)
            {
                owner.Select(null);
            }
        }

        /// <summary>
        /// Hands the owning screen its target from this bar, or none when the bar has no targets.
        /// </summary>
        private void SetTarget(int index)
        {
            Interface owner = GetComponentInParent<Interface>();

            if (owner == null)
            {
                return;
            }

            List<Item.Item> targets = new List<Item.Item>();

            if (Current != null && Current.Container != null)
            {
                foreach (Item.Item item in Current.Container.GetComponentsInChildren<Item.Item>())
                {
                    if (item != Current.Main && item != Current.Left && item != Current.Right && item.Selectable())
                    {
                        targets.Add(item);
                    }
                }
            }

            owner.Select(targets.Count == 0 ? null : targets[index >= 0 && index < targets.Count ? index : 0]);
        }
    }
}
