/*
 * Shows a tutorial narrative dialog for the event named by ftueEventKey in stateData. If the asset
 * is already loaded, its prefab is instantiated at once; otherwise it is preloaded behind a
 * loading panel. The dialog's CompleteEvent completes the state. When the popup is hidden,
 * raycasters are restored, the optional completeCallback runs once, and any assets this state
 * preloaded are unloaded.
 */
using System.Collections;
using Poker.Client.GameStates.Overlay;
using Core;
using Poker.Client.FTUE;
using UnityEngine;
using System.Collections.Generic;
using System;
using Poker.Shared.DataModel;

namespace Poker.Client.UI.FTUE
{
	/// <summary>
	/// Popup State to show FTUE Narrative
	/// </summary>
	public class FTUENarrativePopupState : BasePopupState
	{
		private FTUENarrativeDialog narrativeDialog;

		private FTUEEvent ftueEvent;
		private Action completeCallback;
		private AssetManager.AssetLoadProxy assetLoadProxy;

		public FTUENarrativePopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			AssertStateData(new List<StateDataValidator>{
				new StateDataValidator("ftueEventKey", typeof(string)),
			});

			// completeCallback is optional, and a value of any other type is ignored rather than
			// asserted.
			if (stateData.ContainsKey("completeCallback") && stateData["completeCallback"] is Action)
			{
				completeCallback = stateData["completeCallback"] as Action;
			}

			ftueEvent = FTUEManager.FindEvent(stateData["ftueEventKey"] as string);

			GameObject narrativeEventGo = null;
			//HACK: in the case of when the first popup is shown, preloading gets called 2 seconds too late.  In that case, just need to hijack the under layer loading panel as a hack.
			if (AssetManager.FindAsset(ftueEvent.AssetKey) != null)
			{
				narrativeEventGo = AssetManager.Instantiate<GameObject>(ftueEvent.AssetKey);
				CreatePopupFromGameObject(narrativeEventGo);
			}
			else
			{
				OverlayUI.Instance.ShowSimpleLoadingPanel();
				List<string> assetKeys = new List<string> { ftueEvent.AssetKey };
				assetLoadProxy = AssetManager.PreloadAssets(assetKeys, OnPopupLoaded, true);
			}
		}

		private void OnNarrativeComplete()
		{
			narrativeDialog.CompleteEvent -= OnNarrativeComplete;
			Complete();
		}

		protected override void OnPopupHidden(Popup popup)
		{
			base.OnPopupHidden(popup);
			OverlayUI.EnableGraphicRaycasters(true);

			if (completeCallback != null)
			{
				// The field is cleared before the call, so a later hide cannot run the same
				// callback a second time.
				Action temp = completeCallback;
				completeCallback = null;
				temp();
			}

			if(assetLoadProxy != null)
			{
				AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);
				assetLoadProxy = null;
			}
		}


		/// <summary>
		/// Populates and show narrative event popup
		/// </summary>
		/// <param name="go">Narrative event prefab</param>
		private void CreatePopupFromGameObject(GameObject go)
		{
			// A missing instance completes the state without showing or registering anything.
			if (go == null)
			{
				Complete();
				return;
			}

			narrativeDialog = go.GetComponent<Popup>() as FTUENarrativeDialog;
			TargetObject.FitPopup(narrativeDialog);

			// OnNarrativeComplete unsubscribes this handler, so each dialog completes the state at
			// most once.
			narrativeDialog.CompleteEvent += OnNarrativeComplete;

			RegisterPopup(narrativeDialog);
			narrativeDialog.Show();
			OverlayUI.EnableGraphicRaycasters(false);
		}

		/// <summary>
		/// Called when the popup asset is loaded
		/// </summary>
		/// <param name="assetLoadProxy">Load proxy</param>
		private void OnPopupLoaded(AssetManager.AssetLoadProxy assetLoadProxy)
		{
			// The loading panel is hidden only after the dialog has been created and shown.
			GameObject popupPrefab = AssetManager.Instantiate<GameObject>(ftueEvent.AssetKey);
			CreatePopupFromGameObject(popupPrefab);
			OverlayUI.Instance.HideSimpleLoadingPanel();
		}
	}
}
