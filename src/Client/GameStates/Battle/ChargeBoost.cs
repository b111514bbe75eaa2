/*
 * Defines the charge boost, which hands control to a ChargeBoostState: activation suspends the
 * running battle state, pushes the new state with this boost under the "boost" argument key, and
 * records an analytics event with the player level.
 */
using System;
using System.Collections;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.Analytics;

namespace Poker.Client.GameStates.Battle
{
	[BoostDef("charge")]
	public class ChargeBoost : PokerBoost
	{
		public const String BOOST_DEF_ID = "charge";

		public ChargeBoost(BoostDef boostDef, BattleController battleController)
			: base(boostDef, battleController)
		{
		}

		/// <summary>
		/// Selection cards need more than one step left before their progressive skill is maxed,
		/// while hand cards only need an unmaxed one; empty collections give false.
		/// </summary>
		public static Boolean Validator(BoostDef boostDef)
		{
			foreach (CardModel card in BattleController.Instance.BattleModel.PokerModel.SelectionCards)
			{
				if (card.IsProgressiveSkillMoreThanOneAwayFromMaxed)
				{
					return true;
				}
			}

			foreach (CardModel card in BattleController.Instance.BattleModel.PokerModel.Hand)
			{
				if (card.HasProgressiveSkill && !card.IsProgressiveSkillMaxed)
				{
					return true;
				}
			}

			return false;
		}

		public override void Activate()
		{
			BattleController.StateMachine.SuspendState();

			Hashtable args = new Hashtable();
			args.Add("boost", this);

			BattleController.StateMachine.ChangeState(new ChargeBoostState(BattleController, args));

			GameEventTracker.RecordGameEventImmediate("gameplay.boost.charge", "player level", PlayerModel.Instance.Level.ToString());
		}

		public override void Deactivate()
		{
		}
	}
}
