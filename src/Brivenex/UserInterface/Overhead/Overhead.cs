using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.UserInterface.Overhead
{
    /// <summary>
    /// World-anchored icons held by UserInterface. An icon (sprite Index of its IconType, tinted)
    /// follows a transform at an offset, one per transform, until removed or until its duration
    /// runs out. Currency amounts float up from a point for CurrencyDuration; queued amounts are
    /// shown one after another, QueueDelay apart, so a burst of payments does not overlap.
    /// </summary>
    public class Overhead : MonoBehaviour
    {
        [Serializable]
        public class Icon
        {
            public Transform Target;
            public Vector3 Position;
            public Vector3 Offset;
            public IconType Type;
            public int Index;
            public int Value;
            public Color Color;
            /// <summary>
            /// Seconds left; a negative value never runs out.
            /// </summary>
            public float Duration;
            public GameObject Object;
        }

        /// <summary>
        /// Template of an icon; a SpriteText on it shows currency amounts. Without one an empty
        /// object is used.
        /// </summary>
        [SerializeField] public GameObject Prefab;
        [SerializeField] public float CurrencyDuration = 2.0f;
        [SerializeField] public float CurrencyRise = 1.0f;
        [SerializeField] public float QueueDelay = 0.5f;

        public List<Icon> Icons = new List<Icon>();

        private readonly Queue<Icon> m_Queue = new Queue<Icon>();
        private float m_QueueTimer;

        public void Add(Transform target, Vector3 offset, IconType type, int index, Color color)
        {
            Add(target, offset, type, index, -1.0f, color);
        }

        /// <summary>
        /// Replaces any icon the transform already has.
        /// </summary>
        public void Add(Transform target, Vector3 offset, IconType type, int index, float duration, Color color)
        {
            Remove(target);
            Show(new Icon { Target = target, Position = target.position, Offset = offset, Type = type, Index = index, Duration = duration, Color = color });
        }

        public void Remove(Transform target)
        {
            for (int i = Icons.Count - 1; i >= 0; i--)
            {
                if (Icons[i].Target == target)
                {
                    Discard(i);
                }
            }
        }

        public void Queue_Currency(Vector3 position, Vector3 offset, IconType type, int value)
        {
            m_Queue.Enqueue(Currency(position, offset, type, value));
        }

        public void Display_Currency(Vector3 position, Vector3 offset, IconType type, int value)
        {
            Show(Currency(position, offset, type, value));
        }

        private Icon Currency(Vector3 position, Vector3 offset, IconType type, int value)
        {
            return new Icon { Position = position, Offset = offset, Type = type, Value = value, Duration = CurrencyDuration, Color = value < 0 ? Color.red : Color.green };
        }

        private void Show(Icon icon)
        {
            icon.Object = Prefab != null ? Instantiate(Prefab, transform) as GameObject : new GameObject();
            icon.Object.transform.SetParent(transform, true);
            icon.Object.name = icon.Type + "_" + icon.Index;

            if (icon.Type == IconType.CURRENCY)
            {
                SpriteText text = icon.Object.GetComponentInChildren<SpriteText>() ?? icon.Object.AddComponent<SpriteText>();
                text.Text = (icon.Value < 0 ? "-$" : "+$") + string.Format("{0:n0}", Mathf.Abs(icon.Value));
                text.SetColor(icon.Color);
            }

            Icons.Add(icon);
            Place(icon);
        }

        private void Update()
        {
            m_QueueTimer -= Time.deltaTime;

            if (m_QueueTimer <= 0.0f && m_Queue.Count > 0)
            {
                Show(m_Queue.Dequeue());
                m_QueueTimer = QueueDelay;
            }

            for (int i = Icons.Count - 1; i >= 0; i--)
            {
                Icon icon = Icons[i];

                if (icon.Duration >= 0.0f && (icon.Duration -= Time.deltaTime) <= 0.0f)
                {
                    Discard(i);
                }
                // A followed transform that was destroyed takes its icon with it.
                else if (icon.Target == null && icon.Type != IconType.CURRENCY)
                {
                    Discard(i);
                }
            }
        }

        private void LateUpdate()
        {
            foreach (Icon icon in Icons)
            {
                Place(icon);
            }
        }

        /// <summary>
        /// Follows the target, or rises from the start point while a currency amount fades, and
        /// faces the camera.
        /// </summary>
        private void Place(Icon icon)
        {
            Vector3 position = icon.Target != null ? icon.Target.position : icon.Position;

            if (icon.Type == IconType.CURRENCY)
            {
                position += Vector3.up * CurrencyRise * (1.0f - icon.Duration / CurrencyDuration);
            }

            icon.Object.transform.position = position + icon.Offset;

            if (UnityEngine.Camera.main != null)
            {
                icon.Object.transform.rotation = UnityEngine.Camera.main.transform.rotation;
            }
        }

        private void Discard(int index)
        {
            Destroy(Icons[index].Object);
            Icons.RemoveAt(index);
        }
    }
}
