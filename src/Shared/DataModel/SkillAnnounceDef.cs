/*
 * One entry of the skill announce table. A skill names its announce entry by id, and only a skill
 * with an announce entry is announced with a banner when it fires.
 */
using System;
using UnityEngine;
using Core;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class SkillAnnounceDef : IJSONInitializable
	{
		[SerializeField]
		public string Id;

		public SkillAnnounceDef() {}

		// ** IJSONInitializable ** //
		public void InitFromJSON(JSONObject srcJson)
		{
			Id = JSONUtils.String(srcJson, "id", string.Empty);
		}
	}
}
