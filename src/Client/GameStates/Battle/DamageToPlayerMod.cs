/*
 * Skill effect that, on activation, builds a DamageMod from the effect value, fills its filter
 * according to the effect name and adds it to the player company's DamageMods list, where it stays
 * until Deactivate removes that same instance. The effect name chooses the filter: all sources,
 * affinities or classes listed in value2, or the affinity or class of the unit on the owning card.
 */
using System;
using Poker.Shared.DataModel;
using Core;
using UnityEngine;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
	[SkillEffectClass("DamageToPlayerMod")]
	public class DamageToPlayerMod : PlayerSkillEffect
	{
		/// <summary>
		/// Effect names compared against skillEffectDef.Effect in Activate.
		/// </summary>
		public const String FROM_ALL = "FromAll";
		public const String FROM_AFFINITY = "FromAffinity";
		public const String FROM_CLASS = "FromClass";
		public const String FROM_FACTION = "FromFaction";
		public const String FROM_MATCHING_AFFINITY = "FromMatchingAffinity";
		public const String FROM_MATCHING_CLASS = "FromMatchingClass";
		public const String FROM_MATCHING_FACTION = "FromMatchingFaction";

		/// <summary>
		/// Kept so Deactivate removes exactly the mod this activation added; null if Activate has
		/// not run.
		/// </summary>
		private DamageMod damageMod;

		public DamageToPlayerMod(SkillModel owner, SkillEffectDef abilityEffectDef) : base(owner, abilityEffectDef)
		{
		}

		public override void Init()
		{ }
		public override void Dispose()
		{ 
			base.Dispose();
		}

		public override void Activate(SkillDef.TriggerLocations trigger, SkillDef skillDef)
		{
			base.Activate(trigger, skillDef);

			Single skillModifier = GetSkillEffectValue();
			// The as cast gives null rather than throwing if the property is not a CardModel; only
			// the matching cases dereference it.
			CardModel cardModel = (owner.PropertyList["cardmodel"] as CardModel);

			damageMod = new DamageMod(skillModifier, skillDef, Def);

			switch (skillEffectDef.Effect)
			{
				case FROM_ALL:
					damageMod.FromAll = true;
					break;
				case FROM_AFFINITY:
					// value2 is a comma list such as "Rock, Paper"; spaces and newlines are
					// stripped, and names that EnumUtils cannot turn into AffinityGroups are
					// skipped.
					String rawAffinities = value2;
					rawAffinities = rawAffinities.Replace(" ", String.Empty);
					rawAffinities = rawAffinities.Replace("\n", String.Empty);
					String[] affinities = rawAffinities.Split(new[] { ',' });

					foreach (String currentAffinity in affinities)
					{
						AffinityGroups validAffinity;
						if (!EnumUtils.StringToEnum(currentAffinity, AffinityGroups.None, out validAffinity))
						{
							continue;
						}

						damageMod.AffinitiesToCheck.Add(validAffinity);
					}
					break;
				case FROM_CLASS:
					String rawClasses = value2;
					rawClasses = rawClasses.Replace(" ", String.Empty);
					rawClasses = rawClasses.Replace("\n", String.Empty);
					String[] classes = rawClasses.Split(new[] { ',' });

					foreach (String currentClass in classes)
					{
						// Unlike affinities, class names are not checked and are added as text.
						damageMod.ClassesToCheck.Add(currentClass);
					}
					break;
				case FROM_FACTION:
					break;
				case FROM_MATCHING_AFFINITY:
					damageMod.AffinitiesToCheck.Add(cardModel.PlayerUnitBattleModel.PlayerUnitDef.AffinityGroup);
					break;
				case FROM_MATCHING_CLASS:
					damageMod.ClassesToCheck.Add(cardModel.PlayerUnitBattleModel.PlayerUnitDef.UnitClass);
					break;
				case FROM_MATCHING_FACTION:
					break;
			}

			BattleController.Instance.BattleModel.PlayerCompanyBattleModel.DamageMods.Add(damageMod);

			Complete();
		}

		public override void Deactivate(Boolean reset = false)
		{
			if(damageMod != null)
			{
				BattleController.Instance.BattleModel.PlayerCompanyBattleModel.DamageMods.Remove(damageMod);
			}

			base.Deactivate(reset);
		}

		public override Boolean CanActivate(SkillDef.TriggerLocations trigger)
		{
			return base.CanActivate(trigger);
		}
	}
}
