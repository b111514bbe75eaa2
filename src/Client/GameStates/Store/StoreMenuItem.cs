/*
 * Tags a store menu entry with its store type; Init and Dispose are empty.
 */
using UnityEngine;

namespace Poker.Client.GameStates.Store
{
	public class StoreMenuItem : MonoBehaviour {
		
		public StoreUI.StoreTypes StoreType;
		public StoreMenuItem ()
		{
		}
		
		public void Init()
		{
		}
		
		public void Dispose()
		{
		}
	}
}
