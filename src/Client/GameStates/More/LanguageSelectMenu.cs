/*
 * Language picker page that animates in and out like the credits page. Init hides every
 * LanguageSelectItem whose language has no localization and ticks the toggle of the current
 * language. When a different language is chosen, the new code is stored, localization is switched
 * and an opaque loading panel is shown. Once the panel is up, fonts are reloaded and the game
 * returns to the landing page. The handler on LoadingPanelShown removes itself, so each change
 * runs that chain once.
 */
using System;
using System.Collections;
using Core;
using Poker.Client.GameStates.Overlay;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates.More
{
	public class LanguageSelectMenu : MonoBehaviour
	{
		public static string Path { get { return "UI/MoreUI/LanguageSelectMenu/LanguageSelectMenu"; } }

		#region Fields

		protected Animator contentAnimator;

		bool initialized = false;

		public Action onMenuClosed;

		#endregion // Fields

		public void Init() {
	    contentAnimator = GetComponent<Animator>();

	    string selectedLanguageCode = LanguageSupport.LanguageCode;
	    Core.Logger.Log("Current Language : " + selectedLanguageCode);
	    LanguageSelectItem[] items = transform.GetComponentsInChildren<LanguageSelectItem>();
	    foreach (LanguageSelectItem item in items) {
	      // Check if this language isn't currently in any localization keys
	      bool activate = false;
	      foreach (string language in Localization.knownLanguages) {
	        // The item's code is mapped through GetActualLanguageCode and compared with each known
	        // language in lowercase, so only a mapped code that is itself lowercase can match.
	        if (LanguageSupport.GetActualLanguageCode(item.LanguageCode) == language.ToLower()) {
	          activate = true;
	          break;
	        }
	      }

	      if (!activate) {
	        item.gameObject.SetActive(false);
	        continue;
	      }

	      Toggle toggle = item.GetComponent<Toggle>();
	      // Compares the raw item code, not the mapped one, with the current LanguageCode.
	      toggle.isOn = item.LanguageCode == selectedLanguageCode;
	    }
	  }


		public void Show(Action onMenuClosed)
		{
		  if (!initialized) {
		    Init();
		  }
		  
			this.onMenuClosed = onMenuClosed;

			contentAnimator.Play("Enter", 0, 0);
			ESCKeyHandler.AddListener(OnBackClicked);
		}

		public void Hide()
		{
			contentAnimator.Play("Exit", 0, 0);
			ESCKeyHandler.RemoveListener(OnBackClicked);
		}

		public virtual void OnTweenedOut()
		{
			if (onMenuClosed != null)
				onMenuClosed();

			Dispose();
			Destroy(gameObject);
		}

		public void Dispose() {
			ESCKeyHandler.RemoveListener(OnBackClicked);
		}
		
    public void OnBackClicked()
    {
			if ( !ESCKeyHandler.CanExitState )
				return;

      ESCKeyHandler.RemoveListener( OnBackClicked );

			Hide();
    }
		
    public void OnToggleClicked()
    {
      ToggleGroup actToggeGrp = GameObjectUtils.FindChildComponent<ToggleGroup>(transform, "Content/ScrollView/Content");
      IEnumerable act = actToggeGrp.ActiveToggles();

      string selectedLang = LanguageSupport.LanguageCode;

      // Only the first active toggle in the group is read. With none active nothing happens, and
      // picking the current language changes nothing.
      foreach (Toggle tg in act) {
        LanguageSelectItem lsi = tg.gameObject.GetComponent<LanguageSelectItem>();

        if (selectedLang != lsi.LanguageCode)
        {
          LanguageSupport.LanguageCode = lsi.LanguageCode;
          Localization.language = LanguageSupport.ActualLanguageCode;

          OverlayUI.Instance.LoadingPanelShown += OnLoadingPanelShown;
          OverlayUI.Instance.ShowOpaqueSimpleLoadingPanel();
        }
        break;
      }
    }

    void OnLoadingPanelShown()
    {
      OverlayUI.Instance.LoadingPanelShown -= OnLoadingPanelShown;

      FontManager.UpdateFonts(OnFontsUpdated);
    }

    void OnFontsUpdated()
    {
      GameStateController.Instance.ReturnToLandingPage();
    }
	}
}
