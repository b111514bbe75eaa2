/*
 * Shows the confirmation step before a paid recruit draw and reports the player's choice through
 * optional confirm and cancel callbacks taken from state data. OnEnter picks one of three popups.
 * During the premium-recruit tutorial event it is a one-button confirm. When the draw would push
 * the roster past the inventory limit it is a two-button popup with an overflow warning. Otherwise
 * it is a plain two-button popup. Both buttons only record the outcome and complete the state; the
 * matching callback runs later, in OnPopupHidden, after raycasters are switched back on.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Core;

using Poker;
using Poker.Client;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;

using GameSparks.Core;

using Poker.Client.FTUE;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.UnitManagement;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.UI {
	public class GachaConfirmationPopupState : BasePopupState {
		private AnimatedPopup popup;

		private BasePopupState.PopupStateCallbackDelegate confirmCallback;
		private BasePopupState.PopupStateCallbackDelegate cancelCallback;

		/// <summary>
		/// Set by the button handlers and read in OnPopupHidden to choose which callback runs; it
		/// starts false, so any hide without a confirm counts as a cancel.
		/// </summary>
		private bool confirmed;
		private bool isFTUE;

		private int rollCount;
		private GachaDef gachaDef;

		private UnitManagementModel unitManagementModel = new UnitManagementModel();

		public GachaConfirmationPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData) { }

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			// gachaDef and rollCount are required; the confirm and cancel callbacks are optional
			// and stay null when absent or of another type.
			AssertStateData(new List<StateDataValidator> {
				new StateDataValidator("gachaDef", typeof(GachaDef)),
				new StateDataValidator("rollCount", typeof(int))
			});

			if (ValidateStateDataEntry(new StateDataValidator("onConfirm", typeof(BasePopupState.PopupStateCallbackDelegate)))) {
				confirmCallback = stateData["onConfirm"] as BasePopupState.PopupStateCallbackDelegate;
			}

			if (ValidateStateDataEntry(new StateDataValidator("onCancel", typeof(BasePopupState.PopupStateCallbackDelegate)))) {
				cancelCallback = stateData["onCancel"] as BasePopupState.PopupStateCallbackDelegate;
			}

			gachaDef = stateData["gachaDef"] as GachaDef;
			rollCount = (int)stateData["rollCount"];

			FTUEEvent ftueEvent = GetFTUEEvent();
			// The tutorial path offers only a confirm button and registers no ESC listener, so the
			// player cannot back out of that draw.
			isFTUE = ftueEvent != null;

			if (isFTUE) {
				popup = (AnimatedPopup)TargetObject.CreatePopup(SimpleNotif1BtnPopup.UniqueID);
				(popup as SimpleNotif1BtnPopup).Initialize(GetConfirmationBody(), Localization.Get("confirm"), OnConfirmClicked);
				(popup as SimpleNotif1BtnPopup).FTUEEvent = ftueEvent;
			}
			else {
				int commanderCount = 0;
				if (this.unitManagementModel.PlayerCompanyEditVO != null) {
					commanderCount = this.unitManagementModel.PlayerCompanyEditVO.UnitCount;
				}
				// Example: 95 owned units, a 10-unit draw and a limit of 100 give 5 over, which
				// selects the warning popup; landing exactly on the limit gives 0 and the plain
				// popup. Without company data the owned count is treated as zero.
				int numOverCapacity = commanderCount + rollCount - PlayerModel.Instance.InventoryLimit;
				if (numOverCapacity > 0) {
					popup = (AnimatedPopup)TargetObject.CreatePopup(GachaConfirmationCapacityWarningPopup.UniqueID);
					(popup as GachaConfirmationCapacityWarningPopup).Initialize(GetConfirmationBody(), GetCapacityWarningText(numOverCapacity), Localization.Get("cancel"), Localization.Get("confirm"), OnCancelClicked, OnConfirmClicked);
				}
				else {
					popup = (AnimatedPopup)TargetObject.CreatePopup(SimpleNotif2BtnPopup.UniqueID);
					(popup as SimpleNotif2BtnPopup).Initialize(GetConfirmationBody(), Localization.Get("cancel"), Localization.Get("confirm"), OnCancelClicked, OnConfirmClicked);
				}

				// ESC key listener
				ESCKeyHandler.AddListener(OnCancelClicked);
			}

			RegisterPopup(popup);
			popup.Show();

			// Raycasters stay off while the popup is up and are switched back on in OnPopupHidden.
			OverlayUI.EnableGraphicRaycasters(false);
		}

		private FTUEEvent GetFTUEEvent() {
			return FTUEManager.CheckEvent("FTUE_CONFIRM_PREMIUM_RECRUIT", false) ? FTUEManager.FindEvent("FTUE_CONFIRM_PREMIUM_RECRUIT") : null;
		}

		private string GetConfirmationBody() {
			int i = (int)stateData["rollCount"];
			// Any roll count other than 1 uses the ten-draw price, e.g. rollCount 10 gives
			// CostForTen.
			int cost = ((int)i == 1) ? gachaDef.CostForOne : gachaDef.CostForTen;

			// Ranked commander draws ignore the def's prices and read the "cost" state entry, so
			// callers must supply it for that draw type.
			if (gachaDef.GachaType == GachaDef.GachaTypes.CommanderRanked) {
				cost = (int)stateData["cost"];
			}

			StringList insert = new StringList() { cost.ToString() };

			string currencyText = string.Empty;
			switch (gachaDef.CurrencyType) {
				case PlayerModel.CurrencyTypes.Premium:
					// The singular or plural key follows the price, so a cost of 1 reads as one
					// unit of currency and 2 or more as plural.
					string keySuffix = cost == 1 ? "singular" : "plural";
					currencyText = Localization.Get("hard_currency_count_" + keySuffix, insert);
					break;

				case PlayerModel.CurrencyTypes.Social:
					keySuffix = cost == 1 ? "singular" : "plural";
					currencyText = Localization.Get("social_currency_count_" + keySuffix, insert);
					break;

				case PlayerModel.CurrencyTypes.Soft:
					keySuffix = cost == 1 ? "singular" : "plural";
					currencyText = Localization.Get("soft_currency_count_" + keySuffix, insert);
					break;
				case PlayerModel.CurrencyTypes.PvP:
					keySuffix = cost == 1 ? "singular" : "plural";
					currencyText = Localization.Get("pvp_currency_count_" + keySuffix, insert);
					break;
			}

			// The same list first feeds the price into the currency phrase, then carries that
			// phrase into the confirmation sentence.
			insert[0] = currencyText;
			if (this.isFTUE) {
				return Localization.Get("gacha_confirmation_ftue", insert);
			}
			else {
				return Localization.Get("gacha_confirmation", insert);
			}
		}

		private string GetCapacityWarningText(int numOverCapacity) {
			if (numOverCapacity == 1) {
				return Localization.Get("gacha_over_capacity_1");
			}

			return Localization.Get("gacha_over_capacity_n", new StringList() { numOverCapacity.ToString() });
		}

		private void OnCancelClicked() {
			// Clear ESC key listener
			ESCKeyHandler.RemoveListener(OnCancelClicked);

			confirmed = false;
			Complete();
		}

		private void OnConfirmClicked() {
			// Clear ESC key listener
			ESCKeyHandler.RemoveListener(OnCancelClicked);
			ConfirmationComplete();
		}

		private void ConfirmationComplete() {
			confirmed = true;
			Complete();
		}

		private void OnPlayerSaveSuccess(JSONObject result) {
			ConfirmationComplete();
		}

		/// <summary>
		/// Marks the tutorial event done on either outcome, before the base completion.
		/// </summary>
		public override void Complete() {
			if (isFTUE) {
				FTUEManager.MarkFTUEEventComplete("FTUE_CONFIRM_PREMIUM_RECRUIT");
			}
			base.Complete();
		}

		protected override void OnPopupHidden(Popup popup) {
			base.OnPopupHidden(popup);

			OverlayUI.EnableGraphicRaycasters(true);

			// Callbacks fire only once the popup has finished hiding, never directly from the
			// button handlers.
			if (confirmed && confirmCallback != null) {
				confirmCallback(this);
			}
			else if (!confirmed && cancelCallback != null) {
				cancelCallback(this);
			}
		}
	}
}
