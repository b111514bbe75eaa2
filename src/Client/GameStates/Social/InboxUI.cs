/*
 * Builds the inbox list and its two tabs from MessageManager.Messages. Init finds one hidden
 * template item per message type, maps each filter to the message types it shows and binds an
 * alert badge to each tab. RefreshMessages destroys the shown items and clones a template for
 * every message in the current filter, wiring each clone's Open event to OnOpenMessage. After each
 * change, UpdateAlerts recounts unread messages per tab into AlertCountManager and
 * UpdateInboxEmptyNotif shows the empty notice when the current tab lists nothing. Items leave the
 * list through RemoveInboxItem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Poker.Shared.DataModel;
using Poker.Client.API;
using Poker.Client.Analytics;
using Poker.Client.Managers;
using Poker.Client.Messages;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;
using Core;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Social
{
	public class InboxUI : BaseGameStateUI<InboxState>
	{
		/// <summary>
		/// Default is not a tab of its own; CurrentFilter resolves it to the tab with the most
		/// unread messages.
		/// </summary>
		public enum Filters
		{
			Messages,
			PvPActivity,
			
			Default
		}

		/// <summary>
		/// These templates are cloned by RefreshMessages; a message type without an entry here is
		/// never shown.
		/// </summary>
		private Dictionary<Message.MessageTypes, Transform> messageItemMap = new Dictionary<Message.MessageTypes, Transform> ();
		/// <summary>
		/// Message types each tab lists. A type placed in both lists would be shown and counted
		/// under both tabs.
		/// </summary>
		private Dictionary<Filters, List<Message.MessageTypes>> filterMessageTypeMap = new Dictionary<Filters, List<Message.MessageTypes>>();

		private Dictionary<string, AlertNotif> alertNotifs = new Dictionary<string, AlertNotif>();
		/// <summary>
		/// Tab filters in tab order, built with Default excluded; CurrentFilter uses a filter's
		/// index here as the tab index.
		/// </summary>
		private List<Filters> validFilters;	
		private Filters currentFilter;
		private ScrollRect scrollRect;
		private RectTransform content;
		private UITabViewWithIndicator tabView;
		
		private Transform cachedTransform;
		private GameObject inboxEmptyNotif;
		
		public InboxUI ()
		{
		}
		
		private void Awake()
		{
			InitCamera();
		}

		public override void Init()
		{
			base.Init ();

			cachedTransform = transform;
			content = GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/ScrollView/Content");
			tabView = GameObjectUtils.FindChildComponent<UITabViewWithIndicator>(cachedTransform, "Navigation/TabBar");
			scrollRect = GameObjectUtils.FindChildComponent<ScrollRect>(cachedTransform, "Content/ScrollView");
			inboxEmptyNotif = cachedTransform.FindChild("Content/InboxEmptyNotif").gameObject;
			
			messageItemMap.Add(Message.MessageTypes.allyInvite, cachedTransform.FindChild("Content/ScrollView/Content/AllyInviteItem"));
			messageItemMap.Add(Message.MessageTypes.pvpEventReward, cachedTransform.FindChild("Content/ScrollView/Content/PvPEventRewardItem"));
			messageItemMap.Add(Message.MessageTypes.pvpDefenseReward, cachedTransform.FindChild("Content/ScrollView/Content/PvPActivityItem"));
			messageItemMap.Add(Message.MessageTypes.genericInfoMessage, cachedTransform.FindChild("Content/ScrollView/Content/GenericInfoItem"));
			messageItemMap.Add(Message.MessageTypes.genericRewardMessage, cachedTransform.FindChild("Content/ScrollView/Content/GenericRewardItem"));

			// Map of valid/allowed message types for each of the filter type
			filterMessageTypeMap.Add(Filters.Messages, new List<Message.MessageTypes>() { 
				Message.MessageTypes.allyInvite,
				Message.MessageTypes.genericInfoMessage, 
				Message.MessageTypes.genericRewardMessage
			});
			
			filterMessageTypeMap.Add(Filters.PvPActivity,  new List<Message.MessageTypes>() { 
				Message.MessageTypes.pvpDefenseReward,
				Message.MessageTypes.pvpEventReward
			});

			// The templates are moved out of the scroll content and deactivated. Because
			// GetComponentsInChildren skips inactive objects by default, ClearMessages and the
			// lookups by message never touch them.
			foreach (Transform item in messageItemMap.Values)
			{
				item.SetParent(cachedTransform, false);
				item.gameObject.SetActive(false);
			}

			validFilters = EnumUtils.GetValues<Filters>(new List<Filters>() { Filters.Default });

			// Alert keys are "inbox_" plus the lower-case filter name, for example inbox_messages
			// for the left tab and inbox_pvpactivity for the right.
			string alertKey = GetAlertNotifKey(Filters.Messages);
			AlertNotif alertNotif = GameObjectUtils.FindChildComponent<AlertNotif>(cachedTransform, "Navigation/TabBar/TabLeft/Alert");
			alertNotif.Init(alertKey);
			alertNotifs.Add(alertKey, alertNotif);

			alertKey = GetAlertNotifKey(Filters.PvPActivity);
			alertNotif = GameObjectUtils.FindChildComponent<AlertNotif>(cachedTransform, "Navigation/TabBar/TabRight/Alert");
			alertNotif.Init(alertKey);
			alertNotifs.Add(alertKey, alertNotif);

			UpdateAlerts();
			UpdateInboxEmptyNotif();
			GameStateController.Instance.InitUnitInfo();
		}
		
		public void OnFilterPvPActivity()
		{
			// The field is set directly, so the tab bar isn't moved from here.
			currentFilter = Filters.PvPActivity;
			RefreshMessages();
		}

		public void OnFilterMessages()
		{
			currentFilter = Filters.Messages;
			RefreshMessages();
		}

		public void RefreshMessages()
		{
			ClearMessages();

			foreach (Message message in MessageManager.Messages)
			{
				if (!filterMessageTypeMap[currentFilter].Contains(message.Type))
				{
					continue;
				}

				Transform itemFab;

				// Each case clones its type's template, initializes the clone with the message,
				// parents it under the scroll content without keeping its world position,
				// activates it and subscribes OnOpenMessage. A clone without an InboxItem
				// component is left inactive at the scene root.
				switch (message.Type)
				{
					case Message.MessageTypes.allyInvite:
						itemFab = messageItemMap[Message.MessageTypes.allyInvite];
						GameObject allyInviteItemObj = Instantiate(itemFab.gameObject) as GameObject;
						InboxItem allyInviteItem = allyInviteItemObj.GetComponent<InboxItem>();
						if (allyInviteItem != null)
						{
							allyInviteItem.Init(this, message);
							allyInviteItem.transform.SetParent(content, false);
							allyInviteItem.gameObject.SetActive(true);
							allyInviteItem.Open += OnOpenMessage;
						}
						break;
					case Message.MessageTypes.pvpEventReward:
						itemFab = messageItemMap[Message.MessageTypes.pvpEventReward];
						GameObject pvpEventRewardItemObj = Instantiate(itemFab.gameObject) as GameObject;
						InboxItem pvpEventRewardItem = pvpEventRewardItemObj.GetComponent<InboxItem>();
						if (pvpEventRewardItem != null)
						{
							pvpEventRewardItem.Init(this, message);
							pvpEventRewardItem.transform.SetParent(content, false);
							pvpEventRewardItem.gameObject.SetActive(true);
							pvpEventRewardItem.Open += OnOpenMessage;
						}
						break;
					case Message.MessageTypes.pvpDefenseReward:
						itemFab = messageItemMap[Message.MessageTypes.pvpDefenseReward];
						GameObject pvpDefenseRewardItemObj = Instantiate(itemFab.gameObject) as GameObject;
						InboxItem pvpDefenseRewardItem = pvpDefenseRewardItemObj.GetComponent<InboxItem>();
						if (pvpDefenseRewardItem != null)
						{
							pvpDefenseRewardItem.Init(this, message);
							pvpDefenseRewardItem.transform.SetParent(content, false);
							pvpDefenseRewardItem.gameObject.SetActive(true);
							pvpDefenseRewardItem.Open += OnOpenMessage;
						}
						break;
					case Message.MessageTypes.genericInfoMessage:
						itemFab = messageItemMap[Message.MessageTypes.genericInfoMessage];
						GameObject genericInfoItemObj = Instantiate(itemFab.gameObject) as GameObject;
						InboxItem genericInfoItem = genericInfoItemObj.GetComponent<InboxItem>();
						if (genericInfoItem != null)
						{
							genericInfoItem.Init(this, message);
							genericInfoItem.transform.SetParent(content, false);
							genericInfoItem.gameObject.SetActive(true);
							genericInfoItem.Open += OnOpenMessage;
						}
						break;
					case Message.MessageTypes.genericRewardMessage:
						itemFab = messageItemMap[Message.MessageTypes.genericRewardMessage];
						GameObject genericRewardItemObj = Instantiate(itemFab.gameObject) as GameObject;
						InboxItem genericRewardItem = genericRewardItemObj.GetComponent<InboxItem>();
						if (genericRewardItem != null)
						{
							genericRewardItem.Init(this, message);
							genericRewardItem.transform.SetParent(content, false);
							genericRewardItem.gameObject.SetActive(true);
							genericRewardItem.Open += OnOpenMessage;
						}
						break;
					// Message types with no case produce no item.
					default:
						itemFab = null;
						break;
				}
			}

			UpdateAlerts();
			UpdateInboxEmptyNotif();
			// A vertical normalized position of 1 scrolls the list back to the top.
			scrollRect.verticalNormalizedPosition = 1.0f;
		}

		/// <summary>
		/// Returns any filter other than Default unchanged. For Default, returns the tab that first
		/// reached the highest unread count, or Messages when nothing is unread. For example, 2
		/// unread in Messages and 3 in PvPActivity give PvPActivity. With one unread in each, the
		/// tab whose message comes first wins, because a count must be strictly higher to take
		/// over.
		/// </summary>
		private Filters ValidateFilterType(Filters filterToValidate)
		{
			if (filterToValidate != Filters.Default)
			{
				return filterToValidate;
			}

			Dictionary<Filters, int> alertCountByFilter = new Dictionary<Filters, int>();
			foreach (Filters filter in validFilters)
			{
				alertCountByFilter.Add(filter, 0);
			}

			Filters defaultFilterToReturn = Filters.Messages;
			int currentHighestCount = 0;
			foreach (Message message in MessageManager.Messages)
			{
				if (message.Read)
				{
					continue;
				}

				foreach (KeyValuePair<Filters, List<Message.MessageTypes>> filterKV in filterMessageTypeMap)
				{
					if (filterKV.Value.Contains(message.Type))
					{
						alertCountByFilter[filterKV.Key]++;

						// Update the current filter to return if the current count is higher than the highest one found so far
						if (alertCountByFilter[filterKV.Key] > currentHighestCount)
						{
							currentHighestCount = alertCountByFilter[filterKV.Key];
							defaultFilterToReturn = filterKV.Key;
						}
					}
				}
			}

			return defaultFilterToReturn;
		}

		public void RemoveInboxItem(Message message)
		{
			// The message leaves the manager's list, so later refreshes and counts no longer
			// include it.
			if (MessageManager.Messages.Contains(message))
			{
				MessageManager.Messages.Remove(message);
			}

			InboxItem[] items = cachedTransform.GetComponentsInChildren<InboxItem>();
			for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
			{
				InboxItem messageItem = items[itemIndex];
				if (messageItem.Message != message)
				{
					continue;
				}

				messageItem.Open -= OnOpenMessage;
				// Destroy only takes effect at the end of the frame, so detaching first drops the
				// item from the layout and from GetComponentsInChildren right away.
				messageItem.transform.SetParent(null);
				Destroy(messageItem.gameObject);

				// The social menu's mail alert and the overlay's social alerts are updated once
				// for each removed item.
				AlertCountManager.RemoveAlertCount(SocialUI.ALERT_KEY_MAIL);
				OverlayUI.Instance.UpdateSocialAlerts();

				UpdateAlerts();
				UpdateInboxEmptyNotif();
				// Only the first item bound to this message is removed.
				return; // The correct match was found and destroyed
			}
		}

		/// <summary>
		/// Updates the mail alert once if an item for the message is shown, then recounts tab
		/// alerts and the empty notice whether or not an item was found.
		/// </summary>
		public void UpdateReadItem(Message message)
		{
			InboxItem[] items = cachedTransform.GetComponentsInChildren<InboxItem>();
			for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
			{
				InboxItem messageItem = items[itemIndex];
				if (messageItem.Message != message)
				{
					continue;
				}

				AlertCountManager.RemoveAlertCount(SocialUI.ALERT_KEY_MAIL);
				OverlayUI.Instance.UpdateSocialAlerts();

				break;
			}

			UpdateAlerts();
			UpdateInboxEmptyNotif();
		}

		public void ClearMessages()
		{
			// Only active items are found, which leaves the hidden templates in place.
			InboxItem[] items = cachedTransform.GetComponentsInChildren<InboxItem>();
			for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
			{
				InboxItem item = items[itemIndex];
				item.Open -= OnOpenMessage;
				item.transform.SetParent(null);
				Destroy(item.gameObject);
			}
		}

		public override void Dispose()
		{
			ClearMessages();
			GameStateController.Instance.DestroyUnitInfo();
		}

		private void OnOpenMessage(InboxItem item)
		{
			// For the PvP items, processing finishes in a server callback, so these recounts
			// reflect the messages as they stand when Open fires.
			item.ProcessMessage(InboxItem.CTAs.Open);
			UpdateAlerts();
			UpdateInboxEmptyNotif();
		}

		public void AcceptAllyInvite(Message message)
		{
		}

		public void DeclineMessage(Message message)
		{
		}
		
		public void OnClickBack()
		{
			state.OnBack ();
		}

		public Filters CurrentFilter
		{
			get { return currentFilter; }
			// The value is resolved through ValidateFilterType and the tab bar moves without
			// animation; the tab sync is skipped while no tab view has been found.
			set 
			{ 
				currentFilter = ValidateFilterType(value);
				if (tabView != null) {
					tabView.SetActiveTabImmediate(validFilters.IndexOf(currentFilter));
				}
			}
		}

		/// <summary>
		/// Counts unread messages per tab, stores each count under that tab's alert key and redraws
		/// both tab badges. For example, two unread ally invites and one unread PvP event reward
		/// give inbox_messages 2 and inbox_pvpactivity 1.
		/// </summary>
		private void UpdateAlerts()
		{
			Dictionary<Filters, int> alertCountByFilter = new Dictionary<Filters, int>();
			foreach (Filters filter in validFilters)
			{
				alertCountByFilter.Add(filter, 0);
			}

			foreach (Message message in MessageManager.Messages)
			{
				if (message.Read)
				{
					continue;
				}

				foreach (KeyValuePair<Filters, List<Message.MessageTypes>> filterKV in filterMessageTypeMap)
				{
					if (filterKV.Value.Contains(message.Type))
					{
						alertCountByFilter[filterKV.Key]++;
					}
				}
			}

			foreach (Filters filter in validFilters)
			{
				AlertCountManager.SetAlertCount(GetAlertNotifKey(filter), alertCountByFilter[filter]);
			}

			foreach (AlertNotif alertNotif in alertNotifs.Values)
			{
				alertNotif.UpdateView();
			}
		}

		public static string GetAlertNotifKey(Filters filter)
		{
			return "inbox_" + filter.ToString().ToLower();
		}

		/// <summary>
		/// Read and unread messages are counted alike, so a tab that holds only read messages still
		/// hides the empty notice.
		/// </summary>
		private void UpdateInboxEmptyNotif()
		{
			int displayedInboxItemCount = 0;
			foreach (Message message in MessageManager.Messages)
			{
				if (filterMessageTypeMap[currentFilter].Contains(message.Type))
				{
					displayedInboxItemCount++;
				}
			}

			if (inboxEmptyNotif != null)
			{
				inboxEmptyNotif.SetActive((displayedInboxItemCount == 0));
			}
		}
	}
}
