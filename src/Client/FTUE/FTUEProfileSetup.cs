/*
 * First-time profile setup: the player types a display name and confirms. The name goes to the
 * server through PlayerProfileAPI.SetPlayerName; once it is accepted the SHOW_PROFILE_SETUP step is
 * marked complete, so the setup is not asked again, and the success callback runs. A refused name
 * shows an error line and leaves the popup up for another try.
 */
using System;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.API;
using Poker.Client.UI;

namespace Poker.Client.FTUE
{
	public class FTUEProfileSetup : AnimatedPopup
	{
		public static readonly string UniqueID = "UI/FTUE/FTUEProfileSetup";

		private Action onSuccess;
		private InputField nameField;
		private TextMeshProUGUI errorText;
		private Button confirmButton;

		public FTUEProfileSetup Initialize(Action onSuccess)
		{
			Initialize();
			gameObject.SetActive(true);

			this.onSuccess = onSuccess;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Title").text = Localization.Get("profile_setup_title");
			nameField = GameObjectUtils.FindChildComponent<InputField>(cachedTransform, "Content/NameField");
			errorText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ErrorText");
			errorText.text = string.Empty;
			confirmButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ConfirmButton");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ConfirmButton/Text").text = Localization.Get("confirm");
			confirmButton.onClick.AddListener(OnConfirmClicked);

			return this;
		}

		public void OnConfirmClicked()
		{
			string playerName = nameField.text.Trim();
			if (playerName.Length == 0)
			{
				return;
			}

			// The button stays off while the request is out, so one name is sent at a time.
			confirmButton.interactable = false;
			errorText.text = string.Empty;

			PlayerProfileAPI.Instance.SetPlayerName(playerName, OnPlayerNameSet);
		}

		private void OnPlayerNameSet(bool success)
		{
			confirmButton.interactable = true;

			if (!success)
			{
				errorText.text = Localization.Get("error");
				return;
			}

			FTUEManager.MarkFTUEEventComplete(FTUEManager.SHOW_PROFILE_SETUP);

			if (onSuccess != null)
			{
				onSuccess();
			}
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}
	}
}
