/*
 * Base lifecycle shared by popup windows. Initialize caches the transform and returns the popup so
 * subclasses can chain their setup. Hide records a callback, and OnHideComplete runs that callback
 * before Dispose calls CleanUp, destroys the object and unloads unused assets.
 */
using UnityEngine;

namespace Poker.Client.UI
{
	public class Popup : MonoBehaviour
	{
		public delegate void PopupHideCompleteDelegate(Popup popup);

		protected PopupHideCompleteDelegate onHideComplete = null;
		protected Transform cachedTransform = null;

		public Popup()
		{
		}

		public virtual Popup Initialize()
		{
			cachedTransform = transform;

			return this;
		}

		public virtual void Show()
		{
		}

		public virtual void Hide(PopupHideCompleteDelegate onHideComplete)
		{
			this.onHideComplete = onHideComplete;
		}

		protected virtual void OnHideComplete()
		{
			if(onHideComplete != null)
			{
				onHideComplete(this);
			}

			Dispose();
		}

		protected void SetBelowNavigation()
		{
			transform.SetAsFirstSibling();
		}

		public virtual void CleanUp()
		{
		}

		public virtual void Dispose()
		{
			CleanUp();

			Object.Destroy(gameObject);

			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Logs an exception and returns null unless a subclass overrides it.
		/// </summary>
		public virtual string GetUniqueID()
		{
			Core.Logger.LogException(new System.Exception("Subclass should override GetUniqueID."));
			return null;
		}
	}
}
