/*
 * Shows the result of one attack on the player's defenses and lets a successful defense be
 * claimed. UpdateItem reads the message's JSON to pick a defended layout, which keeps a claim
 * button until the message is read, or an invaded layout with nothing to claim. ProcessMessage
 * sends the message to the server. Only a success response with retcode "1" credits PvP currency,
 * marks the message read and plays the claim animation; a failure removes the item from the inbox.
 */
using System;
using UnityEngine;
using Poker.Shared.DataModel;
using Poker.Client.API;
using Poker.Client.Messages;
using Core;

namespace Poker.Client.GameStates.Social
{
	public class PvPActivityItem : InboxItem
	{
		public const string UI_DESCRIPTION = "Content/Description";
		public const string UI_CLAIMED_ICON = "Content/ClaimedIcon";
		public const string UI_PVP_POINTS_ICON = "Content/Container/PvPPointsIcon";
		public const string UI_BUTTON = "Content/Button";
		public const string UI_MESSAGE_DEFENDED = "Content/MessageDefended";
		public const string UI_MESSAGE_INVADED = "Content/MessageInvaded";
		public const string UI_PVP_POINTS_EARNED = "Content/Container/PvPPointsEarned";
		public const string UI_PVP_POINTS_AMOUNT = "Content/Container/PvPPointsAmount";
		public const string UI_CLOSE_BUTTON = "Content/CloseButton";
		public const string UI_PVP_EVENT_POINTS_AMOUNT = "Content/Container/PvPEventPointsAmount";

		/// <summary>
		/// Recomputed on every UpdateItem and read by AutoMarkAsRead.
		/// </summary>
		private bool successfullyDefended;
		private int currencyAward = 20;

		public PvPActivityItem()
		{
		}

		public override void Init(InboxUI inboxUI, Message message)
		{
			base.Init(inboxUI, message);
		}

		public override void UpdateItem()
		{
			base.UpdateItem();

			// A message whose data lacks reward/amount is treated as an invaded report.
			successfullyDefended = JSONUtils.Json(message.Data, "reward/amount") != null;
			currencyAward = JSONUtils.Integer(message.Data, "reward/amount");

			// The attacker's name is set only when the data carries an attacker profile; otherwise
			// the label keeps its previous text.
			JSONObject attackerProfile = JSONUtils.Json(message.Data, "reward/attackerProfile");
			if (attackerProfile != null)
			{
				PlayerProfile profile = new PlayerProfile(attackerProfile);
				SetText("Content/Container/PlayerName", profile.Name);
			}

			// The points widgets start hidden and are shown only for a read defense with an amount
			// above zero.
			SetActive(UI_PVP_POINTS_EARNED, false);
			SetActive(UI_PVP_POINTS_AMOUNT, false);
			SetActive(UI_PVP_POINTS_ICON, false);
			SetText(UI_PVP_EVENT_POINTS_AMOUNT, JSONUtils.Integer(message.Data, "reward/eventPoints").ToString());

			if (successfullyDefended)
			{
				SetActive(UI_MESSAGE_DEFENDED, true);
				SetActive(UI_MESSAGE_INVADED, false);
				SetText(UI_DESCRIPTION, Localization.Get("msg_type_pvp_defense_defended_description"));

				// A read defended message has already been claimed, so the claimed icon and earned
				// points replace the claim button.
				if (Message.Read)
				{
					SetActive(UI_CLAIMED_ICON, true);
					SetActive(UI_BUTTON, false);
					if (currencyAward > 0)
					{
						SetActive(UI_PVP_POINTS_EARNED, true);
						SetActive(UI_PVP_POINTS_AMOUNT, true);
						SetActive(UI_PVP_POINTS_ICON, true);
						SetText(UI_PVP_POINTS_AMOUNT, currencyAward.ToString());
					}
					SetActive(UI_CLOSE_BUTTON, true);
				}
				else
				{
					SetActive(UI_CLAIMED_ICON, false);
					SetActive(UI_BUTTON, true);
					SetActive(UI_CLOSE_BUTTON, false);
				}
			}
			else
			{
				SetText(UI_DESCRIPTION, Localization.Get("msg_type_pvp_defense_invaded_description"));
				SetActive(UI_MESSAGE_DEFENDED, false);
				SetActive(UI_MESSAGE_INVADED, true);
				SetActive(UI_BUTTON, false);
				SetActive(UI_CLAIMED_ICON, false);
				SetActive(UI_CLOSE_BUTTON, true);
			}
		}

		public override void ProcessMessage(InboxItem.CTAs cta)
		{
			MessageAPI.Instance.ProcessMessage(Message, false, (successResponse) =>
			{
				JSONObject scriptData = successResponse["scriptData"];
				// Any retcode other than "1", including an absent one, leaves the item unread and
				// unchanged.
				if (JSONUtils.String(scriptData, "retcode", string.Empty) != "1")
				{
					Logger.LogWarning("PvP activity reward already processed.");
					return;
				}

				int pvpPointsEarned = JSONUtils.Integer(scriptData, "reward", 0);
				PlayerModel.Instance.AddCurrency(PlayerModel.CurrencyTypes.PvP, pvpPointsEarned);

				MarkAsRead();
				SetActive(UI_CLAIMED_ICON, true);
				SetText("Content/ClaimedIcon/FloatingText/Value", pvpPointsEarned.ToString());
				Animator animator = GameObjectUtils.FindChildComponent<Animator>(transform, UI_CLAIMED_ICON);
				// Updating the Animator by zero seconds right after Play applies the first frame
				// of RewardClaimed at once rather than on the next frame.
				animator.Play(Animator.StringToHash("RewardClaimed"));
				animator.Update(0.0f);
			},
			(failureResponse) =>
			{
				RemoveFromInbox();
			});
		}

		/// <summary>
		/// Invaded reports have nothing to claim and may be marked read on open; defended ones stay
		/// unread until the claim succeeds.
		/// </summary>
		public override bool AutoMarkAsRead
		{
			get { return !successfullyDefended; }
		}
	}
}
