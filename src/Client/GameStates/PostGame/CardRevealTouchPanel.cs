/*
 * Full-screen touch catcher laid over the captured cards: each tap raises PanelTouchedEvent, which
 * the results screen turns into revealing the next card.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Poker.Client.GameStates.PostGame
{
	public class CardRevealTouchPanel : MonoBehaviour, IPointerClickHandler
	{
		public event Action PanelTouchedEvent;

		public void OnPointerClick(PointerEventData eventData)
		{
			if (PanelTouchedEvent != null)
			{
				PanelTouchedEvent();
			}
		}
	}
}
