/*
 * Drives the load-game screen. Initialize fills the save list and enables the load and delete
 * buttons only when saves exist. Menu input is routed up and down to the Selection, and sideways
 * or confirm to the current Target. LoadSave and DeleteSave act on whichever save the Preview
 * currently holds. Closing clears the list, hands state back to the UserInterface and destroys
 * this object.
 */
using UnityEngine;
using System;
using Brivenex.Input;
using Brivenex.Items;
using Brivenex.Data;
using System.IO;

namespace Brivenex.UserInterface.LoadMenu
{
	public class LoadMenu : Interface {
		
		[SerializeField]public Preview.Preview Preview;
		[SerializeField]public Selection.Selection Selection;
		[SerializeField]public Item.Button button_LoadSave;
		[SerializeField]public Item.Button button_Delete;
		[SerializeField]public SceneLoad SceneLoad;
		
		void Start() {
			Initialize();
		}
		
		/// <summary>
		/// Clearing first keeps a repeated call from appending saves twice. With no saves both
		/// buttons are disabled and no button is selected.
		/// </summary>
		public void Initialize() {
			Clear();
			
			Selection.Populate();
			if(Selection.Items.Count <= 0) {
				button_LoadSave.SetControl(false);
				button_Delete.SetControl(false);
			}
			else {
				button_LoadSave.SetControl(true);
				button_Delete.SetControl(true);

				Select(button_LoadSave);
			}
		}
		
		public override void OnDisable() {
			SetInput(false);
		}
		
		/// <summary>
		/// The listening flags keep repeated calls from subscribing a handler twice or removing one
		/// that was never added. Exit and cancel both lead to Cancel.
		/// </summary>
		public override void SetInput(bool state) {
			if(state)
			{
				if(!listening_MenuInput_OnNavigateVerticalPositive) {
					MenuInput.OnNavigateVerticalPositive += NavigateUp;
					listening_MenuInput_OnNavigateVerticalPositive = true;
				}
				if(!listening_MenuInput_OnNavigateVerticalNegative) {
					MenuInput.OnNavigateVerticalNegative += NavigateDown;
					listening_MenuInput_OnNavigateVerticalNegative = true;
				}		
				if(!listening_MenuInput_OnNavigateHorizontalPositive) {
					MenuInput.OnNavigateHorizontalPositive += NavigateRight;
					listening_MenuInput_OnNavigateHorizontalPositive = true;
				}
				if(!listening_MenuInput_OnNavigateHorizontalNegative) {
					MenuInput.OnNavigateHorizontalNegative += NavigateLeft;
					listening_MenuInput_OnNavigateHorizontalNegative = true;
				}
				if(!listening_MenuInput_OnConfirm) {
					MenuInput.OnConfirm += Confirm;
					listening_MenuInput_OnConfirm = true;
				}
				if(!listening_MenuInput_OnCancel) {
					MenuInput.OnCancel += Cancel;
					listening_MenuInput_OnCancel = true;
				}
				if(!listening_MenuInput_OnExit) {
					MenuInput.OnExit += Cancel;
					listening_MenuInput_OnExit = true;
				}
			}
			else
			{
				if(listening_MenuInput_OnNavigateVerticalPositive) {
					MenuInput.OnNavigateVerticalPositive -= NavigateUp;
					listening_MenuInput_OnNavigateVerticalPositive = false;
				}
				if(listening_MenuInput_OnNavigateVerticalNegative) {
					MenuInput.OnNavigateVerticalNegative -= NavigateDown;
					listening_MenuInput_OnNavigateVerticalNegative = false;
				}		
				if(listening_MenuInput_OnNavigateHorizontalPositive) {
					MenuInput.OnNavigateHorizontalPositive -= NavigateRight;
					listening_MenuInput_OnNavigateHorizontalPositive = false;
				}
				if(listening_MenuInput_OnNavigateHorizontalNegative) {
					MenuInput.OnNavigateHorizontalNegative -= NavigateLeft;
					listening_MenuInput_OnNavigateHorizontalNegative = false;
				}
				if(listening_MenuInput_OnConfirm) {
					MenuInput.OnConfirm -= Confirm;
					listening_MenuInput_OnConfirm = false;
				}
				if(listening_MenuInput_OnCancel) {
					MenuInput.OnCancel -= Cancel;
					listening_MenuInput_OnCancel = false;
				}
				if(listening_MenuInput_OnExit) {
					MenuInput.OnExit -= Cancel;
					listening_MenuInput_OnExit = false;
				}
			}
		}

		/// <summary>
		/// Resets game data, copies the previewed save's folder into the active directory, and only
		/// then loads, so the load runs on the copied files before the scene change.
		/// </summary>
		public void LoadSave() {
			if(Preview.Data != null) {
				//--Load
				DataManager.ResetGameData();
				DataManager.CopyTo(Preview.Data.Path, DataManager.GetPath_ActiveDirectory());
				DataManager.LoadGameData();
			
				SceneLoad.Load();
			}
		}
		
		/// <summary>
		/// Deletes the previewed save's folder and then drops the list row at the current
		/// ListIndex. It requires a previewed save, a non-empty list and an existing folder.
		/// </summary>
		public void DeleteSave() {
			if(Preview.Data != null) {
				if(Selection.Items.Count > 0) {
					if(Directory.Exists(Preview.Data.Path)) {
						DataManager.DeleteDirectory(Preview.Data.Path);
						Selection.RemoveItem();
					}
				}
			}
		}
		
		/// <summary>
		/// Acts only on the press (state true), not on release; the other handlers do the same.
		/// </summary>
		public override void NavigateUp(bool state) {
			if(state) {
				Selection.NavigateUp(state);
			}
		}
		public override void NavigateDown(bool state) {
			if(state) {
				Selection.NavigateDown(state);
			}
		}

		/// <summary>
		/// Horizontal moves go to the current Target, such as a focused button.
		/// </summary>
		public override void NavigateRight(bool state) {
			if(state) {
				if (Target != null) {
					Target.NavigateRight(state);
				}
			}	
		}
		public override void NavigateLeft(bool state) {
			if(state) {
				if (Target != null) {
					Target.NavigateLeft(state);
				}
			}	
		}
		public override void NavigateVerticalPositive(bool state) {
		}
		public override void NavigateVerticalNegative(bool state) {
		}
		public override void NavigateHorizontalPositive(bool state) {
		}
		public override void NavigateHorizontalNegative(bool state) {
		}

		public override void Confirm(bool state) {
			if(state) {
				if (Target != null) {
					Target.Action(state);
				}
			}
		}
		public override void Cancel(bool state) {
			if(state) {
				Close();
			}
		}

		/// <summary>
		/// Clears the list before the interface is removed and its object destroyed.
		/// </summary>
		public void Close() {
			Clear();
			
			UserInterface.Instance.ReturnState();
			UserInterface.Instance.RemoveInterface(this);
			
			Destroy(gameObject);
		}
		
		public void Clear() {
			Selection.Clear();
		}
	}
}
