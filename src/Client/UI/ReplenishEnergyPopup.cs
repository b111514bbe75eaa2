/*
 * Energy refill prompt that stores two callbacks and reports which one the player picks, with the
 * Escape key treated as cancel.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using Core;
using System;
using Poker.Shared.DataModel;
using Poker.Client.UI.FTUE;

namespace Poker.Client.UI
{
	public class ReplenishEnergyPopup : AnimatedPopup
	{
		#region Variables (private)
		private Action onCancelClicked;
		private Action onReplenishClicked;
		#endregion

		#region Methods (public)

		public virtual void Initialize(string energyMessage, Action onCancelClicked, Action onReplenishClicked)
		{
			Initialize();
			gameObject.SetActive(true);

			this.onCancelClicked = onCancelClicked;
			this.onReplenishClicked = onReplenishClicked;

			// Registered here and removed by whichever button handler runs first, so Escape cannot
			// trigger cancel after a choice is made.
			ESCKeyHandler.AddListener(OnCancelBtnClicked);
		}

		public override void Dispose()
		{
			base.Dispose();
			onCancelClicked = null;
			onReplenishClicked = null;
		}

		public void OnCancelBtnClicked()
		{
			ESCKeyHandler.RemoveListener(OnCancelBtnClicked);
			if (onCancelClicked != null)
				onCancelClicked.Invoke();
		}

		public void OnReplenishBtnClicked()
		{
			ESCKeyHandler.RemoveListener(OnCancelBtnClicked);
			if (onReplenishClicked != null)
				onReplenishClicked.Invoke();
		}

		#endregion
	}
}
