/*
 * One-button error notice: the message, the error code under it and a button label. Initialize
 * fills the texts and shows the popup, since its state does not call Show; the button and Escape
 * both run the click callback once.
 */
using System;
using UnityEngine.UI;
using TMPro;
using Core;

namespace Poker.Client.UI
{
	public class ErrorPopup : AnimatedPopup
	{
		public static readonly string UniqueID = "UI/Popup/ErrorPopup/ErrorPopup";

		private Action onBtnClick;

		public ErrorPopup Initialize(string text, string errorCode, string btnText, Action onBtnClick)
		{
			Initialize();
			gameObject.SetActive(true);

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Text").text = text;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ErrorCode").text = errorCode;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/Button/Text").text = btnText;
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/Button").onClick.AddListener(OnButtonClicked);
			this.onBtnClick = onBtnClick;

			ESCKeyHandler.AddListener(OnButtonClicked);

			Show();

			return this;
		}

		public void OnButtonClicked()
		{
			// The listener goes first so Escape cannot run the callback a second time.
			ESCKeyHandler.RemoveListener(OnButtonClicked);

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
