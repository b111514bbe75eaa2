/*
 * Base of the popups that tween in and out. Show activates the popup and plays "Enter" on the veil
 * animator (on this object) and the content animator (on the "Content" child); once the clips have
 * run for TweenTime seconds OnTweenedIn marks the popup Active, so its buttons answer only while it
 * is fully shown. Hide stores the callback, makes the popup inactive at once and plays "Exit";
 * after the clips OnTweenedOut finishes the hide, which runs the callback and disposes the popup.
 * Each subclass names its prefab path in a static UniqueID and returns it from GetUniqueID.
 */
using System.Collections;
using UnityEngine;

namespace Poker.Client.UI
{
	public class AnimatedPopup : Popup
	{
		/// <summary>
		/// Length of the Enter and Exit clips.
		/// </summary>
		public float TweenTime = 0.25f;

		private Animator veilAnimator;
		private Animator contentAnimator;
		private bool active;
		private Coroutine tweenRoutine;

		/// <summary>
		/// True from the end of the tween in until Hide begins.
		/// </summary>
		public bool Active
		{
			get { return active; }
		}

		protected Animator VeilAnimator
		{
			get
			{
				if (veilAnimator == null)
				{
					veilAnimator = GetComponent<Animator>();
				}
				return veilAnimator;
			}
		}

		protected Animator ContentAnimator
		{
			get
			{
				if (contentAnimator == null)
				{
					Transform content = transform.Find("Content");
					if (content != null)
					{
						contentAnimator = content.GetComponent<Animator>();
					}
				}
				return contentAnimator;
			}
		}

		public override void Show()
		{
			base.Show();

			gameObject.SetActive(true);
			PlayTween("Enter", OnTweenedIn);
		}

		public override void Hide(PopupHideCompleteDelegate onHideComplete)
		{
			base.Hide(onHideComplete);

			active = false;
			PlayTween("Exit", OnTweenedOut);
		}

		public virtual void OnTweenedIn()
		{
			active = true;
		}

		public virtual void OnTweenedOut()
		{
			OnHideComplete();
		}

		private void PlayTween(string clipName, System.Action onTweenComplete)
		{
			if (VeilAnimator != null)
			{
				VeilAnimator.Play(clipName);
			}

			if (ContentAnimator != null)
			{
				ContentAnimator.Play(clipName);
			}

			// A hide started during the tween in replaces it, so OnTweenedIn never follows a Hide.
			if (tweenRoutine != null)
			{
				StopCoroutine(tweenRoutine);
			}
			tweenRoutine = StartCoroutine(WaitForTween(onTweenComplete));
		}

		private IEnumerator WaitForTween(System.Action onTweenComplete)
		{
			yield return new WaitForSeconds(TweenTime);

			tweenRoutine = null;
			onTweenComplete();
		}
	}
}
