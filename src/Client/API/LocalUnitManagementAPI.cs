/*
 * Performs deck saves, unit sales, upgrades and promotions entirely against the local PlayerModel,
 * with all checks and prices worked out on the client. Every operation stores its callbacks in
 * fields, validates, changes the inventory and currency, and then saves the whole player. The
 * stored success callback fires only from OnPlayerSaveSuccess once that save completes. A failed
 * check calls the failure callback and returns before anything changes, because every check runs
 * before the first change.
 */
using UnityEngine;

using Poker.Shared.DataModel;
using Poker.Shared.Managers;


using Core;

namespace Poker.Client.API
{
	public class LocalUnitManagementAPI : UnitManagementAPI
	{
		public LocalUnitManagementAPI()
		{
		}

		override public void SaveDeck(PlayerCompanyVO playerCompanyVO, int companyIndex, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback)
		{
			// Callbacks are kept in fields because the result arrives later, through
			// OnPlayerSaveSuccess.
			this.successCallback = successCallback;
			this.failureCallback = failureCallback;

			// Only the total cost is checked here; the company itself is not written, so the save
			// stores whatever the PlayerModel already holds.
			if (playerCompanyVO.Cost > PlayerModel.Instance.DeckCostLimit)
			{
				if (failureCallback != null)
				{
					failureCallback(EDIT_DECK_FAILURE_ERROR_OVER_COST);
				}
				return;
			}
			
			PlayerModel.Instance.Save(OnPlayerSaveSuccess);
		}

		override public void SellUnits(StringList sellUnitIds, int sellPrice, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback)
		{
			this.successCallback = successCallback;
			this.failureCallback = failureCallback;

			// Validation and pricing share one loop; an unknown unit or a unit in a deck stops the
			// sale before any unit is removed.
			foreach (string unitID in sellUnitIds)
			{
				PlayerUnitVO unitToSell = PlayerModel.Instance.Inventory.GetUnit(unitID);
				if (unitToSell == null)
				{
					if (failureCallback != null)
					{
						failureCallback(UNIT_NOT_IN_INVENTORY);
					}
					return;
				}

				// Check if the unit is in a decks
				foreach (PlayerCompanyVO companyVO in PlayerModel.Instance.Companies)
				{
					int findIndex = companyVO.GetUnitIndex(unitToSell);
					if (findIndex != -1)
					{
						if (failureCallback != null)
						{
							failureCallback(TRYING_TO_SELL_UNIT_IN_DECK);
						}
						return;
					}
				}

				// Get sell price

				sellPrice += UnitManager.GetSellPrice(unitToSell.PlayerUnitDef.SellCurveId, unitToSell.Level, unitToSell.PlayerUnitDef.Tier);
			}

			// sellPrice is the starting amount, and each unit's curve price is added to it: 0 plus
			// 50 and 120 gives 170, which is passed negated as the sale amount.
			PlayerModel.Instance.Inventory.RemoveUnits(sellUnitIds);
			PlayerModel.Instance.SpendCurrency("UnitSale", Poker.Shared.DataModel.PlayerModel.CurrencyTypes.Soft, -sellPrice);

			PlayerModel.Instance.Save(OnPlayerSaveSuccess);
		}

		override public void UpgradeUnit(string upgradeUnitId, StringList scrapUnitIds, int upgradeCost, int newUnitXP, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback)
		{
			this.successCallback = successCallback;
			this.failureCallback = failureCallback;

			PlayerUnitVO playerUnit = PlayerModel.Instance.Inventory.GetUnit(upgradeUnitId);
			if (playerUnit == null)
			{
				if (failureCallback != null)
				{
					failureCallback(UNIT_NOT_IN_INVENTORY);
				}
				return;
			}
			
			if (playerUnit.Level >= playerUnit.PlayerUnitDef.MaxLevel)
			{
				if (failureCallback != null)
				{
					failureCallback(UPGRADE_UNIT_ALREADY_MAXED);
				}
				return;
			}

			if (scrapUnitIds.Count == 0)
			{
				if (failureCallback != null)
				{
					failureCallback(UNIT_LIST_EMPTY);
				}
				return;
			}

			// Validate the unit id
			PlayerUnitVO.List scrapUnits = new PlayerUnitVO.List();
			// Each scrap unit must exist and be in no company; the units are collected so that XP
			// and removal work on the same objects.
			foreach (string unitId in scrapUnitIds)
			{
				PlayerUnitVO playerUnitToScrap = PlayerModel.Instance.Inventory.GetUnit(unitId);
				if (playerUnitToScrap == null)
				{
					if (failureCallback != null)
					{
						failureCallback(UNIT_NOT_IN_INVENTORY);
					}
					return;
				}

				// Check if the playerUnitToScrap is in a decks
				foreach (PlayerCompanyVO companyVO in PlayerModel.Instance.Companies)
				{
					int findIndex = companyVO.GetUnitIndex(unitId);
					if (findIndex != -1)
					{
						if (failureCallback != null)
						{
							failureCallback(TRYING_TO_SCRAP_UNIT_IN_DECK);
						}
						return;
					}
				}

				scrapUnits.Add(playerUnitToScrap);
			}

			// Cost grows with the target's level and the number of scrapped units: level 3 with
			// two scrap units and the default multiplier of 100 costs 600.
			int totalUpgradeCost = playerUnit.Level * scrapUnitIds.Count * GameSettings.GetInt("UnitManagement", "unit_upgrade_cost_multiplier", 100);
			if (PlayerModel.Instance.SoftCurrency < totalUpgradeCost)
			{
				if (failureCallback != null)
				{
					failureCallback(INSUFFICIENT_FUNDS_TO_UPGRADE);
				}
				return;
			}

			float totalXP = 0;
			float xpBonus = 0;
			foreach (PlayerUnitVO playerUnitToScrap in scrapUnits)
			{
				if (playerUnitToScrap == null)
				{
					continue;
				}

				// The affinity bonus applies only when the target has an affinity group other than
				// None and the scrap unit shares it; the setting is multiplied directly onto the
				// generated XP.
				float xpBonusPercentage = (playerUnit.UnitDef.AffinityGroup != AffinityGroups.None && playerUnitToScrap.UnitDef.AffinityGroup == playerUnit.UnitDef.AffinityGroup) ? GameSettings.GetFloat("UnitManagement", "unit_upgrade_affinity_bonus_percentage") : 0.0f;
				float generatedXP = UnitManager.GetGeneratedXP(playerUnitToScrap.PlayerUnitDef.SalvageCurveId, playerUnitToScrap.Level, playerUnitToScrap.PlayerUnitDef.Tier);
				xpBonus += generatedXP * xpBonusPercentage;
				totalXP += generatedXP;
			}

			// Base XP and bonus are rounded up separately, so each can add at most one extra
			// point.
			int addedXP = Mathf.CeilToInt(totalXP) + Mathf.CeilToInt(xpBonus);
			int finalXP = addedXP + playerUnit.XP;

			// Check to see if playerUnit will be leveling up.
			// If so, check for overage and reduce added XP
			if (finalXP > playerUnit.PlayerUnitDef.MaxXP)
			{
				// XP is capped at MaxXP: with 900 XP, a maximum of 1000 and 250 added, the overage
				// is 150, so only 100 is added.
				int overage = finalXP - playerUnit.PlayerUnitDef.MaxXP;
				addedXP -= overage;
			}

			playerUnit.SetXP(playerUnit.XP + addedXP);

			PlayerModel.Instance.Inventory.RemoveUnits(scrapUnits);
			PlayerModel.Instance.SpendCurrency("UnitUpgrade", Poker.Shared.DataModel.PlayerModel.CurrencyTypes.Soft, totalUpgradeCost);
			PlayerModel.Instance.Save(OnPlayerSaveSuccess);
		}

		override public void PromoteUnit(string uniqueUnitID, StringList materialUniqueUnitIDs, int promotionCost, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback)
		{
			this.successCallback = successCallback;
			this.failureCallback = failureCallback;

			PlayerUnitVO unitToPromote = PlayerModel.Instance.Inventory.GetUnit(uniqueUnitID);
			if (unitToPromote == null)
			{
				if (failureCallback != null)
				{
					failureCallback(UNIT_NOT_IN_INVENTORY);
				}
				return;
			}

			// The price is the field promotion cost of the target definition, looked up through
			// the unit's promotion target id.
			PlayerUnitDef promotedUnitDef = UnitManager.GetPlayerUnitDef(unitToPromote.PlayerUnitDef.PromotionTargetUnitID);

			FieldPromotionDef fieldPromotionChart = FieldPromotionManager.GetFieldPromotionDef(promotedUnitDef.Id);

			if (PlayerModel.Instance.SoftCurrency < fieldPromotionChart.Cost)
			{
				if (failureCallback != null)
				{
					failureCallback(INSUFFICIENT_FUNDS_TO_PROMOTE);
				}
				return;
			}


			// Check if the unit is missing
			foreach (string unitID in materialUniqueUnitIDs)
			{
				// Materials are only checked for presence in the inventory, and all of them are
				// checked before any currency is spent.
				if (PlayerModel.Instance.Inventory.GetUnit(unitID) == null)
				{
					if (failureCallback != null)
					{
						failureCallback(PROMOTION_MATERIAL_MISSING);
					}
					return;
				}
			}

			PlayerModel.Instance.SpendCurrency("FieldPromotion", Poker.Shared.DataModel.PlayerModel.CurrencyTypes.Soft, fieldPromotionChart.Cost);

			// remove cards from collection

			for (int j = 0; j < materialUniqueUnitIDs.Count; j++)
			{
				PlayerModel.Instance.Inventory.RemoveUnit(materialUniqueUnitIDs[j]);
			}
			RemoveUnitsFromCompanies(materialUniqueUnitIDs);

			// promote and set level to new min level
			unitToPromote.ChangeUnit(promotedUnitDef.Id, promotedUnitDef.MinLevel);

			// The same unit object is changed in place, so the history records the new definition
			// id.
			PlayerModel.Instance.Inventory.UnitHistoryVO.AddUnitToHistory(promotedUnitDef.Id);

			PlayerModel.Instance.Save(OnPlayerSaveSuccess);
		}

		override public void MarkUnitsAsViewed(StringList viewedUnitIds, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback)
		{
		}

		private void OnPlayerSaveSuccess(JSONObject result)
		{
			if(successCallback != null)
			{
				// The field is cleared before the call, so a stored callback fires at most once
				// even if another save completes later.
				SuccessCallbackDelegate callback = successCallback;
				successCallback = null;
				callback(result);
			}

			failureCallback = null;
		}
	}
}
