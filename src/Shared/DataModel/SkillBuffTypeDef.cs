/*
 * One buff type of the skill data: its id and the hex color the status name and turn counter of
 * a skill of that buff type are shown in.
 */
using System;
using UnityEngine;
using Core;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class SkillBuffTypeDef : IJSONInitializable
	{
		[SerializeField]
		public string Id;

		[SerializeField]
		public string StatusColor;

		public SkillBuffTypeDef() {}

		// ** IJSONInitializable ** //
		public void InitFromJSON(JSONObject srcJson)
		{
			Id = JSONUtils.String(srcJson, "id", string.Empty);
			StatusColor = JSONUtils.String(srcJson, "statuscolor", string.Empty);
		}
	}
}
