/*
 * Pulses a target object's scale up and back down a set number of times with iTween. Each tween
 * names the next step to run when it completes, so PulseUp and PulseDown alternate until the count
 * is reached. OnPulseEffectComplete then releases the target.
 */
using System.Collections;
using UnityEngine;

namespace Poker.Client.UI
{
	public class QuickViewCardHighlightEffect : MonoBehaviour
	{
		[SerializeField]
		private int maxNumPulses = 5;
		[SerializeField]
		private float pulseScaleTime = 0.15f;
		[SerializeField]
		private float pulseScaleAmount = 1.05f;

		private GameObject effectGO;

		private int curNumPulses = 0;

		private float origScaleX = 1.0f;
		private float origScaleY = 1.0f;

		private Hashtable pulseEffectHT = new Hashtable();

		public void PlayPulseEffect(GameObject go)
		{
			if (go == null)
			{
				return;
			}

			effectGO = go;

			curNumPulses = 0;

			// The original scale is captured once, so every pulse returns to it instead of
			// compounding.
			origScaleX = go.transform.localScale.x;
			origScaleY = go.transform.localScale.y;

			PulseUp();
		}

		private void PulseUp()
		{
			pulseEffectHT.Clear();
			pulseEffectHT.Add("x", origScaleX * pulseScaleAmount);
			pulseEffectHT.Add("y", origScaleY * pulseScaleAmount);
			pulseEffectHT.Add("time", pulseScaleTime);
			pulseEffectHT.Add("easeType", iTween.EaseType.easeInSine);
			// iTween calls these methods by name on oncompletetarget, which is why private methods
			// with no direct callers still run.
			pulseEffectHT.Add("oncomplete", "PulseDown");
			pulseEffectHT.Add("oncompletetarget", this.gameObject);

			iTween.ScaleTo(effectGO, pulseEffectHT);
		}

		private void PulseDown()
		{
			curNumPulses++;

			pulseEffectHT.Clear();
			pulseEffectHT.Add("x", origScaleX);
			pulseEffectHT.Add("y", origScaleY);
			pulseEffectHT.Add("time", pulseScaleTime);
			pulseEffectHT.Add("easeType", iTween.EaseType.easeInSine);

			pulseEffectHT.Add("oncompletetarget", this.gameObject);
			// With maxNumPulses at 5, the count reaches 5 after the fifth shrink, ending the chain
			// after five grow-and-shrink cycles.
			if (curNumPulses >= maxNumPulses)
			{
				pulseEffectHT.Add("oncomplete", "OnPulseEffectComplete");
			}
			else
			{
				pulseEffectHT.Add("oncomplete", "PulseUp");
			}

			iTween.ScaleTo(effectGO, pulseEffectHT);
		}

		private void OnPulseEffectComplete()
		{
			effectGO = null;
		}

		public void StopPulseEffect()
		{
			// Stops tweens on the current target; once the chain has finished, effectGO is null
			// and nothing is stopped.
			if (effectGO != null)
			{
				iTween.Stop(effectGO);
			}
		}
	}
}
