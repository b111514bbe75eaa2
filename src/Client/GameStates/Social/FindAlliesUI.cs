/*
 * Looks up another player by the ID typed in, shows their card and lets the player invite them,
 * copy their own ID, or open a quick view of the found player's leader unit. OnClickFindAlly turns
 * off the canvas raycaster while the profile request runs and turns it back on in both the success
 * and failure handlers. Only a found player who is not the current player becomes
 * selectedPlayerProfile, and only then is the invite panel shown. The quick view keeps a
 * RestoreStates entry so that it reopens on the same unit after the full unit-info view closes.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Plugins;
using TMPro;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Client.API;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System.Collections.Generic;

namespace Poker.Client.GameStates.Social {
	public class FindAlliesUI : BaseGameStateUI<FindAlliesState> {

		private InputField allyProfileIdInputField;
		private FindAlliesAlliedCommanderItem alliedCommanderItem;
		private GraphicRaycaster graphicRaycaster;
		private PlayerProfile selectedPlayerProfile;
		private Transform cachedTransform;
		private PlayerUnitVO curQuickViewUnit;

        //==================================================================================================================================================

		private void Awake () {
			// Runs InitCamera from Awake, which comes before Init.
			InitCamera();
		}

		public override void Init () {
			base.Init();
			cachedTransform = transform;
			// Turning this raycaster off blocks all clicks on this canvas while a lookup is
			// pending.
			graphicRaycaster = gameObject.GetComponent<GraphicRaycaster>();
			allyProfileIdInputField = GameObjectUtils.FindChildComponent<InputField>(cachedTransform, "Content/QueryPanel/InputField");
			alliedCommanderItem = GameObjectUtils.FindChildComponent<FindAlliesAlliedCommanderItem>(cachedTransform, "Content/InviteAllyPanel/AlliedCommander");
			// Shows the player's own ID, the same value that OnClickCopyIDToClipboard copies.
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/MyPanel/Value").text = PlayerProfileManager.CurrentPlayer.Id.ToString();
			// The invite panel stays hidden until a lookup finds another player.
			ShowInviteAllyPanel(false);
		}

		//==================================================================================================================================================

		public void OnClickBack () {
			State.Back();
		}

		public override void Dispose () {
			base.Dispose();
			if (alliedCommanderItem != null) {
				alliedCommanderItem.Dispose();
				alliedCommanderItem = null;
			}
			curQuickViewUnit = null;
			// Also tears down any unit-info view opened from the quick view.
			GameStateController.Instance.DestroyUnitInfo();
		}

		public void OnClickFindAlly() {
			graphicRaycaster.enabled = false;
			// The input text is sent exactly as typed; it is not trimmed or checked for being
			// empty here.
			string allyPlayerProfileId = allyProfileIdInputField.text;
			PlayerProfileAPI.Instance.GetUserProfile(allyPlayerProfileId, (JSONObject success) => {
				graphicRaycaster.enabled = true;
				// This throwaway profile is used only to compare IDs; only another player's data
				// goes through PlayerProfileManager.UpdateProfile.
				PlayerProfile profile = new PlayerProfile(success, false);
				if (profile.Id == PlayerProfileManager.CurrentPlayer.Id) {
					OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("you_cannot_invite_yourself"), Localization.Get("continue"), (BasePopupState close) => {}, null);
					// Looking up yourself hides the panel but leaves selectedPlayerProfile as it
					// was.
					ShowInviteAllyPanel(false);
				}
				else {
					selectedPlayerProfile = PlayerProfileManager.UpdateProfile(success, false);
					ShowInviteAllyPanel(true);
				}
			}, (string failure) => {
				OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("unable_to_locate_ally"), Localization.Get("continue"), (BasePopupState close) => {}, null);
				graphicRaycaster.enabled = true;
				ShowInviteAllyPanel(false);
			});
		}

		/// <summary>
		/// False always hides the panel; true shows and fills it only when a profile has been
		/// selected, and otherwise leaves it unchanged.
		/// </summary>
		public void ShowInviteAllyPanel(bool show) {
			if (!show) {
				cachedTransform.FindChild("Content/InviteAllyPanel").gameObject.SetActive(false);
				return;
			}
			if (show && selectedPlayerProfile != null) {
				cachedTransform.FindChild("Content/InviteAllyPanel").gameObject.SetActive(true);
				AlliedCommander alliedCommander = new AlliedCommander(0L, selectedPlayerProfile);
				alliedCommanderItem.Init(alliedCommander);
			}
		}

		public void OnClickAddAlly() {
			// Invites the player from the last successful lookup; OnAllyInvited runs after the
			// server answers.
			State.InviteAlly(selectedPlayerProfile.Id, OnAllyInvited);
		}

		public void OnAllyInvited() {
			ShowInviteAllyPanel(false);
			allyProfileIdInputField.text = string.Empty;
		}

		public void OnClickCopyIDToClipboard() {
			Plugins.CopyToClipboard(PlayerProfileManager.CurrentPlayer.Id.ToString());
			OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("copied_to_clipboard"), Localization.Get("ok"), null, null);
		}

		public void OnAllyCardClicked() {
			if (selectedPlayerProfile != null) {
				// Builds a unit from the selected player's leader unit ID and XP so their card can
				// be shown in the quick view.
				PlayerUnitVO playerUnit = new PlayerUnitVO("-1", selectedPlayerProfile.LeaderUnitId,selectedPlayerProfile.LeaderUnitXp);
				OnViewUnitInfo(playerUnit);
			}
		}

		/// <summary>
		/// pushRestoreState is false only when the popup is reopened from an existing RestoreStates
		/// entry, so that entry is not pushed twice.
		/// </summary>
		private void OnViewUnitInfo(PlayerUnitVO playerUnitVO, bool pushRestoreState = true) {
			curQuickViewUnit = playerUnitVO;
			
			PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;
			OverlayUI overlayUI = OverlayUI.Instance;
			// One-unit list starting at index 0, with the fortress tab hidden. It is wired so that
			// closing the popup pops the restore entry and closing unit info reopens the popup.
			System.Collections.Hashtable initialStateData = new System.Collections.Hashtable() {
				{ "playerUnitVOs", new List<PlayerUnitVO>() { playerUnitVO } },
				{ "initialUnitVOIndex", 0 },
				{ "hideFortressTab", true },
				{ "unitInfoClosedCallback", new System.Action(OnQuickViewUnitInfoClosed) },
				{ "popupClosedCallback", new System.Action<PlayerUnitVO>(OnQuickViewClosed) },
				{ "restoreHUDStateOnHideUnitInfo", true },
			};
			popupStateMachine.PushState(new QuickViewPopupState(overlayUI, initialStateData));

			if (pushRestoreState) {
				// Records the unit so that OnQuickViewUnitInfoClosed can reopen the quick view; it
				// uses location INVALID and index -1.
				QuickViewPopup.RestoreStates.Push(new QuickViewPopup.RestoreState(playerUnitVO, QuickViewPopup.UnitLocations.INVALID, -1));
			}
		}

		private void OnQuickViewClosed(PlayerUnitVO playerUnitVO) {
			// Checks Count first so a close with no entry on the stack does not throw.
			if (QuickViewPopup.RestoreStates.Count > 0) {
				QuickViewPopup.RestoreStates.Pop();
			}
		}

		private void OnQuickViewUnitInfoClosed() {
			if (QuickViewPopup.RestoreStates.Count > 0) {
				// Peek rather than Pop: the entry stays until the popup itself closes, and the
				// reopen passes false so it is not pushed again.
				QuickViewPopup.RestoreState restoreState = QuickViewPopup.RestoreStates.Peek();
				OnViewUnitInfo(restoreState.playerUnitVO, false);
			}
			if (GameStateController.Instance.UnitInfo != null) {
				// Detaches this handler from the current unit-info view's HiddenEvent, if that
				// view exists.
				GameStateController.Instance.UnitInfo.HiddenEvent -= OnQuickViewUnitInfoClosed;
			}
		}

	}
}
