/*
 * Backend contract for changing the player's units: saving a deck into a company slot, selling
 * units for a price, upgrading one unit by scrapping others, promoting a unit with materials, and
 * marking units as viewed. Every call reports through a success delegate with the backend JSON or
 * a failure delegate with a string, which may be one of the codes below. Instance uses a local
 * implementation in the Local environment and GameSparks elsewhere, cached on first access.
 */
using Poker.Client.API.Impl;
using Poker.Shared.DataModel;
using Core;
using System;

namespace Poker.Client.API
{
	public abstract class UnitManagementAPI : BaseAPI
	{
        public delegate void SuccessCallbackDelegate(JSONObject response);
        public delegate void FailureCallbackDelegate(String response);

		/// <summary>
		/// These codes only have meaning for this API. For example, "100" here is
		/// INVALID_USER_DATA, while MessageAPI uses the same digits for ALLY_LIMIT_REACHED, so
		/// always compare against this class's constants.
		/// </summary>
		public const String INVALID_PARAMETERS = "99";
		public const String INVALID_USER_DATA = "100";
		public const String INVALID_DECK_INDEX = "101";
		public const String INVALID_INVENTORY = "110";
		public const String EDIT_DECK_FAILURE_ERROR_INVALID_DECK_LENGTH = "120";
		public const String EDIT_DECK_FAILURE_ERROR_INVALID_DECK_NOACE = "130";
		public const String UNIT_NOT_IN_INVENTORY = "140";
		public const String UNIT_DOES_NOT_EXIST = "150";
		public const String EDIT_DECK_FAILURE_ERROR_OVER_COST = "160";
		public const String UNIT_LIST_EMPTY = "180";
		public const String DUPLICATE_UNIT_IN_SELL_LIST = "190";
		public const String TRYING_TO_SELL_UNIT_IN_DECK = "200";
		public const String TRYING_TO_SELL_UNIT_IN_FORTRESS = "210";
		public const String UPGRADE_UNIT_ALREADY_MAXED = "230";
		public const String DUPLICATE_UNIT_IN_SCRAP_LIST = "240";
		public const String TRYING_TO_SCRAP_UNIT_IN_DECK = "250";
		public const String TRYING_TO_SCRAP_UNIT_IN_FORTRESS = "260";
		public const String INSUFFICIENT_FUNDS_TO_UPGRADE = "270";
		public const String INVALID_SCRAP_UNIT_LIST_LENGTH = "280";
		public const String UPGRADE_UNIT_AND_SCRAP_THE_SAME = "290";
		public const String PROMOTION_UNIT_NOT_MAX_LEVEL = "300";
		public const String INSUFFICIENT_FUNDS_TO_PROMOTE = "310";
		public const String PROMOTION_DATA_NOT_FOUND = "320";
		public const String PROMOTION_MATERIALS_EMPTY = "330";
		public const String PROMOTION_MATERIAL_COUNT_MISMATCH = "340";
		public const String DUPLICATE_UNIT_IN_PROMOTION_MATERIAL_LIST = "350";
		public const String PROMOTION_MATERIAL_NOT_IN_RECIPE = "360";
		public const String PROMOTION_MATERIAL_MISSING = "370";
		public const String UNIT_IS_NOT_PROMOTABLE = "380";

		private static UnitManagementAPI instance = null;
		
		public static UnitManagementAPI Instance
		{
			get
			{
				if (instance == null)
				{
					Core.Environment.Environments env = Core.Environment.Instance.CurrentEnvironment;
					switch(env)
					{
                        case Core.Environment.Environments.Local:
						    instance = new LocalUnitManagementAPI();
						    break;
					    default:
						    instance = new GameSparksUnitManagementAPI();
						    break;	
					}
				}
				return instance;
			}
		}

        /// <summary>
        /// Held so implementations can call the caller's handlers after the asynchronous request
        /// returns.
        /// </summary>
        protected SuccessCallbackDelegate successCallback;
        protected FailureCallbackDelegate failureCallback;

        protected UnitManagementAPI()
        {
        }

		public abstract void SaveDeck(PlayerCompanyVO playerCompanyVO, int companyIndex, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback);

        public abstract void SellUnits(StringList sellUnitIds, int sellPrice,
		    SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback);

		/// <summary>
		/// upgradeCost and newUnitXP come from the caller. The failure codes above cover an upgrade
		/// unit that is also in the scrap list, duplicate scrap entries, a bad scrap list length,
		/// scrapping units still in a deck or fortress, a maxed unit and insufficient funds.
		/// </summary>
		public abstract void UpgradeUnit(String upgradeUnitId, StringList scrapUnitIds, int upgradeCost, int newUnitXP,
            SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback);
		
		/// <summary>
		/// The PROMOTION_ codes above name the ways the material list can fail, such as a count
		/// mismatch, duplicates, or materials missing from or not in the recipe.
		/// </summary>
		public abstract void PromoteUnit(String uniqueUnitID, StringList materialUniqueUnitIDs, int promotionCost, 
                                        SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback);

		public abstract void MarkUnitsAsViewed(StringList viewedUnitIds, 
            SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback);

		/// <summary>
		/// Spent units leave every deck, the empty unit taking their slots, and the cached
		/// fortress, as they leave the server's save.
		/// </summary>
		protected static void RemoveUnitsFromCompanies(StringList unitIds)
		{
			foreach (PlayerCompanyVO company in PlayerModel.Instance.Companies)
			{
				foreach (string unitId in unitIds)
				{
					int index = company.GetUnitIndex(unitId);
					if (index >= 0)
					{
						company.Deck.SetUnit(index, PlayerModel.EMPTY_UNIT_UNIQUE_ID);
					}
				}
			}

			if (PlayerModel.Instance.FortressVO != null)
			{
				PlayerModel.Instance.FortressVO.GenerateUnitVO();
			}
		}
	}
}
