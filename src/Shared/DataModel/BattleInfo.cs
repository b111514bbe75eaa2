/*
 * Carries the setup of one battle, chosen before it starts. BattleModel.Init reads the allied
 * commander's award from it and stores it on the battle result.
 */
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
    public class BattleInfo
    {
        public string MissionId;
        public AlliedCommander AlliedCommander;
        public int SocialCurrencyReward;
        public float CoinBonusMultiplier;
        public float XPYieldBonusMultiplier;
        public bool IsPvP;
        public PlayerProfile PvPOpponentProfile;
        public bool IsMissionNew;

        public BattleInfo()
        {
        }
    }
}
