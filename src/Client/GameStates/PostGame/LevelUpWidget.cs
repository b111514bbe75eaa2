/*
 * Level-up banner of the results screen: the new level and what it raised (maximum PvE and PvP
 * energy). Animate shows it and raises Complete once its clip has run for TweenTime seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.PostGame
{
	public class LevelUpWidget : MonoBehaviour
	{
		public float TweenTime = 1.0f;

		public event Action Complete;

		public void Init(BattleResultVO battleResultsVO)
		{
			Transform cachedTransform = transform;
			PlayerModel model = PlayerModel.Instance;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Title").text = Localization.Get("level_up");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Level/Value").text = model.Level.ToString();
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "MaxEnergy/Value").text = model.MaxEnergy.ToString();
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "MaxPvPEnergy/Value").text = model.MaxPvPEnergy.ToString();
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

		public void Dispose()
		{
			StopAllCoroutines();
			Complete = null;
		}
	}
}
