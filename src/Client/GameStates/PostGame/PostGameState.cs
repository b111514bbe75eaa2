/*
 * Runs the post-match screen as a game state. OnPreloadAssets reads the battle results and the PvP
 * flag from the state data and loads art for the captured units. OnEnter hands the results to the
 * UI and listens for its continue click, and OnVisible starts the UI's animation sequence. Each
 * continue click runs a fixed chain: a pending tutorial step, then a one-time invite popup for a
 * stranger ally, then a one-time inventory check, and finally a move to mission selection or the
 * next versus match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Core;

using Poker.Client.API;
using Poker.Client.Audio;
using Poker.Client.GameStates.FTUENarrative;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System.Linq;

namespace Poker.Client.GameStates.PostGame
{
	public class PostGameState : GameState<PostGameUI>
	{
// ReSharper disable once InconsistentNaming
		public const string LOG_CATEGORY = "Post Game State";

		private BattleResultVO battleResultVO;

		/// <summary>
		/// Set the first time the inventory check fails, so the next continue skips the check.
		/// </summary>
		private Boolean hasSeenInventoryWarning = false;
		private bool isPvP;
		/// <summary>
		/// Set as soon as the invite popup is pushed, so the popup is offered once per screen even
		/// if continue is clicked again.
		/// </summary>
		private bool allyInviteFlowComplete;

		public PostGameState( GameStateController targetObject,
		                      Hashtable stateData )
			: base( targetObject,
			        stateData )
		{
		}

		#region State

		public override void OnPreloadAssets( String lastStateName,
											  Hashtable lastStateData,
											  StateMachine<GameStateController> stateMachine )
		{
			// Both keys are asserted before they are read: results must be a BattleResultVO and
			// isPvP a Boolean.
			AssertStateData( new List<StateDataValidator>() { new StateDataValidator( "results",
			                                                                          typeof( BattleResultVO ) ) } );
			battleResultVO = stateData["results"] as BattleResultVO;

			AssertStateData( new List<StateDataValidator>() { new StateDataValidator( "isPvP",
			                                                                          typeof( Boolean ) ) } );
			isPvP = (Boolean)stateData["isPvP"];

			StringList unitAssets = new StringList();
			// Each captured unit still in the inventory needs a small portrait, full art and, when
			// one is set, a card back. Units no longer owned, or without a def, are skipped.
			foreach ( var capturedUnitVO in battleResultVO.CapturedUnits ) {
				var capturedUnit = PlayerModel.Instance.Inventory.GetUnit( capturedUnitVO.PlayerUnitId );
                if(capturedUnit == null) {
                    continue;
                }
				var unitDef = capturedUnit.PlayerUnitDef;
				if ( unitDef == null ) {
					continue;
				}
				unitAssets.Add( UnitManager.GetUnitPortraitSmallAssetId( unitDef.AssetKey ) );
				unitAssets.Add( UnitManager.GetUnitFullAssetId( unitDef.AssetKey ) );
				if ( unitDef != null && !String.IsNullOrEmpty( unitDef.CardBackAssetKey ) ) {
					unitAssets.Add( unitDef.CardBackAssetKey );
				}
			}

			// With nothing to load, completes at once instead of starting an empty preload.
			if ( unitAssets.Count == 0 ) {
				OnPreloadAssetsComplete();
			}
			else {
				assetLoadProxy = PreloadAssetManagerAssets( unitAssets, null );
			}
		}

		public override void OnInitialize( String lastStateName,
										   Hashtable lastStateData,
										   StateMachine<GameStateController> stateMachine )
		{
			base.OnInitialize( lastStateName,
							   lastStateData,
							   stateMachine );

			OnInitializeComplete();
		}

		public override void OnEnter( String lastStateName,
									  Hashtable lastStateData,
									  StateMachine<GameStateController> stateMachine )
		{
			base.OnEnter( lastStateName,
						  lastStateData,
						  stateMachine );

			TargetObject.PlayMusic();

			// Init the screen.
			ui.Init( battleResultVO );

			// Attach listeners
			ui.ClickedContinue += OnClickedContinue;

			TargetObject.Overlay.ShowTopHUD();
		}

		protected override void OnVisible()
		{
			base.OnVisible();
			ui.BeginAnimationSequence();
		}

		#endregion // State

		#region Click Continue

		private void OnClickedContinue()
		{
			// Tutorial redirects apply only outside PvP, and the click ends here when one is
			// taken.
			if ( !isPvP && TryGoToFTUELandingPage() ) {
				return;
			}

			var alliedCommander = battleResultVO.BattleInfo.AlliedCommander;
			// Friends and NPC allies skip the popup. Both of its buttons end in
			// OnAlliedCommanderFlowComplete, so that call waits for the player's choice.
			if(!allyInviteFlowComplete && alliedCommander != null && !alliedCommander.IsFriend && !alliedCommander.IsNPC) {
				string message = alliedCommander.PlayerProfile.Name + " " + Localization.Get("msg_ally_helped");
				var popupStateMachine = OverlayUI.Instance.PopupStateMachine;
				var overlay = OverlayUI.Instance;
                var hash = new Hashtable() {
                    {"allyInviteMessage", message},
                    {"allyUnitDef", alliedCommander.PlayerUnitVO.UnitDef},
                    {"onDeclineButtonClicked", new BasePopupState.PopupStateCallbackDelegate(OnAllyInviteDeclined) },
                    {"onInviteButtonClicked", new BasePopupState.PopupStateCallbackDelegate(OnAllyInvited)}
                };

                popupStateMachine.PushState(new AllyInvitePopupState(overlay, hash));
				allyInviteFlowComplete = true;
				return;
			}

			OnAlliedCommanderFlowComplete();
		}

		private void OnAllyInvited(BasePopupState basePopupState)
		{
			// Track that a player invited from results
			PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.PostGameInvite);

			// The invite is tracked before the limit check, so a player at the limit is still
			// counted. Either path continues only after the notice is dismissed or the invite call
			// answers, whatever the response.
			if (AlliedCommanderManager.GetFriendAlliedCommanders().Count >= PlayerModel.Instance.AllyLimit) {
				OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("ally_you_reached_limit"), Localization.Get("ok"), new BasePopupState.PopupStateCallbackDelegate((popupState) => {
					OnAlliedCommanderFlowComplete();
				}));
			}
			else {
				MessageAPI.Instance.SendAllyInvite(battleResultVO.BattleInfo.AlliedCommander.PlayerProfile.Id, (Boolean response) => {
					OnAlliedCommanderFlowComplete();
				});
			}
		}

		private void OnAllyInviteDeclined(BasePopupState basePopupState)
		{
			OnAlliedCommanderFlowComplete();
		}

		#endregion

		#region Transition Handlers

		private void OnAlliedCommanderFlowComplete()
		{
			// The first failed check stops the flow, and the player has to click continue again.
			// On the second attempt the check is skipped and the flow proceeds.
			if ( !hasSeenInventoryWarning && !TargetObject.ValidatePlayerInventoryCount() ) {
				hasSeenInventoryWarning = true;
				return;
			}

			if ( isPvP )
				HandlePvPComplete();
			else
				ShowMissionSelect();
		}

		private void HandlePvPComplete()
		{
			// A win goes straight to the next versus pregame only if the inventory passes its
			// check, and to the landing page otherwise. A loss shows the navigator, which is given
			// EnterPvPPregame as its continue action.
			if ( battleResultVO.WonBattle ) {
				if ( PlayerModel.Instance.ValidateInventoryCount() ) {
					TargetObject.EnterPvPPregame();
				} else {
					TargetObject.ReturnToLandingPage();
				}
			}
			else {
				TargetObject.Overlay.ShowNavigator(NavigatorPopup.NavigatorTypes.PostGame, TargetObject.EnterPvPPregame);
			}
		}

		private void ShowMissionSelect()
		{
			// Autoplayed matches also pass the mission set type and true; others pass only the
			// mission id.
			if (battleResultVO.Autoplayed) {
				TargetObject.ShowMissionSelect( battleResultVO.MissionSetDef.MissionSetType,
											   battleResultVO.BattleInfo.MissionId,
											   true );
			}
			else {
				TargetObject.ShowMissionSelect( battleResultVO.BattleInfo.MissionId );
			}
		}

		#endregion // Transition Handlers

		public Boolean TryGoToFTUELandingPage()
		{
			// Checks the two events in order and takes the first that matches, passing its key to
			// the landing state.
			if ( FTUE.FTUEManager.CheckEvent( "FTUE_BEGIN_SECOND_MISSION_NARRATIVE" ) ) {
				TargetObject.StateMachine.ChangeState( new FTUELandingState( TargetObject, new Hashtable() { { "ftueEventKey", "FTUE_BEGIN_SECOND_MISSION_NARRATIVE" } } ) );
				return true;
			}
			else if ( FTUE.FTUEManager.CheckEvent( "FTUE_ENTER_RECRUIT_INTRO" ) ) {
				TargetObject.StateMachine.ChangeState( new FTUELandingState( TargetObject, new Hashtable() { { "ftueEventKey", "FTUE_ENTER_RECRUIT_INTRO" } } ) );
				return true;
			}

			return false;
		}

		public override void OnExit()
		{
			// Remove listeners
			ui.ClickedContinue -= OnClickedContinue;

			base.OnExit();
		}

		public override string GetUIPath()
		{
			return "UI/PostGameUI";
		}

        public override Boolean ShowLoadingDoors
        {
            get { return true; }
        }

		public override Boolean ShowSimpleLoader
		{
			get { return false; } 
		}

		public override AudioDef.LoadPreferences AudioLoadPreference
		{
			get { return AudioDef.LoadPreferences.None; }
		}

		public override Boolean ForceInternetConnectionCheck
		{
			get { return false; }
		}

		public override Boolean HandlesDataRefresh 
		{
			get { return false; } 
		}
	}
}
