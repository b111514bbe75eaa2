/*
 * Two-button notice that sets a message and two button labels, then forwards each button's click
 * to its own callback. It registers no Escape handler and never disables its buttons, so each
 * click invokes its callback again.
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
	public class SimpleNotif2BtnPopup : AnimatedPopup
	{
		#region Variables (private)
		private Action onBtnClick_1;
		private Action onBtnClick_2;
		
		#endregion
		
		#region static stuff
		
		public static readonly string UniqueID = "UI/Popup/SimpleNotificationPopup/SimpleNotif2BtnPopup";
		
		#endregion
		
		#region Methods (public)
		//--------------------Flow-------------------------------------
		public SimpleNotif2BtnPopup Initialize(string text,string btnText_1,string btnText_2, Action onBtnClick_1, Action onBtnClick_2)
		{
			Initialize();
			gameObject.SetActive(true);

			// Children are found by fixed paths, so the prefab must contain Content/Text and both
			// ButtonsWidget labels.
			cachedTransform.Find("Content/Text").GetComponent<TextMeshProUGUI>().text = text;
			cachedTransform.Find("Content/ButtonsWidget/Button1/Text").GetComponent<TextMeshProUGUI>().text = btnText_1;
			cachedTransform.Find("Content/ButtonsWidget/Button2/Text").GetComponent<TextMeshProUGUI>().text = btnText_2;
			// Button1 maps to the first callback and Button2 to the second. Either may be null, in
			// which case its click does nothing.
			this.onBtnClick_1 = onBtnClick_1;
			this.onBtnClick_2 = onBtnClick_2;

			return this;
		}
		
		public override void OnTweenedIn()
		{
			base.OnTweenedIn();
		}
		
		
		
		//--------------------GUI--------------------------------------
		public void OnButtonClicked_1()
		{
			//signal first
			if(onBtnClick_1 != null)
				onBtnClick_1.Invoke();
		}

		public void OnButtonClicked_2()
		{
			//signal first            
			if(onBtnClick_2 != null)
				onBtnClick_2.Invoke();
		}
		
		
		
		//----------------------Utils----------------------------------------
		public override string GetUniqueID()
		{
			return UniqueID;
		}
		#endregion
	}
}
