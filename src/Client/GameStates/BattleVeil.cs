/*
 * Unity component whose OnTweenedOut callback does nothing when it is invoked.
 */
using UnityEngine;
using Poker.Client.GameStates.Battle;

namespace Poker.Client.GameStates
{
	public class BattleVeil : MonoBehaviour
	{
		//=============================================================================================================
		public void OnTweenedOut()
		{
		}
	}
}
