/*
 * Drives the prize-box screen. On first preload it takes the box definition from state data and
 * fetches the box from the server; only then does it preload the definition's UI prefab, so
 * gachaBox and gachaDef are both set before the UI initializes. Draws and resets each pass an
 * active check and a currency check, then either push a top-up popup for that currency or ask for
 * confirmation. A confirmed draw marks the returned item claimed, stores the claimed count and
 * pushes the reveal state. A confirmed reset records the event, charges the player and starts the
 * card reset; OnReadyToResetCards later applies the saved reset response.
 */
using Poker.Client.API;
using Poker.Client.Audio;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Client.Analytics;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System;
using System.Collections;
using UnityEngine;
using Core;

namespace Poker.Client.GameStates
{
	public class GachaBoxState : GameState<GachaBoxUI>
	{
		private AnimatedPopup popup;

		private GachaBox gachaBox;
		private GachaDef gachaDef;

		/// <summary>
		/// Shared by AttemptRecruit and OnGachaRollSuccess. The draw fills in definition, type, a
		/// roll count of 1, cost and the confirm callback. The roll result adds unitIds and
		/// newPlayerUnitIds before the whole table goes to the reveal state.
		/// </summary>
		private Hashtable selectedGachaData = new Hashtable();

		/// <summary>
		/// Kept from OnResetSuccessful until OnReadyToResetCards applies it to gachaBox, so the box
		/// data changes only after ui.ResetCards has run.
		/// </summary>
		private GachaBoxResetResponse resetResponse;

		public GachaBoxState (GameStateController targetObject, Hashtable stateData) : base (targetObject, stateData)
		{
		}

		public override void OnEnter (string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter (lastStateName, lastStateData, stateMachine);

			OverlayUI.Instance.ShowTopHUD ();
		}

	
		public override void OnPreloadAssets (string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
		{
			// A later preload already has the box and only needs the prefab. The first preload has
			// no box yet, so it fetches the box and leaves the asset load to OnGachaBoxReceived.
			if (gachaBox != null) {
				StringList assetImportKeys = new StringList ();
				assetImportKeys.Add (gachaDef.UIPrefabAssetKey);
				assetLoadProxy = PreloadAssetManagerAssets (assetImportKeys);
			} else {
				// stateData must hold a GachaDef under "gachaDef"; a missing or wrong-typed entry
				// leaves gachaDef null and reading Id throws.
				gachaDef = this.stateData ["gachaDef"] as GachaDef;
				string gachaDefinitionId = gachaDef.Id;
			
				GachaAPI.Instance.GetGachaBox (gachaDefinitionId, this.OnGachaBoxReceived,
		          delegate (string failure) { }
				);
			}
		}

		private void OnGachaBoxReceived(JSONObject response)
		{
			// A non-zero ret (0 when the field is absent) shows the code in an error popup and
			// returns before any box is built or asset preload started.
			int resultCode = JSONUtils.Integer (response, "response/ret", 0);
			if (resultCode != 0) {
				OverlayUI.Instance.ShowErrorPopup ("Error", "Error Code : " + resultCode, "Close");
				return;
			}	
			
			gachaBox = new GachaBox(JSONUtils.Json(response, "response"));

			StringList assetImportKeys = new StringList ();
			assetImportKeys.Add (gachaDef.UIPrefabAssetKey);
			assetLoadProxy = PreloadAssetManagerAssets (assetImportKeys);
		}

		protected override void OnPreloadAssetsComplete ()
		{
			base.OnPreloadAssetsComplete ();
		}

		public override void OnInitialize (string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize (lastStateName, lastStateData, stateMachine);

			ui.InitGachaBox ();

			OnInitializeComplete ();
		}

		protected override void OnVisible ()
		{
			base.OnVisible ();

			ui.OnVisible ();
		}

		public override void OnExit ()
		{
			GameStateController.Instance.DestroyUnitInfo ();

			// Brings back the navigation bar along with the HUD, where OnEnter showed only the top
			// HUD.
			OverlayUI.Instance.ShowNavigationAndHUD ();

			base.OnExit ();
		}

		public void AttemptRecruit()
		{
			if (!ValidateGachaActive ()) {
				return;
			}

			// Cleared before the currency check so no keys from an earlier draw remain.
			selectedGachaData.Clear ();
			// The price depends on how many items are already claimed: with ClaimedCount 3,
			// GetCostByIndex(3) is both checked here and stored as the cost. Each currency type
			// opens its own top-up popup, and a type not listed opens nothing.
			if (!PlayerModel.Instance.ValidateCurrency (gachaDef.CurrencyType, gachaDef.GetCostByIndex (gachaBox.ClaimedCount))) {
				switch (gachaDef.CurrencyType) {
				case PlayerModel.CurrencyTypes.Premium:
					TargetObject.Overlay.PopupStateMachine.PushState (new InsufficientFundsPopupState (TargetObject.Overlay, null));
					break;
				case PlayerModel.CurrencyTypes.PvP:
					TargetObject.Overlay.PopupStateMachine.PushState (new InsufficientPvPFundsPopupState (TargetObject.Overlay, null));
					break;
				case PlayerModel.CurrencyTypes.Social:
					TargetObject.Overlay.PopupStateMachine.PushState (new InsufficientSocialFundsPopupState (TargetObject.Overlay, null));
					break;
				case PlayerModel.CurrencyTypes.Soft:
					TargetObject.Overlay.PopupStateMachine.PushState (new InsufficientSoftFundsPopupState (TargetObject.Overlay, null));
					break;
				}
			} else {
				selectedGachaData ["gachaDef"] = gachaDef;
				selectedGachaData ["gachaType"] = gachaDef.GachaType;
				selectedGachaData ["rollCount"] = 1;
				selectedGachaData ["cost"] = gachaDef.GetCostByIndex (gachaBox.ClaimedCount);
				// Confirming the popup calls OnConfirmedGacha, which starts the server roll.
				selectedGachaData ["onConfirm"] = new BasePopupState.PopupStateCallbackDelegate (OnConfirmedGacha);

				TargetObject.Overlay.PopupStateMachine.PushState (new GachaConfirmationPopupState (TargetObject.Overlay, selectedGachaData));	
			}
		}

		public void AttemptReset()
		{
			if (!ValidateGachaActive ()) {
				return;
			}

			// Reset is priced in the box's own reset currency and cost, which can differ from the
			// draw currency of the definition.
			if (!PlayerModel.Instance.ValidateCurrency (gachaBox.ResetCurrency, gachaBox.ResetCost)) {
				switch (gachaBox.ResetCurrency) {
				case PlayerModel.CurrencyTypes.Soft:
					TargetObject.Overlay.PopupStateMachine.PushState (new InsufficientSoftFundsPopupState (TargetObject.Overlay, null));
					break;

				case PlayerModel.CurrencyTypes.Premium:
					TargetObject.Overlay.PopupStateMachine.PushState (new InsufficientFundsPopupState (TargetObject.Overlay, null));
					break;

				case PlayerModel.CurrencyTypes.PvP:
					TargetObject.Overlay.PopupStateMachine.PushState (new InsufficientPvPFundsPopupState (TargetObject.Overlay, null));
					break;
				
				case PlayerModel.CurrencyTypes.Social:
					TargetObject.Overlay.PopupStateMachine.PushState (new InsufficientSocialFundsPopupState (TargetObject.Overlay, null));
					break;
				}
			} else {
				// Builds a localization key from amount and currency. A cost of 5 premium gives
				// "hard_currency_count_plural", and a cost of 1 social gives
				// "social_currency_count_singular". Soft currency uses its own keys, "n_coins"
				// above one. A cost of 0 or 1 takes the singular form.
				string currencyStr = (gachaBox.ResetCost > 1) ? "_currency_count_plural" : "_currency_count_singular";
				switch (gachaBox.ResetCurrency) {
				case PlayerModel.CurrencyTypes.Premium:
					currencyStr = "hard" + currencyStr;
					break;

				case PlayerModel.CurrencyTypes.Social:
					currencyStr = "social" + currencyStr;
					break;

				case PlayerModel.CurrencyTypes.Soft:
					currencyStr = (gachaBox.ResetCost > 1) ? "n_coins" : "soft_currency_count_singular";
					break;

				case PlayerModel.CurrencyTypes.PvP:
					currencyStr = "pvp" + currencyStr;
					break;
				}

				string currencyAmount = Localization.Get (currencyStr, new StringList () { gachaBox.ResetCost.ToString () });
				string message = Localization.Get ("gacha_confirmation", new StringList {currencyAmount});
				// Cancel and the close handler both go to OnCancelReset, which does nothing, so
				// dismissing only closes the popup.
				OverlayUI.Instance.ShowSimpleNotif2BtnPopup (message,
					Localization.Get ("cancel"),
					Localization.Get ("confirm"),
					OnCancelReset,
					OnConfirmReset,
					null,
					OnCancelReset);
			}
		}

		/// <summary>
		/// Runs before any currency check, so an inactive box shows only the unavailable popup and
		/// the attempt stops.
		/// </summary>
		bool ValidateGachaActive()
		{
			if (!GachaDefinitionManager.IsGachaActive (gachaDef)) {
				TargetObject.Overlay.ShowSimpleNotif1BtnPopup (Localization.Get ("item_unavailable"), Localization.Get ("ok"), null);
				return false;
			}
			return true;
		}

		void OnCancelReset(BasePopupState popupState)
		{
			
		}

		void OnConfirmReset(BasePopupState popupState)
		{
			// Buttons are off while the request runs; within this class only OnResetFailed turns
			// them back on.
			ui.EnableButtons (false);

			GachaAPI.Instance.ResetGachaBox (gachaBox.Id,
				delegate (JSONObject success) { this.OnResetSuccessful(new GachaBoxResetResponse(success)); },
				delegate (string fail) { this.OnResetFailed(); }				
			);
		}

		void OnResetFailed()
		{
			TargetObject.Overlay.ShowSimpleNotif1BtnPopup (Localization.Get ("general_failure"), Localization.Get ("ok"), null);
			ui.EnableButtons (true);
		}

		void OnResetSuccessful(GachaBoxResetResponse gachaResponse)
		{
			// Saved even when the code is not "0"; OnReadyToResetCards reads it later.
			resetResponse = gachaResponse;

			// RetCode is a string, so only exactly "0" counts as success.
			if(gachaResponse.RetCode != "0")
			{
				OnResetFailed();
				return;
			}

			// The shared payload is reused by every event, so it is cleared first. The box is not
			// reset yet, so "remaining units" reports the pre-reset counts.
			GameEventTracker.SharedEventPayloadInput.Clear();
			GameEventTracker.SharedEventPayloadInput.Add("player level", PlayerModel.Instance.Level.ToString());
			GameEventTracker.SharedEventPayloadInput.Add("gacha box id", gachaDef.Id);
			GameEventTracker.SharedEventPayloadInput.Add("currency type", gachaBox.ResetCurrency.ToString());
			GameEventTracker.SharedEventPayloadInput.Add("current player currency", PlayerModel.Instance.GetCurrencyAmtByType(gachaBox.ResetCurrency).ToString());
			GameEventTracker.SharedEventPayloadInput.Add("remaining units", gachaBox.GetUnclaimedItemCount().ToString() + "/"+ gachaBox.GetTotalItemCount().ToString());
			GameEventTracker.RecordGameEventImmediateMultiPayload("gameplay.recruit.box.GACHA_ID.reset".Replace("GACHA_ID", gachaDef.Id), GameEventTracker.SharedEventPayloadInput);

			// The charge comes from the server's new balance rather than ResetCost: with 500 held
			// and a NewBalance of 300, 200 is spent locally.
			int cost = PlayerModel.Instance.GetCurrencyAmtByType(gachaBox.ResetCurrency) - resetResponse.NewBalance;
			PlayerModel.Instance.SpendCurrency("GachaBoxReset_"+ gachaBox.Id, gachaBox.ResetCurrency, cost, 1);

			ui.ResetCards ();

			// The stored claimed count drops to 0 before gachaBox.Reset runs, so the store tile
			// prices from the first draw again.
			GachaDefinitionManager.StoreGachaBoxClaimedCount (gachaDef, 0);
		}

		public void OnReadyToResetCards()
		{
			// Box data is reset before the item views are rebuilt, so the views read the new
			// contents.
			gachaBox.Reset (resetResponse);
			ui.InitGachaBoxItems (true);
		}

		void OnConfirmedGacha(BasePopupState popupState)
		{
			// The opaque loader covers the screen during the roll; in this class only the failure
			// path hides it.
			TargetObject.Overlay.ShowOpaqueSimpleLoadingPanel ();

			GachaAPI.Instance.RollGachaBox(gachaBox.Id, OnGachaRollSuccess, OnGachaRollFailure);
		}

		void OnGachaRollSuccess(JSONObject jsonResponse)
		{
			// Missing fields fall back to empty strings and false.
			string unitItemId = JSONUtils.String(jsonResponse, "unitId", string.Empty);
			string uniqueUnitItemId = JSONUtils.String(jsonResponse, "uniqueUnitId", string.Empty);
			bool isNewUnit = JSONUtils.Boolean(jsonResponse, "isNewUnit", false);
			string currencyAmount = JSONUtils.String(jsonResponse, "currencyBeforePurchase", string.Empty);

			// Claimed locally first, so ClaimedCount and the unclaimed count used below already
			// include this draw.
			gachaBox.FindGachaBoxItem (unitItemId).ClaimItem ();

			StringList newPlayerUnitIds = new StringList();

			// newPlayerUnitIds gets the unit id only for a first-time unit, while unitIds carries
			// the unique id of the drawn instance.
			if (isNewUnit) {
				newPlayerUnitIds.Add(unitItemId);
			}

			selectedGachaData ["unitIds"] = new StringList { uniqueUnitItemId };
			selectedGachaData ["newPlayerUnitIds"] = newPlayerUnitIds;

			GameEventTracker.SharedEventPayloadInput.Clear();
			GameEventTracker.SharedEventPayloadInput.Add("player level", PlayerModel.Instance.Level.ToString());
			GameEventTracker.SharedEventPayloadInput.Add("gacha box id", gachaDef.Id);
			GameEventTracker.SharedEventPayloadInput.Add("currency type", gachaDef.CurrencyType.ToString());
			// Uses the balance the server reports from before the purchase, whereas the reset
			// event reads the local balance.
			GameEventTracker.SharedEventPayloadInput.Add("current player currency", currencyAmount);
			GameEventTracker.SharedEventPayloadInput.Add("remaining units", gachaBox.GetUnclaimedItemCount().ToString() + "/"+ gachaBox.GetTotalItemCount().ToString());
			GameEventTracker.RecordGameEventImmediateMultiPayload("gameplay.recruit.box.GACHA_ID.roll".Replace("GACHA_ID", gachaDef.Id), GameEventTracker.SharedEventPayloadInput);

			// Stored after the claim so the store tile's next price and affordable count use the
			// new total. The reveal state then takes over with the completed selectedGachaData.
			GachaDefinitionManager.StoreGachaBoxClaimedCount (gachaDef, gachaBox.ClaimedCount);
			TargetObject.StateMachine.PushState (new Gacha.GachaState(TargetObject, selectedGachaData));
		}

		void OnGachaRollFailure(string result)
		{
			TargetObject.Overlay.HideOpaqueSimpleLoadingPanel ();
			TargetObject.Overlay.ShowSimpleNotif1BtnPopup (Localization.Get ("general_failure"), Localization.Get ("ok"), null);
		}

		public override string GetUIPath ()
		{
			return "UI/Gacha/GachaBoxUI";
		}

		/// GameState
		public override bool ShowLoadingDoors {
			get { return false; }
		}

		public override bool ShowSimpleLoader {
			get { return true; }
		}

		public override AudioDef.LoadPreferences AudioLoadPreference {
			get { return AudioDef.LoadPreferences.None; }
		}

		public override bool ForceInternetConnectionCheck {
			get { return false;	}
		}

		public override bool HandlesDataRefresh {
			get { return true; }
		}
		/// End GameState
	
		public GachaBox GachaBox {
			get { return gachaBox; }
		}

		public GachaDef GachaDef {
			get { return gachaDef; }
		}
	}
}
