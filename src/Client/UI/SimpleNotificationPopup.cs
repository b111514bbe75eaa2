/*
 * Shows a one-button notice that animates in and out. Show activates the object, fills the content
 * and button texts, stores the completion callback, and plays "Enter" on two animators: one on
 * this object and one on the "Content" child. A button click plays "Exit" on both. OnTweenedOut
 * then runs the stored callback once and deactivates the object. Nothing in this class calls
 * OnTweenedOut, so the callback runs only when that method is called from outside after the exit
 * animation.
 */
using UnityEngine;
using Core;

namespace Poker.Client.UI
{
  public  class SimpleNotificationPopup : Popup
    {


        private System.Action completeCallback;
        private Animator veilAnimator;
        private Animator contentAnimator;

        /// <summary>
        /// Looked up on first use and then cached; it is the Animator on this same object.
        /// </summary>
        private Animator VeilAnimator
        {
            get
            {
                if (veilAnimator == null)
                {
                    veilAnimator = this.GetComponent<Animator>();
                }
                return veilAnimator;
            }
        }


        /// <summary>
        /// Cached Animator of the child named "Content". If that child is missing, the lookup
        /// throws instead of returning null.
        /// </summary>
        private Animator ContentAnimator
        {
            get
            {
                if (contentAnimator == null)
                {
                    contentAnimator = this.transform.FindChild("Content").GetComponent<Animator>();
                }
                return contentAnimator;
            }
        }


        /// <summary>
        /// Show specified text, buttonText and completeCallback.
        /// </summary>
        /// <param name="text">Content text.</param>
        /// <param name="buttonText">Button text.</param>
        /// <param name="completeCallback">Complete callback.</param>
        public void Show(string text, string buttonText, System.Action completeCallback)
        {
            // Activated first, so the text lookups and animator calls below act on a live object.
            this.gameObject.SetActive(true);
            this.transform.Find("Content/Text").GetComponent<UnityEngine.UI.Text>().text = text;
            this.transform.Find("Content/Button/Text").GetComponent<UnityEngine.UI.Text>().text = buttonText;

            // A new Show replaces any callback still pending from an earlier showing.
            this.completeCallback = completeCallback;

            VeilAnimator.Play("Enter");
            ContentAnimator.Play("Enter");
        }


        public void OnButtonClicked()
        {
            VeilAnimator.Play("Exit");
            ContentAnimator.Play("Exit");
        }


        public void OnTweenedOut()
        {
            if (completeCallback != null)
            {
                // The field is cleared after the call, so a second OnTweenedOut before the next
                // Show does nothing but deactivate.
                completeCallback();
                completeCallback = null;
            }
            this.gameObject.SetActive(false);
        }
    }
}
