/*
 * Runs the guided first-time steps on the home screen. Each Begin method pushes a narrative popup
 * onto the overlay's popup state machine, passing a step key and a completion callback. When the
 * narrative finishes, the callback marks the step complete in FTUEManager and then does one of
 * three things: starts the first battle, shows a positioned tip over the missions button, or
 * subscribes to an overlay click event and forces a highlighted click. The forced-click handlers
 * unsubscribe themselves and complete the follow-up step. Init must run before
 * BeginIntroductionFTUE, because that method reads the event looked up there.
 */
using Core;
using Poker.Client.Analytics;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;
using Poker.Shared.DataModel;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Poker.Client.GameStates.FTUENarrative
{
    public class FTUELandingUI : BaseGameStateUI<FTUELandingState>
	{
        /// <summary>
        /// Set only by Init and read only by BeginIntroductionFTUE, so it stays null until Init has
        /// run.
        /// </summary>
        private FTUEEvent ftueEvent;

        #region setup
        public FTUELandingUI()
        {

        }

        private void Awake()
        {
            InitCamera();
        }

        public void Init(string ftueStepKey)
        {
            // The FindEvent result is stored without a check, and BeginIntroductionFTUE later
            // dereferences its Key.
            this.ftueEvent = FTUEManager.FindEvent(ftueStepKey);
            TryTrackInteractive();
        }

        public static void TryTrackInteractive()
        {
            // LandingUI.FirstTimeView is a static flag that is cleared at the end of this block.
            // The time-to-interactive metrics are therefore taken at most once, until something
            // sets the flag again.
            if (LandingUI.FirstTimeView)
            {
                // track LF:INTERACTIVE KPI
                AnalyticsEvent evt = AnalyticsManager.CreateEvent("LF:INTERACTIVE");
                if (evt != null)
                {
                    // Time.realtimeSinceStartup counts seconds since the app started and ignores
                    // time scale, so the metric is the wall time from launch to this first
                    // interactive view.
                    evt.AddMetric("ElapsedTime", Time.realtimeSinceStartup);
                    AnalyticsManager.RecordEvent(evt);
                }
                // track the new generic TTI event
                AnalyticsEvent ttiEvt = AnalyticsManager.CreateEvent("TTI");
                if (ttiEvt != null)
                {
                    ttiEvt.AddMetric("TTI", Time.realtimeSinceStartup);
                }
                LandingUI.FirstTimeView = false;
            }
        }
        #endregion

        public void BeginIntroductionFTUE()
        {
            PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;
            OverlayUI overlayUI = OverlayUI.Instance;
            // The state data carries the step whose narrative the popup plays and the callback to
            // run once the player finishes it.
            Hashtable stateData = new Hashtable();
            stateData.Add("ftueEventKey", ftueEvent.Key);
            stateData.Add("completeCallback", new System.Action(OnIntroNarrativeComplete));
            popupStateMachine.PushState(new FTUENarrativePopupState(overlayUI, stateData));
        }

        private void OnIntroNarrativeComplete()
        {
            FTUEManager.MarkFTUEEventComplete("FTUE_SHOW_INTRODUCTION");

            // start battle
            FTUEEvent firstBattleEvent = FTUEManager.FindEvent("FTUE_FIRST_BATTLE");
            // The action data is split on colons, and the second field is taken as the mission id.
            // For example, "battle:3" gives mission "3", while "battle" or "battle:" fall back to
            // mission "1".
            string[] firstBattleEventData = firstBattleEvent.ActionData.Split(':');
            string missionId = "1";
            if (firstBattleEventData.Length >= 2 && !string.IsNullOrEmpty(firstBattleEventData[1]) )
            {
                missionId = firstBattleEventData[1];
            }
            GameStateController.Instance.BeginFTUEBattle(missionId);
            // The battle step is marked complete as soon as the battle is requested, not when the
            // battle ends.
            FTUEManager.MarkFTUEEventComplete("FTUE_FIRST_BATTLE");
        }

        public void BeginEnterSecondMissionFTUE()
        {
            PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;
            OverlayUI overlayUI = OverlayUI.Instance;
            Hashtable stateData = new Hashtable();
            stateData.Add("ftueEventKey", "FTUE_BEGIN_SECOND_MISSION_NARRATIVE");
            stateData.Add("completeCallback", new System.Action(OnSecondMissionFTUENarrativeComplete));
            popupStateMachine.PushState(new FTUENarrativePopupState(overlayUI, stateData));
            // The path is fixed by the prefab hierarchy. This turns on the glow on the missions
            // button while the narrative plays.
            GameObject fxGlow = GameObjectUtils.FindChildComponent<ParticleSystem>(this.transform, "Content/BattleButtonsWidget/MissionsButton/FX_Glow").gameObject;
            fxGlow.SetActive(true);
        }
        
        public void OnVisible()
        {
            LandingUI.TryTrackInteractive();
        }

        private void OnSecondMissionFTUENarrativeComplete()
        {
            FTUEManager.MarkFTUEEventComplete("FTUE_BEGIN_SECOND_MISSION_NARRATIVE");
            

            // show tip
            FTUEEvent ftueEvent = FTUEManager.FindEvent("FTUE_BEGIN_SECOND_MISSION");
            // get the rect transform for positioning
            RectTransform missionsButtonRectTransform = transform.FindChild("Content/BattleButtonsWidget/MissionsButton") as RectTransform;
            // display the ftue tip
            int tipSize = ftueEvent.GetActionDataInt("tip_size", 250);
            // tip_side is parsed into FTUETip.Sides and falls back to Top when the action data has
            // no value. tip_size defaults to 250.
            FTUETip.Sides tipSide = EnumUtils.StringToEnum<FTUETip.Sides>(ftueEvent.GetActionDataString("tip_side", string.Empty),
                FTUETip.Sides.Top);
            // The button's world position is projected through the UI camera, so the tip is placed
            // in screen coordinates over the missions button.
            FTUETip.Show(UIContainer.Instance.UICamera.WorldToScreenPoint(missionsButtonRectTransform.position), 
                tipSize, 
                tipSide, 
                ftueEvent.BodyStringId,
                ftueEvent.GetActionDataBool("show_hand_tap", false));

            // disable all buttons except the one we want the players to push
            OverlayUI.Instance.EnableAllButtons(false);
            // After the overlay disables every button, only the missions button is turned back on.
            // OnMissionsClicked then hides the tip and completes the step.
            missionsButtonRectTransform.GetComponent<Button>().interactable = true;
        }

        public void BeginEnterRecruitFTUE()
        {
            PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;
            OverlayUI overlayUI = OverlayUI.Instance;
            Hashtable stateData = new Hashtable();
            stateData.Add("ftueEventKey", "FTUE_ENTER_RECRUIT_INTRO");
            stateData.Add("completeCallback", new System.Action(OnRecruitNarrativeComplete));
            popupStateMachine.PushState(new FTUENarrativePopupState(overlayUI, stateData));
        }

        private void OnRecruitNarrativeComplete()
        {
            FTUEManager.MarkFTUEEventComplete("FTUE_ENTER_RECRUIT_INTRO");

            // Subscribing before the forced-click tip appears means the demanded click cannot be
            // missed. The handler removes itself, so the subscription lasts for one click.
            OverlayUI.Instance.RecruitClicked += OnForceRecruitSuccessful;
            OverlayUI.Instance.ShowTipAndForceClick("FTUE_ENTER_RECRUIT");
        }

        private void OnForceRecruitSuccessful()
        {
            FTUETip.Hide();

            // Unsubscribing stops later recruit clicks from hiding the tip and marking the step
            // complete again.
            OverlayUI.Instance.RecruitClicked -= OnForceRecruitSuccessful;
            FTUEManager.MarkFTUEEventComplete("FTUE_ENTER_RECRUIT");
        }

        public void BeginEnterManageFTUE()
        {
            PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;
            OverlayUI overlayUI = OverlayUI.Instance;
            Hashtable stateData = new Hashtable();
            stateData.Add("ftueEventKey", "FTUE_ENTER_MANAGE_INTRO");
            stateData.Add("completeCallback", new System.Action(OnManageNarrativeComplete));
            popupStateMachine.PushState(new FTUENarrativePopupState(overlayUI, stateData));
        }

        private void OnManageNarrativeComplete()
        {
            FTUEManager.MarkFTUEEventComplete("FTUE_ENTER_MANAGE_INTRO");

            // Same pattern as recruit: subscribe first, then show the tip, and the handler removes
            // itself after one click.
            OverlayUI.Instance.ManageClicked += OnForceManageSuccessful;
            OverlayUI.Instance.ShowTipAndForceClick("FTUE_ENTER_MANAGE");
        }

        private void OnForceManageSuccessful()
        {
            FTUETip.Hide();

            OverlayUI.Instance.ManageClicked -= OnForceManageSuccessful;
            FTUEManager.MarkFTUEEventComplete("FTUE_ENTER_MANAGE");
        }

        public void EnableAllButtons(bool enabled)
        {
            // Passing true includes buttons under inactive children, so hidden buttons also get
            // the new state.
            foreach (Button button in transform.GetComponentsInChildren<Button>(true))
            {
                button.interactable = enabled;
            }
        }

        public void OnMissionsClicked()
        {
            // A missions click closes the tip and completes the step only while CheckEvent passes
            // for the second-mission step. The state's handler runs in either case.
            if (FTUEManager.CheckEvent("FTUE_BEGIN_SECOND_MISSION"))
            {
                // hide tip, mark complete
                FTUETip.Hide();
                FTUEManager.MarkFTUEEventComplete("FTUE_BEGIN_SECOND_MISSION");
            }
            State.OnMissionsClicked();
        }
    }
}
