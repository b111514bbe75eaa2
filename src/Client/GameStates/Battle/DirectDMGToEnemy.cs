/*
 * Player skill effect that deals direct damage from a card to each saved target enemy. Damage
 * starts as the effect value, or that fraction of the card's base ATK when the value is a
 * percentage, then per enemy is scaled by an affinity multiplier, reduced by the enemy's DEF
 * unless ignore-defense is set, rounded up and recorded as a negative HP delta. Option flags come
 * from value2 through ParseFlags and are read by CheckFlag, GetAffinityOption and GetLeechedHP.
 * Each damaged enemy also gets a damage-number FX, a hurt animation and visual FX whose completion
 * calls Complete.
 */
using System;
using Poker.Shared.DataModel;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Poker.Client.FX;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
	[SkillEffectClass("DirectDMGToEnemy")]
	public class DirectDMGToEnemy : PlayerSkillEffect
	{
		/// <summary>
		/// Flags are compared after ParseFlags lower-cases them, which is why these constants are
		/// lower case.
		/// </summary>
		public const string OPTION_IGNORE_DEFENSE = "ignore-defense";

		/// <summary>
		/// Only the first flag containing "affinity-" is used; with none, affinity-none applies a
		/// multiplier of 1.
		/// </summary>
		public const string OPTION_AFFINITY_NEUTRAL = "affinity-neutral";
		public const string OPTION_AFFINITY_ROCK = "affinity-rock";
		public const string OPTION_AFFINITY_PAPER = "affinity-paper";
		public const string OPTION_AFFINITY_SCISSORS = "affinity-scissors";
		public const string OPTION_AFFINITY_MATCHING = "affinity-matching";
		public const string OPTION_AFFINITY_NONE = "affinity-none";

		/// <summary>
		/// Filled by ParseFlags at each Activate and read by the helper methods during that
		/// activation.
		/// </summary>
		private List<string> optionList;

		public DirectDMGToEnemy( SkillModel owner, SkillEffectDef abilityEffectDef ) : base( owner, abilityEffectDef )
		{
		}

		public override void Init()
		{
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public override SkillEffect.TargetType Target
		{
			get { return TargetType.Enemy; }
		}

		public override bool CanActivate(SkillDef.TriggerLocations trigger)
		{
			return base.CanActivate( trigger );
		}

		public override void Activate(SkillDef.TriggerLocations trigger, SkillDef skillDef)
		{
			base.Activate(trigger, skillDef);

			CardModel cardModel = owner.PropertyList.Get<CardModel>("cardmodel");
			// Without an owning card there is no ATK to scale from, so the effect completes at
			// once.
			if (cardModel == null)
			{
				Complete();
				return;
			}

			ParseFlags(this.value2);

			Single effectValue = GetSkillEffectValue();
			Single cardAttackValue = cardModel.Stats["ATK"].BaseValue;
			// For example, ATK 40 with GetSkillEffectValue returning 1.5 for a percentage effect
			// gives 60; a non-percentage value is used as flat damage.
			Single damageValue = IsSkillEffectValuePercentage() ? cardAttackValue * effectValue : effectValue;

			List<EnemyUnitModel> enemyUnitModels = GetSavedTargetEnemyUnitModels();

			Int32 enemyUnitsDamaged = 0;

			foreach (EnemyUnitModel enemyUnitModel in enemyUnitModels)
			{
				// Each enemy starts from the same base damage, so affinity and defence on one
				// target do not carry over to the next.
				var currentDamageValue = damageValue;
				EnemyUnitView enemyUnitView = BattleController.Instance.BattlefieldView.FindEnemyUnitView(enemyUnitModel);
				if( enemyUnitView == null )
				{
					// Enemies with no view are skipped and not counted, so they take no damage.
					continue;
				}

				//Valid EnemyUnit to damage
				enemyUnitsDamaged++;

				//Apply the affinity modifier to the current damage
				currentDamageValue = ApplyAffinityMod(currentDamageValue, cardModel, enemyUnitModel);

				//Determine affinity animation
				var affinityResultAnimation = currentDamageValue > damageValue ? "DamageUp" : currentDamageValue < damageValue ? "DamageDown" : "DamageNeutral";

				// Defence is applied after the affinity comparison, so the chosen animation
				// reflects affinity alone.
				currentDamageValue = ApplyDefense(currentDamageValue, enemyUnitModel);

				// Rounded up then negated: 12.2 becomes -13, which RecordDelta takes as HP loss.
				Int32 currentDamageTotal = -Mathf.CeilToInt(currentDamageValue);

				enemyUnitView.EnemyUnitModel.HP.RecordDelta(this, currentDamageTotal);

				var leechedHP = GetLeechedHP(currentDamageValue);

				if (leechedHP != 0)
				{
					BattleStatContainer battleStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
					battleStats["HP"].RecordDelta(this, leechedHP);
				}

				var damageFxPosition = BattleController.Instance.TransformBattlefieldToPoker(enemyUnitView.Center);

				//Damage Summary
				PropertyList damageFxPropertyList = new PropertyList();
				// The FX counts from the unadjusted base damage to the final amount, both as
				// negative whole numbers.
				damageFxPropertyList.Add("startingValue", -Mathf.CeilToInt(damageValue));
				damageFxPropertyList.Add("endingValue", currentDamageTotal);

				Color damageColor = GetAffinityColor(cardModel);
				damageFxPropertyList.Add("color", damageColor);
				damageFxPropertyList.Add("animation", affinityResultAnimation);

				// Plays a damage-number FX action from a fixed resource path, positioned over the
				// enemy after converting its centre from battlefield to poker space.
				FXAction recordDeltaFxAction = BattleController.Instance.FxActionController.PlayFXAction(null, false,
				                                                                                        damageFxPropertyList, "Units/Enemy/FXActions/EnemyTakeDamage/EnemyTakeDamage", null, true);

				if (recordDeltaFxAction != null)
				{
					recordDeltaFxAction.transform.position = damageFxPosition;
				}


				//Play hurt animation
				enemyUnitView.PlayAnimation(EnemyUnitView.Animations.Damage, "Damage");

				//Play FXAction on EnemyUnit
				FXAction enemyBlowupFXAction = PlayFx(enemyUnitView.FXActionController, 0, enemyUnitView.transform);
				// If no FX action is returned there is nothing to wait on, so the effect completes
				// here.
				if(enemyBlowupFXAction != null)
				{
					enemyBlowupFXAction.transform.position = enemyUnitView.Bottom;
				}
				else
				{
					Complete();
				}

				//Play FXAction on Battlefield
				if(Def.GetVisualFxDef(1) != null)
				{
					PropertyList propertyList = new PropertyList();
					FXAction battlefieldBlowupFXAction = PlayFx(BattleController.Instance.FxActionController, 1, BattleController.Instance.PokerView.PokerCamera.transform, propertyList);
					if (battlefieldBlowupFXAction != null)
					{
						battlefieldBlowupFXAction.TargetCamera = BattleController.Instance.BattlefieldView.BattlefieldCamera;
					}
					else
					{
						Complete();
					}
				}
			}

			//For whatever reason we didn't damage any enemies, just complete anyway
			if(enemyUnitsDamaged == 0)
			{
				// Covers an empty target list or targets that all lack views, since no FX would
				// then have been started.
				Complete();
			}
		}

		/// <summary>
		/// Ends the effect when a visual FX reports that it has finished.
		/// </summary>
		protected override void OnVisualFxComplete( FXAction fxAction )
		{
			base.OnVisualFxComplete( fxAction );
			Complete();
		}

		protected override void Complete()
		{
			base.Complete();
		}

		private Single GetLeechedHP(Single damageAmount)
		{
			// Reads the first flag containing "leech:" and uses the text after the colon only when
			// it is a percentage; any other form yields 0.
			String searchFlag = "leech:";
			String leechFlag = optionList.Find(x => x.Contains(searchFlag));
			if (leechFlag == null) return 0;

			String[] split = leechFlag.Split(':');
			if (split.Length < 2) return 0;

			if (IsValuePercentage(split[1]))
			{
				Single leechValue = ParsePercOrRealValue(split[1]);
				return (damageAmount * leechValue);
			}

			return 0;
		}

		private Single ApplyDefense(Single damageAmount, EnemyUnitModel enemyUnitModel)
		{
			// Subtracts the enemy's current DEF but never goes below 1, so a hit always does at
			// least 1 damage: 10 against DEF 15 gives 1.
			if (!CheckFlag(OPTION_IGNORE_DEFENSE))
			{
				damageAmount = Mathf.Max(damageAmount - enemyUnitModel.DEF.Value, 1);
			}

			return damageAmount;
		}

		private String GetAffinityOption()
		{
			String searchFlag = "affinity-";
			// Uses Contains, so the first flag holding "affinity-" wins; the order in value2
			// decides when several are given.
			String affinityFlag = optionList.Find(x => x.Contains(searchFlag));
			if (affinityFlag == null)
			{
				affinityFlag = OPTION_AFFINITY_NONE;
			}

			return affinityFlag;
		}

		private Single ApplyAffinityMod(Single damageAmount, CardModel cardModel, EnemyUnitModel enemyUnitModel)
		{
			Single affinityMultiplier = 1f;
			String affinityOption = GetAffinityOption();

			// An unrecognised affinity- flag matches no case and leaves the multiplier at 1.
			switch (affinityOption)
			{
				case OPTION_AFFINITY_NONE:
					affinityMultiplier = 1f;
					break;
				case OPTION_AFFINITY_MATCHING:
					// Matching pits the card unit's own affinity group against the enemy's; the
					// fixed options substitute a set group for the card's.
					affinityMultiplier = UnitManager.GetAffinityMultiplier( cardModel.PlayerUnitBattleModel.PlayerUnitDef.AffinityGroup, enemyUnitModel.VO.UnitDef.AffinityGroup );
					break;
				case OPTION_AFFINITY_NEUTRAL:
					affinityMultiplier = UnitManager.GetAffinityMultiplier( AffinityGroups.None, enemyUnitModel.VO.UnitDef.AffinityGroup );
					break;
				case OPTION_AFFINITY_ROCK:
					affinityMultiplier = UnitManager.GetAffinityMultiplier( AffinityGroups.Rock, enemyUnitModel.VO.UnitDef.AffinityGroup );
					break;
				case OPTION_AFFINITY_PAPER:
					affinityMultiplier = UnitManager.GetAffinityMultiplier( AffinityGroups.Paper, enemyUnitModel.VO.UnitDef.AffinityGroup );
					break;
				case OPTION_AFFINITY_SCISSORS:
					affinityMultiplier = UnitManager.GetAffinityMultiplier( AffinityGroups.Scissors, enemyUnitModel.VO.UnitDef.AffinityGroup );
					break;
			}

			return (damageAmount * affinityMultiplier);
		}

		private Color GetAffinityColor(CardModel cardModel)
		{
			// This default gives unknown affinity flags the same colour as affinity-none.
			Color affinityColor = UnitManager.GetAffinityDef(AffinityGroups.None).Color;

			String affinityOption = GetAffinityOption();

			switch (affinityOption)
			{
				case OPTION_AFFINITY_NONE:
					affinityColor = UnitManager.GetAffinityDef(AffinityGroups.None).Color;
					break;
				case OPTION_AFFINITY_MATCHING:
					affinityColor = UnitManager.GetAffinityDef(cardModel.PlayerUnitBattleModel.PlayerUnitDef.AffinityGroup).Color;
					break;
				case OPTION_AFFINITY_NEUTRAL:
					affinityColor = UnitManager.GetAffinityDef(AffinityGroups.None).Color;
					break;
				case OPTION_AFFINITY_ROCK:
					affinityColor = UnitManager.GetAffinityDef(AffinityGroups.Rock).Color;
					break;
				case OPTION_AFFINITY_PAPER:
					affinityColor = UnitManager.GetAffinityDef(AffinityGroups.Paper).Color;
					break;
				case OPTION_AFFINITY_SCISSORS:
					affinityColor = UnitManager.GetAffinityDef(AffinityGroups.Scissors).Color;
					break;
			}

			return affinityColor;

		}

		private UnityEngine.Vector3 GetFXPosition(List<EnemyUnitView> enemyUnitViews)
		{
			UnityEngine.Vector3 summedPosition = UnityEngine.Vector3.zero;

			foreach (EnemyUnitView enemyUnitView in enemyUnitViews)
			{
				summedPosition += enemyUnitView.transform.position;
			}

			if (enemyUnitViews.Count > 0)
			{
				summedPosition /= enemyUnitViews.Count;
			}

			return summedPosition;
		}

		private void ParseFlags(String flagCollection)
		{
			// Reuses the list between activations, clearing it so flags from an earlier value2 do
			// not persist.
			if (this.optionList == null)
			{
				this.optionList = new List<string>();
			}
			else
			{
				this.optionList.Clear();
			}

			if (!String.IsNullOrEmpty(flagCollection))
			{
				String cleanedResult = value2;
				cleanedResult = cleanedResult.Replace(" ", String.Empty);
				cleanedResult = cleanedResult.Replace("\n", String.Empty);

				// For example, "Ignore-Defense, affinity-rock" becomes ignore-defense and
				// affinity-rock; empty segments from doubled commas are dropped.
				String[] options = cleanedResult.Split(new[] { ',' });
				foreach (String option in options)
				{
					if (String.IsNullOrEmpty(option))
					{
						continue;
					}

					this.optionList.Add(option.ToLower());
				}
			}
		}

		private Boolean CheckFlag(String flagId)
		{
			if (this.optionList != null)
			{
				// Exact, case-sensitive match against the lower-cased flags, so flagId must be
				// lower case.
				return !String.IsNullOrEmpty((this.optionList.Find(x => x == flagId)));
			}
			return false;
		}
	}
}
