/*
 * Adds no behavior of its own; entering it runs only the BasePopupState logic, with the given
 * state data passed through.
 */
using System.Collections;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.UI
{
	/// <summary>
	/// On entering this state, the popup stack is immediately closed.
	/// </summary>
	public class EmptyPopupState : BasePopupState
	{
		public EmptyPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}
	}
}
