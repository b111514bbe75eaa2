/*
 * A row of tab buttons of which one is active. Tabs lists the buttons in order; clicking one makes
 * it the active tab, which is shown by leaving it the only tab that cannot be pressed, and
 * CurrentTabIndex tells its place in Tabs. Enable locks or unlocks the whole row without changing
 * which tab is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.UI
{
	public class TabView : MonoBehaviour
	{
		public List<Button> Tabs = new List<Button>();

		protected Button activeTab;
		private bool tabsEnabled = true;

		protected virtual void Awake()
		{
			foreach (Button tab in Tabs)
			{
				Button clickedTab = tab;
				tab.onClick.AddListener(() => SetActiveTab(clickedTab));
			}
		}

		/// <summary>
		/// -1 until a tab has been made active.
		/// </summary>
		public int CurrentTabIndex
		{
			get { return Tabs.IndexOf(activeTab); }
		}

		protected virtual void SetActiveTab(Button newActiveTab)
		{
			activeTab = newActiveTab;
			UpdateTabs();
		}

		public void Enable(bool enable)
		{
			tabsEnabled = enable;
			UpdateTabs();
		}

		private void UpdateTabs()
		{
			foreach (Button tab in Tabs)
			{
				tab.interactable = tabsEnabled && tab != activeTab;
			}
		}
	}
}
