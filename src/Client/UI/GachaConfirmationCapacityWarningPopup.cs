/*
 * Recruit confirmation shown when the draw would take the player over the unit capacity: the
 * two-button notice with the confirmation text, plus a warning line saying how far over the
 * capacity the draw goes.
 */
using System;
using UnityEngine.UI;
using TMPro;
using Core;

namespace Poker.Client.UI
{
	public class GachaConfirmationCapacityWarningPopup : SimpleNotif2BtnPopup
	{
		public static new readonly string UniqueID = "UI/Popup/SimpleNotificationPopup/GachaConfirmationCapacityWarningPopup";

		public GachaConfirmationCapacityWarningPopup Initialize(string text, string warningText, string btnText_1, string btnText_2, Action onBtnClick_1, Action onBtnClick_2)
		{
			Initialize(text, btnText_1, btnText_2, onBtnClick_1, onBtnClick_2);

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/WarningText").text = warningText;
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/Button1").onClick.AddListener(OnButtonClicked_1);
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/Button2").onClick.AddListener(OnButtonClicked_2);

			return this;
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}
	}
}
