/*
 * Reward shown when this battle completed its mission set for the first time: the gems and the
 * extra unit capacity the completion granted. Animate shows it and raises Complete once its clip
 * has run for TweenTime seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.PostGame
{
	public class CompletionRewardWidget : MonoBehaviour
	{
		public float TweenTime = 1.0f;

		public event Action Complete;

		public void Init(BattleResultVO battleResultsVO)
		{
			Transform cachedTransform = transform;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Title").text = Localization.Get("mission_set_complete");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "PremiumCurrency/Value").text = battleResultsVO.PremiumCurrencyEarned.ToString();

			Transform capacity = cachedTransform.Find("InventoryCapacity");
			capacity.gameObject.SetActive(battleResultsVO.InventoryCapacityIncreaseEarned > 0);
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(capacity, "Value").text = battleResultsVO.InventoryCapacityIncreaseEarned.ToString();
		}

		public void Animate()
		{
			gameObject.SetActive(true);
			GetComponent<Animator>().Play("Enter", 0, 0.0f);
			StartCoroutine(RaiseComplete());
		}

		private IEnumerator RaiseComplete()
		{
			yield return new WaitForSeconds(TweenTime);

			if (Complete != null)
			{
				Complete();
			}
		}
	}
}
