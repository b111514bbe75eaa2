/*
 * The commands a debug build offers through the debug panel, by name and in the order they are
 * listed: win or lose the running battle at once, skip the tutorial, and open every mission.
 * Initialize builds the list once, after the game data has loaded.
 */
using System;
using System.Collections.Generic;
using Poker.Client.FTUE;
using Poker.Client.GameStates;
using Poker.Shared.Managers;

namespace Poker.Client.Utility
{
	public static class DebugCommands
	{
		private static List<KeyValuePair<string, Action>> commands;

		public static void Initialize()
		{
			if (commands != null)
			{
				return;
			}

			commands = new List<KeyValuePair<string, Action>>();
			Add("WinBattle", () => WithBattle(battle => battle.InstantWin()));
			Add("LoseBattle", () => WithBattle(battle => battle.InstantLoss()));
			Add("SkipTutorial", FTUEManager.SkipFTUE);
			Add("EnableAllMissions", () => MissionManager.DEBUG_EnableAllMissions = true);
		}

		public static List<KeyValuePair<string, Action>> Commands
		{
			get { return commands ?? new List<KeyValuePair<string, Action>>(); }
		}

		private static void Add(string name, Action command)
		{
			commands.Add(new KeyValuePair<string, Action>(name, command));
		}

		/// <summary>
		/// The battle commands do nothing outside a battle.
		/// </summary>
		private static void WithBattle(Action<BattleState> command)
		{
			BattleState battleState = GameStateController.Instance.StateMachine.CurrentState as BattleState;
			if (battleState != null)
			{
				command(battleState);
			}
		}
	}
}
