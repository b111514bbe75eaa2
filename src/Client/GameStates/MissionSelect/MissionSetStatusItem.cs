/*
 * A badge with a value label and a description label. Init finds both labels under this transform
 * on first use and caches them, so later calls only rewrite the text, for example a multiplier
 * value with its bonus description.
 */
using Core;
using Poker.Client.FTUE;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;

namespace Poker.Client.GameStates.MissionSelect {
    public class MissionSetStatusItem : MonoBehaviour {
        private TextMeshProUGUI valueLabel;
        private TextMeshProUGUI descriptionLabel;

        public void Init(string value, string description) {
            if (valueLabel == null) {
                valueLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Icon/Value");
            }
            
            valueLabel.text = value;

            if (descriptionLabel == null) {
                descriptionLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Text");
            }
            
            descriptionLabel.text = description;
        }
    }
}
