/*
 * Runs the find-allies screen: it loads the FindAlliesUI prefab with a simple loader and no audio
 * preload, connection check or data refresh. ESC is bound to Back on every entry. OnExit, Back and
 * InviteAlly each remove that binding. The UI calls InviteAlly, which records a direct-invite
 * counter, sends the invite and, once the server answers, runs the UI's callback and then shows an
 * "invite sent" popup.
 */
using GameSparks.Core;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.API;
using Poker.Client.Audio;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.GameStates.Social {
	public class FindAlliesState : GameState<FindAlliesUI> {

		// Constructors...

		public FindAlliesState(GameStateController targetObject, System.Collections.Hashtable stateData) : base(targetObject, stateData) {}

		//==================================================================================================================================================
		// GameState Overridden Functions...

		public override void OnInitialize(string lastStateName, System.Collections.Hashtable lastStateData, StateMachine<GameStateController> stateMachine) {
			base.OnInitialize(lastStateName, lastStateData, stateMachine);
			// Nothing is loaded first, so initialization is reported complete at once.
			OnInitializeComplete();
		}

		public override void OnEnter(string lastStateName, System.Collections.Hashtable lastStateData, StateMachine<GameStateController> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			// The listener is added each time the state is entered, so every path that leaves the
			// state removes it again.
			ESCKeyHandler.AddListener(Back);
		}

		//==================================================================================================================================================
		// Public Functions...

		public void InviteAlly(string targetPlayerProfileId, System.Action allyInvitedCallback) {
			ESCKeyHandler.RemoveListener(Back);
			PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.DirectFriendInvite);
			// The bool reply is ignored: the callback and the confirmation popup run for whatever
			// result comes back.
			MessageAPI.Instance.SendAllyInvite(targetPlayerProfileId, (bool response) => {
				allyInvitedCallback();
				OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("friend_invite_sent"), Localization.Get("ok"), null, null);
			});
		}

		public void Back() {
			// While ESCKeyHandler.CanExitState is false, Back does nothing and the state stays on
			// the stack.
			if (!ESCKeyHandler.CanExitState)
				return;

			ESCKeyHandler.RemoveListener(Back);
			// The listener is dropped before PopState, so ESC no longer reaches this state once it
			// is off the stack.
			TargetObject.StateMachine.PopState();
		}

		//==================================================================================================================================================

		// Overrides...

		public override void OnExit() {
			ESCKeyHandler.RemoveListener(Back);
			base.OnExit();
		}

		//==================================================================================================================================================

		// Getters...

		public override string GetUIPath() {
			// Resource path of the prefab this state loads as its UI.
			return "UI/Social/FindAllies/FindAlliesUI";
		}

		//==================================================================================================================================================
		// UIGameState Overridden Functions...

		public override bool ShowLoadingDoors {
			get { return false;	}
		}

		/// <summary>
		/// Uses the simple loader rather than the loading doors (ShowLoadingDoors is false).
		/// </summary>
		public override bool ShowSimpleLoader {
			get { return true; }
		}

		public override Poker.Client.Audio.AudioDef.LoadPreferences AudioLoadPreference {
			get { return AudioDef.LoadPreferences.None; }
		}

		public override bool ForceInternetConnectionCheck {
			get { return false; }
		}

		public override bool HandlesDataRefresh {
			get { return false; }
		}
	}
}
