/*
 * Base for unit-info stat panels: UpdateView stores the player unit and the PvP unit for
 * subclasses to read, Show changes the GameObject's active state only when it differs, and Init
 * and Dispose are empty hooks for overrides.
 */
using Core;
using Poker.Client.Audio;
using Poker.Shared.DataModel;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates.Shared.UnitInfo
{
    public class BaseUnitInfoStatView : MonoBehaviour
    {
        protected PlayerUnitVO playerUnitVO;
        protected EnemyUnitVO pvpUnitVO;

        public virtual void Init()
        {

        }

        public virtual void UpdateView(PlayerUnitVO playerUnitVO, EnemyUnitVO pvpUnitVO)
        {
            this.playerUnitVO = playerUnitVO;
            this.pvpUnitVO = pvpUnitVO;
        }

        public virtual void Show(bool show)
        {
            if (gameObject.activeSelf == show)
            {
                return;
            }

            gameObject.SetActive(show);
        }

		public virtual void Dispose()
		{
			
		}
    }
}
