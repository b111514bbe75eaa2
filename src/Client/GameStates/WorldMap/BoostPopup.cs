/*
 * Notice shown when a boost is used in battle: the boost's text and one button that reports the
 * click.
 */
using System;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.UI;

namespace Poker.Client.GameStates.WorldMap
{
	public class BoostPopup : AnimatedPopup
	{
		public static readonly string UniqueID = "UI/Popup/BoostPopup/BoostPopup";

		private Action onBtnClick;

		public BoostPopup Initialize(string text, Action onBtnClick)
		{
			Initialize();
			gameObject.SetActive(true);

			this.onBtnClick = onBtnClick;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Text").text = text;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/Button/Text").text = Localization.Get("ok");
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/Button").onClick.AddListener(OnButtonClicked);

			return this;
		}

		public void OnButtonClicked()
		{
			// Cleared first, so a second click does not run the callback again.
			Action handler = onBtnClick;
			onBtnClick = null;
			if (handler != null)
			{
				handler();
			}
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}
	}
}
