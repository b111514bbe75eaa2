/*
 * Fills in a message and button label and runs the stored action on a click.
 */
using UnityEngine;
using System;
using Core;
using TMPro;

namespace Poker.Client.GameStates.Info
{
	public class InfoUI : BaseGameStateUI<InfoState>
	{
		Action callback;

		public void Init (string text, string buttonText, Action callback)
		{
			this.callback = callback;

			TextMeshProUGUI messsageTmpText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "InfoWidget/InfoText");
			messsageTmpText.text = text;

			TextMeshProUGUI buttonTmpText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "InfoWidget/Button/Text");
			buttonTmpText.text = buttonText;
		}

		public void OnButtonClicked()
		{
			if (callback != null)
			{
				Action c = callback;
				// Cleared before invoking, so repeated or re-entrant clicks run the action at most
				// once per Init.
				callback = null;
				c ();
			}
		}
	}
}
