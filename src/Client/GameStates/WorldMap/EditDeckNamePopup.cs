/*
 * Lets the player type a new name for a deck. Done reports the typed name; cancel and Escape
 * report a cancel.
 */
using System;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.UI;

namespace Poker.Client.GameStates.WorldMap
{
	public class EditDeckNamePopup : AnimatedPopup
	{
		public static readonly string UniqueID = "UI/Popup/EditDeckNamePopup/EditDeckNamePopup";

		private Action<string> onDoneClick;
		private Action onCancelClick;
		/// <summary>
		/// The field is read only when Done is clicked, so the callback gets the text as it stands
		/// at that moment.
		/// </summary>
		private InputField nameField;

		public EditDeckNamePopup Initialize(Action<string> onDoneClick, Action onCancelClick)
		{
			Initialize();
			gameObject.SetActive(true);

			this.onDoneClick = onDoneClick;
			this.onCancelClick = onCancelClick;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Title").text = Localization.Get("edit_deck_name");
			nameField = GameObjectUtils.FindChildComponent<InputField>(cachedTransform, "Content/NameField");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/CancelButton/Text").text = Localization.Get("cancel");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/DoneButton/Text").text = Localization.Get("done");
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/CancelButton").onClick.AddListener(OnCancelClicked);
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/DoneButton").onClick.AddListener(OnDoneClicked);

			// Escape runs the same path as the cancel button. Each button handler removes this
			// listener, and so does CleanUp.
			ESCKeyHandler.AddListener(OnCancelClicked);

			return this;
		}

		public void OnDoneClicked()
		{
			// Escape is unhooked first, so an Escape press after Done cannot also report a cancel.
			ESCKeyHandler.RemoveListener(OnCancelClicked);
			if (onDoneClick != null)
			{
				// The text goes out exactly as typed. An empty field gives an empty string,
				// because nothing here trims or checks it.
				onDoneClick(nameField.text);
			}
		}

		public void OnCancelClicked()
		{
			// The callback is not cleared, so each further cancel click calls it again.
			ESCKeyHandler.RemoveListener(OnCancelClicked);
			if (onCancelClick != null)
			{
				onCancelClick();
			}
		}

		public override void CleanUp()
		{
			base.CleanUp();
			// This also covers a popup that is cleaned up without either button being pressed, so
			// the Escape listener does not outlast it.
			ESCKeyHandler.RemoveListener(OnCancelClicked);
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}
	}
}
