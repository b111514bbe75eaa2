/*
 * Defines the hold boost, which suspends the current battle state, pushes a HoldBoostState
 * carrying this boost under the "boost" key, then logs the player level for analytics.
 */
using System;
using System.Collections;
using Core;
using Poker.Client.Analytics;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
	[BoostDef("hold")]
	public class HoldBoost : PokerBoost
	{
		public const String BOOST_DEF_ID = "hold";

		public HoldBoost(BoostDef boostDef, BattleController battleController)
			: base(boostDef, battleController)
		{
		}

		/// <summary>
		/// Refused once cards are already held; otherwise allowed only while the current round is 0
		/// or 1.
		/// </summary>
		public static Boolean Validator(BoostDef boostDef)
		{
			if (BattleController.Instance.BattleModel.PokerModel.AreCardsHeld)
			{
				return false;
			}

			return BattleController.Instance.BattleModel.PokerModel.CurrentRound < 2;
		}

		public override void Activate()
		{
			BattleController.StateMachine.SuspendState();

			Hashtable args = new Hashtable();
			args.Add("boost", this);

			BattleController.StateMachine.ChangeState(new HoldBoostState(BattleController, args));

			GameEventTracker.RecordGameEventImmediate("gameplay.boost.hold", "player level", PlayerModel.Instance.Level.ToString());
		}

		public override void Deactivate()
		{
		}
	}
}
