/*
 * Drives the upgrade screen's stats panel. Init looks up its labels and meters by child path, and
 * InitializeView shows the unit's pre-upgrade level, XP and stats and stores the XP still to add.
 * Each PlayNextEffectRound call spends at most enough of that XP to cross one level boundary,
 * writes it into the pre-upgrade unit with SetXP, and runs a 0.2 second iTween value tween. That
 * tween calls UpdateXPValue on each update and OnEffectRoundComplete at the end. The caller
 * listens to RoundCompleteEvent and starts the next round until it reports completion, while
 * XPChangedEvent reports the XP still to be tallied as it counts down.
 */
using System.Collections;
using Core;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;

namespace Poker.Client.GameStates.UnitManagement {
	public class UpgradeLargeStatsWidget : MonoBehaviour {
		/// <summary>
		/// levelUp is true when the round crossed a level boundary; complete is true once no XP
		/// remains to tally.
		/// </summary>
		public delegate void EffectRoundCompleteDelegate ( bool levelUp, bool complete );
		/// <summary>
		/// Receives the XP still waiting to be added; it counts down during a round and is resent
		/// as an exact value when the round ends.
		/// </summary>
		public delegate void XPChangedDelegate ( int xp );

		public event EffectRoundCompleteDelegate	RoundCompleteEvent;
		public event XPChangedDelegate				XPChangedEvent;

		private TextMeshProUGUI levelLabel;
		private TextMeshProUGUI xpLabel;

		private TextMeshProUGUI offenseAtkLabel;
		private TextMeshProUGUI offenseDefLabel;
		private TextMeshProUGUI offenseHpLabel;
		private TextMeshProUGUI offenseRcvLabel;

		private TextMeshProUGUI defenseAtkLabel;
		private TextMeshProUGUI defenseDefLabel;
		private TextMeshProUGUI defenseHpLabel;

		private DualMeterTweener xpMeter;

		private DualMeterTweener offenseAttackMeter;
		private DualMeterTweener offenseDefenseMeter;
		private DualMeterTweener offenseHPMeter;
		private DualMeterTweener offenseRecoveryMeter;

		private DualMeterTweener defenseAttackMeter;
		private DualMeterTweener defenseDefenseMeter;
		private DualMeterTweener defenseHPMeter;

		/// <summary>
		/// Holds both the pre-upgrade unit, which is changed round by round through SetXP, and the
		/// upgraded unit used for the second value of the XP meter.
		/// </summary>
		private UpgradeView.UpgradeEffectInfo upgradeEffectInfo;
		/// <summary>
		/// XP not yet applied to the pre-upgrade unit; starts at TotalXPDelta and drops by each
		/// round's share until it reaches zero.
		/// </summary>
		private int xpToTally;
		/// <summary>
		/// XP applied in the current round, kept so UpdateXPValue can work out how much of it the
		/// tween has already shown.
		/// </summary>
		private int xpThisRound;
		/// <summary>
		/// The pre-upgrade unit's level XP range as read at the start of the round; the round's
		/// tween keeps using it after SetXP has changed the unit.
		/// </summary>
		private RangedAttribute currentRoundsXPRange;

		private GameObject pvpLockedGO;
		private GameObject pvpStatsGO;


		private Transform cachedTransform;

		/// <summary>
		/// Start and end of the round's XP meter fill, as fractions of currentRoundsXPRange; the
		/// end can go a little past 1 on a level-up round.
		/// </summary>
		private float minXPThisRound;
		private float maxXPThisRound;

		public UpgradeLargeStatsWidget () {}

		/// <summary>
		/// Must run before InitializeView or any round, because every other method uses the labels
		/// and meters found here.
		/// </summary>
		public void Init () {
			cachedTransform = this.transform;

			levelLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "LevelStatsContainer/Level/Value" );
			xpLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "LevelStatsContainer/XP/Value" );

			xpMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>( cachedTransform, "LevelStatsContainer/XPMeter" );

			offenseAtkLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "BattleStats/Values/ATK" );
			offenseDefLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "BattleStats/Values/DEF" );
			offenseHpLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "BattleStats/Values/HP" );
			offenseRcvLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "BattleStats/Values/RCV" );

			defenseAtkLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "FortressStats/StatsContainer/Values/ATK" );
			defenseDefLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "FortressStats/StatsContainer/Values/DEF" );
			defenseHpLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "FortressStats/StatsContainer/Values/HP" );

			offenseAttackMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>( cachedTransform, "BattleStats/Meters/ATKMeter" );
			offenseDefenseMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>( cachedTransform, "BattleStats/Meters/DEFMeter" );
			offenseHPMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>( cachedTransform, "BattleStats/Meters/HPMeter" );
			offenseRecoveryMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>( cachedTransform, "BattleStats/Meters/RCVMeter" );

			defenseAttackMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>( cachedTransform, "FortressStats/StatsContainer/Meters/ATKMeter" );
			defenseDefenseMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>( cachedTransform, "FortressStats/StatsContainer/Meters/DEFMeter" );
			defenseHPMeter = GameObjectUtils.FindChildComponent<DualMeterTweener>( cachedTransform, "FortressStats/StatsContainer/Meters/HPMeter" );

			pvpStatsGO = cachedTransform.FindChild( "FortressStats/StatsContainer" ).gameObject;
			pvpLockedGO = cachedTransform.FindChild( "FortressStats/Locked" ).gameObject;

			TextMeshProUGUI pvpLockedText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( pvpLockedGO.transform, "Text" );
			// The locked PvP panel text is filled once here with the required level, while
			// UpdateStats only switches which fortress panel is visible.
			pvpLockedText.text = Localization.Get( "unlocks_at_level", new StringList() { PlayerRequirementManager.GetRequirementValue( "pvp_requirement" ) } );
		}

		public void Dispose () {}

		public void InitializeView ( UpgradeView.UpgradeEffectInfo upgradeEffectInfo ) {
			this.upgradeEffectInfo = upgradeEffectInfo;
			// This total is spent over one or more rounds by PlayNextEffectRound.
			this.xpToTally = upgradeEffectInfo.UpgradeStats.TotalXPDelta;

			UpdateStats( false );

			// The first value is the pre-upgrade XP as a fraction of its level range, e.g. XP 150
			// in a 100 to 199 range gives 50/99, about 0.505; the second is the upgraded unit's
			// fraction of its range.
			xpMeter.SetValues(
				( upgradeEffectInfo.PreUpgradePlayerUnitVO.XP - upgradeEffectInfo.PreUpgradePlayerUnitVO.CurrentLevelXPRange.Min ) / ( upgradeEffectInfo.PreUpgradePlayerUnitVO.CurrentLevelXPRange.Max - upgradeEffectInfo.PreUpgradePlayerUnitVO.CurrentLevelXPRange.Min ),
				( upgradeEffectInfo.UpgradedPlayerUnitVO.GetPercentageOfXPRange() )
			);

			xpLabel.text = upgradeEffectInfo.PreUpgradePlayerUnitVO.XPPercentageString;
		}

		/// <summary>
		/// Call once after InitializeView, then again after each RoundCompleteEvent that reports
		/// complete as false.
		/// </summary>
		public void PlayNextEffectRound () {
			// Figure out how much XP we can contribute this round (the difference between the currentLevel and currentLevel+1 ranges seems like
			//  a safe ceiling).
			this.currentRoundsXPRange = upgradeEffectInfo.PreUpgradePlayerUnitVO.CurrentLevelXPRange;
			this.xpThisRound = 0;
			bool leveledUp = false;

			// If the remaining XP would pass the level's Max, the round adds only enough to reach
			// Max + 1. With range 100 to 199, XP 150 and 120 to tally, it adds 50 and marks a
			// level-up, leaving 70 for later rounds.
			if ( ( upgradeEffectInfo.PreUpgradePlayerUnitVO.XP + this.xpToTally ) > currentRoundsXPRange.Max ) {
				this.xpThisRound = Mathf.RoundToInt( currentRoundsXPRange.Max + 1.0f - upgradeEffectInfo.PreUpgradePlayerUnitVO.XP );
				leveledUp = true;
			}
			else {
				this.xpThisRound = this.xpToTally;
			}

			// When the round would reach the unit's MaxXP, all remaining XP is spent in this round
			// so no more rounds follow; leveledUp keeps the value set above.
			if ( ( upgradeEffectInfo.PreUpgradePlayerUnitVO.XP + this.xpThisRound ) >= upgradeEffectInfo.PreUpgradePlayerUnitVO.PlayerUnitDef.MaxXP ) {
				this.xpThisRound = this.xpToTally;
			}

			// In the example above, min is 50/99, about 0.505, and max is 100/99, about 1.01, so
			// on a level-up round the meter ends just past full.
			this.minXPThisRound = ( upgradeEffectInfo.PreUpgradePlayerUnitVO.XP - this.currentRoundsXPRange.Min ) / ( this.currentRoundsXPRange.Max - this.currentRoundsXPRange.Min );
			this.maxXPThisRound = ( upgradeEffectInfo.PreUpgradePlayerUnitVO.XP + this.xpThisRound - this.currentRoundsXPRange.Min ) / ( this.currentRoundsXPRange.Max - this.currentRoundsXPRange.Min );

			// The unit's XP is raised before the tween starts, so UpdateXPValue counts back from
			// the new value, and the next round reads its range from the unit as it stands after
			// this call.
			this.upgradeEffectInfo.PreUpgradePlayerUnitVO.SetXP( upgradeEffectInfo.PreUpgradePlayerUnitVO.XP + this.xpThisRound );
			this.xpToTally -= this.xpThisRound;

			// iTween feeds UpdateXPValue values from 0 to 1 over 0.2 seconds, then calls
			// OnEffectRoundComplete with leveledUp; both are found by name on this GameObject, so
			// renaming them breaks the round.
			Hashtable hashMediumTween = new Hashtable();
			hashMediumTween.Add( "from", 0.0f );
			hashMediumTween.Add( "to", 1.0f );
			hashMediumTween.Add( "time", 0.2f );
			hashMediumTween.Add( "onupdate", "UpdateXPValue" );
			hashMediumTween.Add( "oncomplete", "OnEffectRoundComplete" );
			hashMediumTween.Add( "oncompleteparams", leveledUp );

			iTween.ValueTo( this.gameObject, hashMediumTween );
		}

		/// <summary>
		/// time runs from 0 to 1 over the round's tween.
		/// </summary>
		public void UpdateXPValue ( float time ) {
			// Figure out how many XP we've cumulatively added this round and meter the meters accordingly.
			// they all operate on 0 to 1 scales, so we just need to pick the right number.
			float budget = Mathf.Lerp( minXPThisRound, maxXPThisRound, time );
			// During rounds the second meter value is set to 0.
			this.xpMeter.SetValues( budget, 0.0f );

			// Due to rounding, we may not spent the full amount of xp we are adding this round.
			//  This usually only matters at the end of levelups, so we go ahead and calculate how much we should subtract here.
			float extra = this.xpThisRound - ( time * this.xpThisRound );

			// Find the current values for the text swatches.
			int cur = Mathf.FloorToInt( this.upgradeEffectInfo.PreUpgradePlayerUnitVO.XP - extra );
			// extra is the part of this round's XP not yet shown, so cur climbs from the old XP to
			// the new one: with 50 XP this round and XP now 200, time 0.5 gives extra 25 and cur
			// floor(175) = 175.
			int max = (int)( this.currentRoundsXPRange.Max );

			// When the range Max is exactly MaxXP - 1, the label shows MaxXP as its total instead
			// of the range Max.
			if ( max == ( upgradeEffectInfo.PreUpgradePlayerUnitVO.PlayerUnitDef.MaxXP - 1 ) ) {
				max = upgradeEffectInfo.PreUpgradePlayerUnitVO.PlayerUnitDef.MaxXP;
			}

			// If the count is still full, don't overflow.
			cur = Mathf.Clamp( cur, cur, max );

			// The clamp above uses cur as its own lower bound, so it only caps cur at max; at time
			// 1 in the example, 200 shows as 199 out of 199.
			this.xpLabel.text = Localization.Get( "percentage", new StringList() { cur.ToString(), max.ToString() } );

			// The countdown adds back the unshown part: with 70 left after the round and extra 25,
			// listeners see 95, falling to 70 as time reaches 1.
			int xpToShow = Mathf.RoundToInt( this.xpToTally + extra );

			if ( XPChangedEvent != null ) {
				this.XPChangedEvent( xpToShow );
			}
		}

		/// <summary>
		/// Called by iTween at the end of each round; the XPChangedEvent below resends the exact
		/// remaining XP, replacing the rounded value from the last UpdateXPValue call.
		/// </summary>
		public void OnEffectRoundComplete ( bool leveledUp ) {
			if ( leveledUp ) {
				// Stat labels and meters are refreshed, with tweening, only on rounds that crossed
				// a level boundary.
				this.UpdateStats( true );
			}

			if ( XPChangedEvent != null ) {
				this.XPChangedEvent( this.xpToTally );
			}

			if ( RoundCompleteEvent != null ) {
				// complete becomes true once xpToTally has dropped to zero.
				this.RoundCompleteEvent( leveledUp, ( this.xpToTally <= 0.0f ) );
			}
		}

		/// <summary>
		/// Reads the pre-upgrade unit, which by now carries the XP added in earlier rounds, so the
		/// stats shown match its current level.
		/// </summary>
		private void UpdateStats ( bool animate ) {
			// Need to create an EnemyUnitVO equivalent of this player unit for the fortressStats/pvp stats.
			PlayerUnitVO pvu = upgradeEffectInfo.PreUpgradePlayerUnitVO;
			// Builds the PvP counterpart at the unit's current level; when it is null, the
			// fortress stats show the not-applicable text and empty meters.
			EnemyUnitVO pvpEnemy = UnitManager.TryCreateEnemyUnitVO( pvu.PlayerUnitDef.PvPUnitId, pvu.Level );

			// Labels.
			levelLabel.text = Localization.Get( "percentage", new StringList() { pvu.LevelString, pvu.PlayerUnitDef.MaxLevel.ToString() } );
			offenseAtkLabel.text = pvu.AttackString;
			offenseDefLabel.text = pvu.DefenseString;
			offenseHpLabel.text = pvu.HPString;
			offenseRcvLabel.text = pvu.RecoveryString;

			// Every refresh sets which of the fortress stats and the locked notice is visible from
			// the player's PvP unlock state.
			pvpStatsGO.SetActive( PlayerModel.Instance.IsPvPUnlocked );
			pvpLockedGO.SetActive( !PlayerModel.Instance.IsPvPUnlocked );

			if ( pvpEnemy != null ) {
				defenseAtkLabel.text = pvpEnemy.AttackString;
				defenseDefLabel.text = pvpEnemy.DefenseString;
				defenseHpLabel.text = pvpEnemy.HPString;
			}
			else {
				defenseAtkLabel.text = Localization.Get( "non_applicable_abbrev" );
				defenseDefLabel.text = Localization.Get( "non_applicable_abbrev" );
				defenseHpLabel.text = Localization.Get( "non_applicable_abbrev" );

				// These zeroed meters are left alone by the meter code below, which only touches
				// the fortress meters when pvpEnemy exists.
				defenseAttackMeter.SetValues( 0.0f, 0.0f );
				defenseDefenseMeter.SetValues( 0.0f, 0.0f );
				defenseHPMeter.SetValues( 0.0f, 0.0f );
			}

			// Meters.
			if ( !animate ) {
				offenseAttackMeter.SetValues(
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.ATK, pvu.Attack ),
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.ATK, pvu.UnitDef.AttackRange.Max )
				);

				offenseDefenseMeter.SetValues(
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.DEF, pvu.Defense ),
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.DEF, pvu.UnitDef.DefenseRange.Max )
				);

				offenseHPMeter.SetValues(
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.HP, pvu.HP ),
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.HP, pvu.UnitDef.HPRange.Max )
				);

				offenseRecoveryMeter.SetValues(
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.RCV, pvu.Recovery ),
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.RCV, pvu.UnitDef.RecoveryRange.Max )
				);

				if ( pvpEnemy != null ) {
					defenseAttackMeter.SetValues(
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_ATK, pvpEnemy.Attack ),
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_ATK, pvpEnemy.EnemyUnitDef.AttackRange.Max )
					);

					defenseDefenseMeter.SetValues(
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_DEF, pvpEnemy.Defense ),
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_DEF, pvpEnemy.EnemyUnitDef.DefenseRange.Max )
					);

					defenseHPMeter.SetValues(
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_HP, pvpEnemy.HP ),
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_HP, pvpEnemy.EnemyUnitDef.HPRange.Max )
					);
				}
			}
			else {
				// Same values as the branch above, handed to TweenValues with the added 0.2 and
				// 0.1 arguments.
				offenseAttackMeter.TweenValues(
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.ATK, pvu.Attack ),
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.ATK, pvu.UnitDef.AttackRange.Max ),
					0.2f,
					0.1f
				);

				offenseDefenseMeter.TweenValues(
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.DEF, pvu.Defense ),
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.DEF, pvu.UnitDef.DefenseRange.Max ),
					0.2f,
					0.1f
				);

				offenseHPMeter.TweenValues(
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.HP, pvu.HP ),
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.HP, pvu.UnitDef.HPRange.Max ),
					0.2f,
					0.1f
				);

				offenseRecoveryMeter.TweenValues(
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.RCV, pvu.Recovery ),
					UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.RCV, pvu.UnitDef.RecoveryRange.Max ),
					0.2f,
					0.1f
				);

				if ( pvpEnemy != null ) {
					defenseAttackMeter.TweenValues(
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_ATK, pvpEnemy.Attack ),
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_ATK, pvpEnemy.EnemyUnitDef.AttackRange.Max ),
						0.2f,
						0.1f
					);

					defenseDefenseMeter.TweenValues(
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_DEF, pvpEnemy.Defense ),
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_DEF, pvpEnemy.EnemyUnitDef.DefenseRange.Max ),
						0.2f,
						0.1f
					);

					defenseHPMeter.TweenValues(
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_HP, pvpEnemy.HP ),
						UnitManager.GetKeyStatRangePercentage( pvu.PlayerUnitDef.Tier, UnitManager.PrimaryStat.FORTRESS_HP, pvpEnemy.EnemyUnitDef.HPRange.Max ),
						0.2f,
						0.1f
					);
				}
			}
		}
	}
}
