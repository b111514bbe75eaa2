/*
 * Shows a tutorial popup built from the FTUEEvent in stateData. Its prefab is loaded at once if it
 * is available, or preloaded behind a loading panel otherwise. The popup reports either which of
 * its two buttons was pressed or a back press; each handler restores raycasters, records the
 * choice and completes the state. When the popup is hidden, the matching optional callback is
 * called with this state, the popup object is destroyed, and any assets this state preloaded are
 * unloaded.
 */
using Core;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;
using System.Collections;
using System.Collections.Generic;
using UISystem;
using UnityEngine;

namespace Poker.Client.UI
{
	/// <summary>
	/// General popup for 0 to 2 buttons, image, and a description.
	/// 
	/// This popup gets it's data from the FTUE data model.
	/// 
	/// Usually, this popup should only be for FTUE events, as all information comes from the FTUE Data Model.
	/// </summary>
	public class FTUEPopupState : BasePopupState
	{
		public FTUEPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		private PopupStateCallbackDelegate onButton1Clicked;
		private PopupStateCallbackDelegate onButton2Clicked;
		private PopupStateCallbackDelegate onBackButtonClicked;
		private FTUEPopup popup;
		private FTUEEvent ftueEvent;
		private bool backBtnClicked;

		/// <summary>
		/// Starts true, so unless OnButtonClick reports otherwise, the hide handler treats the
		/// choice as button 1.
		/// </summary>
		private bool button1Clicked = true;
		private AssetManager.AssetLoadProxy assetLoadProxy;


		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			AssertStateData(new List<StateDataValidator>{
				new StateDataValidator("ftueEvent", typeof(FTUEEvent)),
			});

			ftueEvent = stateData["ftueEvent"] as FTUEEvent;

			// Each callback key is optional. A missing or null value leaves its field null, and
			// that choice then triggers no callback.
			if(stateData.ContainsKey("onBtn1Click") && stateData["onBtn1Click"] != null)
			{
				AssertStateData(new List<StateDataValidator>{
					new StateDataValidator("onBtn1Click", typeof(PopupStateCallbackDelegate)),
				});
				onButton1Clicked = stateData["onBtn1Click"] as PopupStateCallbackDelegate;
			}

			if (stateData.ContainsKey("onBtn2Click") && stateData["onBtn2Click"] != null)
			{
				AssertStateData(new List<StateDataValidator>{
					new StateDataValidator("onBtn2Click", typeof(PopupStateCallbackDelegate)),
				});
				onButton2Clicked = stateData["onBtn2Click"] as PopupStateCallbackDelegate;
			}

			if(stateData.ContainsKey("onBackButtonClick") && stateData["onBackButtonClick"] != null)
			{
				AssertStateData(new List<StateDataValidator>
				{
					new StateDataValidator("onBackButtonClick", typeof(PopupStateCallbackDelegate))
				});
				onBackButtonClicked = stateData["onBackButtonClick"] as PopupStateCallbackDelegate;
			}	

			GameObject popupGo = null;
			//HACK: in the case of when the first popup is shown, preloading gets called 2 seconds too late.  In that case, just need to hijack the under layer loading panel as a hack.
			if(AssetManager.FindAsset(ftueEvent.AssetKey) != null)
			{
				popupGo = AssetManager.Instantiate<GameObject>(ftueEvent.AssetKey);
				CreatePopupFromGameObject(popupGo);
			}
			else
			{
				OverlayUI.Instance.ShowSimpleLoadingPanel();
				List<string> assetKeys = new List<string> { ftueEvent.AssetKey};
				assetLoadProxy = AssetManager.PreloadAssets(assetKeys, OnPopupLoaded, true);
			}
		}

		private void OnBackButtonClick()
		{
			backBtnClicked = true;
			OverlayUI.EnableGraphicRaycasters(true);
			Complete();
		}

		private void OnButtonClick(bool button1Clicked)
		{
			this.button1Clicked = button1Clicked;
			OverlayUI.EnableGraphicRaycasters(true);
			Complete();
		}


		protected override void OnPopupHidden(Popup popup)
		{
			base.OnPopupHidden(popup);

			// Back takes priority. If back was pressed but no back callback was supplied, the
			// chain falls through, and because button1Clicked is still true, onButton1Clicked runs
			// instead.
			if(backBtnClicked && onBackButtonClicked != null)
			{
				onBackButtonClicked(this);
			}
			else if(button1Clicked && onButton1Clicked != null)
			{
				onButton1Clicked(this);
			}
			else if (!button1Clicked && onButton2Clicked != null)
			{
				onButton2Clicked(this);
			}

			// The prefab instance was created by this state, so it is destroyed here before the
			// preloaded asset is released.
			GameObject.Destroy(popup.gameObject);

			if(assetLoadProxy != null)
			{
				AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);
				assetLoadProxy = null;
			}
		}

		/// <summary>
		/// Populates and show popup
		/// </summary>
		/// <param name="go">Popup prefab</param>
		private void CreatePopupFromGameObject(GameObject go)
		{
			if (go == null)
			{
				Complete();
				return;
			}

			popup = go.GetComponent<Popup>() as FTUEPopup;
			TargetObject.FitPopup(popup);
			RegisterPopup(popup);
			// One handler serves both buttons, taking a bool that is true for button 1, and a
			// separate handler covers back.
			popup.Initialize(ftueEvent, OnButtonClick, OnBackButtonClick);
			popup.Show();
			OverlayUI.EnableGraphicRaycasters(false);
		}

		/// <summary>
		/// Called when the popup asset is loaded
		/// </summary>
		/// <param name="assetLoadProxy">Load proxy</param>
		private void OnPopupLoaded(AssetManager.AssetLoadProxy assetLoadProxy)
		{
			// Runs when the preload finishes, creating the instance from the asset key that is now
			// loaded.
			GameObject popupGo = AssetManager.Instantiate<GameObject>(ftueEvent.AssetKey);
			CreatePopupFromGameObject(popupGo);
			OverlayUI.Instance.HideSimpleLoadingPanel();
		}

	}
}
