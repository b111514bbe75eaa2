/*
 * Holds a card's attack and recovery for the current hand. Each is kept both as the card's base
 * value and scaled by the hand-strength multiplier, all rounded up.
 */
using UnityEngine;

namespace Poker.Shared.DataModel
{
	public class PlayerUnitAction
    {
        public readonly CardModel CardModel;
        public readonly float Multiplier;
        public int TotalAttack;
        public int BaseAttack;
        public int TotalRecovery;
        public int BaseRecovery;

        private float handStrengthMultiplier;

		public PlayerUnitAction( CardModel cardModel, float handStrengthMultiplier)
		{
			this.CardModel = cardModel;
            this.handStrengthMultiplier = handStrengthMultiplier;
			Refresh();
		}

		/// <summary>
		/// Recomputes from the card's current stats, so call it again after those stats change.
		/// Example: ATK 33.2 with multiplier 1.5 gives BaseAttack 34 and TotalAttack ceil(49.8) =
		/// 50.
		/// </summary>
		public void Refresh()
		{
			var attackBase = this.CardModel.Stats["ATK"].Value;
            var recoveryBase = this.CardModel.PlayerUnitBattleModel.PlayerUnitVO.Recovery;
			BaseAttack = Mathf.CeilToInt(attackBase);
            BaseRecovery = Mathf.CeilToInt(recoveryBase);
			TotalAttack = Mathf.CeilToInt(attackBase * handStrengthMultiplier);
            TotalRecovery = Mathf.CeilToInt(recoveryBase * handStrengthMultiplier);
		}

		public override string ToString()
		{
			var output = "[PlayerUnitAttackModel]";
			output += "\n" + this.CardModel.PlayerUnitBattleModel.PlayerUnitVO.ToString();
			output += "\nBase Attack: " + BaseAttack;
			output += "\nTotal Attack: " + TotalAttack;
			return output;
		}
	}
}
