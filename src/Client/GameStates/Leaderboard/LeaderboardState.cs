/*
 * Game state behind the leaderboard screen. Before OnInitializeComplete it forces a refresh of the
 * PvP event, and it completes even when that refresh fails. OnEnter then builds the UI from
 * whatever event data exists. The escape-key listener is added on entry and removed before
 * leaving, while popups are open or while navigating away, so that Back fires only while this
 * screen is in front. TryGoToPvPPregame checks the fortress, inventory and company costs before
 * following the invade deep link.
 */
using System.Collections;

using Core;

using Poker.Client.GameStates.Overlay;
using Poker.Client.Managers;
using Poker.Client.UI;

using Poker.Shared.DataModel;
using Poker.Shared.Error;

namespace Poker.Client.GameStates.Leaderboard
{
    public class LeaderboardState : GameState<LeaderboardUI>
    {
        public const string LOG_CATEGORY = "Leadeboard State";

        public LeaderboardState(GameStateController targetObject, System.Collections.Hashtable stateData)
            : base(targetObject, stateData)
        {
        }

        public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            base.OnInitialize(lastStateName, lastStateData, stateMachine);
            // The refresh is forced, and OnInitializeComplete is called in both outcomes so the
            // state never stalls.
            PvPEventManager.Refresh(res =>
                {
                    if (!res)
                    {
                        // The empty handler only lets the error popup close.
                        OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("general_failure"), "Error", click =>
                            {
                            }, null);
                    }

                    this.OnInitializeComplete();
                }, true);
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            // The listener is added before the UI is built.
            this.AddBackListener();
            this.ui.UpdateLeaderboardUI();
        }

        public override void OnExit()
        {
            RemoveBackListener();
            base.OnExit();
        }

        /// <summary>
        /// Ignored while ESCKeyHandler reports that the state may not exit. The listener is removed
        /// before popping, so it no longer fires for the next state.
        /// </summary>
        public void Back()
        {
            if (!ESCKeyHandler.CanExitState)
            {
                return;
            }

            RemoveBackListener();
            TargetObject.StateMachine.PopState();
        }

        /// <summary>
        /// The back listener is removed before validation. The inventory check runs first and on
        /// its own line, so it is not skipped by the short-circuit &amp;&amp; when the cost check
        /// fails. OnInvalidInventoryNavigatorContinue is its continue callback. A valid fortress
        /// with valid inventory and costs follows the invade deep link.
        /// </summary>
        public void TryGoToPvPPregame()
        {
            PlayerModel.Instance.GetFortress(
                fortressVO =>
                    {
                        if (fortressVO.FortressDef.IsValidFortress)
                        {
                            RemoveBackListener();

                            bool hasValidInventory = TargetObject.ValidatePlayerInventoryCount(OnInvalidInventoryNavigatorContinue);

                            if (TargetObject.ValidatePlayerCompanyCosts() && hasValidInventory)
                            {
                                DeepLinkManager.FollowLink(Managers.DeepLinkManager.Categories.Invade);
                            }
                        }
                        else
                        {
                            if (fortressVO.UserFortressStats.Cost > PlayerModel.Instance.DeckCostLimit)
                            {
                                OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("validate_fortress_exceeded_cost_limit"), Localization.Get("manage"), OnFortressInvalidBtnClick);
                            }
                            else
                            {
                                OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("fortress_is_invalid"), Localization.Get("manage"), OnFortressInvalidBtnClick);
                            }
                        }
                    }, response =>
                    {
                        OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("connectivity_issue"), Localization.Get("ok"));
                    });
        }

        /// <summary>
        /// Continue callback from inventory validation. It restores the back listener and rebuilds
        /// the leaderboard.
        /// </summary>
        public void OnInvalidInventoryNavigatorContinue()
        {
            this.AddBackListener();
            this.ui.UpdateLeaderboardUI();
        }

        /// <summary>
        /// Popup callback that opens unit management on the fortress-edit screen.
        /// </summary>
        public void OnFortressInvalidBtnClick(BasePopupState popupState)
        {
            GameStateController.Instance.ShowUnitManagement(UnitManagement.UnitManagementUI.States.EditFortress);
        }

        public void AddBackListener()
        {
            ESCKeyHandler.AddListener(Back);
        }

        public void RemoveBackListener()
        {
            ESCKeyHandler.RemoveListener(Back);
        }

        /// <summary>
        /// Resource path of the UI prefab for this state.
        /// </summary>
        public override string GetUIPath()
        {
            return "UI/LeaderboardUI";
        }

        #region Preferences

        /// <summary>
        /// Loading preferences: a simple loader instead of doors, no audio preload, a forced
        /// connectivity check, and no data refresh handled by this state.
        /// </summary>
        public override bool ShowLoadingDoors
        {
            get
            {
                return false;
            }
        }

        public override bool ShowSimpleLoader
        {
            get
            {
                return true;
            }
        }

        public override Audio.AudioDef.LoadPreferences AudioLoadPreference
        {
            get
            {
                return Audio.AudioDef.LoadPreferences.None;
            }
        }

        public override bool ForceInternetConnectionCheck
        {
            get
            {
                return true;
            }
        }

        public override bool HandlesDataRefresh
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
