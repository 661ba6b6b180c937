/*
 * An Item subtype whose selection, removal and scale animations go through the city's ItemControl
 * and the Design singleton. Select keeps the item selected only while it is called again within a
 * quarter second. Remove clears the selection, unregisters the item and destroys its object at
 * once. AnimateOut shrinks the object and destroys it once the tween has finished.
 */
using Brivenex.City;
using Brivenex.City.Infrastructure.Road;
using UnityEngine;

namespace Brivenex.Items
{
    public class Design : Item
    {
        public Design()
        {
            
        }

        public override void Initialize(Data data)
        {
            base.Initialize(data);
        }

        /// <summary>
        /// Each call cancels the pending SetDeselected and schedules a new one 0.25 s ahead, so
        /// calling it every frame keeps the item selected. The state argument reaches ItemControl
        /// only on the call that first selects the item.
        /// </summary>
        public override void Select(bool state)
        {
            if (IsInvoking("SetDeselected"))
            {
                CancelInvoke("SetDeselected");
            }

            if (!Selected)
            {
                Selected = true;
                SetSelected(state);
            }

            Invoke("SetDeselected", 0.25f);
        }

        public override void SetSelected(bool state)
        {
            CityControl.Instance.ItemControl.Select(this, state);
        }

        public override void Deselect()
        {
            if (Selected)
            {
                SetDeselected();
            }
        }

        public override void SetDeselected()
        {
            Selected = false;
            CityControl.Instance.ItemControl.Deselect(this);
        }

        public override void Remove()
        {
            CityControl.Instance.ItemControl.Deselect();

            if (Brivenex.City.Design.Design.Instance != null)
            {
                Brivenex.City.Design.Design.Instance.RemoveItem(this);
            }

            Destroy();
        }

        public override void Destroy()
        {
            Object.Destroy(gameObject);
        }

        public override void AnimateIn(Vector3 vector)
        {
            var hashTable = new System.Collections.Hashtable();
            hashTable.Add("scale", vector);
            hashTable.Add("time", 0.5f);
            hashTable.Add("delay", 0.05f);
            hashTable.Add("easetype", iTween.EaseType.easeOutBack);
            iTween.ScaleFrom(gameObject, hashTable);
        }

        public override void AnimateOut(Vector3 vector)
        {
            if (!Removing)
            {
                var hashTable = new System.Collections.Hashtable();
                hashTable.Add("scale", vector);
                hashTable.Add("time", 0.5f);
                hashTable.Add("delay", 0.05f);
                hashTable.Add("easetype", iTween.EaseType.easeInBack);
                iTween.ScaleTo(gameObject, hashTable);

                // The 0.6 s wait is longer than the 0.05 s delay plus the 0.5 s tween, so the
                // shrink finishes before the object is destroyed.
                Invoke("Destroy", 0.6f);
            }
        }
    }
}
