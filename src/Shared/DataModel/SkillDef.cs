/*
 * One skill of the skill data: when it is offered (its type, trigger chance and trigger location),
 * how long it lasts and how often it may be used, how it is shown (announce title and description,
 * icon, category, buff type, display value), and the effects it runs, each an effect id of the
 * "Skill Effects" table with the two values this skill gives it. The announce entry and the effect
 * defs are looked up through SkillManager when read, so they follow the manifest last loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class SkillDef : IJSONInitializable
	{
		// ** Nested Types ** //

		/// <summary>
		/// Progressive skills charge on their card and fire when charged, passive skills are set up
		/// with the battle, and the enemy kinds belong to enemy units.
		/// </summary>
		public enum SkillTypes
		{
			Progressive,
			Passive,
			Enemy,
			EnemyPassive
		}

		/// <summary>
		/// The points of a battle turn at which skills and skill effects are triggered, in the order
		/// a turn passes them; Immediate fires as the skill is activated.
		/// </summary>
		public enum TriggerLocations
		{
			Immediate,
			BattleSetup,
			StatusResolve,
			CardSelect,
			PreSort,
			PostSort,
			PreAttack,
			PostAttack,
			EnemySkillsExecute,
			EnemyStatusResolve,
			EnemyPreAttack,
			EnemyPostAttack
		}

		/// <summary>
		/// One effect of the skill: the id of its effect def and the two values the skill gives it.
		/// </summary>
		[Serializable]
		public class SkillEffectDefItem
		{
			[SerializeField]
			public string SkillEffectDefId;

			[SerializeField]
			public string Value1;

			[SerializeField]
			public string Value2;

			public SkillEffectDefItem() {}

			public SkillEffectDefItem(string skillEffectDefId, string value1, string value2)
			{
				SkillEffectDefId = skillEffectDefId;
				Value1 = value1;
				Value2 = value2;
			}

			public SkillEffectDef SkillEffectDef
			{
				get { return SkillManager.FindSkillEffectDef(SkillEffectDefId); }
			}
		}

		// ** Serialized Vars ** //
		[SerializeField]
		public string Id;

		[SerializeField]
		public SkillTypes SkillType;

		/// <summary>
		/// "Always", an empty string or a chance such as "25%"; read by enemy units before they use
		/// the skill.
		/// </summary>
		[SerializeField]
		public string Trigger;

		[SerializeField]
		public TriggerLocations TriggerLocation;

		[SerializeField]
		public string BuffType;

		/// <summary>
		/// Turns the skill stays active once activated; -1 never expires.
		/// </summary>
		[SerializeField]
		public int Duration;

		/// <summary>
		/// Uses a skill model starts with; -1 is unlimited. A numeric UsageRestriction replaces it
		/// when the model is set up.
		/// </summary>
		[SerializeField]
		public int UseCounter = -1;

		[SerializeField]
		public string UsageRestriction;

		[SerializeField]
		public string AnnounceType;

		[SerializeField]
		public string AnnounceTitle;

		[SerializeField]
		public string AnnounceDescription;

		[SerializeField]
		public string SkillIcon;

		[SerializeField]
		public string SkillCategory;

		[SerializeField]
		public string SkillValue;

		[SerializeField]
		public SkillEffectDefItem[] SkillEffectDefItems;

		public SkillDef() {}

		// ** IJSONInitializable ** //
		public void InitFromJSON(JSONObject srcJson)
		{
			Id = JSONUtils.String(srcJson, "skillid", string.Empty);
			SkillType = EnumUtils.StringToEnum<SkillTypes>(JSONUtils.String(srcJson, "skilltype", string.Empty), SkillTypes.Passive);
			Trigger = JSONUtils.String(srcJson, "trigger", string.Empty);
			TriggerLocation = EnumUtils.StringToEnum<TriggerLocations>(JSONUtils.String(srcJson, "triggerlocation", string.Empty), TriggerLocations.Immediate);
			BuffType = JSONUtils.String(srcJson, "bufftype", string.Empty);
			Duration = JSONUtils.Integer(srcJson, "duration", -1);
			UsageRestriction = JSONUtils.String(srcJson, "usagerestriction", string.Empty);
			AnnounceType = JSONUtils.String(srcJson, "announcetype", string.Empty);
			AnnounceTitle = JSONUtils.String(srcJson, "titlestringid", string.Empty);
			AnnounceDescription = JSONUtils.String(srcJson, "descriptionstringid", string.Empty);
			SkillIcon = JSONUtils.String(srcJson, "displayicon", string.Empty);
			SkillCategory = JSONUtils.String(srcJson, "displayiconcategory", SkillIcon);
			SkillValue = JSONUtils.String(srcJson, "displayvalue", string.Empty);

			// Effects are numbered from 1: "skilleffect1" with "se1value1" and "se1value2", and so
			// on until a number has no effect id.
			List<SkillEffectDefItem> items = new List<SkillEffectDefItem>();
			for (int i = 1;; ++i)
			{
				string skillEffectDefId = JSONUtils.String(srcJson, "skilleffect" + i.ToString(), string.Empty);
				if (string.IsNullOrEmpty(skillEffectDefId) || skillEffectDefId == "none")
					break;

				items.Add(new SkillEffectDefItem(skillEffectDefId,
					JSONUtils.String(srcJson, "se" + i.ToString() + "value1", string.Empty),
					JSONUtils.String(srcJson, "se" + i.ToString() + "value2", string.Empty)));
			}
			SkillEffectDefItems = items.ToArray();
		}

		// ** Public Properties ** //
		public SkillAnnounceDef AnnounceDef
		{
			get
			{
				if (string.IsNullOrEmpty(AnnounceType))
					return null;
				return SkillManager.FindSkillAnnounceDef(AnnounceType);
			}
		}

		/// <summary>
		/// A skill of the Ace: one of its effects is triggered only by the Ace card.
		/// </summary>
		public bool IsAceSkill
		{
			get
			{
				foreach (SkillEffectDef skillEffectDef in EffectDefs)
				{
					if (skillEffectDef.TriggerCriteriaDefs == null)
						continue;

					foreach (SkillEffectCriteriaDef criteriaDef in skillEffectDef.TriggerCriteriaDefs)
					{
						foreach (SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef entryDef in criteriaDef.SkillEffectCriteriaEntryDefs)
						{
							if (entryDef.CriteriaType == SkillEffectCriteriaDef.CriteriaTypes.FaceValue && entryDef.Criteria == FaceValues.Ace.ToString())
								return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// A skill that works over time: one of its effects is triggered at a status resolution,
		/// once every turn the skill stays active, rather than once per activation.
		/// </summary>
		public bool IsOverTime
		{
			get
			{
				foreach (SkillEffectDef skillEffectDef in EffectDefs)
				{
					if (skillEffectDef.Trigger == TriggerLocations.StatusResolve || skillEffectDef.Trigger == TriggerLocations.EnemyStatusResolve)
						return true;
				}
				return false;
			}
		}

		private List<SkillEffectDef> EffectDefs
		{
			get
			{
				List<SkillEffectDef> effectDefs = new List<SkillEffectDef>();
				if (SkillEffectDefItems == null)
					return effectDefs;

				foreach (SkillEffectDefItem item in SkillEffectDefItems)
				{
					SkillEffectDef skillEffectDef = item.SkillEffectDef;
					if (skillEffectDef != null)
						effectDefs.Add(skillEffectDef);
				}
				return effectDefs;
			}
		}

		public override string ToString()
		{
			return "[SkillDef] " + Id + " (" + SkillType + ", " + TriggerLocation + ", duration " + Duration + ")";
		}
	}
}
