/*
 * Inbox row that offers a currency or unit reward to claim. Init reads the reward from the message
 * data, fills in the text and both reward displays (the static one and the animated "claimed"
 * one), and only then calls base.Init. Claiming sends the message to the server, which is the
 * final word on what was granted. A reply with retcode "1" replaces the local reward fields. The
 * message is then marked read, and the reward is applied either as a refreshed inventory plus a
 * unit-info view, or as added currency with an animation. A read message shows the claimed view.
 */
using Core;
using Poker.Client.API;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Poker.Client.GameStates.Social;

namespace Poker.Client.GameStates {

	public class GenericRewardItem : InboxItem {

		public const string UI_HEADER_TEXT = "Content/HeaderText";
		public const string UI_BODY_TEXT = "Content/BodyText";
		public const string UI_REWARD_LABEL_TEXT = "Content/RewardLabel";
		public const string UI_REWARD_VALUE_TEXT = "Content/RewardValue";
		public const string UI_REWARD_ICON_CONTAINER = "Content/RewardIcon";
		public const string UI_ANIMATED_REWARD_ICON_CONTAINER = "Content/ClaimedIcon/FloatingText/RewardIcon";
		public const string UI_ANIMATED_REWARD_VALUE_TEXT = "Content/ClaimedIcon/FloatingText/Value";
		public const string UI_BUTTON = "Content/Button";
		public const string UI_CLAIMED_ICON = "Content/ClaimedIcon";
		public const string UI_CLOSE_BUTTON = "Content/CloseButton";
		
		/// <summary>
		/// rewardType also names the child icon to show under each reward container.
		/// </summary>
		private string rewardType = string.Empty;
		/// <summary>
		/// For currencies this is the amount; for units it is "unitId" or "unitId:level".
		/// </summary>
		private string rewardValue = "0";

		private bool isUnit = false;
		private string unitId = string.Empty;
		private int unitLevel = 1;
		
		public GenericRewardItem() {}

		public override void Init(InboxUI inboxUI, Poker.Client.Messages.Message message) {
			// The message field is not set until base.Init at the end, so everything before that
			// must use the parameter.
			rewardType = JSONUtils.String(message.Data, "rewardType", string.Empty);
			rewardValue = JSONUtils.String(message.Data, "rewardValue", string.Empty);
			ParseRewardData();

			string headerStringId = JSONUtils.String(message.Data, "headerStringId", string.Empty);
			// Falls back to fixed English text when the header ID is empty.
			SetText(UI_HEADER_TEXT, !string.IsNullOrEmpty(headerStringId) ? Localization.Get(headerStringId) : "Unknown Header");
			if (message.StringReplacements != null) {
				// When replacements are present, the fallback "Unknown Header String" is passed to
				// Localization.Get as the body key.
				SetText(UI_BODY_TEXT, Localization.Get(JSONUtils.String(message.Data, "bodyStringId", "Unknown Header String"), message.StringReplacements));
			} else {
				string bodyStringId = JSONUtils.String(message.Data, "bodyStringId", string.Empty);
				SetText(UI_BODY_TEXT, !string.IsNullOrEmpty(bodyStringId) ? Localization.Get(bodyStringId) : "Unknown Body");
			}
			SetText(UI_REWARD_LABEL_TEXT, "Reward:");
			SetReward(UI_REWARD_ICON_CONTAINER, UI_REWARD_VALUE_TEXT);
			SetReward(UI_ANIMATED_REWARD_ICON_CONTAINER, UI_ANIMATED_REWARD_VALUE_TEXT);
			// base.Init runs last; its UpdateItem call then sets the time label and the claimed or
			// unclaimed buttons.
			base.Init(inboxUI, message);
		}

		private void ParseRewardData() {
			// Example: "abc:3" gives unitId "abc" and unitLevel 3. "abc" alone takes the def's
			// MinLevel, or keeps unitLevel unchanged (1 at first) if there is no def. int.Parse
			// throws if the part after the colon is not a number.
			isUnit = rewardType == "Unit";
			if (isUnit && !string.IsNullOrEmpty(rewardValue)) {
				string[] rewardValues = rewardValue.Split(':');
				unitId = rewardValues[0].Trim();
				if (rewardValues.Length < 2) {
					PlayerUnitDef playerUnitDef = UnitManager.GetPlayerUnitDef(unitId);
					if (playerUnitDef != null) {
						unitLevel = playerUnitDef.MinLevel;
					}
				}
				else {
					unitLevel = int.Parse(rewardValues[1]);
				}
			}
		}

		private void SetReward(string containerPath, string valuePath) {
			Transform rewardTypeContainer = transform.FindChild(containerPath);
			// Only the child whose name exactly matches rewardType stays active; if none matches,
			// every child is hidden.
			foreach(Transform t in rewardTypeContainer) {
				t.gameObject.SetActive(t.name == rewardType);
			}
			if (isUnit) {
				// A unit reward always shows a count of 1, and its level is not shown.
				SetText(valuePath, "1");
			}
			else {
				SetText(valuePath, rewardValue);
			}
		}

		public override void UpdateItem() {
			base.UpdateItem();
			// Read means claimed: the close button and claimed icon are shown and the claim button
			// is hidden.
			if (message.Read) {
				SetActive(UI_CLOSE_BUTTON, true);
				SetActive(UI_BUTTON, false);
				SetActive(UI_CLAIMED_ICON, true);
			} else {
				SetActive(UI_CLOSE_BUTTON, false);
				SetActive(UI_BUTTON, true);
				SetActive(UI_CLAIMED_ICON, false);
			}
		}

		public override void ProcessMessage(CTAs cta) {
			MessageAPI.Instance.ProcessMessage(message, false, (JSONObject successResponse) => {
				JSONObject scriptData = successResponse["scriptData"];
				// A reply carrying an error shows a popup and leaves the message unread.
				if (scriptData["error"] != null){
					Overlay.OverlayUI.Instance.ShowSimpleNotif1BtnPopup ("There was an issue claiming this reward. Try again later.", "OK", null, null);
					return;
				}
                
				// Any retcode other than "1" only logs a warning; nothing is granted and the row
				// is not marked read.
				if (JSONUtils.String(scriptData, "retcode", string.Empty) != "1"){
					Core.Logger.LogWarning("Generic reward already processed.");
					return;
				} 
				
				// The server's rewardType and rewardValue replace the local ones, so the grant
				// follows the reply; a key missing from the reply becomes an empty string.
				if (rewardType != JSONUtils.String(scriptData, "rewardType", string.Empty)) {
					rewardType = JSONUtils.String(scriptData, "rewardType", string.Empty);
				}
				if (rewardValue != JSONUtils.String(scriptData, "rewardValue", string.Empty)) {
					rewardValue = JSONUtils.String(scriptData, "rewardValue", string.Empty);
				}
				
				ParseRewardData();
				
				// Marked read before granting, so UpdateItem switches the row to the claimed view.
				MarkAsRead();
				
				if (isUnit) {
					// A unit is applied locally only when the reply has both uniqueId and
					// inventory; otherwise the row is just marked read.
					if (scriptData["uniqueId"] != null && scriptData["inventory"] != null) {
						PlayerUnitDef playerUnitDef = UnitManager.GetPlayerUnitDef(unitId);
						if (playerUnitDef == null) {
							Overlay.OverlayUI.Instance.ShowSimpleNotif1BtnPopup ("There was an issue claiming this reward. Try again later.", "OK", null, null);
						} else {
							// First-time status is checked before the inventory is replaced, so it
							// reflects what the player owned before the claim.
							bool isFirstTimeAcquired = !PlayerModel.Instance.Inventory.UnitHistoryVO.UnitHasBeenCollected(unitId);
							PlayerModel.Instance.DeserializeInventory(scriptData["inventory"]);
							string uniqueId = JSONUtils.String(scriptData, "uniqueId", string.Empty);
							PlayerUnitVO playerUnitVO = PlayerModel.Instance.Inventory.GetUnit(uniqueId);
							if (isFirstTimeAcquired) {
								PlayerModel.Instance.Inventory.UnitHistoryVO.AddUnitToHistory(unitId);
							}
							// A unit collected for the first time opens with the UnitObtained
							// transition; otherwise it opens with Manual.
							Shared.UnitInfo.UnitInfo.TransitionTypes transitionType = isFirstTimeAcquired ? Shared.UnitInfo.UnitInfo.TransitionTypes.UnitObtained : Shared.UnitInfo.UnitInfo.TransitionTypes.Manual;
							GameStateController.Instance.ShowUnitInfo(playerUnitVO, transitionType, false, true, true, Shared.UnitInfo.UnitInfoStatsWidget.Tabs.Battle, true, false);
						}
					}
				} else {
					Animator claimedIconAnimator = GameObjectUtils.FindChildComponent<Animator>(transform, UI_CLAIMED_ICON);
					// Update(0) applies the clip's first frame right away instead of waiting for
					// the next frame.
					claimedIconAnimator.Play(Animator.StringToHash("RewardClaimed"));
					claimedIconAnimator.Update(0);
					
					// A rewardType that is not a known currency falls back to Soft; int.Parse
					// throws if rewardValue is not a number.
					PlayerModel.Instance.AddCurrency(EnumUtils.StringToEnum<PlayerModel.CurrencyTypes>(rewardType, PlayerModel.CurrencyTypes.Soft), int.Parse(rewardValue));
				}
			}, (string failureResponse) => {
				// A failed request removes the row from the inbox.
				RemoveFromInbox();
			});
		}

		/// <summary>
		/// Level parsed from rewardValue or taken from the unit def's MinLevel.
		/// </summary>
		public int UnitLevel {
			get { return unitLevel; }
		}


		public override bool AutoMarkAsRead {
			get{ return false; }
		}
	}
}
