/*
 * Tutorial popup built from an FTUEEvent: its header and body strings, and one or two call-to-action
 * buttons named by CTA1StringId and CTA2StringId (the second is hidden when the event names none).
 * The buttons report true for the first and false for the second; Escape reports a back press.
 */
using System;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.UI;
using Poker.Shared.DataModel;

namespace UISystem
{
	public class FTUEPopup : AnimatedPopup
	{
		private Action<bool> onButtonClick;
		private Action onBackButtonClick;

		public FTUEPopup Initialize(FTUEEvent ftueEvent, Action<bool> onButtonClick, Action onBackButtonClick)
		{
			Initialize();
			gameObject.SetActive(true);

			this.onButtonClick = onButtonClick;
			this.onBackButtonClick = onBackButtonClick;

			SetText("Content/Header", ftueEvent.HeaderStringId);
			SetText("Content/Text", ftueEvent.BodyStringId);
			SetText("Content/ButtonsWidget/Button1/Text", ftueEvent.CTA1StringId);
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/Button1").onClick.AddListener(OnButton1Clicked);

			Button button2 = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/Button2");
			if (string.IsNullOrEmpty(ftueEvent.CTA2StringId))
			{
				button2.gameObject.SetActive(false);
			}
			else
			{
				SetText("Content/ButtonsWidget/Button2/Text", ftueEvent.CTA2StringId);
				button2.onClick.AddListener(OnButton2Clicked);
			}

			ESCKeyHandler.AddListener(OnBackButtonClicked);

			return this;
		}

		private void SetText(string path, string stringId)
		{
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, path).text = string.IsNullOrEmpty(stringId) ? string.Empty : Localization.Get(stringId);
		}

		public void OnButton1Clicked()
		{
			ESCKeyHandler.RemoveListener(OnBackButtonClicked);
			if (onButtonClick != null)
			{
				onButtonClick(true);
			}
		}

		public void OnButton2Clicked()
		{
			ESCKeyHandler.RemoveListener(OnBackButtonClicked);
			if (onButtonClick != null)
			{
				onButtonClick(false);
			}
		}

		public void OnBackButtonClicked()
		{
			ESCKeyHandler.RemoveListener(OnBackButtonClicked);
			if (onBackButtonClick != null)
			{
				onBackButtonClick();
			}
		}

		public override void CleanUp()
		{
			base.CleanUp();
			ESCKeyHandler.RemoveListener(OnBackButtonClicked);
		}
	}
}
