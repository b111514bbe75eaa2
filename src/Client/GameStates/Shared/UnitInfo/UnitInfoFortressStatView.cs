/*
 * Fills the defensive-mode tab. When the player has PvP unlocked, it shows the stats of the enemy
 * unit paired with the player's unit; otherwise it shows a locked panel whose text gives the
 * requirement value. Init sets the captions and caches the labels, meters and the three
 * containers. UpdateView chooses which containers are active and writes either values or
 * not-applicable placeholders, and Show then animates three meters. The level stats container is
 * optional, and every use of it checks for null.
 */
using UnityEngine;

using TMPro;

using Core;

using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Shared.UnitInfo
{
	public class UnitInfoFortressStatView : BaseUnitInfoStatView
	{
		#region View Properties

		/// <summary>
		/// statContainer holds the stat rows and meters; lockedGameObject holds the locked message.
		/// UpdateView keeps exactly one of the two active.
		/// </summary>
		GameObject statContainer;
		/// <summary>
		/// Null when the prefab has no LevelStatsContainer. In that case the level, XP and cost
		/// labels are never assigned or written.
		/// </summary>
		Transform levelStatsContainer;
		GameObject lockedGameObject;

		TextMeshProUGUI attackLabel;
		TextMeshProUGUI defenseLabel;
		TextMeshProUGUI hpLabel;
		/// <summary>
		/// Shows the enemy definition's AttackCounter rather than a ranged stat, so it has no
		/// meter.
		/// </summary>
		TextMeshProUGUI turnCountLabel;

		TextMeshProUGUI costLabel;
		TextMeshProUGUI xpLabel;
		TextMeshProUGUI levelLabel;

		DualMeterTweener attackMeter;
		DualMeterTweener defenseMeter;
		DualMeterTweener hpMeter;

		#endregion

		Transform cachedTransform;


		#region Core
		

		public override void Init ()
		{
			base.Init();

			this.cachedTransform = this.transform;



			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "StatContainer/Labels/ATK").text = Localization.Get("attack_label");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "StatContainer/Labels/DEF").text = Localization.Get("defense_label");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "StatContainer/Labels/HP").text = Localization.Get("hp_label");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "StatContainer/Labels/TurnCount").text = Localization.Get("turn_count_label");
			// The locked text gets the pvp_requirement value as its only argument. The value is
			// read once, at Init.
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Locked/Text").text = Localization.Get("unlocks_at_level", new StringList(){PlayerRequirementManager.GetRequirementValue("pvp_requirement")});


			// Unlike LevelStatsContainer, these two children are required, because .gameObject is
			// read without a check.
			this.statContainer = this.cachedTransform.FindChild("StatContainer").gameObject;
			this.lockedGameObject = this.cachedTransform.FindChild("Locked").gameObject;
			



			this.attackLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "StatContainer/Values/ATK");
			this.defenseLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "StatContainer/Values/DEF");
			this.hpLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "StatContainer/Values/HP");
			this.turnCountLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "StatContainer/Values/TurnCount");


			this.attackMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>(this.cachedTransform, "StatContainer/Meters/ATKMeter");
			this.defenseMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>(this.cachedTransform, "StatContainer/Meters/DEFMeter");
			this.hpMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>(this.cachedTransform, "StatContainer/Meters/HPMeter");

			
			// A null result here is allowed and handled by the check below.
			this.levelStatsContainer = this.cachedTransform.FindChild("LevelStatsContainer");

			if(this.levelStatsContainer != null)
			{
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.levelStatsContainer, "Level/Label").text = Localization.Get("level_label_full");
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.levelStatsContainer, "XP/Label").text = Localization.Get("xp_label");
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.levelStatsContainer, "Cost/Label").text = Localization.Get("cost_label_full");


				this.levelLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.levelStatsContainer, "Level/Value");
				this.xpLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.levelStatsContainer, "XP/Value");
				this.costLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.levelStatsContainer, "Cost/Value");
			}

		}

		public override void UpdateView (PlayerUnitVO playerUnitVO, EnemyUnitVO pvpUnitVO)
		{
			base.UpdateView (playerUnitVO, pvpUnitVO);

			// The unlock flag is read on every update, so each refresh picks either the stats or
			// the locked panel.
			if(PlayerModel.Instance.IsPvPUnlocked)
			{
				// Without an enemy unit, all four values show the localized not-applicable text.
				if(pvpUnitVO != null)
				{
					this.attackLabel.text = pvpUnitVO.AttackString;
					this.defenseLabel.text = pvpUnitVO.DefenseString;
					this.hpLabel.text = pvpUnitVO.HPString;
					this.turnCountLabel.text = pvpUnitVO.EnemyUnitDef.AttackCounter.ToString();
				}
				else
				{
					this.attackLabel.text = Localization.Get("non_applicable_abbrev");
					this.defenseLabel.text = Localization.Get("non_applicable_abbrev");
					this.hpLabel.text = Localization.Get("non_applicable_abbrev");
					this.turnCountLabel.text = Localization.Get("non_applicable_abbrev");
				}

				// Level stats come from the player unit, not the enemy unit. They are written only
				// when both the unit and the container exist.
				if(playerUnitVO != null && this.levelStatsContainer != null)
				{
					this.xpLabel.text = playerUnitVO.XPPercentageString;
					this.levelLabel.text = playerUnitVO.LevelPercentageString;
					this.costLabel.text = playerUnitVO.CostString;
				}

				this.lockedGameObject.SetActive(false);
				this.statContainer.gameObject.SetActive(true);

				if(this.levelStatsContainer != null)
				{
					this.levelStatsContainer.gameObject.SetActive(true);
				}

				// Zeroed here; Show animates the meters up when the tab becomes visible. The
				// meters are not reset on the locked path.
				ZeroMeters();
			}
			else
			{
				// In the locked state only the message is visible. The labels and meters keep
				// their older values but stay hidden.
				this.lockedGameObject.SetActive(true);
				this.statContainer.gameObject.SetActive(false);

				if(this.levelStatsContainer != null)
				{
					this.levelStatsContainer.gameObject.SetActive(false);
				}
			}

		}

		void ZeroMeters()
		{
			this.attackMeter.SetValues(0F, 0F);
			this.defenseMeter.SetValues(0F, 0F);
			this.hpMeter.SetValues(0F, 0F);
		}

		public override void Show(bool show)
		{
			base.Show(show);

			// No animation when the tab is hidden, PvP is locked or there is no enemy unit. The
			// meters are then left as they are.
			if (!show || !PlayerModel.Instance.IsPvPUnlocked || this.pvpUnitVO == null)
			{
				return;
			}

			ZeroMeters();

			// The tier comes from the player unit, while the values come from the enemy unit. The
			// first value is the enemy's attack ranked on the FORTRESS_ATK scale for the player's
			// tier. The second is the enemy definition's maximum attack, ranked the same way.
			this.attackMeter.TweenValues(
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_ATK, pvpUnitVO.Attack),
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_ATK, pvpUnitVO.EnemyUnitDef.AttackRange.Max),
				0.4f, 0.2f);

			this.defenseMeter.TweenValues(
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_DEF, pvpUnitVO.Defense),
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_DEF, pvpUnitVO.EnemyUnitDef.DefenseRange.Max),
				0.4f, 0.2f);

			this.hpMeter.TweenValues(
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_HP, pvpUnitVO.HP),
				UnitManager.GetKeyStatRangePercentage(playerUnitVO.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_HP, pvpUnitVO.EnemyUnitDef.HPRange.Max),
				0.4f, 0.2f);
		}


		public override void Dispose ()
		{

		}


		#endregion
	}
}
