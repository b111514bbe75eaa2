/*
 * Heading panel of the results screen: the mission (or, after a versus battle, the opponent's
 * fortress) with the outcome, and the waves and enemies defeated. Init fills it; the owner drives
 * it through ChangeState, which plays the matching clip and, for Enter, raises EntryComplete once
 * the clip has run for TweenTime seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;
using Core;
using Poker.Client.Audio;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.PostGame
{
	public class MissionResultsWidget : MonoBehaviour
	{
		public enum AnimationStates
		{
			Enter,
			Exit,
			Reenter
		}

		public float TweenTime = 0.5f;

		public event Action EntryComplete;

		private Animator animator;

		public void Init(BattleResultVO battleResultsVO)
		{
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}

			animator = GetComponent<Animator>();
			Transform cachedTransform = transform;

			string title = battleResultsVO.BattleInfo.IsPvP ? Localization.Get("pvp_battle") : battleResultsVO.MissionDef.Name;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Title").text = title;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Result").text = Localization.Get(battleResultsVO.WonBattle ? "victory" : "defeat");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "WavesDefeated/Value").text = battleResultsVO.WavesDefeated.ToString();
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "EnemiesDefeated/Value").text = battleResultsVO.EnemiesDefeated.ToString();
		}

		public void Dispose()
		{
			StopAllCoroutines();
			EntryComplete = null;
		}

		public void ChangeState(AnimationStates state)
		{
			animator.Play(state.ToString(), 0, 0.0f);
			AudioManager.PlayAudio("ID_WHOOSH_1");

			if (state == AnimationStates.Enter)
			{
				StartCoroutine(RaiseEntryComplete());
			}
		}

		private IEnumerator RaiseEntryComplete()
		{
			yield return new WaitForSeconds(TweenTime);

			if (EntryComplete != null)
			{
				EntryComplete();
			}
		}
	}
}
