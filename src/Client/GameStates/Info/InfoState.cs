/*
 * Shows a modal message with one button that runs a caller-supplied action. The state has no
 * loader, data refresh or connection check, so it passes straight to preloading and initializing.
 * Initialization checks that the state data holds the text, the button label and the callback,
 * then hands them to the UI.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Poker.Client.Audio;

namespace Poker.Client.GameStates.Info
{
	public class InfoState : GameState<InfoUI>
	{
		public InfoState (GameStateController targetObject, Hashtable stateData) : base (targetObject, stateData) {}

		#region implemented abstract members of State<GameStateController>

		public override void OnInitialize (string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize (lastStateName, lastStateData, stateMachine);

			// Checks that the text, buttonText and callback keys are present with the given types
			// before they are cast and used.
			AssertStateData (new List<StateDataValidator> 
			{
				new StateDataValidator("text", typeof(string)),
				new StateDataValidator("buttonText", typeof(string)),
				new StateDataValidator("callback", typeof(Action))
			});

			ui.Init(stateData["text"] as string, stateData["buttonText"] as string, stateData["callback"] as Action);
			
			// Completing right away lets the state machine go on to the base state change.
			OnInitializeComplete();
		}

		public override void OnEnter (string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine) 
		{
			base.OnEnter (lastStateName, lastStateData, stateMachine);
		}

		public override void OnExit ()
		{
			base.OnExit ();
		}

		public override string GetUIPath () { return "UI/InfoUI"; }

		/// <summary>
		/// All of these flags are false, so the state machine skips the loader, refresh and
		/// connection stages for this state.
		/// </summary>
		public override bool ShowLoadingDoors
		{
			get{ return false; }
		}
		
		public override bool ShowSimpleLoader
		{
			get{ return false; }
		}


		public override AudioDef.LoadPreferences AudioLoadPreference
		{
			get{ return AudioDef.LoadPreferences.None; }
		}

		public override bool ForceInternetConnectionCheck
		{
			get{ return false; }
		}

		public override bool HandlesDataRefresh
		{
			get{ return false; }
		}

		#endregion
	}
}
