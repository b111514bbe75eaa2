/*
 * Read-only mission-set card for events. It reuses the MissionSetScrollItem layout and loading,
 * and adds subtitle, extra and description texts plus an optional event insignia icon. The icon
 * stays hidden from Init until its sprite arrives. LoadImages requests it only when the set has an
 * icon key. The loading spinner is hidden only once both the background and the icon are either
 * loaded or not needed, whichever load finishes last. Dispose releases the icon's sprite reference
 * and its proxy.
 */
using System;
using Core;
using Poker.Client.Analytics;
using Poker.Client.Audio;
using Poker.Client.GameStates.DataRefresh;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates.MissionSelect
{
    public class EventMissionSetScrollItem : MissionSetScrollItem
    {
		#region Constants

		public const string LOG_CATEGORY = "Event Mission Set Scroll Item";

		#endregion

		#region Variables

		private Image iconImage;
		private SpriteManager.SpriteProxy iconSpriteProxy;

		#endregion

		#region Init

		public override void Init(MissionSetDef missionSetDef, int missionDefOrder, Action<MissionSetScrollItem> setSelectedCallback, Action<MissionDef> missionSelectedCallback, Action<MissionSetScrollItem> removeCallback)
		{
			base.Init(missionSetDef, missionDefOrder, setSelectedCallback, missionSelectedCallback, removeCallback);

			iconImage = GameObjectUtils.FindChildComponent<Image>(transform, "Chapter/EventInsignia");
			// Hidden until OnIconImageLoaded receives a real sprite.
			iconImage.enabled = false;
		}
		#endregion
		
		#region Public Functions

		/// <summary>
		/// Empty on purpose, so tapping the card starts nothing.
		/// </summary>
		public override void OnClick()
		{
			// Do nothing, this is just an informative item
		}

		#endregion

		#region Helper Functions

		public override void LoadImages()
		{
			// When needsToLoadImages is false, the texts and icon are not set or requested either,
			// because they are filled here and not in Init.
			if (!needsToLoadImages)
			{
				return;
			}

			base.LoadImages();

			// Update labels
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Chapter/Subtitle").text = Localization.Get(missionSetDef.SubtitleStringId);
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Chapter/ExtraText").text = Localization.Get(missionSetDef.ExtraStringId);
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Chapter/MissionInfo/Description").text = Localization.Get(missionSetDef.DescriptionStringId);

			if (HasEventIcon)
			{
				// The proxy is kept so Dispose can free it.
				iconSpriteProxy = SpriteManager.GetSprite(missionSetDef.EventIconAssetKeyId, OnIconImageLoaded);
			}
		}

		private void OnIconImageLoaded(SpriteManager.SpriteProxy spriteProxy)
		{
			if (iconImage != null)
			{
				iconImage.sprite = spriteProxy.Sprite;
				if (iconImage.sprite != null)
				{
					iconImage.enabled = true;
				}

				TryHideLoadingSpinner();
			}
		}

		/// <summary>
		/// Each check passes when its image object is missing or already has a sprite. The icon
		/// check also passes when the set has no icon. For example, if the background loads first
		/// and an icon is expected, the spinner stays until OnIconImageLoaded runs.
		/// </summary>
		protected override void TryHideLoadingSpinner()
		{
			bool imageLoaded = ((backgroundImage != null && backgroundImage.sprite != null) || backgroundImage == null);
			bool iconImageLoaded = (!HasEventIcon || (iconImage != null && iconImage.sprite != null) || iconImage == null);

			if (imageLoaded && iconImageLoaded)
			{
				loadingSpinner.SetActive(false);
			}
		}

		#endregion

		#region Cleanup

		public override void Dispose()
		{
			base.Dispose();

			if (iconImage != null)
			{
				// The sprite reference is cleared before the proxy is freed.
				iconImage.sprite = null;
				iconImage = null;
			}
			if (iconSpriteProxy != null)
			{
				SpriteManager.FreeSprite(iconSpriteProxy);
			}
		}
		#endregion

		#region Subclass Overloads

		public override string ScrollItemPath
		{
			get
			{
				return "UI/MissionSelectUI/EventMissionScrollItem";
			}
		}

		/// <summary>
		/// True when EventIconAssetKeyId is non-empty. This decides both whether the icon is
		/// requested and whether the spinner waits for it.
		/// </summary>
		private bool HasEventIcon
		{
			get { return !string.IsNullOrEmpty(missionSetDef.EventIconAssetKeyId); }
		}
		#endregion
	}
}
