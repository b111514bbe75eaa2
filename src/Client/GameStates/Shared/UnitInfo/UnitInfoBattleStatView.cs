/*
 * Fills the battle tab of the unit info panel. Init looks up the four value labels, the
 * level/XP/cost values and the four stat meters under fixed child paths, and writes the localized
 * captions once. UpdateView copies the player unit's preformatted stat strings into the labels,
 * and Show animates the meters each time the tab becomes visible. UpdateView and Show both reset
 * the meters to zero, so every reveal starts the bars from empty. Init must run before either
 * method, because both use the fields it fills.
 */
using UnityEngine;

using TMPro;

using Core;

using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Shared.UnitInfo
{
	public class UnitInfoBattleStatView : BaseUnitInfoStatView
	{

		#region View Properties

		/// <summary>
		/// Value text for the four primary stats. The matching captions under Labels/ are set in
		/// Init and are not kept in fields.
		/// </summary>
		TextMeshProUGUI attackLabel;
		TextMeshProUGUI defenseLabel;
		TextMeshProUGUI hpLabel;
		TextMeshProUGUI recoveryLabel;

		/// <summary>
		/// Values from LevelStatsContainer. levelLabel shows LevelPercentageString rather than a
		/// plain level number.
		/// </summary>
		TextMeshProUGUI costLabel;
		TextMeshProUGUI xpLabel;
		TextMeshProUGUI levelLabel;

		/// <summary>
		/// Each meter takes two values: the unit's current stat and the top of its definition's
		/// range. UnitManager scales both to a percentage for the unit's tier.
		/// </summary>
		DualMeterTweener attackMeter;
		DualMeterTweener defenseMeter;
		DualMeterTweener hpMeter;
		DualMeterTweener recoveryMeter;

		#endregion

		Transform cachedTransform;

		#region Core

		public UnitInfoBattleStatView()
		{

		}

		public override void Init ()
		{
			base.Init();

			// Cached once because every lookup below starts from this transform.
			this.cachedTransform = this.transform;

			// The child paths must match the prefab hierarchy exactly. Renaming a child in the
			// prefab means changing its path here.
			this.attackLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Values/ATK");
			this.defenseLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Values/DEF");
			this.hpLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Values/HP");
			this.recoveryLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Values/RCV");


			this.levelLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "LevelStatsContainer/Level/Value");
			this.xpLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "LevelStatsContainer/XP/Value");
			this.costLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "LevelStatsContainer/Cost/Value");

			this.attackMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>(this.cachedTransform, "Meters/ATKMeter");
			this.defenseMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>(this.cachedTransform, "Meters/DEFMeter");
			this.hpMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>(this.cachedTransform, "Meters/HPMeter");
			this.recoveryMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>(this.cachedTransform, "Meters/RCVMeter");

			
			// Captions are only written here. UpdateView never touches them.
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Labels/ATK").text = Localization.Get("attack_label");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Labels/DEF").text = Localization.Get("defense_label");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Labels/HP").text = Localization.Get("hp_label");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Labels/RCV").text = Localization.Get("recovery_label");

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "LevelStatsContainer/Level/Label").text = Localization.Get("level_label_full");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "LevelStatsContainer/XP/Label").text = Localization.Get("xp_label");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "LevelStatsContainer/Cost/Label").text = Localization.Get("cost_label_full");
		}

		public override void UpdateView(PlayerUnitVO playerUnitVO, EnemyUnitVO pvpUnitVO)
		{
			// The base call runs first. Show later reads playerUnitVO from the base class, not
			// from this parameter.
			base.UpdateView(playerUnitVO, pvpUnitVO);

			this.attackLabel.text = playerUnitVO.AttackString;
			this.defenseLabel.text = playerUnitVO.DefenseString;
			this.hpLabel.text = playerUnitVO.HPString;
			this.recoveryLabel.text = playerUnitVO.RecoveryString;
			
			this.xpLabel.text = playerUnitVO.XPPercentageString;
			this.levelLabel.text = playerUnitVO.LevelPercentageString;
			this.costLabel.text = playerUnitVO.CostString;

			// Emptied here so the bars never show the previous unit's values. The new values are
			// animated only in Show.
			ZeroMeters();

		}

		public override void Show(bool show)
		{
			base.Show(show);

			// Hiding passes through to the base only, and the meters keep whatever state they had.
			if (!show)
			{
				return;
			}

			// Resetting before the tweens makes each reveal animate the bars up from empty.
			ZeroMeters();

			// The first value is the current attack as a percentage of the tier's attack range.
			// The second is the unit definition's maximum attack on the same scale, so the second
			// bar marks how far the stat can still grow. All four meters use the same 0.4f and
			// 0.2f arguments.
			this.attackMeter.TweenValues(
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.ATK, playerUnitVO.Attack),
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.ATK, playerUnitVO.UnitDef.AttackRange.Max),
				0.4f, 0.2f);

			this.defenseMeter.TweenValues(
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.DEF, playerUnitVO.Defense),
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.DEF, playerUnitVO.UnitDef.DefenseRange.Max),
				0.4f, 0.2f);

			this.hpMeter.TweenValues(
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.HP, playerUnitVO.HP),
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.HP, playerUnitVO.UnitDef.HPRange.Max),
				0.4f, 0.2f);
			
			this.recoveryMeter.TweenValues(
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.RCV, playerUnitVO.Recovery),
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.RCV, playerUnitVO.UnitDef.RecoveryRange.Max),
				0.4f, 0.2f);

		}

		/// <summary>
		/// Sets both values of every meter to 0 at once, with no tween.
		/// </summary>
		void ZeroMeters()
		{
			this.attackMeter.SetValues(0F, 0F);
			this.defenseMeter.SetValues(0F, 0F);
			this.hpMeter.SetValues(0F, 0F);
			this.recoveryMeter.SetValues(0F, 0F);
		}

		public override void Dispose ()
		{
			base.Dispose();
		}

		#endregion

	}
}
