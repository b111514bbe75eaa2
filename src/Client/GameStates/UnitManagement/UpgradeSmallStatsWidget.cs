/*
 * Builds a unit-upgrade preview panel: Init finds the child labels, the affinity icon and the XP
 * meter, and PlayerUnitVO must be set before UpdateView, UpdateStats or CompareStats run.
 * UpdateView shows the current level and the affinity styling, then calls UpdateStats, which reads
 * the upgrade result from the shared PlayerCompanyEditVO into the labels and the meter.
 * CompareStats previews a material swap by briefly writing a substitute into the edit VO,
 * recomputing, and writing the original back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Poker.Client.UI;
using Poker.Shared;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.UnitManagement
{
	/// <summary>
	/// Upgrade small stats widget. Shows the level and XP a unit gains from an upgrade.
	/// </summary>
	public class UpgradeSmallStatsWidget : MonoBehaviour
	{
		/// <summary>
		/// The player company edit VO.
		/// </summary>
		private PlayerCompanyEditVO playerCompanyEditVO;
		private PlayerUnitVO playerUnitVO;

		/// <summary>
		/// Level text label.
		/// </summary>
		private TextMeshProUGUI levelLabel;

		/// <summary>
		/// New level label.
		/// </summary>
		private TextMeshProUGUI newLevelLabel;
		/// <summary>
		/// The new level label original color.
		/// </summary>
		private Color newLevelLabelOrigColor;


		/// <summary>
		/// The added XP label.
		/// </summary>
		private TextMeshProUGUI addedXPLabel;

		/// <summary>
		/// The affinity bonus XP label.
		/// </summary>
		private TextMeshProUGUI affinityBonusXPLabel;

		/// <summary>
		/// The affinity icon.
		/// </summary>
		private Image affinityIcon;

		/// <summary>
		/// XP meter.
		/// </summary>
		private DualMeterTweener xpMeter;

		/// <summary>
		/// Latest upgrade stats.
		/// </summary>
		private PlayerUnitVO.UpgradeStats latestUpgradeStats;
		/// <summary>
		/// Latest upgrade stats.
		/// </summary>
		public PlayerUnitVO.UpgradeStats LatestUpgradeStats{ get{return latestUpgradeStats;}}

		/// <summary>
		/// The cached transform.
		/// </summary>
		private Transform cachedTransform;

		/// <summary>
		/// When true, UpdateStats animates the meter to its new values; when false, it sets them at
		/// once.
		/// </summary>
		private bool tweenStatsOnUpdate = true;
		public bool TweenStatsOnUpdate{ get{return tweenStatsOnUpdate;} set{tweenStatsOnUpdate = value;} }

		/// <summary>
		/// Pre-init this instance.
		/// </summary>
		/// <param name="playerCompanyEditVO">Player company edit VO.</param>
		public void Init(PlayerCompanyEditVO playerCompanyEditVO)
		{
			this.playerCompanyEditVO = playerCompanyEditVO;

			cachedTransform = this.transform;
			levelLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("Level");
			newLevelLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("NewLevel");
			addedXPLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("NewXP");
			affinityBonusXPLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("BonusXP");
			affinityIcon = cachedTransform.FindChildComponent<Image>("Affinity");
			xpMeter = cachedTransform.FindChildComponent<DualMeterTweener>("XPMeter");


			// Starts the meter empty so nothing shows before the first UpdateStats.
			xpMeter.SetValues(0, 0);

			// Stored so ResetNewLevelColor can undo the red tint that CompareStats applies.
			newLevelLabelOrigColor = newLevelLabel.color;
		}

		/// <summary>
		/// Updates the view based on player unit VO.
		/// </summary>
		public void UpdateView()
		{
			levelLabel.text = Localization.Get("level_label_full", new StringList(){playerUnitVO.LevelString});
			UpdateStats();

			// The icon is hidden when there is no affinity group, when no definition is found for
			// it, or when the definition has no icon path.
			if(playerUnitVO.PlayerUnitDef.AffinityGroup == AffinityGroups.None)
			{
				affinityIcon.enabled = false;
			}
			else
			{
				UnitManifest.AffinityDef affinityDef = UnitManager.GetAffinityDef(playerUnitVO.PlayerUnitDef.AffinityGroup);
				if(affinityDef != null)
				{

					// The bonus XP label takes the affinity's colour even when the icon stays
					// hidden.
					affinityBonusXPLabel.color = affinityDef.Color;
					if(!string.IsNullOrEmpty(affinityDef.SpriteIconPath))
					{
						affinityIcon.sprite = ResourceManager<Sprite>.LoadAndGet(affinityDef.SpriteIconPath);
						affinityIcon.enabled = true;
					}
					else
					{
						affinityIcon.enabled = false;
					}

				}
				else
				{
					affinityIcon.enabled = false;
				}

			}



		}

		/// <summary>
		/// Termainte this instance.
		/// </summary>
		public void Dispose()
		{
			// Only drops the sprite reference; the labels and the meter keep their values.
			if(affinityIcon != null)
				affinityIcon.sprite = null;
			
		}

		/// <summary>
		/// Updates the stats.
		/// </summary>
		public void UpdateStats()
		{
			// Caches the result so LatestUpgradeStats exposes whatever was last shown, including a
			// substitute preview from CompareStats.
			latestUpgradeStats = playerCompanyEditVO.UpgradeStats;

			if(latestUpgradeStats.NewLevel == playerUnitVO.PlayerUnitDef.MaxLevel)
			{
				newLevelLabel.text = Localization.Get("parenthesis_wrap", new StringList(){Localization.Get("max_level")});
			}
			else
			{
				newLevelLabel.text = Localization.Get("parenthesis_wrap", new StringList(){Localization.Get("level_label_full", new StringList(){latestUpgradeStats.NewLevel.ToString()})});
			}
			addedXPLabel.text = Localization.Get("plus_xp", new StringList(){latestUpgradeStats.BaseXPDelta.ToString()});

			// Both values are positions within the current level's XP range; only the potential
			// one is clamped.
			float normalizedActual = (playerUnitVO.XP - playerUnitVO.CurrentLevelXPRange.Min) / (playerUnitVO.CurrentLevelXPRange.Max - playerUnitVO.CurrentLevelXPRange.Min);
			// With Min 100, Max 200, XP 100 and TotalXPDelta 150, the potential is (250 - 100) /
			// 100 = 1.5, clamped to 1, so the meter shows a full bar when the upgrade passes the
			// level.
			float normalizedPotenial = Mathf.Clamp01(((playerUnitVO.XP + latestUpgradeStats.TotalXPDelta) - playerUnitVO.CurrentLevelXPRange.Min)/ (playerUnitVO.CurrentLevelXPRange.Max - playerUnitVO.CurrentLevelXPRange.Min));


			if(tweenStatsOnUpdate)
			{
				xpMeter.TweenValues(normalizedActual, normalizedPotenial, .2f, .1f);
			}
			else
			{
				xpMeter.SetActual(normalizedActual);
				xpMeter.SetPotential(normalizedPotenial);
			}

			if(playerUnitVO.PlayerUnitDef.AffinityGroup == AffinityGroups.None)
			{
				affinityBonusXPLabel.text = string.Empty;
			}
			else
			{
				// Shows the affinity bonus on its own, while addedXPLabel shows only the base
				// delta.
				affinityBonusXPLabel.text = Localization.Get("plus_xp", new StringList(){latestUpgradeStats.AffinityXPBonus.ToString()});
			}
		}

		/// <summary>
		/// Compares the stats to the sustituted unit.
		/// </summary>
		/// <param name="substituteUnit">Substitute unit.</param>
		public void CompareStats(PlayerUnitVO substituteUnit, int index)
		{
			PlayerUnitVO origUnit = playerCompanyEditVO.GetUpgradeUnit(index);

			// When the upgrade already reaches max level and this slot is empty, no preview is
			// computed; the new level label turns red and the shown stats stay as they were.
			if(latestUpgradeStats.NewLevel == playerUnitVO.PlayerUnitDef.MaxLevel && playerCompanyEditVO.GetUpgradeUnit(index) == null)
			{
				newLevelLabel.color = Color.red;
				return;
			}
			else
			{
				ResetNewLevelColor();
			}

			// Swaps the substitute in only long enough for UpdateStats to read the recomputed
			// stats.
			playerCompanyEditVO.SetUpgradeUnit(index, substituteUnit);
			UpdateStats();
			// Restores the original unit (null if the slot was empty), so the edit VO is left as
			// it was while the labels still show the substitute's result.
			playerCompanyEditVO.SetUpgradeUnit(index, origUnit);
		}

		public void ResetNewLevelColor()
		{
			newLevelLabel.color = newLevelLabelOrigColor;
		}

		public PlayerUnitVO PlayerUnitVO
		{
			get{ return playerUnitVO; }
			set{ playerUnitVO = value; }
		}
	}
}
