/*
 * Animated credits page. Show plays the Enter animation and registers OnBackClicked with the ESC
 * handler, a back press plays Exit, and OnTweenedOut invokes the close callback, removes the
 * listener and destroys the object.
 */
using System;
using Core;
using UnityEngine;

namespace Poker.Client.GameStates.More
{
	public class CreditsMenu : MonoBehaviour
	{
		public static string Path { get { return "UI/MoreUI/CreditsMenu/CreditsMenu"; } }

		#region Fields

		protected Animator contentAnimator;

		bool initialized = false;

		Action onMenuClosed;

		#endregion // Fields
		
		public void Init() {
			contentAnimator = GetComponent<Animator>();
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
		
    /// <summary>
    /// Ignored while ESCKeyHandler.CanExitState is false; otherwise the listener is removed before
    /// Hide, so a repeated press can't start Exit again.
    /// </summary>
    public void OnBackClicked()
    {
			if ( !ESCKeyHandler.CanExitState )
				return;

      ESCKeyHandler.RemoveListener( OnBackClicked );

			Hide();
    }

    public void OnWebsiteLinkClicked()
    {
      ExternalLinkUtil.OpenLinkInWebView(Localization.Get("link_website"));
    }
	}
}
