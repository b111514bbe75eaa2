/*
 * Draws one skill row with name, description, icon, optional ace and fortress badges and a turn
 * count. UpdateView fills the row from a skill definition, or switches to the no-skill text when
 * the definition is null. EnableAll shows or hides every part together, so UpdateView and
 * ShowNoSkillFound each call it first and then set the no-skill text again, since EnableAll sets
 * that text the same way as the rest. The ace and fortress badges are optional children, so every
 * use checks them for null.
 */
using UnityEngine;
using UnityEngine.UI;

using Log = Core.Logger;
using Core;
using Poker.Shared.DataModel;
using TMPro;
using Poker.Shared.Managers;

namespace Poker.Client.UI
{
	public class QuickViewSkillItem : MonoBehaviour
	{
		protected Transform cachedTransform;

		TextMeshProUGUI skillName;
		TextMeshProUGUI skillDescription;

		TextMeshProUGUI turnCountText;
		TextMeshProUGUI noSkillText;

		Image skillBacking;
		Image skillIcon;

		Image aceIcon;
		Image fortressIcon;

		public virtual void Init()
		{
			cachedTransform = transform;

			skillName = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Name");
			skillDescription = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Description");

			turnCountText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "TurnCount");
			noSkillText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "None");

			skillBacking = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "SkillIcon");
			skillIcon = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "SkillIcon/Icon");

			aceIcon = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "SkillIcon/Ace");
			fortressIcon = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "SkillIcon/Fortress");
		}

		public void UpdateView(SkillDef skillDef, bool isDefensive, bool isProgressive, int turnCount)
		{
			if(skillDef == null)
			{
				ShowNoSkillFound();
				return;
			}

			// EnableAll(true) also turns the no-skill text on, so the next line has to turn it off
			// again.
			EnableAll(true);
			noSkillText.gameObject.SetActive(false);

			skillName.text = Localization.Get(skillDef.AnnounceTitle);
			skillDescription.text = Localization.Get(skillDef.AnnounceDescription);

            // don't show an icon if it isn't set
            if (string.IsNullOrEmpty(skillDef.SkillIcon) || skillDef.SkillIcon == "None")
            {
                skillIcon.enabled = false;

                if (aceIcon != null)
                {
                    aceIcon.gameObject.SetActive(false);
                }

                if (fortressIcon != null)
                {
                    fortressIcon.gameObject.SetActive(false);
                }
            }
            else
            {
                skillIcon.sprite = ResourceManager<Sprite>.LoadAndGet(SkillManager.FindSkillIconPath(skillDef.SkillIcon));

                skillIcon.enabled = true;

                if (fortressIcon != null)
                {
                    // Only the image component is switched here; its object was already turned on
                    // by EnableAll.
                    fortressIcon.enabled = isDefensive;
                }

                if (aceIcon != null)
                {
                    aceIcon.gameObject.SetActive(skillDef.IsAceSkill);
                }	
            }

			// Only progressive skills show a turn count; for example, a turn count of 3 is passed
			// into the "turn_label" text.
			if(isProgressive)
			{
				turnCountText.text = Localization.Get("turn_label", new StringList() { turnCount.ToString() });
			}
			else
			{
				turnCountText.text = string.Empty;
			}
		}

		public void ShowNoSkillFound()
		{
			// EnableAll(false) hides the no-skill text along with everything else, so it is shown
			// again afterwards.
			EnableAll(false);
			noSkillText.gameObject.SetActive(true);
		}

		public void EnableAll(bool enable)
		{
			skillName.gameObject.SetActive(enable);
			skillDescription.gameObject.SetActive(enable);
			turnCountText.gameObject.SetActive(enable);
			skillBacking.gameObject.SetActive(enable);
			skillIcon.gameObject.SetActive(enable);	

			if(aceIcon != null)
			{
				aceIcon.gameObject.SetActive(enable);
			}

			if(fortressIcon != null)
			{
				fortressIcon.gameObject.SetActive(enable);
			}

			noSkillText.gameObject.SetActive(enable);
		}

		public virtual void Dispose()
		{

		}

	}
}
