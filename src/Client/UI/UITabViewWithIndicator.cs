/*
 * Tab bar whose Indicator follows the selected tab along x. Normal selection slides the Indicator
 * with iTween over TweenIndicatorTime seconds, while SetActiveTabImmediate snaps it into place.
 * Both stop any running tween first, so two moves never compete.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Core;

namespace Poker.Client.UI
{
	public class UITabViewWithIndicator : TabView
	{
		public RectTransform Indicator;
		public float TweenIndicatorTime = 0.2f;

		public void SetActiveTabImmediate (int tabIndex)
		{
			// Out-of-range indices are ignored and the active tab stays unchanged.
			if (tabIndex < 0 || tabIndex >= Tabs.Count)
			{
				return;
			}

			SetActiveTabImmediate (Tabs [tabIndex]);
		}

		void SetActiveTabImmediate (Button newActiveTab)
		{
			base.SetActiveTab (newActiveTab);
			
			if (Indicator == null)
			{
				return;
			}

			iTween.Stop (Indicator.gameObject);
			UpdateX ((newActiveTab.transform as RectTransform).anchoredPosition.x);
		}

		protected override void SetActiveTab (Button newActiveTab)
		{
			base.SetActiveTab (newActiveTab);
			
			if (Indicator == null)
			{
				return;
			}

			iTween.Stop (Indicator.gameObject);
			Hashtable hash = new Hashtable ();
			hash.Add ("time", TweenIndicatorTime);
			hash.Add ("from", Indicator.anchoredPosition.x);
			hash.Add ("to", (newActiveTab.transform as RectTransform).anchoredPosition.x);
			hash.Add ("onupdatetarget", gameObject);
			// iTween calls UpdateX by name on this object each frame, so renaming that method
			// stops the slide from moving the Indicator.
			hash.Add ("onupdate", "UpdateX");
        	iTween.ValueTo (Indicator.gameObject, hash);
		}

		void UpdateX (float x)
		{
			Vector2 anchoredPosition = Indicator.anchoredPosition;
			anchoredPosition.x = x;
			Indicator.anchoredPosition = anchoredPosition;
		}
	}
}
