/*
 * Fills a card quick-view panel with up to three skill entries and lets the player collapse or
 * expand them. Init looks up the child items and button parts, then restores the saved collapsed
 * state from PlayerPrefs. UpdateView picks which entries apply to the current stat type and fills
 * them from skill definitions. The toggle flips the state, reapplies visibility and saves it, and
 * UpdateView also reads the same hideSkills flag when it reactivates entries.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Core;

using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.UI.FTUE;

namespace Poker.Client.UI
{
	public class QuickViewSkillView : MonoBehaviour
	{
	
		#region Variables (private)
		
		protected Transform cachedTransform;

		private QuickViewSkillItem aceSkillItem;
		private QuickViewSkillItem cardSkillItem;
		private QuickViewSkillItem fortressSkillItem;

		private TextMeshProUGUI skillButtonLabel;
		private Image showSkillsArrow;
		private Image hideSkillsArrow;
		/// <summary>
		/// True means skills are collapsed; Init overwrites this from PlayerPrefs.
		/// </summary>
		private bool hideSkills = true;

		private QuickViewCardInfo.StatTypes currentStatType;

		#endregion
				
		#region Methods (public)

		public virtual void Init()
		{
			cachedTransform = transform;

			aceSkillItem = Core.GameObjectUtils.FindChildComponent<QuickViewSkillItem>(cachedTransform, "AceSkill");
			aceSkillItem.Init();

			cardSkillItem = Core.GameObjectUtils.FindChildComponent<QuickViewSkillItem>(cachedTransform, "CardSkill");
			cardSkillItem.Init();

			fortressSkillItem = Core.GameObjectUtils.FindChildComponent<QuickViewSkillItem>(cachedTransform, "FortressSkill");
			fortressSkillItem.Init();

			skillButtonLabel = Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "SkillButton/Label");
			skillButtonLabel.text = Localization.Get("hide_skills");

			showSkillsArrow = Core.GameObjectUtils.FindChildComponent<Image>(cachedTransform, "SkillButton/ArrowUp");
			hideSkillsArrow = Core.GameObjectUtils.FindChildComponent<Image>(cachedTransform, "SkillButton/ArrowDown");

			// Any stored value other than 0 means collapsed, and a missing key reads as 1, so
			// skills start hidden on first use. This must come after the lookups above because
			// ShowSkills sets the arrows and the label.
			hideSkills = PlayerPrefs.GetInt("quickViewHideSkills", 1) == 0 ? false : true;
			ShowSkills(!hideSkills);
		}

		public virtual void Dispose()
		{
		}

		public void UpdateView(PlayerUnitVO playerUnitVO,  QuickViewCardInfo.StatTypes currentStatType)
		{
			// Null input leaves whatever the entries showed before.
			if (playerUnitVO == null)
			{
				return;
			}

			this.currentStatType = currentStatType;

			bool found = false;
			int skillCount = 0;

			// For a player unit, the card and ace entries follow the collapsed flag and the
			// fortress entry is always hidden. The card entry shows the progressive skill only
			// when its id is non-empty and resolves to a definition.
			if (currentStatType == QuickViewCardInfo.StatTypes.BATTLE)
			{
				cardSkillItem.gameObject.SetActive(!hideSkills);
				aceSkillItem.gameObject.SetActive(!hideSkills);
				fortressSkillItem.gameObject.SetActive(false);
				if (playerUnitVO.PlayerUnitDef.ProgressiveSkillItem != null && !string.IsNullOrEmpty(playerUnitVO.PlayerUnitDef.ProgressiveSkillItem.SkillId))
				{
					SkillDef skillDef = SkillManager.FindSkillDef(playerUnitVO.PlayerUnitDef.ProgressiveSkillItem.SkillId);
					if (skillDef != null)
					{
						cardSkillItem.UpdateView(skillDef, false, true, playerUnitVO.PlayerUnitDef.ProgressiveSkillItem.ProgressionCount);
						found = true;
						skillCount++;
					}
				}
				if (!found)
				{
					cardSkillItem.ShowNoSkillFound();
				}
				
			}
			else if (currentStatType == QuickViewCardInfo.StatTypes.FORTRESS)
			{
				// For a fortress, only the fortress entry can show. Its skill comes from the enemy
				// unit built from the card's PvP unit id and level, and is used only when PvP is
				// unlocked.
				fortressSkillItem.gameObject.SetActive(!hideSkills);
				cardSkillItem.gameObject.SetActive(false);
				aceSkillItem.gameObject.SetActive(false);
				
				EnemyUnitVO enemyUnitVO = UnitManager.TryCreateEnemyUnitVO(playerUnitVO.PlayerUnitDef.PvPUnitId, playerUnitVO.Level);

				if (PlayerModel.Instance.IsPvPUnlocked && enemyUnitVO != null && !string.IsNullOrEmpty(enemyUnitVO.EnemyUnitDef.Skill))
				{
					SkillDef skillDef = SkillManager.FindSkillDef(enemyUnitVO.EnemyUnitDef.Skill);
					if (skillDef != null)
					{
						fortressSkillItem.UpdateView(skillDef, true, false, 0);
						found = true;
						skillCount++;
					}
				}
				if (!found)
				{
					fortressSkillItem.ShowNoSkillFound();
				}			
			}

			// The flag is reset so the ace search below reports on its own result. The search runs
			// for every stat type, so aceSkillItem is updated even while it is hidden.
			found = false;
			for (int i = 0, icount = playerUnitVO.PlayerUnitDef.PassiveSkillIds.Length; i < icount; i++)
			{
				SkillDef skillDef = SkillManager.FindSkillDef(playerUnitVO.PlayerUnitDef.PassiveSkillIds[i]);
				// Only the first passive skill marked as ace is shown, because the break skips any
				// later ones.
				if (skillDef != null && skillDef.IsAceSkill)
				{
					aceSkillItem.UpdateView(skillDef, false, false, 0);
					found = true;
					skillCount++;
					break;
				}
			}
			
			if (!found)
			{
				aceSkillItem.ShowNoSkillFound();
			}		
		}

		public void OnToggleSkillsClicked()
		{
			hideSkills = !hideSkills;
			ShowSkills(!hideSkills);
			// Saved as 1 for collapsed and 0 for expanded, the same encoding Init reads.
			PlayerPrefs.SetInt("quickViewHideSkills", hideSkills ? 1 : 0);
		}

		private void ShowSkills(bool show)
		{
			if (currentStatType == QuickViewCardInfo.StatTypes.BATTLE)
			{
				cardSkillItem.gameObject.SetActive(show);		
				aceSkillItem.gameObject.SetActive(show);
			}
			else if (currentStatType == QuickViewCardInfo.StatTypes.FORTRESS)
			{
				fortressSkillItem.gameObject.SetActive(show);
			}
			// The down arrow shows while skills are expanded and the up arrow while they are
			// collapsed, and the label names the action a click would take.
			hideSkillsArrow.gameObject.SetActive(show);
			showSkillsArrow.gameObject.SetActive(!show);

			skillButtonLabel.text = show ? Localization.Get("hide_skills") : Localization.Get("show_skills");
		}
		
		#endregion
	}
	
}
