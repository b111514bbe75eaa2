/*
 * Screen listing the allied commanders offered for the next mission. Init builds one row per ally
 * from the prefab "UI/AlliedCommanderSelectUI/AlliedCommanderItem",
 * filled by FindAlliesAlliedCommanderItem (name, unit, level, card) plus the currency the ally
 * awards; tapping a row raises AllySelected with its commander. The back button raises
 * BackClicked. Dispose releases the rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.GameStates.Social;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.AlliedCommanderSelect
{
	public class AlliedCommanderSelectUI : BaseGameStateUI<AlliedCommanderSelectState>
	{
		public event Action<AlliedCommander> AllySelected;

		private Transform cachedTransform;
		private RectTransform scrollContent;
		private List<FindAlliesAlliedCommanderItem> scrollItems = new List<FindAlliesAlliedCommanderItem>();

		private void Awake()
		{
			InitCamera();
		}

		public void Init(AlliedCommanderList alliedCommanders)
		{
			cachedTransform = transform;
			scrollContent = GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/ScrollView/Content");

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Navigation/TitleBar/Title/TitleText").text = Localization.Get("choose_ally");
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Navigation/BackButton").onClick.AddListener(OnClickBack);

			for(int i = 0; i < alliedCommanders.Count; i++)
			{
				AlliedCommander alliedCommander = alliedCommanders[i];
				GameObject itemGO = ObjectManager.Instantiate("UI/AlliedCommanderSelectUI/AlliedCommanderItem");
				itemGO.name = "Ally" + (i + 1).ToString();
				itemGO.transform.SetParent(scrollContent, false);

				FindAlliesAlliedCommanderItem item = itemGO.GetComponent<FindAlliesAlliedCommanderItem>();
				item.Init(alliedCommander);
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(itemGO.transform, "Reward/Value").text = alliedCommander.CurrencyAward.ToString();
				itemGO.GetComponent<Button>().onClick.AddListener(() => OnClickAlly(alliedCommander));
				scrollItems.Add(item);
			}
		}

		private void OnClickAlly(AlliedCommander alliedCommander)
		{
			if(AllySelected != null)
			{
				AllySelected(alliedCommander);
			}
		}

		public override void Dispose()
		{
			foreach(FindAlliesAlliedCommanderItem item in scrollItems)
			{
				item.Dispose();
			}
			scrollItems.Clear();

			base.Dispose();
		}
	}
}
