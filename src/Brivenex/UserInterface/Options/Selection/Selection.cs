using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.UserInterface.Options.Selection
{
	/// <summary>
	/// The rows of an options page, top to bottom: every selectable widget under Container. Up and
	/// down move the page's Target from row to row, so the page's left, right and confirm reach the
	/// row shown.
	/// </summary>
	public class Selection : Interface
	{
		[SerializeField] public Interface Owner;
		[SerializeField] public Transform Container;

		public List<Brivenex.UserInterface.Item.Item> Items = new List<Brivenex.UserInterface.Item.Item>();
		public int ListIndex;

		/// <summary>
		/// The page the rows belong to: wired, or the nearest Interface above this one.
		/// </summary>
		private Interface Page
		{
			get
			{
				if (Owner == null && transform.parent != null)
				{
					Owner = transform.parent.GetComponentInParent<Interface>();
				}
				return Owner != null ? Owner : this;
			}
		}

		public void Populate()
		{
			Clear();

			foreach (Brivenex.UserInterface.Item.Item item in (Container != null ? Container : transform).GetComponentsInChildren<Brivenex.UserInterface.Item.Item>())
			{
				if (item.Selectable())
				{
					item.Interface = Page;
					Items.Add(item);
				}
			}

			if (Items.Count > 0)
			{
				Select(0);
			}
		}

		public override void NavigateUp(bool state)
		{
			if (state && ListIndex > 0)
			{
				Select(ListIndex - 1);
			}
		}

		public override void NavigateDown(bool state)
		{
			if (state && ListIndex < Items.Count - 1)
			{
				Select(ListIndex + 1);
			}
		}

		private void Select(int index)
		{
			ListIndex = Mathf.Clamp(index, 0, Items.Count - 1);

			Page.Select(Items[ListIndex]);
		}

		public void Clear()
		{
			if (Page.Target != null && Items.Contains(Page.Target))
			{
				Page.Target.Deselect();
				Page.Target = null;
			}

			Items.Clear();
			ListIndex = 0;
		}
	}
}
