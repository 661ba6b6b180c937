// Stand-in for EZ GUI (AnB Software, not on this machine): a scroll list of list items with one selected.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour
{
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    readonly List<AutoSpriteControlBase> items = new List<AutoSpriteControlBase>();

    public int Count => items.Count;

    public AutoSpriteControlBase GetItem(int index) => items[index];

    public void AddItem(GameObject go)
    {
        AutoSpriteControlBase item = go.GetComponent<UIListItemContainer>();
        if (item == null)
        {
            item = go.GetComponent<UIListItem>();
        }
        if (item == null)
        {
            Debug.LogError("EZ GUI: " + go.name + " is not a list item");
            return;
        }
        item.list = this;
        item.Index = items.Count;
        items.Add(item);
        // Items are only parented here, whereas EZ GUI's scroll list also lays them out along its
        // scroll direction.
        go.transform.SetParent(transform, false);
        go.SetActive(true);
    }

    public void RemoveItem(int index, bool destroy)
    {
        Drop(items[index], destroy);
        items.RemoveAt(index);
        for (int i = index; i < items.Count; i++)
        {
            items[i].Index = i;
        }
    }

    public void ClearList(bool destroy)
    {
        foreach (AutoSpriteControlBase item in items)
        {
            Drop(item, destroy);
        }
        items.Clear();
    }

    public void SetSelectedItem(int index)
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].selected = i == index;
        }
    }

    internal void Clicked(AutoSpriteControlBase item)
    {
        SetSelectedItem(item.Index);
        AutoSpriteControlBase.Call(scriptWithMethodToInvoke, methodToInvoke, item);
    }

    static void Drop(AutoSpriteControlBase item, bool destroy)
    {
        item.list = null;
        item.selected = false;
        if (item == null)
        {
            return;
        }
        if (destroy)
        {
            Destroy(item.gameObject);
        }
        else
        {
            item.gameObject.SetActive(false);
        }
    }
}
