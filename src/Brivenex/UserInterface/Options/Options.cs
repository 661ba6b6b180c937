using Brivenex.Data;
using Brivenex.Input;
using UnityEngine;

namespace Brivenex.UserInterface.Options
{
	/// <summary>
	/// The options screen: one page per Type (Pages[(int)Type]), Filter next and previous switch
	/// pages, and menu input goes to the page shown. Closing applies and saves the settings and
	/// raises OnOptionsClose so the HUD re-reads them. It also holds the slider maths the pages use.
	/// </summary>
	public class Options : Interface
	{
		public delegate void OptionsEvent();
		public static event OptionsEvent OnOptionsClose;

		[SerializeField] public GameObject[] Pages = new GameObject[0];
		[SerializeField] public Type Page = Type.VIDEO;

		private void OnEnable()
		{
			SetPage((int)Page);
		}

		/// <summary>
		/// Shows one page and hides the others. Out-of-range indices are ignored.
		/// </summary>
		public void SetPage(int index)
		{
			if (index < 0 || index >= Pages.Length)
			{
				return;
			}

			Page = (Type)index;

			for (int i = 0; i < Pages.Length; i++)
			{
				if (Pages[i] != null)
				{
					Pages[i].SetActive(i == index);
				}
			}
		}

		private Interface Current
		{
			get
			{
				int index = (int)Page;
				return index < Pages.Length && Pages[index] != null ? Pages[index].GetComponent<Interface>() : null;
			}
		}

		#region Input

		public override void SetInput(bool state)
		{
			if (state)
			{
				if (!listening_MenuInput_OnNavigateVerticalPositive) { MenuInput.OnNavigateVerticalPositive += NavigateUp; listening_MenuInput_OnNavigateVerticalPositive = true; }
				if (!listening_MenuInput_OnNavigateVerticalNegative) { MenuInput.OnNavigateVerticalNegative += NavigateDown; listening_MenuInput_OnNavigateVerticalNegative = true; }
				if (!listening_MenuInput_OnNavigateHorizontalPositive) { MenuInput.OnNavigateHorizontalPositive += NavigateRight; listening_MenuInput_OnNavigateHorizontalPositive = true; }
				if (!listening_MenuInput_OnNavigateHorizontalNegative) { MenuInput.OnNavigateHorizontalNegative += NavigateLeft; listening_MenuInput_OnNavigateHorizontalNegative = true; }
				if (!listening_MenuInput_OnConfirm) { MenuInput.OnConfirm += Confirm; listening_MenuInput_OnConfirm = true; }
				if (!listening_MenuInput_OnCancel) { MenuInput.OnCancel += Cancel; listening_MenuInput_OnCancel = true; }
				if (!listening_MenuInput_OnFilterNext) { MenuInput.OnFilterNext += FilterNext; listening_MenuInput_OnFilterNext = true; }
				if (!listening_MenuInput_OnFilterPrevious) { MenuInput.OnFilterPrevious += FilterPrevious; listening_MenuInput_OnFilterPrevious = true; }
				if (!listening_MenuInput_OnExit) { MenuInput.OnExit += Cancel; listening_MenuInput_OnExit = true; }
			}
			else
			{
				if (listening_MenuInput_OnNavigateVerticalPositive) { MenuInput.OnNavigateVerticalPositive -= NavigateUp; listening_MenuInput_OnNavigateVerticalPositive = false; }
				if (listening_MenuInput_OnNavigateVerticalNegative) { MenuInput.OnNavigateVerticalNegative -= NavigateDown; listening_MenuInput_OnNavigateVerticalNegative = false; }
				if (listening_MenuInput_OnNavigateHorizontalPositive) { MenuInput.OnNavigateHorizontalPositive -= NavigateRight; listening_MenuInput_OnNavigateHorizontalPositive = false; }
				if (listening_MenuInput_OnNavigateHorizontalNegative) { MenuInput.OnNavigateHorizontalNegative -= NavigateLeft; listening_MenuInput_OnNavigateHorizontalNegative = false; }
				if (listening_MenuInput_OnConfirm) { MenuInput.OnConfirm -= Confirm; listening_MenuInput_OnConfirm = false; }
				if (listening_MenuInput_OnCancel) { MenuInput.OnCancel -= Cancel; listening_MenuInput_OnCancel = false; }
				if (listening_MenuInput_OnFilterNext) { MenuInput.OnFilterNext -= FilterNext; listening_MenuInput_OnFilterNext = false; }
				if (listening_MenuInput_OnFilterPrevious) { MenuInput.OnFilterPrevious -= FilterPrevious; listening_MenuInput_OnFilterPrevious = false; }
				if (listening_MenuInput_OnExit) { MenuInput.OnExit -= Cancel; listening_MenuInput_OnExit = false; }
			}
		}

		public override void NavigateUp(bool state)
		{
			if (Current != null) { Current.NavigateUp(state); }
		}

		public override void NavigateDown(bool state)
		{
			if (Current != null) { Current.NavigateDown(state); }
		}

		public override void NavigateLeft(bool state)
		{
			if (Current != null) { Current.NavigateLeft(state); }
		}

		public override void NavigateRight(bool state)
		{
			if (Current != null) { Current.NavigateRight(state); }
		}

		public override void Confirm(bool state)
		{
			if (Current != null) { Current.Confirm(state); }
		}

		public override void FilterNext(bool state)
		{
			if (state) { SetPage((int)Page + 1); }
		}

		public override void FilterPrevious(bool state)
		{
			if (state) { SetPage((int)Page - 1); }
		}

		public override void Cancel(bool state)
		{
			if (state) { Close(); }
		}

		#endregion

		/// <summary>
		/// The pages have written every change into GameSettings already; here they take effect
		/// and are stored, then the screen below comes back.
		/// </summary>
		public void Close()
		{
			if (DataManager.GameSettings != null)
			{
				DataManager.GameSettings.Apply_QualitySettings();
				DataManager.GameSettings.Save();
			}

			if (OnOptionsClose != null)
			{
				OnOptionsClose();
			}

			UserInterface.Instance.ReturnState();
			UserInterface.Instance.RemoveInterface(this);
			Destroy(gameObject);
		}

		#region Slider values

		/// <summary>
		/// The value a slider position (0..1) stands for: 0.25 between 0 and 200 gives 50.
		/// </summary>
		public float GetValueFromSlider(float sliderValue, float minimum, float maximum)
		{
			return Mathf.Lerp(minimum, maximum, sliderValue);
		}

		/// <summary>
		/// The slider position (0..1) of a value: 50 between 0 and 200 gives 0.25.
		/// </summary>
		public float GetSliderValue(float value, float minimum, float maximum)
		{
			return Mathf.InverseLerp(minimum, maximum, value);
		}

		/// <summary>
		/// Rounds to a number of decimal places: 1.237 to 2 gives 1.24.
		/// </summary>
		public float Round(float value, int digits)
		{
			return (float)System.Math.Round(value, digits, System.MidpointRounding.AwayFromZero);
		}

		#endregion
	}
}
