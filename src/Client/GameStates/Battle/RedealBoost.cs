/*
 * Redeals the whole board: activation discards every card in the model and the view, and when the
 * view reports the discard done the boost clears discards, starts a fresh battle round and
 * completes.
 */
using System;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
	[BoostDef("redeal")]
	public class RedealBoost : PokerBoost
	{
		public const String BOOST_DEF_ID = "redeal";

		public RedealBoost(BoostDef boostDef, BattleController battleController)
			: base(boostDef, battleController)
		{
		}

		public static Boolean Validator(BoostDef boostDef)
		{
			return true;
		}

		public override void Activate()
		{
			BattleController.BattleModel.PokerModel.DiscardAll();
			BattleController.PokerView.DiscardAll(true);
			BattleController.PokerView.ActionComplete += OnDiscardComplete;
		}

		public void OnDiscardComplete()
		{
			// Unsubscribes first so later view actions do not run this handler again.
			BattleController.PokerView.ActionComplete -= OnDiscardComplete;

			BattleController.BattleModel.PokerModel.ClearDiscards();
			BattleController.StartBattleRound();

			Complete(true);
		}

		public override void Deactivate()
		{
		}
	}
}
