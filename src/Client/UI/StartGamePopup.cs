/*
 * Battle-start confirmation that keeps a battle callback and a cancel callback and invokes
 * whichever one matches the clicked button.
 */
using System;
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.UI
{
	public class StartGamePopup : AnimatedPopup
	{
		public static readonly string UniqueID = "UI/Popup/StartGamePopup/StartGamePopup";

		/// <summary>
		/// These are public, so the callbacks can be replaced after Init.
		/// </summary>
		public Action battleClickAction;
		public Action cancelClickAction;

		void Start()
		{

		}

		public void Init(Action battleClickAction, Action cancelClickAction)
		{
			// Unlike the other popups, Init does not activate the game object.
			Initialize();

			this.battleClickAction = battleClickAction;
			this.cancelClickAction = cancelClickAction;
		}

		public void OnClickBattle()
		{
			if (battleClickAction != null)
				battleClickAction.Invoke();
		}

		public void OnClickCancel()
		{
			if (cancelClickAction != null)
				cancelClickAction.Invoke();
		}
	}
}
