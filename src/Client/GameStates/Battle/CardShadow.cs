/*
 * Draws a shadow sprite that follows a CardView, placed below it and matched to its scale, and
 * fades in or out over half a second. Init must run first to bind the card and renderer and hide
 * the sprite. Activate and Deactivate then drive the alpha through iTween, which calls SetAlpha by
 * name.
 */
using UnityEngine;
using System.Collections;

namespace Poker.Client.GameStates.Battle
{
	public class CardShadow : MonoBehaviour
	{
		/// <summary>
		/// Scaled by the card's world y scale: at 0.5 the shadow sits 1.5 units below the card.
		/// </summary>
		private static Vector3 offset = new Vector3(0, -3, 0);

		private CardView cardView;
		private bool currentlyActive;
		private const float ShowHideTime = 0.5f;
		private SpriteRenderer spriteRenderer;
		private Transform cachedTransform;
		
		public void Init(CardView cardView)
		{
			spriteRenderer = this.GetComponent<SpriteRenderer>();
			cachedTransform = this.transform;
			
			this.cardView = cardView;
			
			SetAlpha(0);
		}
		
		private void SetAlpha(float alpha)
		{
			if (spriteRenderer == null)
				return;
			
			Color color = spriteRenderer.color;
			color.a = alpha;
			spriteRenderer.color = color;
		}
		
		public void Activate()
		{
			if (currentlyActive)
				return;
			
			currentlyActive = true;
			
			Hashtable tweenData = new Hashtable();
			tweenData.Add("time", ShowHideTime);
			tweenData.Add("from", 0.0f);
			tweenData.Add("to", 1.0f);
			tweenData.Add("onupdate", "SetAlpha");
			
			iTween.ValueTo(this.gameObject, tweenData);
		}
		
		/// <summary>
		/// With tween, currentlyActive stays true until OnDeactivated runs, so the shadow keeps
		/// following the card during the fade and Activate is ignored until the fade ends.
		/// </summary>
		public void Deactivate(bool tween)
		{
			if (!currentlyActive)
				return;
			
			if (tween)
			{
				Hashtable tweenData = new Hashtable();
				tweenData.Add("time", ShowHideTime);
				tweenData.Add("from", 1.0f);
				tweenData.Add("to", 0.0f);
				tweenData.Add("onupdate", "SetAlpha");
				tweenData.Add("oncomplete", "OnDeactivated");

				iTween.ValueTo(this.gameObject, tweenData);
			}
			else
			{
				iTween.Stop(this.gameObject);
				SetAlpha(0);
				currentlyActive = false;
			}
		}
		
		private void OnDeactivated()
		{
			currentlyActive = false;
		}
		
		private void LateUpdate()
		{
			// Once the card is destroyed the shadow turns its own updates off.
			if (cardView == null)
			{
				this.enabled = false;
				return;
			}
			
			if (!currentlyActive)
				return;
			
			if (cachedTransform == null)
				cachedTransform = this.transform;
			
			// Only follow the card while it still shares this shadow's parent.
			if (cachedTransform.parent == cardView.MyTransform.parent)
			{
				cachedTransform.localScale = cardView.MyTransform.localScale;
				// Apply an offset to put the shadow below the card
				cachedTransform.position = cardView.MyTransform.position + (offset * cardView.MyTransform.lossyScale.y);
			}
		}
		
		public Transform CachedTransform
		{
			get
			{
				if (cachedTransform == null)
					cachedTransform = this.transform;
				
				return cachedTransform;
			}
		}
		
		public bool CurrentlyActive
		{
			get
			{
				return currentlyActive;
			}
		}
	}
}
