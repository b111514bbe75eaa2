/*
 * The event data of a popup button click: the id of the button.
 */
using System;

namespace gs.popup
{
	public class ButtonClickArgs : EventArgs
	{
		public readonly string Id;

		public ButtonClickArgs(string id)
		{
			Id = id;
		}
	}
}
