/*
 * Asks the player to confirm a match start. After the popup hides, it runs the start action if the
 * battle button was used and the cancel action in every other case.
 */
using UnityEngine;
using System.Collections;

using Core;

using Poker.Client.API;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;


namespace Poker.Client.UI
{
	public class StartGamePopupState : BasePopupState
	{
		private StartGamePopup startGamePopup;
		
		private System.Action startAction;
		private System.Action cancelAction;
		
		/// <summary>
		/// Stays false unless the battle button is pressed, so any other close counts as a cancel.
		/// </summary>
		private bool actionClicked;
		
		public StartGamePopupState(System.Action startAction, System.Action cancelAction, OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
			this.startAction = startAction;
			this.cancelAction = cancelAction;
		}
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			
			startGamePopup = TargetObject.CreatePopup(StartGamePopup.UniqueID) as StartGamePopup;
			RegisterPopup(startGamePopup);
			startGamePopup.Init(OnBattleClickAction, OnCancelClickAction);
			startGamePopup.Show();
			
			// Raycasters stay off for the whole life of the popup and are restored in OnExit, not
			// in the click handlers.
			OverlayUI.EnableGraphicRaycasters(false);
		}

		void OnBattleClickAction()
		{
			actionClicked = true;
			
			Complete();
		}
		
		void OnCancelClickAction()
		{
			actionClicked = false;
			Complete();
		}
		
		protected override void OnPopupHidden(Popup popup)
		{
			base.OnPopupHidden(popup);

			// Either action may be null, and then that outcome runs nothing.
			if (actionClicked)
			{
				if (startAction != null)
				{
					startAction();
				}
			}
			else
			{
				if (cancelAction != null)
				{
					cancelAction();
				}
			}
		}

		public override void OnExit()
		{
			OverlayUI.EnableGraphicRaycasters(true);
			
			base.OnExit();
		}
	}
}
