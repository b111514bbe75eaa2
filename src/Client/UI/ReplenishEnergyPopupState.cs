/*
 * Lets the player refill solo (PvE) or versus (PvP) energy with premium currency. The energy type
 * passed to the constructor picks the popup prefab, the settings keys for the price and every
 * message text. OnEnter builds the popup and gives it the spend text plus the cancel and replenish
 * handlers. A replenish click checks, in order, whether energy is already full and whether the
 * player can afford the cost, and only then asks PlayerModel to do the refill. Each outcome opens
 * a follow-up notice on the same popup state machine: success replaces this state, while failures
 * are pushed on top of it.
 */
using UnityEngine;
using System.Collections;

using Core;

using Poker.Client.GameStates.Overlay;
using Poker.Client.API;
using Poker.Shared.DataModel;
using EnergyTypes = Poker.Shared.DataModel.PlayerModel.EnergyTypes;
using CurrencyTypes = Poker.Shared.DataModel.PlayerModel.CurrencyTypes;

namespace Poker.Client.UI
{
	public class ReplenishEnergyPopupState : BasePopupState
	{
		private ReplenishEnergyPopup popup;
		/// <summary>
		/// Decides every branch below, and PvE and PvP each read their own settings keys and
		/// localization keys.
		/// </summary>
		private EnergyTypes energyType;
		
		public ReplenishEnergyPopupState(EnergyTypes energyType, OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
			this.energyType = energyType;
		}
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			
			// Any type other than PvE or PvP returns here, before a popup is created or
			// registered.
			switch (energyType)
			{
				case EnergyTypes.PvE:
					popup = TargetObject.CreatePopup(ReplenishPvEEnergyPopup.UniqueID) as ReplenishPvEEnergyPopup;
					break;
				case EnergyTypes.PvP:
					popup = TargetObject.CreatePopup(ReplenishPvPEnergyPopup.UniqueID) as ReplenishPvPEnergyPopup;
					break;
				default:
					return;
			}
			
			RegisterPopup(popup);
			popup.Initialize(ValidateSpendString, OnCancelClick, OnReplenishClick);
			popup.Show();
		}
		
		private void OnReplenishClick()
		{
			// Fullness is checked before funds, so a full player sees the max-energy notice even
			// when they could not afford the refill. For example, IntEnergy 5 with MaxEnergy 5
			// shows the notice and no purchase is attempted.
			if (AlreadyAtMax)
			{
				TargetObject.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(TargetObject, new Hashtable {{"text", AlreadyAtMaxString}, {"btnText", Localization.Get("ok")}}));
			}
			else if (!HasEnoughCurrency) // Hard Currency Check
			{
				// Reuses the failure handler with its insufficient-funds key, so the local check
				// and a server refusal open the same popup.
				OnReplenishFailure("insufficient-funds");
			}
			else
			{
				// Hard Currency Purchase
				PlayerModel.Instance.ReplenishEnergy(energyType, OnReplenishSuccess, OnReplenishFailure);
			}
		}
		
		private void OnReplenishSuccess(JSONObject response)
		{
			// Uses ChangeState, while the failure paths use PushState, so the success notice takes
			// this state's place instead of stacking above it.
			TargetObject.PopupStateMachine.ChangeState(new SimpleNotif1BtnPopupState(TargetObject, new Hashtable{{"text", SuccessString}, {"btnText", Localization.Get("ok")}}));
		}
			
		private void OnReplenishFailure(string response)
		{
			// Only the exact string insufficient-funds opens the funds popup. Every other
			// response, including unknown ones, shows the generic failure text for this energy
			// type.
			switch (response)
			{
				case "insufficient-funds":
					TargetObject.PopupStateMachine.PushState(new InsufficientFundsPopupState(TargetObject, null));
					break;
				default:
					TargetObject.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(TargetObject, new Hashtable{{"text", FailedString}, {"btnText", Localization.Get("ok")}}));
					break;
			}
		}
		
		#region Optimize
		
		/// <summary>
		/// Reads the price from GameSettings with 0 as the fallback, so a missing setting checks a
		/// cost of zero. Unknown energy types count as unaffordable.
		/// </summary>
		bool HasEnoughCurrency
		{
			get
			{
				switch (energyType)
				{
					case EnergyTypes.PvE:
						return PlayerModel.Instance.ValidateCurrency(CurrencyTypes.Premium, GameSettings.GetInt("ProductBuy", "replenish_energy_cost", 0));
					case EnergyTypes.PvP:
						return PlayerModel.Instance.ValidateCurrency(CurrencyTypes.Premium, GameSettings.GetInt("PvPSettings", "refill_cost", 0));
					default:
						return false;
				}
			}
		}
		
		string ValidateSpendString
		{
			get
			{
				switch (energyType)
				{
					case EnergyTypes.PvE:
						int value = GameSettings.GetInt("ProductBuy", "replenish_energy_cost", 0);
						// Chooses the plural word only for costs above 1, so a cost of 0 or 1 uses
						// the singular and a cost of 3 uses the plural.
						string currencyType = (value > 1) ? Localization.Get("hard_currency_plural") : Localization.Get("hard_currency_singular");		
						return Localization.Get("spend_to_replenish_energy", new StringList{value.ToString(), currencyType});
					case EnergyTypes.PvP:
						int cost = GameSettings.GetInt("PvPSettings", "refill_cost", 0);
						string currency = (cost > 1) ? Localization.Get("hard_currency_plural") : Localization.Get("hard_currency_singular");		
						return Localization.Get("spend_to_replenish_pvp_energy", new StringList{cost.ToString(), currency});
					default:
						return string.Empty;
				}
			}
		}
		
		bool AlreadyAtMax
		{
			get
			{
				switch (energyType)
				{
					case EnergyTypes.PvE:
						// Compares whole-number energy with the cap, and any value at or above the
						// cap counts as full.
						return PlayerModel.Instance.IntEnergy >= PlayerModel.Instance.MaxEnergy;
					case EnergyTypes.PvP:
						return PlayerModel.Instance.IntPvPEnergy >= PlayerModel.Instance.MaxPvPEnergy;
					default:
						// Unknown types report full, which sends a click to the max-energy notice,
						// whose text is empty for such types.
						return true;
				}
			}
		}
		
		string AlreadyAtMaxString
		{
			get
			{
				switch (energyType)
				{
					case EnergyTypes.PvE:
						return Localization.Get("energy_already_at_max");
					case EnergyTypes.PvP:
						return Localization.Get("pvp_energy_already_at_max");
					default:
						return string.Empty;
				}
			}
		}
		
		string SuccessString
		{
			get
			{
				switch (energyType)
				{
					case EnergyTypes.PvE:
						return Localization.Get("energy_replenished");
					case EnergyTypes.PvP:
						return Localization.Get("pvp_energy_replenished");
					default:
						return string.Empty;
				}
			}
		}
		
		string FailedString
		{
			get
			{
				switch (energyType)
				{
					case EnergyTypes.PvE:
						return Localization.Get("energy_not_replenished");
					case EnergyTypes.PvP:
						return Localization.Get("pvp_energy_not_replenished");
					default:
						return string.Empty;
				}
			}
		}
		
		#endregion Optimize
		
		private void OnCancelClick()
		{
			// Cancel only completes the state, and no purchase or notice follows.
			Complete();
		}
	}
}
