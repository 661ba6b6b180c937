/*
 * A selectable, removable city item that reports its selection to CityControl's ItemControl and
 * animates its scale with iTween. Repeated Select calls keep the selection open. It lapses 0.25
 * seconds after the last call, when a scheduled SetDeselected clears the flag and notifies
 * ItemControl.
 */
using System.Collections;

using UnityEngine;

using Brivenex.Data;
using Brivenex.City;
using Brivenex.Items;

namespace Brivenex.Items
{
    public class City : Item
    {
        public City() { }
        public override void Initialize(Data data)
        {
            base.Initialize(data);
        }

        /// <summary>
        /// Debounces selection: each call cancels the pending deselect, selects only if not already
        /// selected, then reschedules SetDeselected. For example, calls at 0 s and 0.2 s select
        /// once and deselect at 0.45 s. The state argument is only forwarded on the call that
        /// actually selects.
        /// </summary>
        public override void Select(bool state)
        {
            if (base.IsInvoking("SetDeselected"))
            {
                CancelInvoke("SetDeselected");
            }
            if (!this.Selected)
            {
                this.Selected = true;
                this.SetSelected(state);
            }
            Invoke("SetDeselected", 0.25f);
        }
        public override void SetSelected(bool state)
        {
            Brivenex.City.CityControl.Instance.ItemControl.Select(this, state);
        }
        public override void Deselect()
        {
            if (Selected)
            {
                this.SetDeselected();
            }
        }
        public override void SetDeselected()
        {
            this.Selected = false;
            Brivenex.City.CityControl.Instance.ItemControl.Deselect(this);
        }
        /// <summary>
        /// ItemControl.Deselect is called without this item before the GameObject is destroyed.
        /// </summary>
        public override void Remove()
        {
            Debug.Log("City.Remove");
            Brivenex.City.CityControl.Instance.ItemControl.Deselect();

            GameObject.Destroy(gameObject);
        }
        /// <summary>
        /// ScaleFrom animates from vector back to the current scale, over 0.5 s after a 0.05 s
        /// delay.
        /// </summary>
        public override void AnimateIn(Vector3 vector)
        {
            Hashtable hash = new Hashtable();
            hash.Add("scale", vector);
            hash.Add("time", 0.5f);
            hash.Add("delay", 0.05f);
            hash.Add("easetype", iTween.EaseType.easeOutBack);
            iTween.ScaleFrom(gameObject, hash);
        }
        /// <summary>
        /// Skipped while Removing is set; otherwise scales to vector with the same timing as
        /// AnimateIn.
        /// </summary>
        public override void AnimateOut(Vector3 vector)
        {
            if (!Removing)
            {
                Hashtable hash = new Hashtable();
                hash.Add("scale", vector);
                hash.Add("time", 0.5f);
                hash.Add("delay", 0.05f);
                hash.Add("easetype", iTween.EaseType.easeInBack);
                iTween.ScaleTo(gameObject, hash);
            }
        }
    }
}
