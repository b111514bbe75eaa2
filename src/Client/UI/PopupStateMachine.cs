/*
 * A stack state machine over OverlayUI that holds the popup states and adds nothing to its base.
 */
using UnityEngine;
using Core;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.UI
{
	public class PopupStateMachine : StackStateMachine< OverlayUI>
	{
		public PopupStateMachine()
		{

		}
	}
}
