/*
 * Base for one row in the inbox list. Init stores the message and the owning InboxUI, caches an
 * optional Animator and calls UpdateItem, which subclasses extend after this base class writes the
 * elapsed-time label. For rows whose AutoMarkAsRead is true, Update marks the message read on the
 * server as soon as the row sits fully inside its grandparent's rect. Subclasses decide what
 * Accept and Reject do by overriding ProcessMessage. Removing or updating a row always goes back
 * through InboxUI.
 */
using TMPro;
using Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Poker.Client.API;
using Poker.Shared.Managers;
using System;
using Poker.Client.Audio;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Messages;
using Poker.Client.GameStates.Social;

namespace Poker.Client.GameStates {

	public abstract class InboxItem : UIBehaviour {

		public enum CTAs {
			Open, Reject
		}

		public const string UI_TIME = "Content/Date";
		
		public delegate void OpenHandler(InboxItem item);
		/// <summary>
		/// OnClickOpen raises this event, passing the clicked row.
		/// </summary>
		public event OpenHandler Open;

		protected Poker.Client.Messages.Message message;
		protected InboxUI inboxUI;
		private Animator animator;

		public virtual void Init(InboxUI inboxUI, Poker.Client.Messages.Message message) {
			this.message = message;
			this.inboxUI = inboxUI;
			animator = GetComponent<Animator>();
			UpdateItem();
		}

		public virtual void UpdateItem() {
			SetText(UI_TIME, GetElapsedTimeString(message.Timestamp));
		}

		public virtual void ProcessMessage(CTAs cta) {}

		public virtual void Dispose() {}

		public void DeleteMessage() {
			// The row is removed locally before the server is asked to delete, and the server's
			// reply is ignored.
			RemoveFromInbox();
			MessageAPI.Instance.DeleteMessage(message, (bool click) => {});
		}

		protected void RemoveFromInbox() {
			inboxUI.RemoveInboxItem(message);
		}

		//==================================================================================================================================================

		private void Update() {
			// Returns early when there is no message or it is already read. It also returns early
			// for a row that does not auto-mark and has a grandparent. A non-auto row with no
			// grandparent passes this check, but the AutoMarkAsRead test below then stops it.
			if (message == null || message.Read || (!AutoMarkAsRead && transform.parent != null && transform.parent.parent != null)) {
				return;
			}
			if (AutoMarkAsRead) {
				// The grandparent is treated as the visible viewport. Both corners of the row must
				// be inside it, so a row that is only partly visible is not marked read. For
				// example, with a viewport spanning y 0–500, a row at y 480–560 is not marked.
				Rect scrollRectWorldRect = RectTransformUtils.GetWorldRect(transform.parent.parent as RectTransform);
				Rect cellRectTransformWorldRect = RectTransformUtils.GetWorldRect(transform as RectTransform);
				if (scrollRectWorldRect.Contains(cellRectTransformWorldRect.min) && scrollRectWorldRect.Contains(cellRectTransformWorldRect.max)) {
					MarkAsReadRemote();
				}
			}
		}

		protected void SetText(string path, string text) {
			TextMeshProUGUI textObject = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, path);
			// A missing child logs a warning and is skipped rather than throwing.
			if (textObject == null) {
				Debug.LogWarning("Unable to locate " + path);
				return;
			}
			textObject.text = text;
		}

		protected void SetActive(string path, bool active) {
			Transform pathObject = transform.FindChild(path);
			if (pathObject == null) {
				Debug.LogWarning("Unable to locate " + path);
				return;
			}
			// Calls SetActive only when the active state actually changes.
			if (pathObject.gameObject.activeSelf != active) {
				pathObject.gameObject.SetActive(active);
			}
		}

		public void OnClickDeleteMessage() {
			if (animator != null) {
				// When an Animator is present, the Dismiss clip is played from its start and
				// nothing is deleted here.
				animator.Play(Animator.StringToHash("Dismiss"), 0, 0);
			} else {
				DeleteMessage();
			}
		}

		public void OnClickOpen() {
			Button button = GameObjectUtils.FindChildComponent<Button>(transform, "Content/Button");
			if (button != null) {
				// Disables the button to stop repeat clicks; nothing in this class enables it
				// again.
				button.interactable = false;
			}
			if (Open != null) {
				Open(this);
			}
		}

		public void MarkAsRead() {
			// Sets the local flag and refreshes the row and the InboxUI without calling the
			// server.
			message.Read = true;
			UpdateItem();
			inboxUI.UpdateReadItem(message);
		}

		protected void MarkAsReadRemote() {
			MarkAsRead();
			// Marks the row read locally first. A successful reply is ignored, and a failed one
			// removes the row from the inbox.
			MessageAPI.Instance.ProcessMessage(message, false, (JSONObject successResponse) => {}, (string failureResponse) => {
				RemoveFromInbox();
			});
		}

		protected string GetElapsedTimeString(long timestamp) {
			// Timestamps are in seconds. A message timestamp ahead of the server clock is clamped
			// to zero, so now=1000 with timestamp=1060 shows a zero elapsed time.
			TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, ServerTimestampManager.NowTimestamp - timestamp));
			return Localization.GetShortTimeElapsed(span);
		}

		public void OnClickReject() {
			ProcessMessage(CTAs.Reject);
		}

		public void OnClickAccept() {
			Button button = GameObjectUtils.FindChildComponent<Button>(transform, "Content/Button");
			if (button != null) {
				button.interactable = false;
			}
			// Disables the same Content/Button as OnClickOpen before the subclass handles Accept.
			ProcessMessage(CTAs.Open);
		}

		public Poker.Client.Messages.Message Message {
			get{ return message; }
		}

		//==================================================================================================================================================

		// Overridables...

		public abstract bool AutoMarkAsRead {
			get;
		}

		public virtual bool CanProcess {
			// Returns false unless a subclass overrides it.
			get{ return false; }
		}
	}
}
