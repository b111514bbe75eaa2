/*
 * Fills the skills tab from a fixed pool of UnitInfoSkillItem rows found under the scroll rect's
 * content. UpdateView first hides every row, then fills rows in order: the progressive skill, each
 * passive skill, and the defensive-mode skill when PvP is unlocked. If no skill was found, it
 * shows the None placeholder. Skill ids that SkillManager cannot resolve are skipped and use no
 * row.
 */
using UnityEngine;

using UnityEngine.UI;

using Core;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Shared.UnitInfo
{
	public class UnitInfoSkillStatView : BaseUnitInfoStatView
	{

		#region View Properties

		DALVEROScrollRect scrollRect;
		UnitInfoSkillItem[] skillItems;
		GameObject noSkillsGO;



		#endregion

		#region Core


		public override void Init ()
		{
			base.Init();
			
			this.scrollRect = this.transform.GetComponent<DALVEROScrollRect>();
			// The true argument includes inactive rows. This matters because ResetSkills leaves
			// unused rows inactive.
			this.skillItems = this.scrollRect.content.GetComponentsInChildren<UnitInfoSkillItem>(true);

			foreach (UnitInfoSkillItem item in this.skillItems)
			{
				item.Init();
			}

			this.noSkillsGO = this.scrollRect.content.FindChild("None").gameObject;
		}

		public override void UpdateView(PlayerUnitVO playerUnitVO, EnemyUnitVO pvpUnitVO)
		{
			base.UpdateView(playerUnitVO, pvpUnitVO);			

			ResetSkills();

			// index is the next free row. It advances only when a row is filled, so the filled
			// rows are contiguous from the top of the pool.
			bool hasSkills = false;
			int index = 0;


			//PROGRESSION
			if (playerUnitVO.PlayerUnitDef.ProgressiveSkillItem != null && !string.IsNullOrEmpty(playerUnitVO.PlayerUnitDef.ProgressiveSkillItem.SkillId))
			{
				SkillDef skillDef = SkillManager.FindSkillDef(playerUnitVO.PlayerUnitDef.ProgressiveSkillItem.SkillId);

				if(skillDef != null)
				{
					skillItems[index].UpdateView(skillDef, false, true, playerUnitVO.PlayerUnitDef.ProgressiveSkillItem.ProgressionCount);
					skillItems[index].gameObject.SetActive(true);
					hasSkills = true;
					index++;
				}
			}

			//PASSIVE
			for (int i = 0; i < playerUnitVO.PlayerUnitDef.PassiveSkillIds.Length; i++)
			{
				SkillDef skillDef = SkillManager.FindSkillDef(playerUnitVO.PlayerUnitDef.PassiveSkillIds[i]);

				if(skillDef != null)
				{
					skillItems[index].UpdateView(skillDef, false, false, 0);
					skillItems[index].gameObject.SetActive(true);
					hasSkills = true;
					index++;
				}
			}

			//FORTRESS
			if(PlayerModel.Instance.IsPvPUnlocked)
			{
				if(pvpUnitVO != null && !string.IsNullOrEmpty(pvpUnitVO.EnemyUnitDef.Skill))
				{
					SkillDef skillDef = SkillManager.FindSkillDef(pvpUnitVO.EnemyUnitDef.Skill);
					
					if(skillDef != null)
					{
						skillItems[index].UpdateView(skillDef, true, false, 0);
						skillItems[index].gameObject.SetActive(true);
						hasSkills = true;
						index++;
					}
				}
			}

			//NO SKILLS
			if(!hasSkills)
			{
				this.noSkillsGO.SetActive(true);
			}

			// Realigned after the rows change; Show repeats this each time the tab is shown.
			this.scrollRect.Align(DALVEROScrollRectNew.Alignment.Bottom);
		}




		/// <summary>
		/// Checks activeSelf first, so objects that are already hidden are not set again.
		/// </summary>
		void ResetSkills()
		{
			if(this.noSkillsGO.activeSelf)
			{
				this.noSkillsGO.SetActive(false);
			}

			foreach (UnitInfoSkillItem item in this.skillItems)
			{
				if (item.gameObject.activeSelf)
				{
					item.gameObject.SetActive(false);
				}

			}
		}

		public override void Show(bool show)
		{
			base.Show(show);

			this.scrollRect.Align(DALVEROScrollRectNew.Alignment.Bottom);
		}

		public override void Dispose ()
		{
			this.skillItems = null;

			if (this.scrollRect != null)
			{
				// Requires a Mask component on the same object as the scroll rect.
				this.scrollRect.GetComponent<Mask>().enabled = false;
				this.scrollRect = null;
			}

		}


		#endregion
	}
}
