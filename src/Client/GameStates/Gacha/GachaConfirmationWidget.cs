/*
 * Launch button of the pack-opening view. Init finds the GachaButton child and Reset makes it
 * clickable again. A click disables the button before raising LaunchEvent, so each press gives one
 * launch until Reset is called.
 */
using Core;
using Poker.Shared.DataModel;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates.Gacha
{
	public class GachaConfirmationWidget : MonoBehaviour
	{
		//Public Properties
        public event Action LaunchEvent;

		//Protected/Private Properties
		Button launchButton;

		//Setup
		public void Init()
		{
            launchButton = GameObjectUtils.FindChildComponent<Button>(transform, "GachaButton");
		}

        public void Dispose()
        {
            // Dispose clears only the subscribers; the button keeps whatever state it had.
            LaunchEvent = null;
        }

		public void Reset()
		{
            launchButton.interactable = true;
		}

		public void OnLaunchClicked()
		{
            launchButton.interactable = false;
            if (LaunchEvent != null)
            {
                LaunchEvent();
            }
		}
	}
}
