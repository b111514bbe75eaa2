/*
 * Shows one row of the skills list. Init caches the icon images and the text fields. UpdateView
 * fills them from a skill definition and shows or hides the turn count, the defensive-mode marker
 * and an Ace badge. The badge appears only when a trigger criterion of the skill is a slot
 * criterion naming the Ace face value. Dispose drops the icon sprite reference.
 */
using UnityEngine;

using UnityEngine.UI;
using TMPro;

using Core;

using Poker.Shared.Managers;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Shared.UnitInfo
{
	public class UnitInfoSkillItem : MonoBehaviour
	{

		#region View Properties

		Image skillIcon;
		Image fortressIcon;
		TextMeshProUGUI skillNameLabel;
		TextMeshProUGUI skillDescriptionLabel;
		TextMeshProUGUI turnCountLabel;
		TextMeshProUGUI aceLabel;

		#endregion

		Transform cachedTransform;


		#region Core

		public void Init()
		{
			this.cachedTransform = this.transform;

			this.skillIcon = GameObjectUtils.FindChildComponent<Image>(this.cachedTransform, "SkillIcon/Icon");
			this.fortressIcon = GameObjectUtils.FindChildComponent<Image>(this.cachedTransform, "SkillIcon/FortressIcon");
			this.skillNameLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Name");
			this.skillDescriptionLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Description");
			this.turnCountLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "TurnCount");
			this.aceLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "SkillIcon/Ace");
		}

		public void Dispose()
		{
			if(this.skillIcon != null)
			{
				this.skillIcon.sprite = null;
				this.skillIcon = null;
			}
		}

		#endregion

		#region Update View

		public void UpdateView(SkillDef skillDef, bool isDefensive, bool isProgressive, int turnCount)
		{

			if(skillDef == null)
			{
				return;
			}

			// An empty icon name, or the literal "None", hides the icon instead of loading a
			// sprite.
			if(string.IsNullOrEmpty(skillDef.SkillIcon) || skillDef.SkillIcon == "None")
			{
				this.skillIcon.enabled = false;
			}
			else
			{
				// SkillManager maps the icon name to a resource path, and ResourceManager loads
				// the sprite from it.
				this.skillIcon.sprite = ResourceManager<Sprite>.LoadAndGet(SkillManager.FindSkillIconPath(skillDef.SkillIcon));

				this.skillIcon.enabled = true;
			}

			this.skillNameLabel.text = Localization.Get(skillDef.AnnounceTitle);
			this.skillDescriptionLabel.text = Localization.Get(skillDef.AnnounceDescription);

			// Only progressive skills show a turn count, formatted through turn_label with
			// turnCount as its one argument. All other skills get an empty label.
			if (isProgressive)
			{
				this.turnCountLabel.text = Localization.Get("turn_label", new StringList(){turnCount.ToString()});
			}
			else
			{
				this.turnCountLabel.text = string.Empty;
			}

			// Marks skills that come from the defensive-mode unit.
			this.fortressIcon.enabled = isDefensive;
			this.aceLabel.gameObject.SetActive(ShouldShowAce(skillDef));
		}

		/// <summary>
		/// Walks every effect item, its trigger criteria and their entries. It returns true at the
		/// first Slot entry whose Criteria equals the name of FaceValues.Ace. A null item, effect,
		/// criteria list, criteria or entry ends the search with false, so entries after it are not
		/// checked.
		/// </summary>
		bool ShouldShowAce(SkillDef skillDef)
		{
			if (skillDef == null)
			{
				return false;
			}

			foreach (SkillDef.SkillEffectDefItem item in skillDef.SkillEffectDefItems)
			{
				if (item == null || item.SkillEffectDef == null || item.SkillEffectDef.TriggerCriteriaDefs == null)
				{
					return false;
				}

				foreach (SkillEffectCriteriaDef criteria in item.SkillEffectDef.TriggerCriteriaDefs)
				{
					if (criteria == null)
					{
						return false;
					}

					foreach (SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef criteriaEntryDef in criteria.SkillEffectCriteriaEntryDefs)
					{
						if (criteriaEntryDef == null)
						{
							return false;
						}

						if (criteriaEntryDef.CriteriaType == SkillEffectCriteriaDef.CriteriaTypes.Slot)
						{
							// Criteria is stored as a string, so it is compared with the enum name
							// produced by ToString.
							if (criteriaEntryDef.Criteria == FaceValues.Ace.ToString())
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		#endregion

	}
}
