/*
 * Describes one paid random-draw offer read from JSON. Attributed fields are filled by the JSON
 * serializer, then Deserialize adds the gacha and currency types and up to five promoted unit ids.
 * Prices come either from fixed single and ten-draw costs or from a comma-separated list read by
 * index. Two static comparison methods order offers by priority or by how soon their active
 * calendar event ends.
 */
using System;

using Core;
using Core.JSON;

using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	public sealed class GachaDef
	{		
		public enum GachaTypes
		{
			Box,
			Special,
			Premium,
			Social,
			PvP, Invalid, Perma, CoreGacha, CommanderRanked
		}

		private const string LOG_CATEGORY = "Gacha Def";
		public const string DefaultDropshipAssetKey 	= "gacha_dropship_premium";

		[SerializeJSON( "id" )]
		public readonly string Id;

		/// <summary>
		/// Has no attribute; set only in Deserialize from "gachatype", defaulting to Premium.
		/// </summary>
		public GachaTypes GachaType;

		[SerializeJSON( "priority" )]
		public readonly int Priority;

        [SerializeJSON("sortorder")]
		public readonly int SortOrder;

		[SerializeJSON("requiresevent")]
		public readonly bool RequiresEvent;

		// Weight table info
		[SerializeJSON( "weighttablename" )]
		public readonly string WeightTableName;
		[SerializeJSON( "weightsheetname" )]
		public readonly string WeightSheetName;

		[SerializeJSON( "active" )]
		public readonly bool Active;

		// Store info
		[SerializeJSON( "storetitleid" )]
		public readonly string StoreTitleId;
		[SerializeJSON( "storedescriptionid" )]
		public readonly string StoreDescriptionId;
		[SerializeJSON( "storesaleid" )]
		public readonly string StoreSaleId;
		[SerializeJSON( "storedropshipiconassetkey" )]
		public readonly string StoreDropshipIconAssetKey;
		[SerializeJSON( "storebackgroundassetkey" )]
		public readonly string StoreBackgroundAssetKey;

		// Promotional Info
		[SerializeJSON( "displaynameid" )]
		public readonly string DisplayNameId;
		[SerializeJSON( "displaydescriptionid" )]
		public readonly string DisplayDescriptionId;
		[SerializeJSON( "standardgachabackgroundassetkey" )]
		public readonly string StandardGachaBackgroundAssetKey;
		[SerializeJSON( "storefrontprefabassetkey" )]
		public readonly string StoreFrontPrefabAssetKey;
		[SerializeJSON( "uiprefabassetkey" )]
		public readonly string UIPrefabAssetKey;
		[SerializeJSON( "dropshipassetkey" )]
		public readonly string DropshipAssetKey;

		// Cost Info
		public PlayerModel.CurrencyTypes CurrencyType;

		/// <summary>
		/// Comma-separated prices read by GetCostByIndex; each entry is parsed as an int.
		/// </summary>
		[SerializeJSON( "costmatrix" )]
		public string CostMatrix;

		[SerializeJSON( "playerrequirementid" )]
		public string PlayerRequirementId;
		[SerializeJSON( "costforone" )]
		public readonly int CostForOne;

		[SerializeJSON( "costforten" )]
		public readonly int CostForTen;
		
		/// <summary>
		/// Filled by Deserialize from the keys promounit1 to promounit5.
		/// </summary>
		public string[] PromotionalUnitIds;

		public GachaDef()
		{
			
		}

		public static GachaDef Deserialize( JSONObject jsonObject )
		{
			GachaDef gachaDef = new GachaDef();

			// Fills only the fields carrying SerializeJSON; the type, currency and promoted ids
			// are set below.
			JSONSerializer.Deserialize( jsonObject, gachaDef );

			gachaDef.GachaType = JSONUtils.Enum<GachaDef.GachaTypes>( jsonObject, "gachatype", GachaDef.GachaTypes.Premium );
			gachaDef.CurrencyType = JSONUtils.Enum<PlayerModel.CurrencyTypes>( jsonObject, "currencytype", PlayerModel.CurrencyTypes.Premium );

			StringList promotionUnitIds = new StringList();
			// Blank or missing keys are skipped rather than kept as gaps. Example: promounit1 "a"
			// and promounit3 "b" give ["a", "b"], so array positions do not match key numbers.
			for ( int idx=1; idx<=5; ++idx )
			{
				string promoUnitId = JSONUtils.String( jsonObject, "promounit" + idx, null );
				if ( !string.IsNullOrEmpty( promoUnitId ) )
				{
					promotionUnitIds.Add( promoUnitId );
				}
			}

			gachaDef.PromotionalUnitIds = promotionUnitIds.ToArray();

			return gachaDef;
		}

		/// <summary>
		/// Ascending priority, usable as a Comparison for List.Sort; equal priorities have no fixed
		/// relative order after sorting.
		/// </summary>
		public static int SortOnPriority( GachaDef a, GachaDef b )
		{
			if ( a.Priority < b.Priority )
			{
				return -1;
			}
			else if ( a.Priority == b.Priority )
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}

		public int GetCost( int count )
		{
			// Any count other than 1, including 0 or 5, is charged the ten-draw price.
			if ( count == 1 )
			{
				return CostForOne;
			}
			return CostForTen;
		}

		public int GetCostByIndex( int index )
		{
			if ( string.IsNullOrEmpty( CostMatrix ) )
			{
				return 0;
			}
			
			string[] values = CostMatrix.Split( new char[] { ',' } );
			if ( values.Length == 0 )
			{
				return 0;
			}

			// Indexes past the end use the last price. Example: "100,90,80" with index 5 gives 80.
			if ( index > values.Length - 1)
			{
				index = values.Length - 1;
			}

			return int.Parse( values[ index ] );
		}

		/// <summary>
		/// Offers with an active event and a readable end time come first, earliest end first;
		/// offers with no active event, or whose end time cannot be read, sort after them.
		/// </summary>
		public static int SortByShortestTimeRemaining( GachaDef gachaA, GachaDef gachaB )
		{
			CalendarEventDef activeGachaEventA  = CalendarEventManager.GetActiveGachaEvent( gachaA.Id );
			CalendarEventDef activeGachaEventB = CalendarEventManager.GetActiveGachaEvent( gachaB.Id );

			if ( activeGachaEventA == null && activeGachaEventB == null )
			{
				return 0;
			}

			if ( activeGachaEventA == null )
			{
				return 1;
			}

			if ( activeGachaEventB == null )
			{
				return -1;
			}

			DateTime dateTimeA;
			bool hasEndA = CalendarEntryManager.TryGetEndDateTime( activeGachaEventA.CalendarEntryId, out dateTimeA );

			DateTime dateTimeB;
			bool hasEndB = CalendarEntryManager.TryGetEndDateTime( activeGachaEventB.CalendarEntryId, out dateTimeB );

			if ( !hasEndA )
			{
				return hasEndB ? 1 : 0;
			}

			if ( !hasEndB )
			{
				return -1;
			}

			if ( dateTimeA < dateTimeB )
			{
				return -1;
			}
			else if ( dateTimeA == dateTimeB )
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}

		public override string ToString()

		{
			// Multi-line debug text; the store fields, cost matrix, requirement id, active flag
			// and promoted units are not included.
			string debugString = "GachaDef: " + Id;

			debugString += "\nGacha Type: " + GachaType.ToString();

			debugString += "\nPriority: " + Priority;

			debugString += "\nSort Order: " + SortOrder;

			debugString += "\nRequires Event: " + RequiresEvent;

			debugString += "\nWeight Table Name: " + WeightTableName;

			debugString += "\nWeight Sheet Name: " + WeightSheetName;

			debugString += "\nDisplay Name Id: " + DisplayNameId;

			debugString += "\nDisplay Description Id: " + DisplayDescriptionId;

			debugString += "\nDropship Asset Key: " + DropshipAssetKey;

			debugString += "\nPromotional Image Asset Key: " + StandardGachaBackgroundAssetKey;

			debugString += "\nStore Front Prefab Asset Key: " + StoreFrontPrefabAssetKey;

			debugString += "\nUI Prefab Asset Key: " + UIPrefabAssetKey;

			debugString += "\nCurrencyType: " + CurrencyType;

			debugString += "\nCost For One: " + CostForOne;

			debugString += "\nCost For Ten: " + CostForTen;

			return debugString;

		}

	}
}
