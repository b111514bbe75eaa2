/*
 * Defines gameplay tips as serializable records filled from JSON, and a manifest that loads them
 * into an array. Each tip carries an id, a string id and an active flag, and missing JSON fields
 * leave empty strings and false.
 */
using System;
using System.Collections.Generic;

using Core;
using Core.JSON;

using UnityEngine;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class GameTipDef : IJSONInitializable
	{
		[SerializeField]
		public string Id;

		[SerializeField]
		public string StringId;

		[SerializeField]
		public bool Active;

		public GameTipDef()
		{
			
		}

		public void InitFromJSON( JSONObject srcJson )
		{
			Id = JSONUtils.String( srcJson, "id", string.Empty );
			StringId = JSONUtils.String( srcJson, "stringid", string.Empty );
			Active = JSONUtils.Boolean( srcJson, "active", false );
		}

		public override string ToString ()
		{
			string retVal = "[GameTipDef]";
			retVal += "\nId: " + Id;
			retVal += "\nStringId: " + StringId;
			retVal += "\nActive: " + Active.ToString();
			return retVal;
		}
	}
	[Serializable]
	public class GameTipManifest : BundleObject
	{
		public const string PATH = "Data/GameTipManifest";

		public GameTipDef[] GameTipDefs;

		public GameTipManifest()
		{
			
		}

		public override void Init( List<JSONObject> jsonObjects )
		{
			// Reads only the first JSON object passed in, taking its "GameTips" entry.
			LoadItems<GameTipDef>( jsonObjects[ 0 ], "GameTips", ref GameTipDefs );
		}
	}
}
