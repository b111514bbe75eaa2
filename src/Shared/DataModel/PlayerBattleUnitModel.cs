/*
 * Battle unit backed by a PlayerUnitVO. It exposes that VO and its definition with their own
 * types, and it tracks which action type the unit currently uses. That action type starts as the
 * definition's primary action type and can be changed with SetCurrentUnitActionType.
 */
using Core;

namespace Poker.Shared.DataModel
{
    public class PlayerBattleUnitModel : BattleUnitModel 
    {
        // Properties:
        public PlayerUnitVO PlayerUnitVO
        {
            get
            {
                // Returns null if baseUnitVO is not a PlayerUnitVO.
                return baseUnitVO as PlayerUnitVO;
            }
        }

        public PlayerUnitDef PlayerUnitDef
        {
            get
            {
                // Dereferences the cast directly, so it throws a NullReferenceException where the
                // PlayerUnitVO property would return null.
                return (baseUnitVO as PlayerUnitVO).PlayerUnitDef;
            }
        }

        // Other BattleUnitModel data.
        private string currentUnitActionType = "Unknown";
        public string CurrentUnitActionType
        {
            get
            {
                return currentUnitActionType;
            }
        }

        // Constructors:
        public PlayerBattleUnitModel(PlayerUnitVO playerUnitVO) : base(playerUnitVO) 
        {
            this.currentUnitActionType = playerUnitVO.PlayerUnitDef.PrimaryUnitActionType;
        }

        // Methods:
        public void SetCurrentUnitActionType(string unitActionType)
        {
            this.currentUnitActionType = unitActionType;
        }
    }
}
