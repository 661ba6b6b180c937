using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.Equipment
{
    /// <summary>
    /// The effects of a spawned effect object, so they can be wound down together. An empty list
    /// is filled from the object's children.
    /// </summary>
    public class TimedEffectContainer : MonoBehaviour
    {
        [SerializeField]
        public List<TimedEffect> Effects = new List<TimedEffect>();

        private void Awake()
        {
            if (Effects.Count == 0)
            {
                Effects.AddRange(GetComponentsInChildren<TimedEffect>(true));
            }
        }
    }
}
