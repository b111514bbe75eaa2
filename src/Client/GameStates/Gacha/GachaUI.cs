/*
 * Recruit results screen. Init sets up the landing pods, the one-card and ten-card revealers and
 * the buttons. Reset hands the rolled units to the revealer that matches their count. Enter lands
 * the pods and then deals the cards; on a reroll it first clears the previous landing and raises
 * ReadyForResetEvent, so the state can hand over the new units before they land. New units open
 * the unit info reveal, and revealed cards open unit info on tap. Once every card is revealed the
 * roll-again buttons (one or ten; none after a prize box) and back become available;
 * RollAgainEvent reports the count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Gacha
{
	public class GachaUI : BaseGameStateUI<GachaState>
	{
		public event Action<int> RollAgainEvent;
		public event Action ReadyForResetEvent;

		private GachaSceneView sceneView;
		private Dictionary<int, GachaCardRevealer> revealers = new Dictionary<int, GachaCardRevealer>();
		private GachaCardRevealer activeRevealer;
		private Button rollOneButton;
		private Button rollTenButton;
		private Button backButton;
		private int rollCount;
		private bool entered;

		private void Awake()
		{
			InitCamera();
		}

		public void Init(GachaDef gachaDef)
		{
			Transform cachedTransform = transform;

			sceneView = GameObjectUtils.FindChildComponent<GachaSceneView>(cachedTransform, "SceneView");
			sceneView.Init(gachaDef);

			foreach (int count in new int[] { 1, 10 })
			{
				GachaCardRevealer revealer = GameObjectUtils.FindChildComponent<GachaCardRevealer>(cachedTransform, "Content/CardRevealer" + count);
				revealer.Init(count);
				revealer.RevealNewUnitEvent += OnRevealNewUnit;
				revealer.ShowUnitInfoEvent += OnShowUnitInfo;
				revealer.AllUnitsRevealedEvent += OnAllUnitsRevealed;
				revealer.gameObject.SetActive(false);
				revealers.Add(count, revealer);
			}

			rollOneButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/Buttons/RollOneButton");
			rollTenButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/Buttons/RollTenButton");
			backButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/Buttons/BackButton");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(rollOneButton.transform, "Text").text = Localization.Get("recruit_x1");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(rollTenButton.transform, "Text").text = Localization.Get("recruit_x10");
			rollOneButton.onClick.AddListener(() => OnClickRollAgain(1));
			rollTenButton.onClick.AddListener(() => OnClickRollAgain(10));
			backButton.onClick.AddListener(OnClickBack);
			// A prize box is drawn one unit at a time from its own screen: its reveal offers no reroll.
			rollOneButton.gameObject.SetActive(gachaDef.GachaType != GachaDef.GachaTypes.Box);
			rollTenButton.gameObject.SetActive(gachaDef.GachaType != GachaDef.GachaTypes.Box);

			GameStateController.Instance.InitUnitInfo();
			GameStateController.Instance.UnitInfo.HiddenEvent += OnUnitInfoHidden;

			EnableRerollButtons(false);
		}

		public void Reset(PlayerUnitVO.List units, StringList newPlayerUnitIds)
		{
			rollCount = units.Count;

			foreach (KeyValuePair<int, GachaCardRevealer> pair in revealers)
			{
				pair.Value.gameObject.SetActive(pair.Key == rollCount);
			}

			activeRevealer = revealers[rollCount];
			activeRevealer.Reset(units, newPlayerUnitIds);
		}

		public void Enter()
		{
			EnableRerollButtons(false);

			// A second entry follows a reroll: the old pods are cleared and the state swaps in
			// the new units before they land.
			if (entered)
			{
				sceneView.Reset();
				if (ReadyForResetEvent != null)
				{
					ReadyForResetEvent();
				}
			}
			entered = true;

			sceneView.Enter(rollCount, OnDropshipsLanded);
		}

		private void OnDropshipsLanded()
		{
			activeRevealer.Enter();
		}

		private void OnRevealNewUnit(PlayerUnitVO playerUnitVO)
		{
			GameStateController.Instance.ShowUnitInfo(playerUnitVO, UnitInfo.TransitionTypes.NewUnitReveal, false, true, true, UnitInfoStatsWidget.Tabs.Battle, true);
		}

		private void OnShowUnitInfo(PlayerUnitVO playerUnitVO)
		{
			GameStateController.Instance.ShowUnitInfo(playerUnitVO, UnitInfo.TransitionTypes.Zoom, false, false, false, UnitInfoStatsWidget.Tabs.Battle, true);
		}

		private void OnUnitInfoHidden()
		{
			activeRevealer.ReturnedFromUnitInfo();
		}

		private void OnAllUnitsRevealed()
		{
			EnableRerollButtons(true);
		}

		public void EnableRerollButtons(bool enable)
		{
			rollOneButton.interactable = enable;
			rollTenButton.interactable = enable;
			backButton.interactable = enable;
		}

		private void OnClickRollAgain(int count)
		{
			// Off until the roll is confirmed and landed, or the confirmation is cancelled.
			EnableRerollButtons(false);

			if (RollAgainEvent != null)
			{
				RollAgainEvent(count);
			}
		}

		public override void Dispose()
		{
			if (GameStateController.Instance.UnitInfo != null)
			{
				GameStateController.Instance.UnitInfo.HiddenEvent -= OnUnitInfoHidden;
				GameStateController.Instance.DestroyUnitInfo();
			}

			foreach (GachaCardRevealer revealer in revealers.Values)
			{
				revealer.Dispose();
			}
			revealers.Clear();

			sceneView.Dispose();

			RollAgainEvent = null;
			ReadyForResetEvent = null;

			base.Dispose();
		}
	}
}
