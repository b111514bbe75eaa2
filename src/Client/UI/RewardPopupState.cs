/*
 * Shows a reward popup with a title, body, extra line and reward type, and closes it through one
 * shared handler from either the popup's exit button or the ESC key.
 */
using UnityEngine;
using System.Collections;

using Core;

using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;

namespace Poker.Client.UI
{
	public class RewardPopupState : BasePopupState
	{
		private RewardPopup popup;
		
		private string title;
		private string body;
		private string extra;
		private RewardPopup.RewardTypes rewardType;

		public RewardPopupState(string title, string body, string extra, RewardPopup.RewardTypes rewardType, OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
			this.title = title;
			this.body = body;
			this.extra = extra;
			this.rewardType = rewardType;
		}
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			
			popup = TargetObject.CreatePopup(RewardPopup.UniqueID) as RewardPopup;
			RegisterPopup(popup);
			popup.Initialize(title, body, extra, rewardType, OnExitClicked);
			popup.Show();
			
			ESCKeyHandler.AddListener(OnExitClicked);
		}
		
		private void OnExitClicked()
		{
			// Ignores exit requests while the popup is inactive or the simple loading panel is
			// shown, so neither ESC nor the button can close it during loading.
			if (!popup.Active || OverlayUI.Instance.IsSimpleLoadingPanelShown())
				return;
			
			ESCKeyHandler.RemoveListener(OnExitClicked);
			
			Complete();
		}
		
		protected override void OnPopupHidden(Popup popup)
		{
			// Also removes the ESC listener here, so it is dropped even when the popup is hidden
			// by some path other than OnExitClicked.
			ESCKeyHandler.RemoveListener(OnExitClicked);
			
			base.OnPopupHidden(popup);
		}
	}
}
