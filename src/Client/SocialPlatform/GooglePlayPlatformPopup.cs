/*
 * Tells the player about Google Play Games (achievements and leaderboards) with one close button;
 * Escape closes it too.
 */
using System;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.UI;

namespace Poker.Client.SocialPlatform
{
	public class GooglePlayPlatformPopup : AnimatedPopup
	{
		public static readonly string UniqueID = "UI/Popup/GooglePlayPlatformPopup/GooglePlayPlatformPopup";

		private Action onCloseClick;

		public GooglePlayPlatformPopup Initialize(Action onCloseClick)
		{
			Initialize();
			gameObject.SetActive(true);

			this.onCloseClick = onCloseClick;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Text").text = Localization.Get("google_play_games_info");
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/CloseButton").onClick.AddListener(OnCloseClicked);

			// Escape takes the same close path as the button. The listener is removed on close and
			// again in CleanUp.
			ESCKeyHandler.AddListener(OnCloseClicked);

			return this;
		}

		public void OnCloseClicked()
		{
			ESCKeyHandler.RemoveListener(OnCloseClicked);

			// The callback is copied and cleared before it runs, so across clicks and Escape it
			// runs at most once for each Initialize.
			Action handler = onCloseClick;
			onCloseClick = null;
			if (handler != null)
			{
				handler();
			}
		}

		public override void CleanUp()
		{
			base.CleanUp();
			// This unhooks Escape when the popup is cleaned up without a close click.
			ESCKeyHandler.RemoveListener(OnCloseClicked);
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}
	}
}
