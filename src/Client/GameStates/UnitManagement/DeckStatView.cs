/*
 * Fills one deck's summary panel from a PlayerCompanyVO: the deck number, the name, four stats,
 * cost against the player's limit and the lead card's skill. Init stores the deck, its index and
 * an optional ally, caches the RectTransform, then draws. UpdateView can be called again at any
 * time; it looks up every child label by path on each call. The optional deltas only pick each
 * stat's colour, while the numbers shown are always the deck's current values.
 */
using Core;
using GameSparks;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.UnitManagement;
using Poker.Shared.DataModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates.UnitManagement
{
	public class DeckStatView : MonoBehaviour
	{
		private PlayerCompanyVO companyVO;
		private int companyIndex;
		private RectTransform rectTransform;
        private AlliedCommander ally = null;

		/// <summary>
		/// rectTransform must be assigned before UpdateView runs, because every child lookup there
		/// starts from it.
		/// </summary>
		public void Init(PlayerCompanyVO companyVO, int companyIndex, AlliedCommander ally)
		{
			this.companyVO = companyVO;
			this.companyIndex = companyIndex;
            this.ally = ally;

			// Find components
			rectTransform = transform as RectTransform;

			UpdateView();
		}

		/// <summary>
		/// Each delta only sets the colour of its stat: above zero gives green, below zero red, and
		/// zero white. For example, hpDelta = -150 shows companyVO.HP in red. With no arguments
		/// every stat shows in white.
		/// </summary>
		public void UpdateView(int hpDelta = 0, int rcvDelta = 0, int atkDelta = 0, int defDelta = 0)
		{
			// Number
			TextMeshProUGUI numberText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(rectTransform, "DeckNumber");
			// companyIndex is zero-based, so index 0 is passed to the "number" text as "1".
			string numberKey = "number";
			StringList numberList = new StringList();
			numberList.Add((companyIndex + 1).ToString());
			numberText.text = Localization.Get(numberKey, numberList);

			// Name
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(rectTransform, "DeckName").text = companyVO.Name;

            string hpText = "<#FFEF8F>" + Localization.Get("hp_label") +
                    (hpDelta > 0 ? "<#00FF00>" : hpDelta < 0 ? "<#FF0000>" : "<#FFFFFF>") + companyVO.HP.ToString();

            string atkText = "<#FFEF8F>" + Localization.Get("attack_label") +
                    (atkDelta > 0 ? "<#00FF00>" : atkDelta < 0 ? "<#FF0000>" : "<#FFFFFF>") + companyVO.Attack.ToString();

            string defText = "<#FFEF8F>" + Localization.Get("defense_label") +
                    (defDelta > 0 ? "<#00FF00>" : defDelta < 0 ? "<#FF0000>" : "<#FFFFFF>") + companyVO.Defense.ToString();

            string recText = "<#FFEF8F>" + Localization.Get("recovery_label") +
                    (rcvDelta > 0 ? "<#00FF00>" : rcvDelta < 0 ? "<#FF0000>" : "<#FFFFFF>") + companyVO.Recovery.ToString();           
            // Ally bonuses are added only when they are above zero, as a green "plus_value" after
            // the base figure. A null ally, as DeckView passes, adds nothing.
            if (ally != null)
            {
                if (ally.PlayerUnitVO.HPInt > 0)
                    hpText = hpText + " <#00FF00>" + Localization.Get("plus_value", new StringList { ally.PlayerUnitVO.HPString });

                if (ally.PlayerUnitVO.AttackInt > 0)
                    atkText =  atkText + " <#00FF00>" + Localization.Get("plus_value", new StringList { ally.PlayerUnitVO.AttackString });

                if (ally.PlayerUnitVO.DefenseInt > 0)
                    defText = defText + " <#00FF00>" + Localization.Get("plus_value", new StringList { ally.PlayerUnitVO.DefenseString });

                if (ally.PlayerUnitVO.RecoveryInt > 0)
                    recText = recText + " <#00FF00>" + Localization.Get("plus_value", new StringList { ally.PlayerUnitVO.RecoveryString });
            }

            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(rectTransform, "Stats/HP").text = hpText;
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(rectTransform, "Stats/ATK").text = atkText;
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(rectTransform, "Stats/DEF").text = defText;
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(rectTransform, "Stats/HEAL").text = recText;

			// Cost
			string fontColor = companyVO.Cost > PlayerModel.Instance.DeckCostLimit ? "<#FF0000>" : string.Empty;
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(rectTransform, "Cost/Label").text = "<#FFEF8F>" + Localization.Get("cost_label");

			TextMeshProUGUI cost = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(rectTransform, "Cost/Value");
			string costKey = "percentage";
			StringList costList = new StringList();
			costList.Add(companyVO.Cost.ToString());
			costList.Add(PlayerModel.Instance.DeckCostLimit.ToString());
            // The "percentage" text gets two arguments, cost first and then the limit.
            cost.text = fontColor +  Localization.Get(costKey, costList);

            // Ace Skill
            Transform transAceSkill = transform.FindChild("AceSkill");
            // The skill block is filled only when this panel has an "AceSkill" child, so layouts
            // without one skip it.
            if (transAceSkill != null)
            {
                SkillDef aceSkill = companyVO.GetUnit(FaceValues.Ace).PlayerUnitDef.GetAceSkill();

                // When the Ace unit has no ace skill, the name shows the "none" text and the
                // description is cleared, so no text from an earlier deck stays on screen.
                if (aceSkill == null)
                {
                    GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transAceSkill, "SkillName/Value").text = Localization.Get("none");
                    GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transAceSkill, "Description").text = string.Empty;
                }
                else
                {
                    GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transAceSkill, "SkillName/Value").text = Localization.Get(aceSkill.AnnounceTitle);
                    GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transAceSkill, "Description").text = Localization.Get(aceSkill.AnnounceDescription);
                }
            }
        }
    }
}
