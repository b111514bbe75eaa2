/*
 * Handles the player's defeat. It records the loss and marks the death achievement, and for daily
 * missions it also updates a player attribute counter. After one second it shows the revive offer,
 * preceded by the one-time death tutorial when that is pending. Buying the revive refills the
 * company's HP and starts a new round; quitting ends the battle.
 */
using System;
using System.Collections;
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Audio;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.FTUE;
using Poker.Client.UI;

namespace Poker.Client.GameStates.Battle
{
    public class PlayerLostBattleState : BaseBattleState
    {
        public PlayerLostBattleState(BattleController targetObject, Hashtable stateData = null) : base(targetObject, stateData)
        {
        }


        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            // The home button stays disabled through the defeat and is re-enabled only after a
            // revive is bought.
            TargetObject.EnableHomeButton (false);

            TargetObject.BattleModel.BattleResultVO.WonBattle = false;

            if (!TargetObject.BattleInfo.IsPvP)
            {
                MissionDef missionDef = MissionManager.FindMissionDef (TargetObject.BattleInfo.MissionId);

                // Only non-PvP daily missions add to TotalNormalMissions. A mission id with no
                // definition skips the counter but still marks die_pve.
                if (missionDef != null && missionDef.MissionSetDef.MissionSetType == MissionSetDef.MissionSetTypes.Daily)
                {
                    PlayerModel.Instance.TrackUserAttribute (PlayerModel.AttributeCounters.TotalNormalMissions);
                }

                AchievementManager.MarkAchievementComplete ("die_pve");
            }
            else
            {
                AchievementManager.MarkAchievementComplete ("die_pvp");
            }

            DelayedCallController.DelayCall (1f, OnDelayCompleteToShowDefeat);
        }


        private void OnDelayCompleteToShowDefeat ()
        {
            if (FTUEManager.CheckEvent ("SHOW_DEATH_DIALOG", false))
            {
                FTUEManager.MarkFTUEEventComplete ("SHOW_DEATH_DIALOG");
                FTUEEvent deathEvent = FTUEManager.FindEvent ("SHOW_DEATH_DIALOG");
                // The event is marked complete before the popup opens, and all three popup
                // callbacks lead on to the revive offer. The death sting below plays in both
                // branches.
                OverlayUI.Instance.ShowFTUEPopup (deathEvent, OnDeathDialogContinue, OnDeathDialogContinue, OnDeathDialogContinue);
            }
            else
            {
                ShowDesperateBuy ();
            }

            AudioManager.PlayAudio ("ID_PLAYER_DEATH_STING", 0f);
        }


        void OnDeathDialogContinue (BasePopupState popupState)
        {
            // The revive popup is pushed at the end of the frame, after the tutorial popup's
            // callback has returned.
            DelayedCallController.WaitForEndOfFrame (ShowDesperateBuy);
        }


        void ShowDesperateBuy ()
        {
            PopupStateMachine stateMachine = OverlayUI.Instance.PopupStateMachine;
            OverlayUI overlayUI = OverlayUI.Instance;
            Hashtable stateData = new Hashtable ();
            // The popup gets how many revives were already bought in this battle, plus callbacks
            // for buying and quitting.
            stateData.Add ("desperateBuyCount", TargetObject.BattleModel.PlayerCompanyBattleModel.DesperateBuyCounter);
            stateData.Add ("purchasedCallback", new Action (OnDesperateBuyPurchased));
            stateData.Add ("quitCallback", new Action (OnQuit));
            stateMachine.PushState (new DesperateBuyPopupState (overlayUI, stateData));
        }


        private void OnDesperateBuyPurchased ()
        {
            TargetObject.BattleModel.PlayerCompanyBattleModel.DesperateBuyCounter++;
            // The counter rises by one per purchase, so after one revive a second death passes 1
            // to the popup. HP is refilled from MaxHP read through BattleController.Instance.
            TargetObject.BattleModel.PlayerCompanyBattleModel.CurrentHP = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.MaxHP;
            TargetObject.StartBattleRound ();

            TargetObject.EnableHomeButton (true);
        }


        private void OnQuit ()
        {
            TargetObject.BattleComplete ();
        }
    }
}
