/*
 * Enemy skill effect that damages the player company. Base damage is the effect value, or that
 * fraction of the owning enemy's base ATK when the value is a percentage; unless ignore-defense is
 * set, the company's DEF is subtracted with a floor of 1, and the result is rounded up and
 * recorded as HP loss. A take-damage display gets both the raw and the final amount, then up to
 * two visual FX play, one on the battlefield camera and an optional one on the enemy unit.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.FX;

namespace Poker.Client.GameStates.Battle
{
	[SkillEffectClass("DirectDMGToPlayer")]
	public class DirectDMGToPlayer : EnemyUnitSkillEffect
	{
		public const string OPTION_IGNORE_DEFENSE = "ignore-defense";

		/// <summary>
		/// Lower-cased option flags from value2, rebuilt by ParseFlags on each Activate.
		/// </summary>
		private List<string> optionList;

		public DirectDMGToPlayer( SkillModel owner, SkillEffectDef abilityEffectDef ) : base( owner, abilityEffectDef )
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
			get { return TargetType.Player; }
		}

		public override bool CanActivate( SkillDef.TriggerLocations trigger )
		{
			return base.CanActivate( trigger );
		}

		public override void Activate(SkillDef.TriggerLocations trigger, SkillDef skillDef)
		{
			base.Activate(trigger, skillDef);

			EnemyUnitModel enemyUnitModel = owner.PropertyList.Get<EnemyUnitModel>("enemyunitmodel");
			// Without an owning enemy model there is no ATK to scale from, so the effect completes
			// immediately.
			if (enemyUnitModel == null)
			{
				Complete();
				return;
			}

			// May be null; the FX and enemy HP steps below check it, while damage to the player
			// still applies.
			EnemyUnitView enemyUnitView = BattleController.Instance.BattlefieldView.FindEnemyUnitView(enemyUnitModel);

			ParseFlags(this.value2);

			BattleStatContainer battleStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;

			Single effectValue = GetSkillEffectValue();
			Single enemyInitialDamageValue = enemyUnitModel.ATK.BaseValue;
			Single damageValue = IsSkillEffectValuePercentage() ? enemyInitialDamageValue * effectValue : effectValue;

			Int32 actualDamage = -1;

			// For example, damage 20 against DEF 8 gives 12, against DEF 25 gives 1, and with
			// ignore-defense stays 20.
			if (CheckFlag(OPTION_IGNORE_DEFENSE))
			{
				//Straight damage to player independent of their defense
				actualDamage = Mathf.CeilToInt(damageValue);

			}
			else
			{
				//Damage value minus defense
				actualDamage = Mathf.CeilToInt(Mathf.Max(damageValue - battleStats["DEF"].Value, 1));

			}

			// The display receives the rounded base damage and the amount actually taken, both
			// positive.
			BattleController.Instance.BattlefieldView.ShowPlayerTakeDamageEffect(Mathf.CeilToInt(damageValue), actualDamage);

			// Negated here because actualDamage is kept positive, unlike DirectDMGToEnemy, which
			// stores its total as a negative number.
			battleStats["HP"].RecordDelta(this, -actualDamage);

			float leechedHP = GetLeechedHP(actualDamage);
			if (leechedHP != 0 && enemyUnitView != null)
			{
				enemyUnitModel.HP.RecordDelta(this, leechedHP);
				enemyUnitView.UpdateStatView();
			}

			//PlayFXAction on Battlefield
			PropertyList propertyList = new PropertyList();
			// The battlefield FX at index 0 always plays; it sits on the poker camera's transform
			// but renders to the battlefield camera, and if it fails to start the effect completes
			// at once.
			FXAction battlefieldBlowupFXAction = PlayFx(BattleController.Instance.FxActionController, 0, BattleController.Instance.PokerView.PokerCamera.transform, propertyList);
			if (battlefieldBlowupFXAction != null)
			{
				battlefieldBlowupFXAction.TargetCamera = BattleController.Instance.BattlefieldView.BattlefieldCamera;
			}
			else
			{
				Complete();
			}

			//Play FXAction on EnemyUnit
			if(Def.GetVisualFxDef(1) != null && enemyUnitView != null)
			{
				// Optional second FX, played only when its def exists and the enemy has a view,
				// and placed at the enemy's bottom.
				FXAction enemyBlowupFXAction = PlayFx(enemyUnitView.FXActionController, 1, enemyUnitView.transform);
				if (enemyBlowupFXAction != null)
				{
					enemyBlowupFXAction.transform.position = enemyUnitView.Bottom;
				}
				else
				{
					Complete();
				}
			}
		}

		protected override void OnVisualFxComplete( FXAction fxAction )
		{
			base.OnVisualFxComplete( fxAction );
			Complete();
		}

		protected override void Complete()
		{
			base.Complete();
		}

		private void ParseFlags(String flagCollection)
		{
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
				return !String.IsNullOrEmpty((this.optionList.Find(x => x == flagId)));
			}
			return false;
		}

		private Single GetLeechedHP(Single damageAmount)
		{
			String searchFlag = "leech:";
			String leechFlag = optionList.Find(x => x.Contains(searchFlag));
			if (leechFlag == null) return 0;

			String[] split = leechFlag.Split(':');
			if (split.Length < 2) return 0;

			if (IsValuePercentage(split[1]))
			{
				Single leechValue = ParsePercOrRealValue(split[1]);
				return (damageAmount * leechValue) * 0;
			}

			return 0;
		}
	}
}
