using UnityEngine;
using UnityEngine.Events;

namespace Brivenex.UserInterface.Options.Selection
{
	/// <summary>
	/// One settings row. A choice row shows its value in text_Details and steps it with left and
	/// right (the Increase_/Decrease_ handlers wired as the row's events); a toggle row shows its
	/// state and hands the flipped state to OnToggle on confirm.
	/// </summary>
	public class Item : Brivenex.UserInterface.Item.Item
	{
		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		public SpriteText text_Details;

		[SerializeField] public ToggleEvent OnToggle = new ToggleEvent();
		[SerializeField] public bool ToggleState;

		/// <summary>
		/// Shows a toggle's state: the toggle button's sprite state 1 for on, 0 for off, and ON or
		/// OFF in text_Details when the row has one.
		/// </summary>
		public void SetToggleState(bool state)
		{
			ToggleState = state;

			UIStateToggleBtn toggle = GetComponentInChildren<UIStateToggleBtn>(true);
			if (toggle != null)
			{
				toggle.SetState(state ? 1 : 0);
			}

			if (text_Details != null)
			{
				text_Details.Text = state ? "ON" : "OFF";
			}
		}

		public override void Action(bool state)
		{
			if (OnToggle != null && OnToggle.GetPersistentEventCount() > 0)
			{
				if (state)
				{
					OnToggle.Invoke(!ToggleState);
				}
			}
			else
			{
				base.Action(state);
			}
		}

		void Start()
		{
			AutoSpriteControlBase control = GetComponent<AutoSpriteControlBase>();
			if (control != null)
			{
				control.AddInputDelegate(Interaction);
			}
		}
	}
}
