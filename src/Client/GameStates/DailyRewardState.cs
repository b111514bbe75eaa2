/*
 * Game state behind the daily check-in popup. It loads the popup, gives it the close and check-in
 * callbacks, and fetches the player's check-in data from the daily reward API, which the popup
 * then uses to populate itself. Closing returns to the previous state when that was the landing
 * screen, and otherwise goes to the landing page. Checking in stores a local timestamp and calls
 * the API, and a successful call lets the popup register the check-in.
 */
using Poker.Client.DailyRewards;
using System;
using System.Collections;

namespace Poker.Client.GameStates
{
	public class DailyRewardState : GameState<DailyRewardUI>
	{
		/// <summary>
		/// Days added to the current date when this state and the popup compute the check-in test,
		/// the calendar and the tier cutoff; at 0 the real date is used.
		/// </summary>
		public static int daysOffset = 0;
		private DailyRewardsData dailyRewardsData;

		public DailyRewardState(GameStateController targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
		}

		protected override void LoadUI()
		{
			base.LoadUI();
			TargetObject.Overlay.ShowTopHUD();

			ui.OnClickCloseCallback = OnClickClose;
			ui.OnClickCheckInCallback = OnClickCheckIn;

			// Initialization completes before the data request returns; the popup keeps its
			// spinner and disabled button until Popuplate runs in the callback.
			OnInitializeComplete();

			API.DailyRewardAPI.Instance.GetDailyRewards(
				(DailyRewardsData dailyRewardsData) =>
				{
					this.dailyRewardsData = dailyRewardsData;

					ui.Popuplate(dailyRewardsData);
					Core.Logger.Log("Retrieved daily rewards");
				});
		}

		public override void OnInitialize(string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize(lastStateName, lastStateData, stateMachine);
		}

		void OnClickClose()
		{
			// PopState goes back to the landing state still under this one; from any other state
			// the landing page is opened instead.
			bool isFromLanding = TargetObject.StateMachine.LastStateType == typeof(GameStates.Landing.LandingState);
			if (isFromLanding)
			{
				TargetObject.StateMachine.PopState();
			}
			else
			{
				TargetObject.ReturnToLandingPage();
			}
		}

		void OnClickCheckIn()
		{
			if (dailyRewardsData.HasCheckedIn(DateTime.Now.AddDays(daysOffset)))
			{
				// already checked in, exit
				OnClickClose();
			}
			else
			{
				// The timestamp is written when the request is sent, not when its response
				// arrives.
				UnityEngine.PlayerPrefs.SetString("DailyReward.LastCheckIn", Core.DateUtils.GetTimestamp().ToString());

				API.DailyRewardAPI.Instance.CheckIn(
					(bool response) =>
					{
						// Only a true response updates the popup.
						if (response)
						{
							ui.RegisterCheckIn();
						}
					});
			}
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		public override string GetUIPath()
		{
			return "UI/DailyRewardUI";
		}

		// so we don't have a garbage collection spike on transition
		public override bool ShowLoadingDoors
		{
			get { return false; }
		}

		// The sole progress screen to show when the loading doors are hidden.
		public override bool ShowSimpleLoader
		{
			get { return true; }
		}

		public override Audio.AudioDef.LoadPreferences AudioLoadPreference
		{
			get { return Audio.AudioDef.LoadPreferences.None; }
		}

		public override bool ForceInternetConnectionCheck
		{
			get { return false; }
		}

		public override bool HandlesDataRefresh
		{
			get
			{
				return false;
			}
		}
	}
}
