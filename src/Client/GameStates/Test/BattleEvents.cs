/*
 * A lazily created singleton event hub; Raise passes a battle started or ended event and an
 * optional parameter to the current subscribers.
 */
using UnityEngine;

namespace Poker.Client.GameStates.Test
{
	public class BattleEvents
	{
		public delegate void EventHandler( Events battleEvent, object param );
		public event EventHandler BattleEvent;

		public enum Events
		{
			BattleStarted,
			BattleEnded
		}

		public void Raise( Events battleEvent, object param = null )
		{
			// Raising with no subscribers does nothing.
			if (BattleEvent != null) {
				BattleEvent( battleEvent, param );
			}
		}

		private static BattleEvents instance;

		/// <summary>
		/// The constructor is public, so instances separate from Instance can exist, each with its
		/// own subscribers.
		/// </summary>
		public BattleEvents() { }

		public static BattleEvents Instance 
		{
			get {
				if (instance == null) {
					instance = new BattleEvents();
				}
				return instance;
			}
		}
	}
}
