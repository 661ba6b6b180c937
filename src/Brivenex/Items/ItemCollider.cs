/*
 * A child item that forwards Select, Deselect, Remove and GetKey to its Parent, and takes the
 * parent's data each time it is enabled. With no Parent, the three actions do nothing and GetKey
 * falls back to this object's own Key.
 */
using UnityEngine;

namespace Brivenex.Items
{
    public class ItemCollider : Item
    {
        public Item Parent;

        public ItemCollider() : base()
        {

        }

        private void OnEnable()
        {
            // Parent must be set before the object is enabled for Data to be filled.
            if(Parent != null)
            {
                Data = Parent.GetData();
            }
        }

        public override void Select(bool state)
        {
            if (Parent != null)
            {
                Parent.Select(state);
            }
        }

        public override void Deselect()
        {
            if (Parent != null)
            {
                Parent.Deselect();
            }
        }

        public override void Remove()
        {
            if (Parent != null)
            {
                Parent.Remove();
            }
        }

        public override int GetKey()
        {
            if (Parent != null)
            {
                return Parent.Key;
            }

            return Key;
        }
    }
}
