/*
 * Holds the pod sets for a single pull and a ten pull, keyed by roll count, and plays their
 * landings. Init builds both sets from fixed child paths. Enter drops the set for the given count
 * with a shrinking stagger, and only the last pod carries the completion callback. Dispose
 * destroys every pod model and nulls the map.
 */
using Core;
using System.Collections.Generic;
using UnityEngine;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Gacha
{
	public class GachaSceneView : MonoBehaviour
	{
		private Dictionary<int, List<GachaDropship>> dropshipMap = new Dictionary<int, List<GachaDropship>>();

		public void Init(GachaDef gachaDef)
		{
			// single
			GachaDropship d = GameObjectUtils.FindChildComponent<GachaDropship>(transform, "Prefabs/1Dropship/DropshipContainer1");
			d.Init(gachaDef);
			dropshipMap.Add(1, new List<GachaDropship>() { d });

			// ten
			List<GachaDropship> l = new List<GachaDropship>();
			// Child containers are numbered 1 to 10, so the path uses i + 1.
			for (int i = 0; i < 10; i++)
			{
				d = GameObjectUtils.FindChildComponent<GachaDropship>(transform, "Prefabs/10Dropships/DropshipContainer" + (i + 1));
				d.Init(gachaDef);
				l.Add(d);
			}

			dropshipMap.Add(10, l);
		}

		public void Dispose()
		{
			if (dropshipMap != null)
			{
				foreach (List<GachaDropship> l in dropshipMap.Values)
				{
					foreach (GachaDropship d in l)
					{
						d.Dispose();
					}
				}

				dropshipMap = null;
			}
		}

		public void Reset()
		{
			foreach (List<GachaDropship> l in dropshipMap.Values)
			{
				foreach (GachaDropship d in l)
				{
					d.Reset();
				}
			}
		}

		public void Enter(int rollCount, System.Action enterCompleteCallback)
		{
			if (rollCount != 1 && rollCount != 10)
			{
				throw new System.Exception("Cannot roll for any number other than 1 or 10.");
			}

			// Each gap is 95% of the one before it, so pods start at 0, 0.1, 0.195 and 0.285 s and
			// so on, with the tenth at about 0.74 s.
			float delayInterval = 0.1f;
			float currentDelay = 0f;
			float delayMultiplier = 0.95f;

			if (rollCount == 1) Poker.Client.Audio.AudioManager.PlayAudio("ID_RECRUIT_LANDING", 0.5f);
			else Poker.Client.Audio.AudioManager.PlayAudio("ID_RECRUIT_LANDING_10", 0.5f);

			List<GachaDropship> l = dropshipMap[rollCount];

			for (int i = 0; i < l.Count; i++)
			{
				// Index rollCount - 1 is the last pod in either set, so only the last pod to start
				// gets the callback.
				DropDelayed(l[i], (i == ((rollCount-1))) ? enterCompleteCallback : null, currentDelay);
				currentDelay += delayInterval;
				delayInterval *= delayMultiplier;
			}
		}

		private void DropDelayed(GachaDropship dropship, System.Action enterCompleteCallback, float delay)
		{
			DelayedCallController.DelayCall(
				delay,
				delegate(){
					dropship.Enter(enterCompleteCallback);
				}
			);
		}
	}
}
