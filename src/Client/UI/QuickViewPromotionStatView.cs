/*
 * Fills a promotion material's stat panel with the number of owned units that could use that
 * material to promote. UpdateView stores the viewed material and then filters all inventory units
 * through ShouldRemoveUnit, which reads that stored material, so the field must be set before
 * filtering. A null material shows a not-discovered message instead.
 */
using UnityEngine;
using UnityEngine.UI;

using Log = Core.Logger;
using Core;
using Poker.Shared.DataModel;
using TMPro;
using Poker.Shared.Managers;

namespace Poker.Client.UI
{
	public class QuickViewPromotionStatView : MonoBehaviour
	{
		protected Transform cachedTransform;

		PlayerUnitVO playerUnitVO;
		BaseUnitDef playerUnitDef;

		TextMeshProUGUI promoMatUsageLabel;
		TextMeshProUGUI tapViewForInfoLabel;

		public virtual void Init()
		{
			cachedTransform = transform;

			promoMatUsageLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Text1");
			tapViewForInfoLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Text2");

		}

		public void UpdateView(PlayerUnitVO playerUnitVO)
		{
			// Handle the case where its locked
			this.playerUnitVO = playerUnitVO;

			if(playerUnitVO == null)
			{
				promoMatUsageLabel.text = Localization.Get("card_not_discovered");
				tapViewForInfoLabel.gameObject.SetActive(false);
				return;
			}

			tapViewForInfoLabel.gameObject.SetActive(true);

			// RemoveAll filters this list in place, leaving only the units the material can help
			// promote.
			PlayerUnitVO.List list = PlayerModel.Instance.Inventory.GetAllUnits();
			list.RemoveAll(ShouldRemoveUnit);

			// Zero, one and more units each use their own localization key; the count is placed
			// before a color tag so the text after it is drawn in white.
			if(list.Count == 0)
			{
				promoMatUsageLabel.text = Localization.Get("promo_stats_no_heroes");
			}
			else if(list.Count == 1)
			{
				promoMatUsageLabel.text = Localization.Get("promo_stats_has_heroes_one", new StringList() { list.Count + "<#FFFFFF>" });
			}
			else
			{
				promoMatUsageLabel.text = Localization.Get("promo_stats_has_heroes", new StringList() { list.Count + "<#FFFFFF>" });
			}
		}

		public virtual void Dispose()
		{

		}

		/// <summary>
		/// Keeps a unit only if it can be promoted, its promotion target has a field promotion
		/// definition, and that definition's material list has the viewed material's id.
		/// </summary>
		public bool ShouldRemoveUnit(PlayerUnitVO playerUnitVO)
		{
			if(playerUnitVO.PlayerUnitDef.CanBePromoted == false)
			{
				return true;
			}

			FieldPromotionDef fieldPromotionDef = FieldPromotionManager.GetFieldPromotionDef(playerUnitVO.PlayerUnitDef.PromotionTargetUnitID);

			if(fieldPromotionDef == null) 
			{
				return true;
			}

			return fieldPromotionDef.MaterialList.Exists (x => x == this.playerUnitVO.PlayerUnitDef.Id) == false;
		}
	}
}
