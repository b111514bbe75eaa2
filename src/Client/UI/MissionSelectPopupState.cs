/*
 * Asks the player how to run one mission (play, autoplay or cancel) and reports the choice through
 * callbacks supplied in state data. The button handler only records the mode and completes. The
 * matching callback runs in OnPopupHidden with the mission id, and a false result from play or
 * autoplay triggers the failure callback.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Core;

using Poker;
using Poker.Client;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.UI
{
	public class MissionSelectPopupState : BasePopupState
	{
		public const string LOG_CATEGORY = "MOTD Popup State";

		/// <summary>
		/// Returns whether the mission start succeeded; the value is used only for play and
		/// autoplay.
		/// </summary>
		public delegate bool MissionSelectCallback(string missionId);

		private MissionSelectCallback playSelectedCallback;
		private MissionSelectCallback autoplaySelectedCallback;
		private MissionSelectCallback cancelSelectedCallback;
		private MissionSelectCallback missionStartFailedCallback;

		private string missionId;

		private MissionSelectPopup popup;
		/// <summary>
		/// Defaults to Cancel, so a hide with no selection runs the cancel callback.
		/// </summary>
		private MissionSelectPopup.MissionModes selectedMode = MissionSelectPopup.MissionModes.Cancel;

		public MissionSelectPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData) { }

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			// The mission id and all four callbacks are required entries.
			AssertStateData(new List<StateDataValidator> {
				new StateDataValidator("missionId", typeof(string)),
				new StateDataValidator("playCallback", typeof(MissionSelectCallback)),
				new StateDataValidator("autoplayCallback", typeof(MissionSelectCallback)),
				new StateDataValidator("cancelCallback", typeof(MissionSelectCallback)),
				new StateDataValidator("missionStartFailedCallback", typeof(MissionSelectCallback))
			});

			this.playSelectedCallback = stateData["playCallback"] as MissionSelectCallback;
			this.autoplaySelectedCallback = stateData["autoplayCallback"] as MissionSelectCallback;
			this.cancelSelectedCallback = stateData["cancelCallback"] as MissionSelectCallback;
			this.missionStartFailedCallback = stateData["missionStartFailedCallback"] as MissionSelectCallback;
			this.missionId = stateData["missionId"] as string;

			// Optional; when the entry is absent the intro is not animated.
			bool animateIntro = stateData.ContainsKey("animateIntro") && (bool)stateData["animateIntro"];

			this.popup = (MissionSelectPopup)TargetObject.CreatePopup(MissionSelectPopup.UniqueID);
			RegisterPopup(this.popup);

			this.popup.Initialize(this.missionId, animateIntro, OnSelectionMade);

			this.popup.Show();
		}

		/// <summary>
		/// Passes the resume on to the popup, which is null only before OnEnter has run.
		/// </summary>
		public override void Resume() {
			base.Resume();
			if (this.popup != null) {
				this.popup.Resume();
			}
		}

		private void OnSelectionMade(MissionSelectPopup.MissionModes mode) {
			this.selectedMode = mode;
			Complete();
		}

		public override void OnExit() {
			base.OnExit();
		}

		protected override void OnPopupHidden(Popup popup) {
			base.OnPopupHidden(popup);

			// Each branch nulls all three selection callbacks before invoking one, so at most one
			// selection callback ever runs even if the popup hides again; the failure callback is
			// kept.
			switch (this.selectedMode) {
				case MissionSelectPopup.MissionModes.Battle:
					if (this.playSelectedCallback != null) {
						MissionSelectCallback handler = this.playSelectedCallback;
						this.playSelectedCallback = null;
						this.autoplaySelectedCallback = null;
						this.cancelSelectedCallback = null;

						// Example: play is chosen but the handler returns false, so
						// missionStartFailedCallback receives the same mission id.
						bool success = handler(this.missionId);
						if (!success && this.missionStartFailedCallback != null) {
							this.missionStartFailedCallback(this.missionId);
						}
					}
					break;
				case MissionSelectPopup.MissionModes.Auto:
					if (this.autoplaySelectedCallback != null) {
						MissionSelectCallback handler = this.autoplaySelectedCallback;
						this.autoplaySelectedCallback = null;
						this.playSelectedCallback = null;
						this.cancelSelectedCallback = null;

						bool success = handler(this.missionId);
						if (!success && this.missionStartFailedCallback != null) {
							this.missionStartFailedCallback(this.missionId);
						}
					}
					break;
				case MissionSelectPopup.MissionModes.Cancel:
					if (this.cancelSelectedCallback != null) {
						MissionSelectCallback handler = this.cancelSelectedCallback;
						this.cancelSelectedCallback = null;
						this.playSelectedCallback = null;
						this.autoplaySelectedCallback = null;

						// The cancel callback's return value is ignored.
						handler(this.missionId);
					}
					break;
			}
		}
	}
}
