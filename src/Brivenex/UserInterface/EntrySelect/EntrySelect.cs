/*
 * Fills the entrance picker with one EntrySelectItem per pair of design item and path, and hands
 * each entry the scene's Design so its targeting and actions reach it. Populate clears earlier
 * entries and shows the picker. Clear destroys the entries and also runs whenever the picker is
 * disabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.UserInterface.EntrySelect
{
    /// <summary>
    /// The entrance picker beside the design screen: one EntrySelectItem per reachable entrance,
    /// made from ItemPrefab under Container. The first one is targeted, which shows it.
    /// </summary>
    public class EntrySelect : MonoBehaviour
    {
        [SerializeField] public EntrySelectItem ItemPrefab;
        [SerializeField] public Transform Container;

        public List<EntrySelectItem> Items = new List<EntrySelectItem>();

        public void Populate(List<Brivenex.Items.DesignData> items, List<Vector3[]> paths)
        {
            Clear();

            gameObject.SetActive(true);

            Design design = Object.FindObjectOfType<Design>();

            // Only as many entries as the shorter list are made. For example, 3 items and 2 paths
            // make 2 entries, labelled 1 and 2.
            for (int i = 0; i < items.Count && i < paths.Count; i++)
            {
                // Entries go under Container, or under this object when Container is not wired.
                EntrySelectItem item = Instantiate(ItemPrefab, Container != null ? Container : transform) as EntrySelectItem;
                item.Initialize(design, items[i], paths[i], i);
                Items.Add(item);
            }

            // Without a Design in the scene the entries are still made, but none is targeted.
            if (design != null && Items.Count > 0)
            {
                design.Select(Items[0]);
            }
        }

        public void Clear()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i] != null)
                {
                    Destroy(Items[i].gameObject);
                }
            }

            Items.Clear();
        }

        private void OnDisable()
        {
            Clear();
        }
    }
}
