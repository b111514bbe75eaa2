/*
 * Shows the player's allies and lets them remove one after confirming. OnPreloadAssets fetches the
 * ally list sorted by a fixed order and preloads each ally's small unit portrait. OnInitialize
 * then gives that same list to the UI. RemoveAlly asks for confirmation, sends the removal
 * request, and updates both the stored data and the screen only on success. The escape listener is
 * added on enter and removed on exit, on back, and while a removal request is pending.
 */
using Core;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Poker.Client.API;
using Poker.Client.Audio;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Poker.Client.GameStates.AllyList
{
	public class AllyListState : GameState<AllyListUI>
	{
		#region Instance properties/accessors

		AlliedCommanderList alliedCommanders; // Keep a reference to the list that we used to initialize the UI

		#endregion
		#region General

		public AllyListState(GameStateController targetObject, Hashtable stateData)
			: base(targetObject, stateData)
		{
		}

		#endregion
		#region OnPreloadAssets

		/// <summary>
		/// Static, so every instance of this state shares the same sort order.
		/// </summary>
		private static AlliedCommander.SortTypes sortType = AlliedCommander.SortTypes.LAST_BATTLE_ATTACKED_BY;

		public override void OnPreloadAssets(string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
		{
			// Set up list of asset keys
			StringList assetKeys = new StringList();
			// The list is stored in the field so OnInitialize shows exactly the allies whose
			// portraits were queued here, which means preload must run before initialize.
			alliedCommanders = AlliedCommanderManager.GetSortedFriendAllyList(sortType);
			foreach (AlliedCommander alliedCommander in alliedCommanders)
			{
				assetKeys.Add(UnitManager.GetUnitPortraitSmallAssetId(alliedCommander.PlayerUnitVO.UnitDef.AssetKey));
			}

			// Preload the assets
			assetLoadProxy = PreloadAssetManagerAssets(assetKeys, null);
		}

		#endregion
		#region OnInitialize

		public override void OnInitialize(string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize(lastStateName, lastStateData, stateMachine);

			// Relies on alliedCommanders having been set in OnPreloadAssets.
			ui.Init(alliedCommanders);

			OnInitializeComplete();
		}

		#endregion
		#region OnEnter

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			TargetObject.Overlay.ShowNavigationAndHUD();

			// This listener is removed in OnExit and OnBackClicked, so it is attached only while
			// this state is active.
			ESCKeyHandler.AddListener(OnBackClicked);
		}

		#endregion
		#region Instance methods
		#region RemoveAlly

		// Called by UI
		public void RemoveAlly(AlliedCommander alliedCommander)
		{
			// The name is taken now so the result popups can still use it after the ally has been
			// removed.
			string allyName = alliedCommander.PlayerProfile.Name;

			// Cache references
			OverlayUI overlayUI = OverlayUI.Instance;

			// Create the content text
			string contentText = Localization.Get("remove_ally", new StringList() { alliedCommander.PlayerProfile.Name });

            // The cancel and back-button handlers do nothing, so dismissing the popup leaves the
            // list unchanged.
            overlayUI.ShowSimpleNotif2BtnPopup(contentText, Localization.Get("cancel"), Localization.Get("remove"), cancel => { },
											   remove =>
			{
				// Remove the ESC listener
				ESCKeyHandler.RemoveListener(OnBackClicked);

				// Attempt the removal
				AlliedCommanderAPI.Instance.RemoveAlly(alliedCommander.PlayerProfile.Id,
					success =>
					{
						// Update the data
						AlliedCommanderManager.RemoveAlliedCommander(alliedCommander);

						// Remove it from the screen
						ui.RemoveAlliedCommander(alliedCommander);

						// Tell the player that it was a success
						OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("ally_removed", new StringList() { allyName }), Localization.Get("continue"), null, null);

						// Now listen for escape again
						ESCKeyHandler.AddListener(OnBackClicked);
					},
					failure =>
					{
						// Tell the player that it was *not* a success
						OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("error"), Localization.Get("ally_removal_error", new StringList { allyName }), null, null);

						// Now listen for escape again
						ESCKeyHandler.AddListener(OnBackClicked);
					});
			}, null, backButtonCancel => { });
		}
		#endregion
		#region OnExit

		public override void OnExit()
		{
			ESCKeyHandler.RemoveListener(OnBackClicked);

			base.OnExit();
		}

		#endregion
		#region Input

		public void OnBackClicked()
		{
			// Back is ignored while a popup blocks state exit or unit info is open.
			if (!ESCKeyHandler.CanExitState || GameStateController.Instance.UnitInfoCurrentlyActive) // Don't respond if we're attempting to back up from a popup
			{
				return;
			}
			
			// The listener is removed before popping, so a second back press cannot pop another
			// state.
			ESCKeyHandler.RemoveListener(OnBackClicked);
			TargetObject.StateMachine.PopState();
		}

		#endregion
		#endregion
		#region Interface implementations

		#region GameState
		public override string GetUIPath()
		{
			return "UI/AllyListUI";
		}

		/// <summary>
		/// This screen uses the simple loader instead of the loading doors.
		/// </summary>
		public override bool ShowLoadingDoors { get { return false; } }
		public override bool ShowSimpleLoader { get { return true; } }

		public override AudioDef.LoadPreferences AudioLoadPreference { get { return AudioDef.LoadPreferences.None; } }

		public override bool ForceInternetConnectionCheck { get { return false; } }

		public override bool HandlesDataRefresh { get { return false; } }
		#endregion
		#endregion
	}
}
