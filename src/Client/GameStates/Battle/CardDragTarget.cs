/*
 * Dims the target's Backing and Caret child sprites while a card hovers over it and restores them
 * to full opacity when it leaves, using iTween fades whose alpha and time come from game settings.
 */
using System.Collections.Generic;
using UnityEngine;
using Poker.Shared.DataModel;
using System.Collections;

namespace Poker.Client.GameStates.Battle
{
	public class CardDragTarget : MonoBehaviour
	{
		#region Private Variables

		/// <summary>
		/// Read once, when the class is first used, and shared by all targets.
		/// </summary>
		static float overAlpha = GameSettings.GetFloat("Poker", "selection_card_fade_out_alpha", 0.5f);
		static float fadeTime = GameSettings.GetFloat("Poker", "selection_card_fade_in_out_time", 0.1f);

		private List<GameObject> spriteObjects;
		private Transform cachedTransform;

		#endregion

		#region MonoBehavior

		private void Awake()
		{
			cachedTransform	= this.transform;

			// Both children must exist, since FindChild returns null otherwise and reading
			// gameObject then throws.
			spriteObjects = new List<GameObject>()
			{
				cachedTransform.FindChild("Backing").gameObject,
				cachedTransform.FindChild("Caret").gameObject
			};
		}

		#endregion

		#region Public Methods

		public void CardOver()
		{
			Hashtable fade = new Hashtable();
			fade.Add("time", fadeTime);
			fade.Add("alpha", overAlpha);
			
			foreach (GameObject gameObject in spriteObjects)
			{
				// Stopping first keeps an unfinished fade from running against the new one.
				iTween.Stop(gameObject);
				iTween.FadeTo(gameObject, fade);
			}
		}

		public void CardOut()
		{
			Hashtable fade = new Hashtable();
			fade.Add("time", fadeTime);
			fade.Add("alpha", 1.0f);

			foreach (GameObject gameObject in spriteObjects)
			{
				iTween.Stop(gameObject);
				iTween.FadeTo(gameObject, fade);
			}
		}

		#endregion
	}
}
