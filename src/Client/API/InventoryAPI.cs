/*
 * Global entry point for inventory expansion, always backed by the GameSparks implementation from
 * type initialization.
 */
using UnityEngine;

namespace Poker.Client.API
{
	public abstract class InventoryAPI
	{
		public static InventoryAPI Instance = new GameSparksInventoryAPI();
		public abstract void ExpandInventory(System.Action<JSONObject> success, System.Action<string> failure);
	}
}
