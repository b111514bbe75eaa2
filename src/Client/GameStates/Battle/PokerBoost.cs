/*
 * Base for battle boosts, adding the BattleController that each subclass uses to reach the battle
 * model, view and state machine.
 */
using Poker.Shared.DataModel;
using UnityEngine;
using Core;
using Poker.Shared.Managers;
using Poker.Client.FX;

namespace Poker.Client.GameStates.Battle
{
	public abstract class PokerBoost : Boost
	{
		public readonly BattleController BattleController;

		public PokerBoost(BoostDef boostDef, BattleController battleContoller)
			: base(boostDef)
		{
			BattleController = battleContoller;
		}

	}
}
