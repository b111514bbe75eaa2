/*
 * Builds the More screen. Init finds the music and sound toggles and their labels by fixed child
 * paths, fills in localized text, subscribes to every MoreEntryItem and syncs the toggles from
 * PlayerModel. Entry clicks are forwarded through ClickedEvent, then every entry refreshes its
 * view and an analytics event is recorded. The toggle handlers write the toggle state back into
 * PlayerModel, and Dispose undoes the entry subscriptions. Init must run before the toggle
 * handlers have anything to write.
 */
using Poker.Client.Analytics;
using Poker.Client.GameStates.More;
using Poker.Shared.DataModel;
using UnityEngine;
using UnityEngine.UI;
using Core;
using System.Collections.Generic;
using TMPro;

namespace Poker.Client.GameStates.More
{
  public class MoreUI : BaseGameStateUI<MoreState>
  {
    /// <summary>
    /// Filled by Init from the MoreEntryItem components that GetComponents returns for this object,
    /// and null after Dispose.
    /// </summary>
    private List<MoreEntryItem> entryItems;

    public event MoreEntryItem.ClickedDelegate ClickedEvent;

    private Toggle musicToggle;
    private Toggle soundToggle;

    Transform cachedTransform;

    public int GodModeToggle;

    private void Awake()
    {
      InitCamera();
    }

    public override void Init()
    {
      base.Init();

      cachedTransform = transform;

      musicToggle = GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/ScrollView/Content/ToggleButtons/Button1");
      soundToggle = GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/ScrollView/Content/ToggleButtons/Button2");

      TextMeshProUGUI musticTxtFld = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ScrollView/Content/ToggleButtons/Button1/Text");
      TextMeshProUGUI soundTxtFld = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ScrollView/Content/ToggleButtons/Button2/Text");

      musticTxtFld.text = Localization.Get("music_string");
      soundTxtFld.text = Localization.Get("sound_fx_string");

      TextMeshProUGUI titleTxtFld = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Navigation/TitleBar/Title/TitleText");
      titleTxtFld.text = Localization.Get("more");

      entryItems = GameObjectUtils.GetComponents<MoreEntryItem>(gameObject);
      foreach (MoreEntryItem item in entryItems)
      {
        item.ClickedEvent += OnEntryClicked;
        item.Init();
      }

      bool showLanguageOption = true;

      Transform languageSelectButton = cachedTransform.FindChild("Content/ScrollView/Content/LanguageButton");
      languageSelectButton.gameObject.SetActive(showLanguageOption);

      // Runs last, once both toggles have been found, so they show the stored settings.
      UpdateAudioToggles();
    }

    private void OnEntryClicked( MoreEntryItem.MoreEntryTypes entryType )
    {
      // The outside listener handles the click first, and only then do all entries redraw, so
      // their views show whatever that handler changed.
      if ( ClickedEvent != null )
        ClickedEvent( entryType );

      foreach ( MoreEntryItem item in entryItems )
        item.UpdateView();

      // The event name ends in the enum member's name, so an entry type named X is logged as
      // gameplay.more.X, with the player's level attached as text.
      GameEventTracker.RecordGameEventImmediate( "gameplay.more." + entryType.ToString(), "player level", PlayerModel.Instance.Level.ToString() );
    }

    private void UpdateAudioToggles()
    {
      musicToggle.isOn = PlayerModel.Instance.MusicOn;
      soundToggle.isOn = PlayerModel.Instance.SoundOn;
    }

    public void OnMusicToggle()
    {
      // The toggle is null before Init, and then the setting is left unchanged.
      if (musicToggle != null)
      {
				PlayerModel.Instance.MusicOn = musicToggle.isOn;
      }
    }

    public void OnSoundToggle()
    {
      if (soundToggle != null)
      {
				PlayerModel.Instance.SoundOn = soundToggle.isOn;
      }
    }

    public override void Dispose()
    {
      base.Dispose();

      // The null check and the reset below make a second Dispose, or one before Init, do nothing
      // here.
      if ( entryItems != null )
      {
        foreach ( MoreEntryItem item in entryItems )
          item.ClickedEvent -= OnEntryClicked;

        entryItems = null;
      }
    }
  }
}
