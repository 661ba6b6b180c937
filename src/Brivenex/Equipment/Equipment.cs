/*
 * Base component for equipment: holds a serialized type and offers empty virtual Activate and
 * Deactivate hooks for subclasses to override.
 */
using UnityEngine;

namespace Brivenex.Equipment
{
    public class Equipment : MonoBehaviour
    {
        [SerializeField]
        public EquipmentType Type;

        public virtual void Activate()
        {
            // To be overriden by subclass
        }

        public virtual void Activate(Vector3 position)
        {

        }

        public virtual void Deactivate()
        {

        }
    }
}
