/*
 * One-button notice with a message, a button label and a click callback, where Escape acts as the
 * button. When an FTUE event with the premium-recruit key is assigned, a tip points at the button
 * after tween-in and is hidden again on click.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using Core;
using System;
using Poker.Shared.DataModel;
using Poker.Client.UI.FTUE;
using UnityEngine.UI;

namespace Poker.Client.UI
{
	public class SimpleNotif1BtnPopup : AnimatedPopup
	{
		#region Variables (private)
		private Action onBtnClick;
		private FTUEEvent ftueEvent;
		#endregion
		
		#region static stuff
		
		public static readonly string UniqueID = "UI/Popup/SimpleNotificationPopup/SimpleNotif1BtnPopup";

		#endregion
		
		#region Methods (public)


		public SimpleNotif1BtnPopup Initialize(string text, string btnText, Action onBtnClick)
		{
			Initialize();
			gameObject.SetActive(true);

			cachedTransform.Find("Content/Text").GetComponent<TextMeshProUGUI>().text = text;
			cachedTransform.Find("Content/ButtonsWidget/Button/Text").GetComponent<TextMeshProUGUI>().text = btnText;
			this.onBtnClick = onBtnClick;

			ESCKeyHandler.AddListener(OnButtonClicked);

			return this;
		}

		#region Tween
        public override void OnTweenedIn()
		{
			base.OnTweenedIn();
			
			// FTUEEvent has to be set before tween-in completes for the tip to appear. When the
			// action data leave them out, the tip uses size 400, side Bottom and no hand tap.
			if (ftueEvent != null && ftueEvent.Key == "FTUE_CONFIRM_PREMIUM_RECRUIT")
			{
				RectTransform button = GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/ButtonsWidget/Button");
				int tipSize = ftueEvent.GetActionDataInt("tip_size", 400);
				FTUETip.Sides tipSide = EnumUtils.StringToEnum<FTUETip.Sides>(ftueEvent.GetActionDataString("tip_side", string.Empty), FTUETip.Sides.Bottom);
				FTUETip.Show(button.position, tipSize, tipSide, ftueEvent.BodyStringId, ftueEvent.GetActionDataBool("show_hand_tap", false));
			}
		}
		#endregion
		
		public void OnButtonClicked()
		{
			// Disabling the button first keeps a second click from invoking the callback again.
			// The Escape listener is removed for the same reason before the callback runs.
			transform.Find("Content/ButtonsWidget/Button").GetComponent<Button>().interactable = false;
			//signal first
			ESCKeyHandler.RemoveListener(OnButtonClicked);
			
			if (ftueEvent != null && ftueEvent.Key == "FTUE_CONFIRM_PREMIUM_RECRUIT")
			{
				FTUETip.Hide();
			}

			//then notify
            if (onBtnClick != null)
				onBtnClick.Invoke();
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}

		public FTUEEvent FTUEEvent
		{
			get {return ftueEvent;}
			set {ftueEvent = value;}
		}
		#endregion
	}
}
