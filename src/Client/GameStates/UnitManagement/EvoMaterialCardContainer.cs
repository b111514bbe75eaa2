/*
 * Shows one evolution-material slot: the required unit's card, the owned count against the
 * required count, and a veil when too few are owned. Init can be called again to reuse the slot,
 * but UI references are looked up only on the first call. A null def makes the slot empty and
 * IsActive false. During evolution, ActivateEvolution plays its animation after a delay,
 * DecrementCounter shows the count after requiredCount is spent, and OnClick passes the unit to
 * the info callback.
 */
using System;
using UnityEngine;
using TMPro;
using Core;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using UnityEngine.UI;

namespace Poker.Client.GameStates.UnitManagement
{
	public class EvoMaterialCardContainer : MonoBehaviour
	{
		private UICard card;
		private Animator animator;
		private Animator numberAnimator;
		private TextMeshProUGUI numberLabel;

		private int startingInventoryCount;
		private int requiredCount;
		private PlayerUnitVO playerUnitVO;
		private PlayerUnitDef playerUnitDef;

		private TextMeshProUGUI emptyLabel;

		private Image veil;

		private bool uiCached = false;

		private Action<PlayerUnitVO, int, bool> onShowPromoMaterialUnitInfo;

		public bool IsActive
		{
			get { return playerUnitDef != null; }
		}

		private Transform cachedTransform;

		public void Init(PlayerUnitDef playerUnitDef, int requiredCount, int startingInventoryCount, bool hasSeen, Action<PlayerUnitVO, int, bool> onShowPromoMaterialUnitInfo)
		{
			// Child paths are looked up once and cached; later Init calls reuse them.
			if (!uiCached)
			{
				cachedTransform = transform;
				card = cachedTransform.FindChildComponent<UICard>("EvoHolder/CardContainer/UICard");
				animator = GetComponent<Animator>();
				numberAnimator = cachedTransform.FindChildComponent<Animator>("EvoHolder/NumberContainer/Content");
				numberLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("EvoHolder/NumberContainer/Content/Number");
				emptyLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("EvoHolder/Empty/EmptyLabel");
				veil = cachedTransform.FindChildComponent<Image>("EvoHolder/Veil/Fill");
				uiCached = true;
			}

			this.playerUnitDef = playerUnitDef;
			this.startingInventoryCount = startingInventoryCount;
			this.requiredCount = requiredCount;
			this.onShowPromoMaterialUnitInfo = onShowPromoMaterialUnitInfo;

			if (this.playerUnitDef != null)
			{
				// For an unseen unit, the card is hidden and the empty label is shown instead.
				if (hasSeen)
				{
					card.gameObject.SetActive(true);
					card.Init(playerUnitDef);
					emptyLabel.enabled = false;
				}
				else
				{
					card.gameObject.SetActive(false);
					emptyLabel.enabled = true;
				}

				SetCountText (startingInventoryCount);

				// The veil shows when fewer are owned than required, for example 1 owned of 2.
				veil.enabled = startingInventoryCount < requiredCount;
			}
			else
			{
				card.gameObject.SetActive(false);
				numberLabel.text = string.Empty;
				veil.enabled = false;
				emptyLabel.enabled = false;
			}

			if (playerUnitDef != null)
			{
				// Uses the first owned instance. If none is owned, a new PlayerUnitVO is built
				// with id "-1" and the def id, so OnClick still has a unit to pass.
				var units = PlayerModel.Instance.Inventory.GetUnits(playerUnitDef.Id);
				if (units != null && units.Count > 0)
				{
					playerUnitVO = units[0];
				}
				else
				{
					playerUnitVO = new PlayerUnitVO("-1", playerUnitDef.Id);
				}
			}

			animator.Play(Animator.StringToHash("Idle"), 0, 0f);
		}

		public void ActivateEvolution(float delay)
		{
			DelayedCallController.DelayCall(delay,
				() =>
			{
				animator.Play(Animator.StringToHash("ActivateEvolution"), 0, 0f);
			});
		}

		/// <summary>
		/// Decrements the counter.
		/// </summary>
		public void DecrementCounter()
		{
			// Shows what is left after requiredCount is spent; for example, 5 owned and 3 required
			// shows 5 - 3 = 2.
			SetCountText(startingInventoryCount - requiredCount);
			numberAnimator.Play(Animator.StringToHash("NumberChange"), 0, 0f);
		}

		/// <summary>
		/// Called by animation.
		/// </summary>
		public void OnActivateEvolutionComplete()
		{
			animator.Play(Animator.StringToHash("Idle"), 0, 0f);
		}

		private void SetCountText(int value)
		{
			// The first colour tag is used when value is zero or below requiredCount, so 2 of 3
			// gets the first tag and 3 of 3 gets the second. The text is the localized
			// "percentage" string filled with value and requiredCount.
			var colorTag = (value == 0 || value < requiredCount) ? "#f84840" : "#FFFFFF";
			numberLabel.text = "<" + colorTag + ">" + Localization.Get("percentage", new StringList() { value.ToString(), requiredCount.ToString() });
		}

		public void OnClick()
		{
			if (playerUnitDef != null)
			{
				Core.Logger.Log("EvoMaterialCardContainer OnClick " + playerUnitDef.ToString());
				
				if (onShowPromoMaterialUnitInfo != null)
				{
					// The callback always receives -1 and true alongside the unit.
					onShowPromoMaterialUnitInfo(PlayerUnitVO, -1, true);
				}
			}
		}

		public PlayerUnitVO PlayerUnitVO
		{
			get
			{
				return playerUnitVO;
			}
		}

		public UICard Card
		{
			get
			{
				return card;
			}
		}
	}
}
