/*
 * Declares a BattleSimulation type with only an empty constructor.
 */
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
public class BattleSimulation
{
	public BattleSimulation()
	{
	}
}
}
