/*
 * Sets up three fixed boost slots and their garage doors from BoostManager's available
 * definitions. Changes to boost enabling or chip count refresh every active button. A click plays
 * a sound, refreshes the buttons and asks BattleController to activate the boost. The doors open
 * together and close one after another. Dispose removes every handler that Init added.
 */
using System.Collections.Generic;
using UnityEngine;

using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.GameStates.Battle;
using Poker.Client.Audio;

namespace Poker.Client.GameStates
{
    public class BoostPanel : MonoBehaviour
    {
		BattleModel battleModel;

		List<BoostButton> boostButtons = new List<BoostButton>();

		List<Animator> garageDoors = new List<Animator>();

		public void Init(BattleModel battleModel)
		{
			this.battleModel = battleModel;

			List<BoostDef> boostDefs = BoostManager.AvailableBoostDefs;

			// Slot names run from "BoostButton01" to "BoostButton03". Slots beyond the available
			// definitions are deactivated and not tracked, so with two definitions BoostButton03
			// is hidden and UpdateBoosts and Dispose skip it.
			for (int i = 0; i < 3; i++)
			{
				BoostButton boostButton = GameObjectUtils.FindChildComponent<BoostButton>(transform, "BoostButton0" + (i + 1));

				if (i >= boostDefs.Count)
				{
					boostButton.gameObject.SetActive(false);
				}
				else
				{
					boostButton.Init(boostDefs[i]);
					boostButtons.Add(boostButton);
					boostButton.Clicked += OnBoostButtonClicked;
				}

				// Doors are looked up for all three slots, hidden ones included. Missing doors are
				// skipped, so a position in garageDoors need not match a slot number.
				Animator garageDoor = GameObjectUtils.FindChildComponent<Animator>(transform, "GarageDoor0" + (i + 1));

				if (garageDoor != null)
				{
					garageDoors.Add(garageDoor);
				}
			}

			BoostManager.BoostsEnabledChanged += OnBoostsEnabledChanged;

			// Dispose must run before the model goes away, or this handler stays attached to
			// PokerModel.
			battleModel.PokerModel.ChipCountChanged += OnChipCountChanged;
		}

		public void Dispose()
		{
			BoostManager.BoostsEnabledChanged -= OnBoostsEnabledChanged;

			battleModel.PokerModel.ChipCountChanged -= OnChipCountChanged;

			foreach(BoostButton boostButton in boostButtons)
			{
				boostButton.Clicked -= OnBoostButtonClicked;
				boostButton.Dispose();
			}

			boostButtons.Clear();
		}

		public void ShowBoostButtons()
		{
			foreach (Animator garageDoor in garageDoors)
			{
				garageDoor.Play("GarageDoor_Open", 0, 0);
			}

			AudioManager.PlayAudio("ID_BOOST_PANEL_SLIDE");
		}

		public void HideBoostButtons()
		{
			// The first door closes at once and door i closes after i*0.2 seconds, so three doors
			// close at 0, 0.2 and 0.4 seconds, each with a slide sound.
			for (int i = 0; i < garageDoors.Count; i++)
			{
				if (i == 0)
				{
					garageDoors[i].Play("GarageDoor_Close", 0, 0);
					AudioManager.PlayAudio("ID_BOOST_PANEL_SLIDE");
				}
				else
				{
					PlayDelayedGarageDoorAnimation("GarageDoor_Close", i, i * 0.2f);
				}
			}
		}

		private void PlayDelayedGarageDoorAnimation(string animationName, int index, float delay)
		{
			// Index 0 is rejected because the first door is handled directly. The closure reads
			// garageDoors[index] when the delay fires, not when it is scheduled.
			if (index > 0 && index < garageDoors.Count)
			{
				DelayedCallController.DelayCall(delay, delegate()
				{
					garageDoors[index].Play(animationName, 0, 0);
					AudioManager.PlayAudio("ID_BOOST_PANEL_SLIDE");
				});
			}
		}

		void OnBoostsEnabledChanged(bool enable)
		{
			UpdateBoosts();
		}

		public void OnChipCountChanged(PokerModel pokerModel)
		{
			UpdateBoosts();
		}

		public void UpdateBoosts()
		{
			foreach (BoostButton boostButton in boostButtons)
			{
				boostButton.UpdateBoost();
			}
		}

		public void ResetBoostCostLabels()
		{
			foreach (BoostButton boostButton in boostButtons)
			{
				boostButton.ResetBoostCostLabel();
			}
		}

		void OnBoostButtonClicked(BoostDef boostDef)
		{
			// The cost is read before activation, so the sound matches the price actually paid.
			int cost = BoostManager.GetBoostCost(boostDef);

			if (cost == 0)
			{
				AudioManager.PlayAudio("ID_UI_REFLOP_FREE");
			}
			else
			{
				AudioManager.PlayRandomAudio("GID_BET_MORE_BUTTON");
			}

			// Buttons refresh before ActivateBoost. Each BoostButton then refreshes again through
			// its own BoostManager.Activated handler.
			UpdateBoosts();

			BattleController.Instance.ActivateBoost(boostDef);
		}
    }
}
