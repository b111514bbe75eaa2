/*
 * Shows at most one tutorial popup when the battle's tutorial step starts, then completes the
 * state. The first-battle intro is checked before the third-battle help hint, so only one of them
 * can fire on a given entry. Each event is marked complete as soon as its popup is shown, so it
 * never repeats even if the popup is not finished. When neither event is pending the state
 * completes at once; otherwise completion waits for a popup callback.
 */
using Core;
using GameSparks.Core;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System.Collections;

namespace Poker.Client.GameStates.Battle
{
    public class FTUEIntroBattleState : BaseBattleState
    {
        public FTUEIntroBattleState (BattleController targetObject, Hashtable stateData = null) : base (targetObject, stateData)
        {
        }


        public override void OnEnter (string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine)
        {
            base.OnEnter (lastStateName, lastStateData, stateMachine);

            // intro
            if (FTUEManager.CheckEvent ("FTUE_FIRST_BATTLE_INTRO", false))
            {
                OverlayUI.Instance.ShowFTUEPopup (FTUEManager.FindEvent ("FTUE_FIRST_BATTLE_INTRO"), OnFTUEPopupComplete, null, OnFTUEPopupComplete);
                FTUEManager.MarkFTUEEventComplete ("FTUE_FIRST_BATTLE_INTRO");
            }
            // hints (hint button animation)
            else if (FTUEManager.CheckEvent ("FTUE_THIRD_BATTLE_SHOW_HELP", false))
            {
                // For the help hint, the second callback opens the help menu and completes only
                // when the menu hands control back. The other two callbacks play the help button's
                // attention animation and complete straight away.
                OverlayUI.Instance.ShowFTUEPopup (FTUEManager.FindEvent ("FTUE_THIRD_BATTLE_SHOW_HELP"), OnFTUEComplete, OnFTUECompleteShowHelp, OnFTUEComplete);
                FTUEManager.MarkFTUEEventComplete ("FTUE_THIRD_BATTLE_SHOW_HELP");
            }
            else
            {
                Complete ();
            }
        }


        private void OnFTUEComplete (BasePopupState popupState)
        {
            TargetObject.BattleUI.PlayHelpAttentionAnimation ();
            Complete ();
        }


        private void OnFTUECompleteShowHelp (BasePopupState popupState)
        {
            TargetObject.BattleUI.ShowHelpMenu (Complete);
        }


        private void OnFTUEPopupShowComingSoon (BasePopupState popupState)
        {
            OverlayUI.Instance.ShowSimpleNotif1BtnPopup (Localization.Get ("coming_soon"), Localization.Get ("ok"), OnFTUEPopupComplete, null);
        }


        private void OnFTUEPopupComplete (BasePopupState popupState)
        {
            Complete ();
        }
    }
}
