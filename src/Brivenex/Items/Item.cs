/*
 * Base MonoBehaviour for placeable items, pairing a prefab Key with its database Data. It offers
 * virtual hooks for selection, removal and animation, which do nothing here and are overridden by
 * subclasses. Value and data lookups go through DataManager by Key.
 */
using UnityEngine;

using Brivenex.Data;

namespace Brivenex.Items
{
    public class Item : MonoBehaviour
    {
        [SerializeField]
        public int Key = 0;
        [SerializeField]
        public Data Data;
        [SerializeField]
        public bool Selected = false;
        [SerializeField]
        public bool Removing = false;
        public Item() { }
        public Item(Data data)
        {
            this.Initialize(data);
        }
        /// <summary>
        /// The database record wins: on a Key mismatch it logs an error and adopts data.Key, then
        /// stores data.
        /// </summary>
        public virtual void Initialize(Data data)
        {
            if (this.Key != data.Key)
            {
                Debug.Log("<color=red>ERROR</color>: Prefab Key does not match Database Key for <color=yellow>" + data.Name + "</color> at <color=orange>" + data.Path + "</color>.");
                this.Key = data.Key;
            }
            this.Data = data;
        }
        public virtual void Select(bool state)
        {

        }
        public virtual void SetSelected(bool state)
        {
            
        }
        public virtual void Deselect()
        {
            
        }
        public virtual void SetDeselected()
        {

        }
        public virtual void Remove()
        {

        }
        public virtual void Destroy()
        { 

        }
        public virtual void AnimateIn(Vector3 vector)
        {

        }
        public virtual void AnimateOut(Vector3 vector)
        {

        }
        public virtual int GetKey()
        {
            return this.Key;
        }
        /// <summary>
        /// Reloads Data from DataManager on every call, replacing whatever Initialize stored, then
        /// returns its Value.
        /// </summary>
        public virtual int GetValue()
        {
            this.Data = DataManager.GetData(this.Key);
            return this.Data.Value;
        }
        /// <summary>
        /// Unlike GetValue, this returns a fresh lookup without updating the Data field.
        /// </summary>
        public virtual Data GetData()
        {
            return DataManager.GetData(this.Key);
        }
    }
}
