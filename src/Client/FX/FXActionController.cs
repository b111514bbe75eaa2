/*
 * Starts FXActions for one owner (the battle, the battlefield, a card, an enemy) and keeps track of
 * them. PlayFXAction makes the effect from its prefab path, places it on the target (around it when
 * the target is to move with the effect, under it otherwise), hands it its data and plays it; the
 * caller's callback runs when the effect completes, and an effect started with destroyOnComplete is
 * then recycled. PlayFXActionDelayed does the same after a delay. Complete is true while nothing is
 * playing or waiting to start; AllActionsComplete is raised at the end of the frame in which the
 * last one finished, so the handlers of that effect's own Complete run first. ClearAll recycles
 * every effect this controller started and drops the delayed ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Logger = Core.Logger;

namespace Poker.Client.FX
{
	public class FXActionController
	{
		public const string LOG_CATEGORY = "FX Action Controller";

		public event Action AllActionsComplete;

		/// <summary>
		/// Every effect started here that has not been destroyed yet.
		/// </summary>
		private List<FXAction> fxActions = new List<FXAction>();

		/// <summary>
		/// The effects that have not completed yet.
		/// </summary>
		private List<FXAction> playingFXActions = new List<FXAction>();

		private int delayedCount;

		/// <summary>
		/// Raised by ClearAll, so a delayed start scheduled before it does not run.
		/// </summary>
		private int generation;

		public bool Complete
		{
			get { return playingFXActions.Count == 0 && delayedCount == 0; }
		}

		public FXAction PlayFXAction(Transform target, bool targetIsChild, PropertyList data, string fxActionPath)
		{
			return PlayFXAction(target, targetIsChild, data, fxActionPath, null, false);
		}

		public FXAction PlayFXAction(Transform target, bool targetIsChild, PropertyList data, string fxActionPath, FXAction.CompleteDelegate completeCallback)
		{
			return PlayFXAction(target, targetIsChild, data, fxActionPath, completeCallback, false);
		}

		public FXAction PlayFXAction(Transform target, bool targetIsChild, PropertyList data, string fxActionPath, FXAction.CompleteDelegate completeCallback, bool destroyOnComplete)
		{
			GameObject fxActionGO = ObjectManager.Instantiate(fxActionPath);
			if (fxActionGO == null)
			{
				Logger.LogError(LOG_CATEGORY, "FXAction " + fxActionPath + " doesn't exist.");
				return null;
			}

			FXAction fxAction = fxActionGO.GetComponent<FXAction>();
			if (fxAction == null)
			{
				Logger.LogError(LOG_CATEGORY, "FXAction " + fxActionPath + " is missing its FXAction component.");
				UnityEngine.Object.Destroy(fxActionGO);
				return null;
			}

			if (target != null)
			{
				if (targetIsChild)
				{
					fxAction.Child = target;
				}
				else
				{
					fxAction.Parent = target;
				}
			}

			fxAction.Data = data;
			fxAction.Complete += (FXAction completedAction) => OnFXActionComplete(completedAction, completeCallback, destroyOnComplete);

			fxActions.Add(fxAction);
			playingFXActions.Add(fxAction);

			fxAction.Play();

			return fxAction;
		}

		public void PlayFXActionDelayed(Transform target, bool targetIsChild, PropertyList data, string fxActionPath, float delay, FXAction.CompleteDelegate completeCallback, bool destroyOnComplete)
		{
			int scheduledGeneration = generation;
			delayedCount++;

			DelayedCallController.DelayCall(delay, () =>
			{
				if (scheduledGeneration != generation)
				{
					return;
				}

				delayedCount--;
				PlayFXAction(target, targetIsChild, data, fxActionPath, completeCallback, destroyOnComplete);
			});
		}

		private void OnFXActionComplete(FXAction fxAction, FXAction.CompleteDelegate completeCallback, bool destroyOnComplete)
		{
			playingFXActions.Remove(fxAction);

			if (completeCallback != null)
			{
				completeCallback(fxAction);
			}

			if (destroyOnComplete)
			{
				DestroyFXAction(fxAction, true);
			}

			if (Complete)
			{
				DelayedCallController.WaitForEndOfFrame(RaiseAllActionsComplete);
			}
		}

		private void RaiseAllActionsComplete()
		{
			// Another effect may have started since the last one finished.
			if (Complete && AllActionsComplete != null)
			{
				AllActionsComplete();
			}
		}

		/// <summary>
		/// With recycle the effect gives back a wrapped target, drops its listeners and returns to
		/// its pool; without, or when no pool takes it, it is destroyed.
		/// </summary>
		public void DestroyFXAction(FXAction fxAction, bool recycle)
		{
			fxActions.Remove(fxAction);
			playingFXActions.Remove(fxAction);

			if (recycle && fxAction.Recycle())
			{
				return;
			}
			UnityEngine.Object.Destroy(fxAction.gameObject);
		}

		public void ClearAll()
		{
			generation++;
			delayedCount = 0;

			while (fxActions.Count > 0)
			{
				FXAction fxAction = fxActions[fxActions.Count - 1];
				if (fxAction == null)
				{
					fxActions.RemoveAt(fxActions.Count - 1);
					continue;
				}
				DestroyFXAction(fxAction, true);
			}
			playingFXActions.Clear();
		}
	}
}
