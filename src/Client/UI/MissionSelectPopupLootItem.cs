/*
 * Backs one loot slot. Initialize stores the unit the slot shows (null for empty and unknown
 * slots) and turns off dragging. Each touch raises ClickedEvent with the slot itself, so a single
 * handler can serve every slot.
 */
using Core;
using Poker.Shared.DataModel;
using UnityEngine;

namespace Poker.Client.UI
{
    public class MissionSelectPopupLootItem : DALVERONestedInputHandler
    {
        public delegate void ClickedDelegate(MissionSelectPopupLootItem cardContainer);
        public event ClickedDelegate ClickedEvent;

        private PlayerUnitVO playerUnitVO;
        public PlayerUnitVO PlayerUnitVO
        {
            get
            {
                return playerUnitVO;
            }
        }

        public void Initialize(PlayerUnitVO playerUnitVO)
        {
            this.playerUnitVO = playerUnitVO;
            dragEnabled = false;
        }

        protected override void TouchOccured()
        {
            base.TouchOccured();

            if (ClickedEvent != null)
            {
                ClickedEvent.Invoke(this);
            }
        }

        public void Dispose()
        {
            // Clear references
            playerUnitVO = null;
        }
    }
}
