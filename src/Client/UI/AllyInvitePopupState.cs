/*
 * Popup state that shows the ally invite popup and reports which button was pressed. Every
 * stateData key (message, unit def, decline and invite callbacks) is optional; a missing or null
 * key leaves the field null. The popup is created through OverlayUI, registered with
 * BasePopupState, and wired to this state's own click handlers. Either click records the choice,
 * re-enables graphic raycasters and completes the state. The stateData callback that matches the
 * choice runs later, in OnPopupHidden, which BasePopupState passes to Popup.Hide when it hides
 * registered popups on exit.
 */
using UnityEngine;
using System.Collections;
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;

namespace Poker.Client.UI
{
	/// <summary>
	/// Responsible for initiating and showing the Ally Invite Popup.
	/// </summary>
	public class AllyInvitePopupState : BasePopupState
	{
		private AllyInvitePopup popup;
		private PopupStateCallbackDelegate onDeclineButtonClicked;
		private PopupStateCallbackDelegate onInviteButtonClicked;
		/// <summary>
		/// Starts false, so any hide that is not preceded by an invite click is reported as a
		/// decline.
		/// </summary>
		private bool inviteBtnWasClicked;
		private string allyInviteMessage;

		public AllyInvitePopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}


		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			// Stays null when no unit def is supplied, and is passed to Initialize that way.
			BaseUnitDef unitDef = null;

			//
			// Validate provided stateData valeus
			//
			if (stateData.ContainsKey("allyInviteMessage") && stateData["allyInviteMessage"] != null)
			{
				// Type checks run only for keys that are present and non-null, so keys may be left
				// out, but any that are given must have the stated type.
				this.AssertStateData(new System.Collections.Generic.List<Core.State<OverlayUI>.StateDataValidator>() { new StateDataValidator("allyInviteMessage", typeof(string)) });
				this.allyInviteMessage = stateData["allyInviteMessage"] as string;
			}

			if (stateData.ContainsKey("allyUnitDef") && stateData["allyUnitDef"] != null)
			{
				// Checked against PlayerUnitDef but kept in a BaseUnitDef local, which is what
				// Initialize receives.
				this.AssertStateData(new System.Collections.Generic.List<Core.State<OverlayUI>.StateDataValidator>() { new StateDataValidator("allyUnitDef", typeof(PlayerUnitDef)) });
				unitDef = stateData["allyUnitDef"] as BaseUnitDef;
			}

			if (stateData.ContainsKey("onDeclineButtonClicked") && stateData["onDeclineButtonClicked"] != null)
			{
				this.AssertStateData(new System.Collections.Generic.List<Core.State<OverlayUI>.StateDataValidator>() { new StateDataValidator("onDeclineButtonClicked", typeof(PopupStateCallbackDelegate)) });
				this.onDeclineButtonClicked = stateData["onDeclineButtonClicked"] as PopupStateCallbackDelegate;
			}

			if (stateData.ContainsKey("onInviteButtonClicked") && stateData["onInviteButtonClicked"] != null)
			{
				this.AssertStateData(new System.Collections.Generic.List<Core.State<OverlayUI>.StateDataValidator>() { new StateDataValidator("onInviteButtonClicked", typeof(PopupStateCallbackDelegate)) });
				this.onInviteButtonClicked = stateData["onInviteButtonClicked"] as PopupStateCallbackDelegate;
			}


			// Create and register our popup
			this.popup = (AllyInvitePopup)this.TargetObject.CreatePopup(AllyInvitePopup.UniqueID);
			this.RegisterPopup(this.popup);
			// The popup's buttons call this state's handlers, not the stateData callbacks; that
			// indirection is what delays the result until the popup is hidden.
			this.popup.Initialize(this.allyInviteMessage, unitDef, this.OnInviteButtonClicked, this.OnDeclineButtonClicked);
			this.popup.Show();
		}


		public void OnInviteButtonClicked()
		{
			this.inviteBtnWasClicked = true;
			// This state does not disable raycasters when it enters; both click paths still
			// re-enable them before completing.
			OverlayUI.EnableGraphicRaycasters(true);
			Complete();
		}


		public void OnDeclineButtonClicked()
		{
			this.inviteBtnWasClicked = false;
			OverlayUI.EnableGraphicRaycasters(true);
			Complete();
		}


		protected override void OnPopupHidden(Popup popup)
		{
			base.OnPopupHidden(popup);

			// The choice is read here, so the caller's callback runs only after the popup is
			// hidden, and receives this state as its argument.
			if (this.inviteBtnWasClicked)
			{
				if (this.onInviteButtonClicked != null)
				{
					this.onInviteButtonClicked(this);
				}
			}
			else
			{
				if (this.onDeclineButtonClicked != null)
				{
					this.onDeclineButtonClicked(this);
				}
			}
		}
	}
}
