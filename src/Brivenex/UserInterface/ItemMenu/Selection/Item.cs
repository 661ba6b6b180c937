/*
 * Backs one row of the item list: Initialize(data) writes the item's Name, Value and Influence
 * into the three labels, and Start hooks Interaction into the row's pointer input. A tap or
 * release, or a call to either Select overload, marks the row selected on its container and shows
 * its item in the Preview through Selection. CheckDisplayState then switches the row's button
 * state and reports the selection back to Selection.
 */
using UnityEngine;
using System;
using Brivenex.UserInterface.Item;
using Brivenex.Items;

namespace Brivenex.UserInterface.ItemMenu.Selection
{
    public class Item : MonoBehaviour
    {
        [SerializeField]
        public Selection Selection;

        [SerializeField]
        public ListItemContainer ListItemContainer;

        [SerializeField]
        public ListItem ListItem;

        [SerializeField]
        public Items.Data Data;

        [SerializeField]
        public SpriteText MainLabel;

        [SerializeField]
        public SpriteText LeftLabel;

        [SerializeField]
        public SpriteText RightLabel;

        void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            ListItem.InterfaceObject.AddInputDelegate(Interaction);
        }

        public void Initialize(Items.Data data)
        {
            this.Data = data;

            MainLabel.Text = string.Copy("" + data.Name);
            LeftLabel.Text = string.Copy("" + data.Value);
            RightLabel.Text = string.Copy("" + data.Influence);
        }

        /// <summary>
        /// Only RELEASE and TAP select the row, and only when the container sits in a scroll list
        /// and is not already selected; any other pointer event just refreshes the display state.
        /// </summary>
        void Interaction(ref POINTER_INFO POINTER )
        {
            if(POINTER.evt == POINTER_INFO.INPUT_EVENT.RELEASE
                || POINTER.evt == POINTER_INFO.INPUT_EVENT.TAP)
            {
                if(ListItemContainer.InterfaceObject.GetScrollList() != null)
                {
                    if(ListItemContainer.InterfaceObject.selected == false)
                    {
                        Select(true);
                    }
                }
            }
            
            CheckDisplayState();
        }

        /// <summary>
        /// The row becomes selected when its container Index equals index and is deselected
        /// otherwise. Rows whose GameObject is inactive are skipped and keep their previous state.
        /// </summary>
        public void Select(int index)
        {
            if(this.gameObject.activeSelf == true)
            {
                ListItemContainer.InterfaceObject.selected = ListItemContainer.InterfaceObject.Index == index;
                if(ListItemContainer.InterfaceObject.selected == true)
                {
                    this.Selection.Preview.DisplayItem(this.Data);
                }
                CheckDisplayState();
            }
        }

        public void Select(bool state)
        {
            if(this.gameObject.activeSelf == true)
            {
                ListItemContainer.InterfaceObject.selected = state;
                if(ListItemContainer.InterfaceObject.selected == true)
                {
                    this.Selection.Preview.DisplayItem(this.Data);
                }
                CheckDisplayState();
            }
        }

        /// <summary>
        /// A selected row is shown as ACTIVE and passed to Selection.Select; an unselected one
        /// resets both the container and the item to NORMAL.
        /// </summary>
        void CheckDisplayState()
        {
            if(ListItemContainer.InterfaceObject.selected == true)
            {
                ListItemContainer.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                this.Selection.Select(ListItemContainer.InterfaceObject);
            }
            else
            {
                ListItemContainer.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                ListItem.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
        }
    }
}
