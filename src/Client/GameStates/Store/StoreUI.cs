/*
 * Store screen view. Init sets the localized title, collects up to three menu items found by
 * numbered child paths and makes Escape act as back; Dispose undoes both. The public click
 * handlers are meant for buttons and open overlay popups for gems, PvE or PvP energy refill and
 * inventory expansion. Each handler records an analytics event tagged with the player's level, and
 * the energy handlers show a one-button notice instead of the refill popup when that energy is
 * already full.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.Analytics;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Store
{
	public class StoreUI : BaseGameStateUI<StoreState>
	{
		public enum StoreTypes
		{
			GemStore,
			EnergyStore,
			PvPEnergyStore,
			InventoryStore
		}

		/// <summary>
		/// Holds only the items found and initialized in Init. Dispose disposes each one and then
		/// sets the list to null, so Dispose can run only once.
		/// </summary>
		private List<StoreMenuItem> storeMenuItems = new List<StoreMenuItem>();
		
		//////////////////////////////
		/// UNITY
		//////////////////////////////	

		private void Awake()
		{
			InitCamera();
		}

		public override void Init()
		{
			base.Init();

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Navigation/TitleBar/Title/TitleText").text = Localization.Get("store");

			// Looks for StoreMenuItem1 to StoreMenuItem3. A path that isn't found is skipped, so
			// the list can hold fewer than three items.
			for(int i = 1; i <= 3; i++)
			{
				StoreMenuItem storeMenuItem = GameObjectUtils.FindChildComponent<StoreMenuItem>(transform, "Content/ScrollView/Content/StoreMenuItem" + i.ToString());

				if(storeMenuItem != null)
				{
					storeMenuItem.Init();
					storeMenuItems.Add(storeMenuItem);
				}
			}

			// Removed in Dispose so the handler isn't called once the view is gone.
			ESCKeyHandler.AddListener(OnBackButtonClicked);
		}

		public override void Dispose()
		{
			ESCKeyHandler.RemoveListener(OnBackButtonClicked);

			base.Dispose();

			foreach(StoreMenuItem storeMenuItem in storeMenuItems)
			{
				storeMenuItem.Dispose();
			}

			storeMenuItems = null;
		}

		//////////////////////////////
		/// PUBLIC FUNCTIONS
		//////////////////////////////	

		public void OnBuyHardCurrencyClicked()
		{
			PremiumCurrencyStorePopupState.TryShow();
			GameEventTracker.RecordGameEventImmediate("gameplay.store.gems", "player level", PlayerModel.Instance.Level.ToString());
		}

		public void OnReplenishEnergyClicked()
		{
			// The refill popup opens only below the cap. At 30 of 30, or above it, the "already at
			// max" notice is shown instead. The event is recorded in both cases.
			if (PlayerModel.Instance.IntEnergy >= PlayerModel.Instance.MaxEnergy)
			{
				OverlayUI.Instance.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(OverlayUI.Instance, new Hashtable{ { "text", Localization.Get("energy_already_at_max") }, { "btnText", Localization.Get("ok") } }));
			}
			else
			{
				OverlayUI.Instance.PopupStateMachine.PushState(new ReplenishEnergyPopupState(PlayerModel.EnergyTypes.PvE, OverlayUI.Instance, null));
			}
			GameEventTracker.RecordGameEventImmediate("gameplay.store.energy", "player level" , PlayerModel.Instance.Level.ToString());
		}

		public void OnReplenishPvPEnergyClicked()
		{
			if (PlayerModel.Instance.IntPvPEnergy >= PlayerModel.Instance.MaxPvPEnergy)
			{
				OverlayUI.Instance.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(OverlayUI.Instance, new Hashtable{ { "text", Localization.Get("pvp_energy_already_at_max") }, { "btnText", Localization.Get("ok") } }));
			}
			else
			{
				OverlayUI.Instance.PopupStateMachine.PushState(new ReplenishEnergyPopupState(PlayerModel.EnergyTypes.PvP, OverlayUI.Instance, null));
			}
			GameEventTracker.RecordGameEventImmediate("gameplay.store.pvp energy", "player level" , PlayerModel.Instance.Level.ToString());
		}

		public void OnExpandInventoryClicked()
		{
			OverlayUI.Instance.PopupStateMachine.PushState(new ExpandArsenalPopupState(OverlayUI.Instance, null));
			GameEventTracker.RecordGameEventImmediate("gameplay.store.inventory", "player level" , PlayerModel.Instance.Level.ToString());
		}

		//////////////////////////////
		/// PRIVATE FUNCTIONS
		//////////////////////////////	

		private void OnBackButtonClicked()
		{
			// Goes home only when no popup is on the overlay stack, so Escape does nothing here
			// while a popup is open.
			if (OverlayUI.Instance.PopupStateMachine.PeekState() == null)
			{
				OverlayUI.Instance.OnClickHome();
			}
		}
	}
}
