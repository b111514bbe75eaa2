/*
 * Wraps the base unit value object a battle unit is built from, keeping it in a protected field
 * for subclasses.
 */
namespace Poker.Shared.DataModel
{
    public class BattleUnitModel
    {
        public const string LOG_CATEGORY = "Battle Unit Model";

        protected BaseUnitVO baseUnitVO;

        public BattleUnitModel(BaseUnitVO baseUnitVO)
        {
            this.baseUnitVO = baseUnitVO;
        }

    }
}
