/*
 * Game state for choosing an allied commander before a manual mission. OnPreloadAssets takes the
 * selection list from AlliedCommanderManager (friends first, then other players, filled up with
 * NPCs near the player's level) and preloads each ally's small portrait; OnInitialize gives that
 * same list to the UI. Choosing an ally hands it to GameStateController.ShowTeamSelect, which
 * records it on the battle being prepared and pushes team select; back pops this state.
 */
using System.Collections;
using Core;
using Poker.Client.Audio;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.AlliedCommanderSelect
{
	public class AlliedCommanderSelectState : GameState<AlliedCommanderSelectUI>
	{
		/// <summary>
		/// The list whose portraits were preloaded, so the UI shows exactly those allies.
		/// </summary>
		private AlliedCommanderList alliedCommanders;

		public AlliedCommanderSelectState(GameStateController targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnPreloadAssets(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			StringList assetKeys = new StringList();
			alliedCommanders = AlliedCommanderManager.GetSortedList(AlliedCommander.SortTypes.Active);
			foreach (AlliedCommander alliedCommander in alliedCommanders)
			{
				assetKeys.Add(UnitManager.GetUnitPortraitSmallAssetId(alliedCommander.PlayerUnitVO.UnitDef.AssetKey));
			}

			assetLoadProxy = PreloadAssetManagerAssets(assetKeys, null);
		}

		public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize(lastStateName, lastStateData, stateMachine);

			ui.Init(alliedCommanders);
			OnInitializeComplete();
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			TargetObject.Overlay.ShowNavigationAndHUD();

			ui.AllySelected += OnAllySelected;
			ui.BackClicked += OnBack;
			ESCKeyHandler.AddListener(OnBack);
		}

		public override void OnExit()
		{
			base.OnExit();
			ui.AllySelected -= OnAllySelected;
			ui.BackClicked -= OnBack;
			ESCKeyHandler.RemoveListener(OnBack);
		}

		public void OnAllySelected(AlliedCommander alliedCommander)
		{
			TargetObject.ShowTeamSelect(alliedCommander);
		}

		public void OnBack()
		{
			// Back is ignored while exiting isn't allowed or while a unit info view is open.
			if(!ESCKeyHandler.CanExitState || GameStateController.Instance.UnitInfoCurrentlyActive)
			{
				return;
			}

			TargetObject.StateMachine.PopState();
			// Removed at once so a second Escape before OnExit can't pop again.
			ESCKeyHandler.RemoveListener(OnBack);
		}

		public override string GetUIPath()
		{
			return "UI/AlliedCommanderSelectUI";
		}

		public override bool ShowLoadingDoors
		{
			get{ return false; }
		}

		public override bool ShowSimpleLoader
		{
			get{ return true; }
		}

		public override AudioDef.LoadPreferences AudioLoadPreference
		{
			get{ return AudioDef.LoadPreferences.None; }
		}

		public override bool ForceInternetConnectionCheck
		{
			get{ return false; }
		}

		public override bool HandlesDataRefresh
		{
			get { return true; }
		}
	}
}
