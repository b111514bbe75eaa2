/*
 * Base for overlay popup states. It keeps a list of the popups a subclass creates and registers,
 * and hides them all when the state exits. Each hide reports back through the virtual
 * OnPopupHidden, where subclasses run their result callbacks. The delegate type declared here is
 * how stateData callbacks receive the state that produced them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.WorldMap;
using Poker.Client.UI;

namespace Poker.Client.UI
{
	public class BasePopupState : State<OverlayUI>
	{
		public delegate void PopupStateCallbackDelegate(BasePopupState popupState);

		/// <summary>
		/// Null until the first RegisterPopup. Hide and unregister both treat null as empty.
		/// </summary>
		protected List<Popup> registeredPopups;


		public BasePopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}


		protected void RegisterPopup(Popup p)
		{
			if (this.registeredPopups == null)
			{
				this.registeredPopups = new List<Popup>();
			}
			// No duplicate check is made. The same popup registered twice would be hidden twice.
			this.registeredPopups.Add(p);
		}


		protected void UnRegisterPopup(Popup p)
		{
			if (this.registeredPopups != null)
			{
                // Only the first entry that equals p is removed, and a popup that was never
                // registered is ignored.
                Popup popup = this.registeredPopups.Find(x => x.Equals(p));
                if(popup != null)
				{
					this.registeredPopups.Remove(popup);
				}
			}
		}


		/// <summary>
		/// Hides any registered popups from this state-machine.
		/// </summary>
		protected void HideRegisteredPopups()
		{
			if (this.registeredPopups != null && this.registeredPopups.Count > 0)
			{
				// Each popup is removed before Hide is called, so a hide that finishes at once and
				// re-enters this method cannot process the same popup twice.
				while (this.registeredPopups.Count > 0)
				{
					Popup p = this.registeredPopups[0];
					this.registeredPopups.RemoveAt(0);
					p.Hide(OnPopupHidden);
				}
			}
		}


		protected virtual void OnPopupHidden(Popup popup)
		{
		}


		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
		}


		public override void OnExit()
		{
			base.OnExit();
			// Base exit runs first, then the popups are hidden, and their OnPopupHidden results
			// arrive after that.
			this.HideRegisteredPopups();
		}
	}
}
