/*
 * One skill category: its id and the localization id of the label shown when a skill of the
 * category is announced.
 */
using System;
using UnityEngine;
using Core;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class SkillCategoryDef : IJSONInitializable
	{
		[SerializeField]
		public string Id;

		[SerializeField]
		public string Label;

		public SkillCategoryDef() {}

		// ** IJSONInitializable ** //
		public void InitFromJSON(JSONObject srcJson)
		{
			Id = JSONUtils.String(srcJson, "id", string.Empty);
			Label = JSONUtils.String(srcJson, "label", string.Empty);
		}
	}
}
