#if UNITY_EDITOR || UNITY_ANDROID || UNITY_IOS

using System;
using Core;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;
using GameSparks.Api.Requests;

namespace Poker.Client.API
{
	public class GameSparksUnitManagementAPI : UnitManagementAPI
	{
		public GameSparksUnitManagementAPI ()
		{
		}

		override public void SaveDeck(PlayerCompanyVO playerCompanyVO, int companyIndex, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback)
		{
			LogEventRequest request = new LogEventRequest ();

			request.SetEventKey ("updateUserDeck");

			JSONObject jsonData = new JSONObject ();
			
			jsonData.AddField ("index", companyIndex);

			JSONObject units = new JSONObject ();
			foreach (PlayerUnitVO unit in playerCompanyVO.GetUnitsInDeck (true)) 
			{
				units.Add (unit.Id);
			}
			jsonData.AddField ("unitIds", units);
			
			request.SetEventAttribute ("deck", jsonData.ToString ());
			
			LogEvent (request,
			          (response) =>
			          {
				Poker.Shared.Managers.ServerTimestampManager.Update (response);
				
				if (successCallback != null)
				{
					successCallback.Invoke (response);
				}
			}, 
			(response) =>
			          {
				if (failureCallback != null)
				{
					failureCallback.Invoke (response);
				}
			}, true, new StringList(){EDIT_DECK_FAILURE_ERROR_INVALID_DECK_NOACE, EDIT_DECK_FAILURE_ERROR_OVER_COST});
		}

		override public void SellUnits(StringList sellUnitIds, int sellPrice, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback)
		{
			LogEventRequest request = new LogEventRequest ();
			request.SetEventKey ("sellUnits");

			JSONObject jsonObj = new JSONObject ();
			jsonObj.AddField ("sellPrice", sellPrice);

			JSONObject idsJSONArray = new JSONObject ();
			foreach (string id in sellUnitIds) 
			{
				idsJSONArray.Add (id);
			}
			jsonObj.AddField ("unitIds", idsJSONArray);

			request.SetEventAttribute ("data", jsonObj.ToString());
			LogEvent(request,
			          (response) =>
			          {
				StringList soldUnitIds = new StringList();

				foreach (JSONObject o in response["soldUnitIds"].list)
				{
					soldUnitIds.Add(o.str);
				}

				int totalSellPrice = JSONUtils.Integer(response, "totalSellPrice");

				PlayerModel.Instance.Inventory.RemoveUnits(soldUnitIds);
				PlayerModel.Instance.SpendCurrency("UnitSale", Poker.Shared.DataModel.PlayerModel.CurrencyTypes.Soft, -totalSellPrice);

				Poker.Shared.Managers.ServerTimestampManager.Update (response);
				if (successCallback != null)
				{
					successCallback.Invoke (response);
				}
			}, 
			(response) =>
					  {
				if (failureCallback != null)
				{
					failureCallback.Invoke (response);
				}
			}, true, new StringList(){TRYING_TO_SELL_UNIT_IN_DECK, TRYING_TO_SELL_UNIT_IN_FORTRESS});
		}

		override public void UpgradeUnit(string upgradeUnitId, StringList scrapUnitIds, int upgradeCost, int newUnitXP, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback)
		{
			var unitToUpgrade = PlayerModel.Instance.Inventory.GetUnit(upgradeUnitId);
			if (unitToUpgrade == null)
			{
				if (failureCallback != null)
				{
					failureCallback(UNIT_NOT_IN_INVENTORY);
				}
				return;
			}

			if (unitToUpgrade.Level >= unitToUpgrade.PlayerUnitDef.MaxLevel)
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

			LogEventRequest request = new LogEventRequest ();
			request.SetEventKey("upgradeUnit");

			JSONObject jsonObj = new JSONObject ();
			jsonObj.AddField("upgradeUnitId", upgradeUnitId);
			jsonObj.AddField("upgradeCost", upgradeCost);
			jsonObj.AddField("newUnitXP", newUnitXP);

			JSONObject scrapIdsJSONArray = new JSONObject ();
			foreach (string id in scrapUnitIds)
			{
				scrapIdsJSONArray.Add(id);
			}
			jsonObj.AddField("scrapUnitIds", scrapIdsJSONArray);

			request.SetEventAttribute ("data", jsonObj.ToString());

			LogEvent(request,
			         (response) =>
			         {
				StringList scrappedUnitIds = new StringList();

				foreach (JSONObject o in response["scrappedUnitIds"].list)
				{
					scrappedUnitIds.Add(o.str);
				}

				PlayerModel.Instance.Inventory.RemoveUnits(scrappedUnitIds);

				int serverUpgradeCost = JSONUtils.Integer(response, "upgradeCost");
				PlayerModel.Instance.SpendCurrency("UnitUpgrade", Poker.Shared.DataModel.PlayerModel.CurrencyTypes.Soft, serverUpgradeCost);

				int serverNewUnitXP = JSONUtils.Integer(response, "newUnitXP");
				unitToUpgrade.SetXP(serverNewUnitXP);

				Poker.Shared.Managers.ServerTimestampManager.Update (response);
				if (successCallback != null)
				{
					successCallback.Invoke (response);
				}
			}, 
			         (response) =>
			         {
				if (failureCallback != null)
				{
					failureCallback.Invoke (response);
				}
			}, true, new StringList(){TRYING_TO_SCRAP_UNIT_IN_DECK, TRYING_TO_SCRAP_UNIT_IN_FORTRESS, UPGRADE_UNIT_ALREADY_MAXED, INSUFFICIENT_FUNDS_TO_UPGRADE});
		}

		override public void PromoteUnit(string uniqueUnitID, StringList materialUniqueUnitIDs, int promotionCost, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback)
		{
			PlayerUnitVO playerUnit = PlayerModel.Instance.Inventory.GetUnit(uniqueUnitID);
			if (playerUnit == null)
			{
				if (failureCallback != null)
				{
					failureCallback(UNIT_NOT_IN_INVENTORY);
				}
				return;
			}

			if (materialUniqueUnitIDs.Count == 0)
			{
				if (failureCallback != null)
				{
					failureCallback(UNIT_LIST_EMPTY);
				}
				return;
			}

			LogEventRequest request = new LogEventRequest ();
			request.SetEventKey("promoteUnit");

			JSONObject jsonObj = new JSONObject ();
			jsonObj.AddField("promotionUnitId", uniqueUnitID);
			jsonObj.AddField("promotionCost", promotionCost);

			JSONObject idsJSONArray = new JSONObject ();
			foreach (string id in materialUniqueUnitIDs)
			{
				idsJSONArray.Add(id);
			}
			jsonObj.AddField("promotionMaterialUnitIds", idsJSONArray);

			request.SetEventAttribute ("data", jsonObj.ToString());

			LogEvent(request,
			         (response) =>
			         {
				var promotionMaterialUnitIds = new StringList();

				foreach (JSONObject o in response["promotionMaterialUnitIds"].list)
				{
					promotionMaterialUnitIds.Add(o.str);
				}

				PlayerModel.Instance.Inventory.RemoveUnits(promotionMaterialUnitIds);
				RemoveUnitsFromCompanies(promotionMaterialUnitIds);

				int serverPromotionCost = JSONUtils.Integer(response, "promotionCost");
				PlayerModel.Instance.SpendCurrency("FieldPromotion", Poker.Shared.DataModel.PlayerModel.CurrencyTypes.Soft, serverPromotionCost);

				string newUnitID = JSONUtils.String(response, "newUnitId");
				int newUnitLevel = JSONUtils.Integer(response, "newUnitLevel");

				PlayerUnitVO promotedUnit = PlayerModel.Instance.Inventory.GetUnit(uniqueUnitID);
				promotedUnit.ChangeUnit(newUnitID, newUnitLevel);

				PlayerModel.Instance.Inventory.UnitHistoryVO.AddUnitToHistory(promotedUnit.UnitId);
				Poker.Shared.Managers.ServerTimestampManager.Update (response);
				if (successCallback != null)
				{
					successCallback.Invoke (response);
				}
			}, 
			         (response) =>
			         {
				if (failureCallback != null)
				{
					failureCallback.Invoke (response);
				}
			}, true, new StringList(){PROMOTION_UNIT_NOT_MAX_LEVEL, INSUFFICIENT_FUNDS_TO_PROMOTE, PROMOTION_MATERIAL_MISSING, UNIT_IS_NOT_PROMOTABLE});
		}

		override public void MarkUnitsAsViewed(StringList viewedUnitIds, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback)
		{
			if (viewedUnitIds.Count == 0)
			{
				if (failureCallback != null)
				{
					failureCallback(UNIT_LIST_EMPTY);
				}
				return;
			}

			LogEventRequest request = new LogEventRequest ();
			request.SetEventKey("markUnitsViewed");

			JSONObject jsonObj = new JSONObject ();

			JSONObject idsJSONArray = new JSONObject ();
			foreach (string id in viewedUnitIds)
			{
				idsJSONArray.Add(id);
			}
			jsonObj.AddField("viewedUnitIds", idsJSONArray);
			request.SetEventAttribute ("data", jsonObj.ToString());

			LogEvent(request,
			         (response) =>
			         {
				Poker.Shared.Managers.ServerTimestampManager.Update (response);
				if (successCallback != null)
				{
					successCallback.Invoke (response);
				}
			}, 
			         (response) =>
			         {
				if (failureCallback != null)
				{
					failureCallback.Invoke (response);
				}
			});
		}
	}
}

#endif
