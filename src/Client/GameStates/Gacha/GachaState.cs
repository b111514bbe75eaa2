/*
 * Runs the recruit results screen as a game state. It checks that stateData holds the gacha
 * definition, type, roll count and unit id lists, then preloads art for those units and hands them
 * to the UI. A reroll goes through a currency check, a confirmation popup, the server roll, and a
 * second preload into secondaryAssetLoadProxy. When the UI reports it is ready to reset, the old
 * assets are unloaded and the new proxy is promoted. stateData is shared with the confirmation
 * popup and rewritten by each roll, and every preload rebuilds units.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.API;
using Poker.Client.Audio;
using Poker.Client.UI;
using Poker.Client.Analytics;
using Poker.Client.FTUE;
using Poker.Client.GameStates.FTUENarrative;

namespace Poker.Client.GameStates.Gacha
{
	/// <summary>
	/// ****Now more like "Summoning" State***
	/// </summary>
	public class GachaState : GameState<GachaUI>
	{
		/// <summary>
		/// Holds the reroll's preload until OnGachaReadyForReset promotes it to assetLoadProxy.
		/// </summary>
		AssetManager.AssetLoadProxy secondaryAssetLoadProxy;
		/// <summary>
		/// Filled by PreloadAssets from stateData unitIds, then passed to the UI on initialize and
		/// on reset.
		/// </summary>
		PlayerUnitVO.List units = new PlayerUnitVO.List();

		public GachaState(GameStateController targetObject, Hashtable stateData) : base(targetObject, stateData) { }

		public override void OnPreloadAssets(string lastStateName, Hashtable lastStateData,
		                                     StateMachine<GameStateController> stateMachine)
		{
			AssertStateData(new List<StateDataValidator>()
			{
				new StateDataValidator("gachaDef", typeof(GachaDef)),
				new StateDataValidator("gachaType", typeof(GachaDef.GachaTypes)),
				new StateDataValidator("rollCount", typeof(int)),
				new StateDataValidator("unitIds", typeof(StringList)),
				new StateDataValidator("newPlayerUnitIds", typeof(StringList)),
			});

			assetLoadProxy = PreloadAssets(OnAssetManagerPreloadComplete);
		}

		AssetManager.AssetLoadProxy PreloadAssets(Action<AssetManager.AssetLoadProxy> callback)
		{
			StringList assetKeys = new StringList();

			// Cleared first so that a reroll replaces the previous units instead of adding to
			// them.
			units.Clear();
			var unitIds = stateData["unitIds"] as StringList;

			foreach (string unitId in unitIds)
			{
				PlayerUnitVO unit = PlayerModel.Instance.Inventory.GetUnit(unitId);
				units.Add(unit);

				// A single pull loads the large portrait and a ten pull loads the small one. Every
				// unit also gets its full art and, if one is set, its card back.
				if ((int)stateData["rollCount"] == 1)
				{
					assetKeys.Add(UnitManager.GetUnitPortraitAssetId(unit.UnitDef.AssetKey));
				}
				else
				{
					assetKeys.Add(UnitManager.GetUnitPortraitSmallAssetId(unit.UnitDef.AssetKey));
				}

				assetKeys.Add(UnitManager.GetUnitFullAssetId(unit.UnitDef.AssetKey));

				if (!string.IsNullOrEmpty(unit.PlayerUnitDef.CardBackAssetKey))
				{
					assetKeys.Add(unit.PlayerUnitDef.CardBackAssetKey);
				}
			}

			var gachaDef = stateData["gachaDef"] as GachaDef;
			// Same fallback key as GachaDropship.Init, so the pod model is in memory before the
			// view instantiates it.
			var dropshipKey = string.IsNullOrEmpty(gachaDef.DropshipAssetKey) ? "gacha_dropship_premium" : gachaDef.DropshipAssetKey;
			assetKeys.Add(dropshipKey);

			return PreloadAssetManagerAssets(assetKeys, callback);
		}

		public override void OnInitialize(string lastStateName, Hashtable lastStateData,
		                                  StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize(lastStateName, lastStateData, stateMachine);

			ui.Init(stateData["gachaDef"] as GachaDef);
			ui.Reset(units, stateData["newPlayerUnitIds"] as StringList);

			ui.RollAgainEvent += OnRollAgain;
			ui.ReadyForResetEvent += OnGachaReadyForReset;
			ui.BackClicked += OnBackClicked;

			TargetObject.Overlay.HideAll();

			OnInitializeComplete();
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData,
		                             StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
		}

		protected override void OnVisible()
		{
			base.OnVisible();
			// UI entry waits until the state is visible, so the landing plays on screen.
			ui.Enter();
		}

		public override void OnExit()
		{
			if (ui != null)
			{
				ui.RollAgainEvent -= OnRollAgain;
				ui.ReadyForResetEvent -= OnGachaReadyForReset;
				ui.BackClicked -= OnBackClicked;
			}

			if (assetLoadProxy != null)
			{
				AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);
				// Cleared after unloading so the same handle is not unloaded twice.
				assetLoadProxy = null;
			}

			base.OnExit();
		}

		void OnRollAgain(int count)
		{
			// The new count and both popup callbacks are written into the shared stateData before
			// the funds check, so the confirmation popup reads them from that same table.
			stateData["rollCount"] = count;
			stateData["onConfirm"] = new BasePopupState.PopupStateCallbackDelegate(OnConfirmedRollAgain);
			stateData["onCancel"] = new BasePopupState.PopupStateCallbackDelegate(OnCancelledRollAgain);
			var gachaDef = stateData["gachaDef"] as GachaDef;
			// The cost comes from GetCost(count), so a ten pull is checked against its own price.
			// Each listed currency type gets its own insufficient-funds popup, and any other type
			// pushes nothing.
			if (!PlayerModel.Instance.ValidateCurrency(gachaDef.CurrencyType, gachaDef.GetCost(count)))
			{
				switch (gachaDef.CurrencyType)
				{
					case PlayerModel.CurrencyTypes.Premium:
					TargetObject.Overlay.PopupStateMachine.PushState(
						new InsufficientFundsPopupState(TargetObject.Overlay, null)
					);
					break;

					case PlayerModel.CurrencyTypes.PvP:
					TargetObject.Overlay.PopupStateMachine.PushState(
                        new InsufficientPvPFundsPopupState(TargetObject.Overlay, null)
					);
					break;

					case PlayerModel.CurrencyTypes.Soft:
					TargetObject.Overlay.PopupStateMachine.PushState(
						new InsufficientSoftFundsPopupState(TargetObject.Overlay, null)
					);
					break;

					case PlayerModel.CurrencyTypes.Social:
					TargetObject.Overlay.PopupStateMachine.PushState(
                        new InsufficientSocialFundsPopupState(TargetObject.Overlay, null)
					);
					break;
				}
			}
			else
			{
				TargetObject.Overlay.PopupStateMachine.PushState(
					new GachaConfirmationPopupState(TargetObject.Overlay, stateData));
			}
		}

		void OnConfirmedRollAgain(BasePopupState popupState)
		{
			// The loading panel stays up until the new assets finish loading or the roll fails.
			TargetObject.Overlay.ShowSimpleLoadingPanel();
			GachaAPI.Instance.Roll((GachaDef.GachaTypes)stateData["gachaType"],
			                       (stateData["gachaDef"] as GachaDef).Id,
			                       (int)stateData["rollCount"],
			                       OnGachaRollSuccess,
			                       OnGachaRollFailure);

			// Recorded when the roll request is sent, not when it succeeds. The name is
			// gameplay.recruit. plus the gacha type name, for example gameplay.recruit.Perma.
			GameEvent gameEvent = GameEventTracker.RecordGameEvent("gameplay.recruit." + ((GachaDef.GachaTypes)stateData["gachaType"]).ToString());
			gameEvent.AddPayload("player level", PlayerModel.Instance.Level.ToString());
			gameEvent.AddPayload("count", ((int)stateData["rollCount"]).ToString());
			gameEvent.AddPayload("id", (stateData["gachaDef"] as GachaDef).Id);

			// To track metrics from excitement event we need to detect first premium pull;
			bool A2_Tracked = FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT", false);
			// Premium counters are bumped only for Perma rolls while the FTUE check above returns
			// false. A ten pull and a single pull bump different counters.
			if ((GachaDef.GachaTypes)stateData["gachaType"] == GachaDef.GachaTypes.Perma)
			{
				if (A2_Tracked == false)
				{
					if ((int)stateData["rollCount"] == 10)
					{
						PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.PremiumGachaTen);
					}
					else
					{
						PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.PremiumGachaSingle);
					}
				}
			}
		}

		void OnCancelledRollAgain(BasePopupState popupState)
		{
			ui.EnableRerollButtons(true);
		}

		void OnGachaRollSuccess(JSONObject response)
		{
			StringList unitIds = new StringList();

			// unitIds is read without a presence check. newPlayerUnitIds may be missing or null,
			// and then it stays empty.
			foreach (JSONObject jsonUnitId in response["unitIds"].list)
			{
				unitIds.Add(jsonUnitId.str);
			}

			StringList newPlayerUnitIds = new StringList();

			if (response.HasField("newPlayerUnitIds") && response["newPlayerUnitIds"].list != null)
			{
				foreach (JSONObject jsonUnitId in response["newPlayerUnitIds"].list)
				{
					newPlayerUnitIds.Add(jsonUnitId.str);
				}
			}

			stateData["unitIds"] = unitIds;
			stateData["newPlayerUnitIds"] = newPlayerUnitIds;

			GachaStandardState.TrackGameEvents(stateData["gachaDef"] as GachaDef, unitIds, true);

			// Loads the new units' assets into the secondary proxy while the current ones stay
			// loaded. This call also rebuilds units from the new ids.
			secondaryAssetLoadProxy = PreloadAssets(OnSecondaryPreloadAssetsComplete);
		}

		void OnSecondaryPreloadAssetsComplete(AssetManager.AssetLoadProxy assetLoadProxy)
		{
			// After loading, overlays are cleared and the UI replays its entry, and the loading
			// panel is hidden last.
			TargetObject.Overlay.HideAll();

			ui.Enter();

			TargetObject.Overlay.HideSimpleLoadingPanel();
		}

		void OnGachaReadyForReset()
		{
			// The old handle is unloaded before the swap; swapping first would unload the newly
			// loaded assets instead.
			AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);
			assetLoadProxy = secondaryAssetLoadProxy;
			secondaryAssetLoadProxy = null;

			// units already holds the rerolled units, which the secondary preload rebuilt.
			ui.Reset(units, stateData["newPlayerUnitIds"] as StringList);
		}

		void OnGachaRollFailure(string result)
		{
			TargetObject.Overlay.HideSimpleLoadingPanel();
			// A failed roll only shows a generic notice. stateData keeps the new rollCount, while
			// unitIds and the loaded assets stay as they were.
			TargetObject.Overlay.ShowSimpleNotif1BtnPopup(Localization.Get("general_failure"), Localization.Get("ok"), null, null);
		}

		void OnBackClicked()
		{
			// When CheckEvent returns true for the manage intro, Back opens FTUELandingState with
			// that key. Otherwise it pops back to the previous state.
			if (FTUEManager.CheckEvent("FTUE_ENTER_MANAGE_INTRO", false))
			{
				TargetObject.StateMachine.ChangeState(new FTUELandingState(TargetObject, new Hashtable() {
					{ "ftueEventKey", "FTUE_ENTER_MANAGE_INTRO" }
				}));
			}
			else
			{
				TargetObject.StateMachine.PopState();
			}
		}

		public override string GetUIPath()
		{
			return "UI/Gacha/GachaUI";
		}

		/// <summary>
		/// Uses the simple loader instead of loading doors and preloads no audio. It also opts out
		/// of the forced connectivity check and of data refresh handling.
		/// </summary>
		public override bool ShowLoadingDoors
		{
			get { return false; }
		}

		public override bool ShowSimpleLoader
		{
			get { return true; }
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
			get
			{
				return false;
			}
		}
	}
}
