/*
 * Stands in for the GameSparks SDK's availability event arguments: whether the connection to the
 * game server is up. The game only names the type in handler signatures.
 */
using System;

namespace GameSparks
{
	public class GameSparksAvailabilityEventArgs : EventArgs
	{
		public bool Available;

		public GameSparksAvailabilityEventArgs(bool available)
		{
			Available = available;
		}
	}
}
