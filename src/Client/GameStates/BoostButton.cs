/*
 * Drives one boost slot. It shows the localized boost name and either a tweened cost or the
 * localized "free" label. The button is enabled only when boosts are enabled, the player has
 * enough chips, the use count allows it and BoostManager validates the boost. It re-checks itself
 * on every BoostManager.Activated, a static event that Dispose must unsubscribe from. A click
 * forwards the BoostDef through Clicked.
 */
using UnityEngine;
using UnityEngine.UI;

using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.GameStates.Battle;
using TMPro;

namespace Poker.Client.GameStates
{
    public class BoostButton : MonoBehaviour
    {
		public delegate void BoostButtonClickedDelegate(BoostDef boostDef);
		public event BoostButtonClickedDelegate Clicked;

		BoostDef boostDef;
		
		TextMeshProUGUI boostNameLabel;
		TweeningIntegerTextMesh boostCostLabel;

		Button button;

		Transform cachedTransform;

		public void Init(BoostDef boostDef)
		{
			this.boostDef = boostDef;

			cachedTransform = this.transform;

			button = GetComponent<Button>();
			boostNameLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "BoostName");
			boostCostLabel = GameObjectUtils.FindChildComponent<TweeningIntegerTextMesh>(cachedTransform, "BoostCost");
			boostCostLabel.Init(500.0f, 0, true);

			UpdateBoost();

			// The static event keeps this instance referenced until Dispose removes the handler.
			BoostManager.Activated += OnBoostActivated;
		}

		public void Dispose()
		{
			BoostManager.Activated -= OnBoostActivated;
		}

		public void UpdateBoost()
		{
			if (boostDef != null)
			{
				int cost = BoostManager.GetBoostCost(boostDef);

				boostNameLabel.text = Localization.Get(boostDef.NameStringId);	//localize the name

				// A zero cost replaces the number with the localized "free" text instead of
				// tweening.
				if (cost == 0)
				{
					boostCostLabel.Text = Localization.Get("free");
				}
				else
				{
					boostCostLabel.TweenToValue(cost);
				}

				// The conditions short-circuit in order, so the chip count is compared only when
				// boosts are enabled. Validate on the next lines runs only when all three checks
				// pass.
				bool canActivate =
					BoostManager.BoostsEnabled &&
					BattleController.Instance.BattleModel.PokerModel.ChipCount >= cost &&
					BoostManager.CheckBoostUseCount(boostDef);

				if (canActivate)
				{
					canActivate = BoostManager.Validate(boostDef.Id);
				}

				//disable when cost not affordable and limitation not reach to maximted yet
				if (button.interactable != canActivate)
				{
					button.interactable = canActivate;
				}
			}
		}
		
		/// <summary>
		/// Assigns CurrentValue directly instead of calling TweenToValue, moving the label to the
		/// current cost.
		/// </summary>
		public void ResetBoostCostLabel()
		{
			int cost = BoostManager.GetBoostCost(boostDef);
			boostCostLabel.CurrentValue = cost;
		}
		
		public void OnBoostActivated(Boost boost)
		{
			UpdateBoost();
		}

		public BoostDef BoostDef
		{
			get
			{
				return boostDef;
			}
		}

		/// <summary>
		/// Does no affordability check of its own; only the button's interactable state, set in
		/// UpdateBoost, gates clicks.
		/// </summary>
		public void OnClick()
		{
			if (Clicked != null)
			{
				Clicked(boostDef);
			}
		}

		public Button Button
		{
			get
			{
				return button;
			}
		}

    }
}
