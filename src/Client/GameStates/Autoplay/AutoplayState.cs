/*
 * Drives the short auto-play result screen from the BattleResultVO passed in state data. The
 * constructor checks that this entry is present and logs a win or loss design event.
 * OnPreloadAssets then picks exactly five card units and loads their portraits along with the boss
 * and mission images. OnInitialize hands the result and the cards to AutoplayUI.
 */
using System.Collections.Generic;
using Poker.Client.UI;
using Core;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;
using Poker.Client.Audio;

namespace Poker.Client.GameStates.Autoplay
{
	public class AutoplayState : GameState<AutoplayUI>
	{
		private BattleResultVO battleResultVO;

		private List<BaseUnitDef> cardUnits;

		public AutoplayState(GameStateController targetObject, System.Collections.Hashtable stateData) : base(targetObject, stateData)
		{
			AssertStateData(new List<StateDataValidator>()
			{new StateDataValidator("battleResultVO", typeof(BattleResultVO))});
			
			battleResultVO = stateData["battleResultVO"] as BattleResultVO;

			string analyticsTag = battleResultVO.WonBattle ? "AutoPlayWin" : "AutoPlayLoss";
			// For a won mission this sends "PVE:Mission:AutoPlayWin:" followed by the mission id.
			GA.API.Design.NewEvent("PVE:Mission:" + analyticsTag + ":" + battleResultVO.MissionDef.Id);
		}

		public override void OnPreloadAssets(string lastStateName, System.Collections.Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			StringList assetKeys = new StringList();

			assetKeys.Add(UnitManager.GetUnitFullAssetId(UnitManager.GetEnemyUnitDef(battleResultVO.MissionDef.BossEnemyUnitId).AssetKey));

			cardUnits = new List<BaseUnitDef>();

			List<FaceValues> ranks = EnumUtils.GetValues<FaceValues>(new List<FaceValues>() {FaceValues.Joker});

			PlayerCompanyVO playerCompanyVO = PlayerModel.Instance.ActiveCompanyVO;

			// Walks the ranks from last to first, keeping up to five units whose slot is not
			// empty.
			for(int i = ranks.Count - 1; i >= 0; i--)
			{
				PlayerUnitVO playerUnitVO = playerCompanyVO.GetUnit(ranks[i]);
				if(playerUnitVO.IsEmpty == false)
				{
					cardUnits.Add(playerUnitVO.UnitDef);
					if(cardUnits.Count >= 5)
					{
						break;
					}
				}
			}

			// Pads the list with the "empty_unit_id" unit, so with three filled slots two
			// placeholders are added. AutoplayUI reads exactly five entries.
			while(cardUnits.Count < 5)
			{
				cardUnits.Add(UnitManager.GetPlayerUnitDef(PlayerSettingsManager.GetSetting("empty_unit_id")));
			}

			for(int i = 0; i < cardUnits.Count; i++)
			{
				assetKeys.Add(UnitManager.GetUnitPortraitSmallAssetId(cardUnits[i].AssetKey));
			}

			assetKeys.Add(battleResultVO.MissionDef.ImageAssetKey);
			
			// The proxy is kept in assetLoadProxy so that BaseGameState.OnExit unloads these
			// assets. Because AudioLoadPreference is None, no audio keys are added.
			assetLoadProxy = PreloadAssetManagerAssets(assetKeys);
		}
		
		public override void OnInitialize(string lastStateName, System.Collections.Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize(lastStateName, lastStateData, stateMachine);

			ui.Initialize(battleResultVO, cardUnits);
			
			OnInitializeComplete();

			TargetObject.Overlay.HideAll();
		}

		protected override void OnVisible()
		{
			base.OnVisible();

			ui.OnVisible();
		}

		public override string GetUIPath()
		{
			return "UI/AutoplayUI";
		}

		/// <summary>
		/// With loading doors on, the base OnEnter delays OnVisible, and with it the Enter
		/// animation, until the doors are hidden.
		/// </summary>
		public override bool ShowLoadingDoors
		{
			get { return true; }
		}

		public override bool ShowSimpleLoader
		{
			get { return false; }
		}

		public override AudioDef.LoadPreferences AudioLoadPreference
		{
			get { return AudioDef.LoadPreferences.None; }
		}

		public override bool ForceInternetConnectionCheck
		{
			get { return false; }
		}
		
		public override bool HandlesDataRefresh
		{
			get { return false; }
		}
	}
}
