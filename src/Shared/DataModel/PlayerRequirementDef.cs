/*
 * Parses one requirement rule from JSON: its id, group, requirement type, operator and value. A
 * missing id, type, operator or value is logged as an error, but construction still finishes,
 * leaving empty strings or a null Value. The value is always stored as text whatever its JSON
 * type, so readers must parse it back according to RequirementType and Operator.
 */
using System;
using Core;

namespace Poker.Shared.DataModel
{
	/// <summary>
	/// Immutable object that acts as a definition of what data is required for loading in a committed readback.
	/// </summary>
	public class PlayerRequirementDef
	{
		const string LOG_CATEGORY = "Player Requirement Def";

		public readonly string GroupID;
		public readonly string ID;
		public readonly string RequirementType;
		public readonly string Operator;

		public readonly string Value;

		/// <summary>
		/// Instantiate object with initial values.
		/// </summary>
		/// <param name="playerReqJson">JSON chunk for a single player requirement definition.</param>
		public PlayerRequirementDef(JSONObject playerReqJson)
		{
			ID = JSONUtils.String (playerReqJson, "id", string.Empty);

			if (string.IsNullOrEmpty (ID)) {
				Logger.LogError (LOG_CATEGORY, "ID is empty or null! " + playerReqJson.ToString());
			}
			// GroupID is not checked and may be empty.
			GroupID = JSONUtils.String(playerReqJson, "groupid", string.Empty);
			RequirementType = JSONUtils.String (playerReqJson, "requirementtype", string.Empty);

			if (string.IsNullOrEmpty (RequirementType)) {
				Logger.LogError (LOG_CATEGORY, "RequirementType is empty or null! " + playerReqJson.ToString());
			}
			Operator = JSONUtils.String (playerReqJson, "operator", string.Empty);

			if (string.IsNullOrEmpty (Operator)) {
				Logger.LogError (LOG_CATEGORY, "Operator is empty or null! " + playerReqJson.ToString());
			}

			// String, bool and number values are all converted to text; a bool becomes True or
			// False through bool.ToString. Any other JSON type, such as an object or array, is
			// logged and leaves Value null.
			JSONObject temp = playerReqJson ["value"];

			if (temp == null) {
				Logger.LogError (LOG_CATEGORY, "Value is empty or null! " + playerReqJson.ToString());
			} else if (temp.IsString) {
				Value = temp.str;
			} else if (temp.IsBool) {
				Value = temp.b.ToString ();
			} else if (temp.IsNumber) {
				Value = temp.n.ToString ();
			} else {
				Logger.LogError (LOG_CATEGORY, "Value is of the improper format! " + playerReqJson.ToString());
			}
		}

		/// <summary>
		/// A null Value prints as empty, because string concatenation treats null as an empty
		/// string.
		/// </summary>
		public override string ToString ()
		{
			string returnStr = "PlayerRequirementDef " + ID;

			returnStr += "\nGroupID: " + GroupID;
			returnStr += "\nID: " + ID;
			returnStr += "\nRequirementType: " + RequirementType.ToString ();
			returnStr += "\nOperator: " + Operator.ToString ();
			returnStr += "\nValue: " + Value;

			return returnStr;
		}
	}
}
