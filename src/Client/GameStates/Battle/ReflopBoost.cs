/*
 * Replaces the selection cards: activation discards the selection and animates the discard, then a
 * chain of two ActionComplete handlers deals a new selection, reveals it, reactivates selection
 * for the current round and clears holds before completing the boost.
 */
using System;
using Core;
using Poker.Client.Analytics;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
	[BoostDef("reflop")]
	public class ReflopBoost : PokerBoost
	{
		public const String BOOST_DEF_ID = "reflop";

		public ReflopBoost(BoostDef boostDef, BattleController battleController)
			: base(boostDef, battleController)
		{
		}

		public static Boolean Validator(BoostDef boostDef)
		{
			return true;
		}

		public override void Activate()
		{
			BattleController.BattleModel.PokerModel.DiscardSelection();
			// The handler is attached before DiscardAll runs, so a completion raised synchronously
			// by that call is still seen.
			BattleController.PokerView.ActionComplete += OnDiscardComplete;
			BattleController.PokerView.DiscardAll(false);

			GameEventTracker.RecordGameEventImmediate("gameplay.boost.reflop", "player level", PlayerModel.Instance.Level.ToString());
		}

		public void OnDiscardComplete()
		{
			BattleController.PokerView.ActionComplete -= OnDiscardComplete;

			BattleController.BattleModel.PokerModel.ClearDiscards();
			BattleController.BattleModel.PokerModel.PerformCardSelectionDeal();
			BattleController.PokerView.ActionComplete += OnSelectionRevealed;
			BattleController.PokerView.RevealSelectionCards();
		}

		private void OnSelectionRevealed()
		{
			// Each handler detaches itself, since the view's ActionComplete event is shared by
			// every step of the chain.
			BattleController.PokerView.ActionComplete -= OnSelectionRevealed;

			BattleController.PokerView.ActivateCardSelection(BattleController.BattleModel.PokerModel.CurrentRound, false);
			BattleController.PokerView.ClearHolds();

			Complete(true);
		}

		public override void Deactivate()
		{
		}
	}
}
