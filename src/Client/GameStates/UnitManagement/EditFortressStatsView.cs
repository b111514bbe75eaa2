/*
 * Shows a fortress's totals: strength, attack, defence, HP, cost against the deck cost limit, and
 * four affinity counts. Init finds every text field by its hierarchy path and sets the localised
 * labels once. UpdateView then only rewrites values, so Init must run first or every field is
 * still null.
 */
using UnityEngine;
using Poker.Shared.DataModel;
using TMPro;
using Core;

namespace Poker.Client.GameStates.UnitManagement
{
    public class EditFortressStatsView : MonoBehaviour
    {
        private TextMeshProUGUI txtFldLabelStrength;
        private TextMeshProUGUI txtFldValueStrength;

        private TextMeshProUGUI txtFldLabelATK;
        private TextMeshProUGUI txtFldValueATK;
        private TextMeshProUGUI txtFldLabelDEF;
        private TextMeshProUGUI txtFldValueDEF;
        private TextMeshProUGUI txtFldLabelHP;
        private TextMeshProUGUI txtFldValueHP;
        private TextMeshProUGUI txtFldLabelCost;
        private TextMeshProUGUI txtFldValueCost;

        private TextMeshProUGUI txtFldValueAffinityNeutral;
        private TextMeshProUGUI txtFldValueAffinityRock;
        private TextMeshProUGUI txtFldValueAffinityPaper;
        private TextMeshProUGUI txtFldValueAffinityScissors;

        private Transform cachedTransform;

        public void Init()
        {
            cachedTransform = base.transform;

            txtFldLabelStrength = cachedTransform.Find("StatsLayoutGroup/StrengthStat/StrengthLabel").GetComponent<TextMeshProUGUI>();
            txtFldValueStrength = cachedTransform.Find("StatsLayoutGroup/StrengthStat/StrengthValue").GetComponent<TextMeshProUGUI>();

            txtFldLabelATK = cachedTransform.Find("StatsLayoutGroup/FortressStats/Labels/ATK").GetComponent<TextMeshProUGUI>();
            txtFldValueATK = cachedTransform.Find("StatsLayoutGroup/FortressStats/Values/ATK").GetComponent<TextMeshProUGUI>();
            txtFldLabelDEF = cachedTransform.Find("StatsLayoutGroup/FortressStats/Labels/DEF").GetComponent<TextMeshProUGUI>();
            txtFldValueDEF = cachedTransform.Find("StatsLayoutGroup/FortressStats/Values/DEF").GetComponent<TextMeshProUGUI>();
            txtFldLabelHP = cachedTransform.Find("StatsLayoutGroup/FortressStats/Labels/HP").GetComponent<TextMeshProUGUI>();
            txtFldValueHP = cachedTransform.Find("StatsLayoutGroup/FortressStats/Values/HP").GetComponent<TextMeshProUGUI>();
            txtFldLabelCost = cachedTransform.Find("StatsLayoutGroup/FortressStats/Labels/COST").GetComponent<TextMeshProUGUI>();
            txtFldValueCost = cachedTransform.Find("StatsLayoutGroup/FortressStats/Values/COST").GetComponent<TextMeshProUGUI>();

            txtFldValueAffinityNeutral = cachedTransform.Find("StatsLayoutGroup/AffinityStats/None/Text").GetComponent<TextMeshProUGUI>();
            // The value fields for Neutral, Rock, Paper and Scissors are read from the None, Red,
            // Blue and Green children, in that order.
            txtFldValueAffinityRock = cachedTransform.Find("StatsLayoutGroup/AffinityStats/Red/Text").GetComponent<TextMeshProUGUI>(); 
            txtFldValueAffinityPaper = cachedTransform.Find("StatsLayoutGroup/AffinityStats/Blue/Text").GetComponent<TextMeshProUGUI>(); 
            txtFldValueAffinityScissors = cachedTransform.Find("StatsLayoutGroup/AffinityStats/Green/Text").GetComponent<TextMeshProUGUI>(); 

            // Labels never change after this, so UpdateView does not touch them.
            txtFldLabelStrength.text = Localization.Get("fortress_strength_label");
            
            txtFldLabelATK.text = Localization.Get("atk");
            txtFldLabelDEF.text = Localization.Get("def");
            txtFldLabelHP.text = Localization.Get("hp");
            txtFldLabelCost.text = Localization.Get("cost");
        }

        public void Dispose()
        { 
        
        }

        /// <summary>
        /// Every value is written again on each call straight from UserFortressStats. Nothing is
        /// cached between calls.
        /// </summary>
        public void UpdateView(FortressVO fortressVO)
        {
            txtFldValueStrength.text = fortressVO.UserFortressStats.Strength.ToString();

            txtFldValueATK.text = fortressVO.UserFortressStats.ATK.ToString();
            txtFldValueDEF.text = fortressVO.UserFortressStats.DEF.ToString();
            txtFldValueHP.text = fortressVO.UserFortressStats.HP.ToString();

            txtFldValueAffinityNeutral.text = fortressVO.UserFortressStats.AffinityNeutral.ToString();
            txtFldValueAffinityRock.text = fortressVO.UserFortressStats.AffinityRock.ToString();
            txtFldValueAffinityPaper.text = fortressVO.UserFortressStats.AffinityPaper.ToString();
            txtFldValueAffinityScissors.text = fortressVO.UserFortressStats.AffinityScissors.ToString();

            // The colour tag is added only when cost is strictly above the limit. For example,
            // cost 52 with limit 50 gets the tag, while 50 with limit 50 does not.
            string startTag = fortressVO.UserFortressStats.Cost > PlayerModel.Instance.DeckCostLimit ? "<#f84840>" : string.Empty;
            // Cost and limit fill the localised percentage string as its two arguments, with the
            // colour tag, if any, placed before it.
            txtFldValueCost.text = startTag + Localization.Get("percentage", new StringList{ fortressVO.UserFortressStats.Cost.ToString(), PlayerModel.Instance.DeckCostLimit.ToString() });
        }
    }
}
