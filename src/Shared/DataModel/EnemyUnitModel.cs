/*
 * Wraps one enemy value object for a battle: it copies the VO's attack, recovery, defense and HP
 * into battle stats, and it can own a skill created by SkillManager. Init must run after
 * construction to create the skill, and Dispose deactivates and releases it. CheckActivateSkill
 * decides each time whether the skill fires, by combining a trigger-chance roll with a readiness
 * check on every skill effect; a recheck may leave out the roll.
 */
using UnityEngine;
using Core;
using Poker.Client.GameStates.Battle;

namespace Poker.Shared.DataModel
{
	/// <summary>
	/// A class that represents a single instance of an enemy unit. This is used in battle to pit
	/// your team up against an enemy unit. It is based on an EnemyUnitVO and then goes from there.
	/// </summary>
	public class EnemyUnitModel
	{
		public const string LOG_CATEGORY = "Enemy Unit Model";
		
		#region Public instance methods
		public EnemyUnitModel( EnemyUnitVO enemyUnitVO )
		{
			//store the vo
			this.enemyUnitVO = enemyUnitVO;
			
			// The VO's stat values are read once here; later changes go through the BattleStat
			// entries, not the VO.
			stats.AddBattleStat("ATK", enemyUnitVO.Attack, 0 );
			stats.AddBattleStat("RCV", enemyUnitVO.Recovery, 0 );
			stats.AddBattleStat("DEF", enemyUnitVO.Defense, 0 );
			stats.AddBattleStat("HP", enemyUnitVO.HP, 0 );
		}
		
		public void Init()
		{
			// A skill id of "none" or an empty id leaves skillModel null, so CheckActivateSkill
			// always returns false for this enemy.
			string skillId = enemyUnitVO.Skill;
			if( !string.IsNullOrEmpty(skillId) && skillId != "none" )
			{
				skillModel = Poker.Shared.Managers.SkillManager.CreateSkill(skillId);
				if (skillModel == null) {
					Core.Logger.LogError(LOG_CATEGORY, "Unable to create skill model for " + enemyUnitVO.EnemyUnitDef.Id);
					return;
				}
				// This back-reference lets the skill reach its owning enemy; the SkillModel setter
				// sets it too, but assigning the public skillModel field directly does not.
				skillModel.PropertyList["enemyunitmodel"] = this;
			}
		}
		
		public void Dispose()
		{
			if( skillModel != null )
			{
				// The skill is deactivated before it is disposed, and the field is then cleared so
				// that a second Dispose call does nothing.
				Poker.Shared.Managers.SkillManager.DeactivateSkill(skillModel, false);
				skillModel.Dispose();
				skillModel = null;
			}
		}
		
		public bool CheckActivateSkill(bool rollChance = true)
		{
			//We dont have a skill to activate
			if( skillModel == null ){	return false; }
			
			//If the skill is set to proc now, then return true;
			if( skillModel.ProcImmediate ){	return true; }
			
			bool triggerChanceResult = false;
			string trigger = skillModel.Def.Trigger;
			// When the battle override is active, it replaces the def's trigger with a percentage
			// clamped to 0..100; for example 150 becomes "100%", which always passes the roll.
			if (BattleOverrides.Active && BattleOverrides.Instance.EnableSkillTriggerPercOverride) {
				float triggerValueFloat = Mathf.Clamp((float)BattleOverrides.Instance.SkillTriggerPercOverride, 0, 100);
				trigger = triggerValueFloat.ToString() + "%";
			}
			triggerChanceResult = !rollChance || TriggerChanceRoll(trigger);

			//Check that every skill effect is ready to activate
			bool skillReadyToFireResult = true;
			// Every effect must report CanActivate for its own trigger; the loop stops at the
			// first refusal, and an empty effect list counts as ready.
			foreach (SkillEffect skillEffect in skillModel.SkillEffects)
			{
				skillReadyToFireResult = skillEffect.CanActivate(skillEffect.Def.Trigger);
				if (!skillReadyToFireResult)
					break;
			}
			
			return (triggerChanceResult && skillReadyToFireResult);
		}
		
		/// <summary>
		/// An empty trigger and "Always" both pass; "N%" passes with N percent chance; any other
		/// string fails.
		/// </summary>
		private bool TriggerChanceRoll(string trigger)
		{
			//No trigger value specified, consider it always
			if( string.IsNullOrEmpty(trigger) ) {
				return true;
			}
			
			//Always...
			if( trigger == "Always" ) {
				return true;
			}
			
			//x%
			if ( trigger[trigger.Length-1] == '%')
			{
				float requiredChance = float.Parse(trigger.Substring(0, (trigger.Length-1) ));
				// The integer overload of Random.Range returns 0..99, so for "25%" the values
				// 0..24 pass, which is 25 of 100 outcomes.
				float actualChance = UnityEngine.Random.Range( 0, 100);
				
				if( actualChance < requiredChance )
				{
					return true;
				}
			}
			
			return false;
		}
		#endregion
		
		#region Public instance properties
		public BattleStatContainer Stats { get { return stats; } }
		public BattleStat HP { get { return stats["HP"]; } }
		public BattleStat ATK { get { return stats["ATK"]; } }
		public BattleStat RCV { get { return stats["RCV"]; } }
		public BattleStat DEF { get { return stats["DEF"]; } }
		public EnemyUnitVO VO { get { return enemyUnitVO; } }
		public SkillModel SkillModel {
			get { return skillModel; }
			set {
				skillModel = value;
				if (skillModel != null) skillModel.PropertyList["enemyunitmodel"] = this;
			}
		}
		
		/// <summary>
		/// The enemy counts as dead once HP, converted to int, reaches zero or goes below it.
		/// </summary>
		public bool IsDead { get { return (int)HP <= 0; } }
		#endregion
		
		#region Private instance fields
		private EnemyUnitVO enemyUnitVO;
		private BattleStatContainer stats = new BattleStatContainer();
		public SkillModel skillModel;
		public bool Tough = false;
		#endregion
	}
}
