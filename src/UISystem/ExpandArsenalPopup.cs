/*
 * Offer to spend premium currency on more unit capacity: the offer text with a cancel and an
 * expand button. Escape cancels.
 */
using System;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.UI;

namespace UISystem
{
	/// <summary>
	/// Shows a text with cancel and expand buttons and hands each choice to the action the caller
	/// gave Initialize.
	/// </summary>
	public class ExpandArsenalPopup : AnimatedPopup
	{
		public static readonly string UniqueID = "UI/Popup/StorePopups/ExpandArsenalPopup";

		private Action onCancelClick;
		private Action onExpandClick;

		/// <summary>
		/// Returns this so the caller can chain on the popup it just set up; either action may be
		/// null, and its button then only removes the Escape listener.
		/// </summary>
		public ExpandArsenalPopup Initialize(string text, Action onCancelClick, Action onExpandClick)
		{
			Initialize();
			gameObject.SetActive(true);

			this.onCancelClick = onCancelClick;
			this.onExpandClick = onExpandClick;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Text").text = text;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/CancelButton/Text").text = Localization.Get("cancel");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/ExpandButton/Text").text = Localization.Get("confirm");
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/CancelButton").onClick.AddListener(OnCancelClicked);
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/ExpandButton").onClick.AddListener(OnExpandClicked);

			// Escape runs the same handler as the cancel button.
			ESCKeyHandler.AddListener(OnCancelClicked);

			return this;
		}

		public void OnCancelClicked()
		{
			// The Escape listener goes first, so after a choice Escape no longer calls the cancel
			// action.
			ESCKeyHandler.RemoveListener(OnCancelClicked);
			if (onCancelClick != null)
			{
				onCancelClick();
			}
		}

		public void OnExpandClicked()
		{
			// Expanding also takes OnCancelClicked off Escape, since that is the handler
			// Initialize added.
			ESCKeyHandler.RemoveListener(OnCancelClicked);
			if (onExpandClick != null)
			{
				onExpandClick();
			}
		}

		public override void CleanUp()
		{
			base.CleanUp();
			// This covers a popup cleaned up without either button being pressed.
			ESCKeyHandler.RemoveListener(OnCancelClicked);
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}
	}
}
