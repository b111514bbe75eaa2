/*
 * Shows the player's rank and winnings from a PvP event and claims the reward. UpdateItem switches
 * between an unclaimed layout with a claim button and a claimed layout that shows the winnings,
 * depending on whether the message is read. ProcessMessage sends the claim. On a success response
 * with retcode "1", OnMessageProccessed credits each PVPC item, marks the message read and redraws
 * the item as claimed. On failure the item is removed from the inbox.
 */
using UnityEngine;
using Core;
using Poker.Client.API;
using Poker.Client.Messages;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Social
{
	public class PvPEventRewardItem : InboxItem
	{
		public const string UI_TITLE = "Content/Title";
		public const string UI_RANK_VALUE = "Content/RankValue";
		public const string UI_WINNINGS_LABEL = "Content/WinningsLabel";
		public const string UI_WINNINGS_ICON = "Content/WinningsIcon";
		public const string UI_WINNINGS_VALUE = "Content/WinningsValue";
		public const string UI_BUTTON = "Content/Button";
		public const string UI_CLAIMED_ICON = "Content/ClaimedIcon";
		public const string UI_CLAIMED_VALUE = "Content/ClaimedIcon/FloatingText/Value";
		public const string UI_CLOSE_BUTTON = "Content/CloseButton";

		public PvPEventRewardItem()
		{
		}

		public override void Init(InboxUI inboxUI, Message message)
		{
			base.Init(inboxUI, message);
		}

		public override void UpdateItem()
		{
			base.UpdateItem();

			SetText(UI_RANK_VALUE, message.PvPEventRank.ToString());
			// This value is set from rewardAmount here, but the read branch overwrites it with the
			// PVPC total from RewardAmount.
			SetText(UI_WINNINGS_VALUE, JSONUtils.Integer(message.Data, "rewardAmount").ToString());

			// Winnings, close button and claimed icon are visible once the reward is claimed,
			// the claim button while it is not
			if (message.Read)
			{
				SetActive(UI_WINNINGS_LABEL, true);
				SetActive(UI_WINNINGS_ICON, true);
				SetActive(UI_WINNINGS_VALUE, true);
				SetActive(UI_CLOSE_BUTTON, true);
				SetText(UI_WINNINGS_VALUE, RewardAmount.ToString());

				SetActive(UI_BUTTON, false);
				SetActive(UI_CLAIMED_ICON, true);
			}
			else
			{
				SetActive(UI_WINNINGS_LABEL, false);
				SetActive(UI_WINNINGS_ICON, false);
				SetActive(UI_WINNINGS_VALUE, false);
				SetActive(UI_CLOSE_BUTTON, false);
				
				SetActive(UI_BUTTON, true);
				SetActive(UI_CLAIMED_ICON, false);
			}
		}

		public override void ProcessMessage(InboxItem.CTAs cta)
		{
			MessageAPI.Instance.ProcessMessage(Message, false, OnMessageProccessed, 
			(failureResponse) =>
			{
				RemoveFromInbox();
			});
		}

		/// <summary>
		/// Sums the counts of reward/items entries whose type is PVPC. For example, items PVPC 30,
		/// another type 5 and PVPC 10 give 40; with no items list the result is 0.
		/// </summary>
		private int RewardAmount
		{
			get
			{
				int rewardAmount = 0;
				JSONObject rewardItems = JSONUtils.Json(message.Data, "reward/items");
				if (rewardItems == null)
				{
					return rewardAmount;
				}

				foreach (JSONObject rewardItem in rewardItems.list)
				{
					string rewardItemType = JSONUtils.String(rewardItem, "type", string.Empty);
					int rewardItemAmount = JSONUtils.Integer(rewardItem, "count", 0);
					if (rewardItemType == "PVPC")
					{
						rewardAmount += rewardItemAmount;
					}
				}

				return rewardAmount;
			}
		}

		private void OnMessageProccessed(JSONObject successResponse)
		{
			JSONObject scriptData = successResponse["scriptData"];
			if (JSONUtils.String(scriptData, "retcode", string.Empty) != "1")
			{
				Logger.LogWarning("PvP event reward already processed.");
				return;
			}

			// Only PVPC items from the server response are credited and totalled; other item types
			// are ignored.
			int sphereAward = 0;
			foreach (JSONObject rewardItem in scriptData["items"].list)
			{
				string type = JSONUtils.String(rewardItem, "type", string.Empty);
				int count = JSONUtils.Integer(rewardItem, "count", 0);

				switch (type)
				{
					case "PVPC":
						PlayerModel.Instance.AddCurrency(PlayerModel.CurrencyTypes.PvP, count);
						sphereAward += count;
						break;
				}
			}

			MarkAsRead();
			// UpdateItem runs after MarkAsRead so the read branch switches to the claimed layout;
			// the floating value is then set from the server's total.
			UpdateItem();
			SetText(UI_CLAIMED_VALUE, sphereAward.ToString());

			// Reward claimed animation
			Animator animator = GameObjectUtils.FindChildComponent<Animator>(transform, UI_CLAIMED_ICON);
			animator.Play(Animator.StringToHash("RewardClaimed"));
			animator.Update(0.0f);
		}

		/// <summary>
		/// Opening never marks this item read; only a successful claim does.
		/// </summary>
		public override bool AutoMarkAsRead
		{
			get { return false; }
		}
	}
}
