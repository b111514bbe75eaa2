/*
 * Game state for the social menu. OnInitialize queues a fetch of allied commanders and reports
 * initialization complete only when AsyncTaskManager signals that its tasks are done. Asset
 * preloading completes at once. The remaining handlers open the find-allies, ally-list and inbox
 * screens on behalf of SocialUI.
 */
using System.Collections;
using Core;
using UnityEngine;
using Poker.Shared.DataModel;
using Poker.Client.Analytics;
using Poker.Client.API;
using Poker.Client.AsyncTasks;
using Poker.Client.Audio;
using Poker.Client.Managers;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Client.GameStates.AllyList;

namespace Poker.Client.GameStates.Social
{
	public class SocialState : GameState<SocialUI>
	{
		public SocialState(GameStateController targetObject, Hashtable stateData = null) : base(targetObject, stateData) { }
		
		public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize(lastStateName, lastStateData, stateMachine);

			// Fetch data here!
			AsyncTaskManager.TasksCompleted += OnTasksCompleted;
			// Tasks already in the shared queue are cleared, so completion waits only on the ally
			// fetch queued below.
			AsyncTaskManager.ClearTasks();
			AsyncTaskManager.QueueTask(new GetAlliedCommandersAsyncTask());
			AsyncTaskManager.Run();
		}

		protected override void LoadUI()
		{
			base.LoadUI();
			// The alert badges are drawn as soon as the UI loads, without waiting for an alert
			// change event.
			ui.UpdateAlerts();
		}

		private void OnTasksCompleted()
		{
			AsyncTaskManager.TasksCompleted -= OnTasksCompleted;
			OnInitializeComplete();
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
		}

		public override void OnExit()
		{
			base.OnExit();
		}


		public override void OnPreloadAssets(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnPreloadAssets(lastStateName, lastStateData, stateMachine);

			// Nothing is preloaded, so this step reports completion immediately.
			OnPreloadAssetsComplete();
		}
		
		public void OnFindAllies()
		{
			// The screen is pushed on top of this state, so backing out returns to the social
			// menu.
			TargetObject.StateMachine.PushState(new FindAlliesState(TargetObject, null));
		}

		public void OnShowInbox()
		{
			// Default lets the inbox open on the tab with the most unread messages.
			GameStateController.Instance.ShowInbox(InboxUI.Filters.Default, false);
		}

		public void OnShowAllies()
		{
			// Pushed like find allies, so popping the ally list returns here.
			TargetObject.StateMachine.PushState(new AllyListState(TargetObject, null));
		}

		public override string GetUIPath()
		{
			return "UI/SocialUI";
		}
		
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
		
		public override AudioDef.LoadPreferences AudioLoadPreference
		{
			get { return AudioDef.LoadPreferences.None; }
		}

		public override bool ForceInternetConnectionCheck
		{
			get
			{
				return false;
			}
		}

		public override bool HandlesDataRefresh
		{
			get { return false; }
		}
	}
}
