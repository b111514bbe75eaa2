/*
 * Shows a button for the timed box gacha that ends soonest, with a live countdown, an icon that
 * loads asynchronously and a periodic wiggle. UpdateView first releases any previous sprite and
 * countdown, then hides the button if the feature is off, no such gacha exists, or it has no
 * calendar end time. When the countdown completes, UpdateView runs again so the next gacha is
 * picked. Init must run first because it looks up the child components that UpdateView uses.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Core;
using Poker.Client.Managers;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System;
using System.Collections.Generic;

namespace Poker.Client.GameStates.Landing
{
	public class GachaBoxEventButton : MonoBehaviour
	{
		Image icon;
		TextMeshProUGUI countdown;
		GameObject loader;
		SpriteManager.SpriteProxy spriteProxy;
		GachaDef currentGachaDef;
		Animator wiggleAnimator;
		
		public void Init()
		{
			icon = GameObjectUtils.FindChildComponent<Image>(transform, "Icon");
			countdown = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Text");
			loader = transform.FindChild("Loader").gameObject;
			wiggleAnimator = icon.GetComponent<Animator>();
			
			// Relies on the component fields found just above.
			UpdateView();
		}
		
		void UpdateView()
		{
			// Releasing first makes repeated calls safe, such as after a countdown completes.
			FreeSpriteProxy();
			FreeCountdownTimer();
			
			if (!RuntimeManager.IsFeatureEnabled("gachaBoxEventButton"))
			{
				gameObject.SetActive(false);
				return;
			}
			
			currentGachaDef = GetGachaDef();
			
			if (currentGachaDef == null)
			{
				gameObject.SetActive(false);
				return;
			}
			
			CalendarEventDef association = CalendarEventManager.GetActiveGachaEvent(currentGachaDef.Id);
			
			if (association == null)
			{
				gameObject.SetActive(false);
				return;
			}
			
			DateTime endTime;

			if (!CalendarEntryManager.TryGetEndDateTime(association.CalendarEntryId, out endTime))
			{
				gameObject.SetActive(false);
				return;
			}
			
			CountdownController.CreateCountdown(this, endTime, OnUpdateCountdown, OnCountdownComplete);
			// Hidden before the sprite request. If the sprite arrives immediately, OnSpriteLoaded
			// re-enables the icon and the loader below stays off.
			icon.enabled = false;
			
			spriteProxy = SpriteManager.GetSprite(currentGachaDef.StoreDropshipIconAssetKey, OnSpriteLoaded);
			
			if (!icon.enabled)
			{
				loader.SetActive(true);
			}
			
			gameObject.SetActive(true);
			
			// Cancelled first so repeated UpdateView calls do not stack wiggles; it starts after 1
			// second and repeats every 4 seconds.
			CancelInvoke("PlayWiggleAnimation");
			InvokeRepeating("PlayWiggleAnimation", 1f, 4f);
		}
		
		void PlayWiggleAnimation()
		{
			wiggleAnimator.Play("Wiggle", 0, 0f);
		}
		
		void OnUpdateCountdown(object key, TimeSpan timeRemaining)
		{
			// For example, 1 day 3 hours uses the dhms format, 2 hours 5 minutes uses hms, and 45
			// minutes uses ms.
			if (timeRemaining.Days > 0)
			{
				countdown.text = Localization.Get("(countdown_timer_dhms)", null, timeRemaining);
			}
			else if (timeRemaining.Hours > 0)
			{
				countdown.text = Localization.Get("(countdown_timer_hms)", null, timeRemaining);
			}
			else
			{
				countdown.text = Localization.Get("(countdown_timer_ms)", null, timeRemaining);
			}
		}
		
		void OnCountdownComplete(object key)
		{
			UpdateView();
		}
		
		public void OnClicked()
		{
			if (currentGachaDef == null)
			{
				return;
			}
			
			DeepLinkManager.FollowLink(DeepLinkManager.Categories.Recruit, currentGachaDef.Id);
		}
		
		
		void OnSpriteLoaded(SpriteManager.SpriteProxy sp)
		{
			if (sp.Sprite != null)
			{
				if (icon != null)
				{
					icon.sprite = sp.Sprite;
					icon.enabled = true;
					loader.SetActive(false);
				}
				else //we've been cleaned up already, release the sprite
				{
					// After Dispose has nulled the icon, a late sprite is released here instead of
					// being kept.
					SpriteManager.FreeSprite(sp);
				}
			}
		}
		
		void FreeSpriteProxy()
		{
			if (spriteProxy != null)
			{
				SpriteManager.FreeSprite(spriteProxy);
				spriteProxy = null;
			}
		}
		
		void FreeCountdownTimer()
		{
			CountdownController.DestroyCountdown(this);
		}
		
		GachaDef GetGachaDef()
		{
			List<GachaDef> gachas = GachaDefinitionManager.GetActiveTimeSensitiveGachas(GachaDef.GachaTypes.Box);
			
			if (gachas.Count == 0)
			{
				return null;
			}
			
			// After sorting, the gacha with the shortest time remaining comes first.
			gachas.Sort(GachaDef.SortByShortestTimeRemaining);
			
			return gachas[0];
		}
		
		public void Dispose()
		{
			// Stops the wiggle, sprite and countdown so that no callback runs against this button
			// afterwards.
			CancelInvoke("PlayWiggleAnimation");
			FreeSpriteProxy();
			FreeCountdownTimer();
			
			if (icon != null)
			{
				icon.sprite = null;
				icon = null;
			}
		}
	}
}
