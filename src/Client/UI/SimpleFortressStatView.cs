/*
 * Fills an opponent panel from a player profile: name, fortress score, wave count, attack,
 * defense, HP, affinity counts, and a commander card built from the given unit definition. Awake
 * caches the value labels and writes the localized fixed headers once. Init copies the profile's
 * PvPData into those labels on each call, and Dispose releases the card. Unlike the deck view,
 * there is no lock state and the card is never hidden.
 */
using Core;
using Poker.Shared.DataModel;
using UnityEngine;
using TMPro;

namespace Poker.Client.UI {
    public class SimpleFortressStatView : MonoBehaviour {
        private UICard card;
        private AffinityView affinityView;

        private TextMeshProUGUI playerNameLabel;
        private TextMeshProUGUI fortressScoreLabel;
        private TextMeshProUGUI wavesLabel;

        private TextMeshProUGUI atkLabel;
        private TextMeshProUGUI defLabel;
        private TextMeshProUGUI hpLabel;

        private Transform cachedTransform;

        public Transform particleSystemContainer;

        public SimpleFortressStatView() : base() { }

        private void Awake() {
            cachedTransform = transform;
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/NameWidget/NameLabel").text = Localization.Get("player_name_label");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/OpponentWidget/FortressInfo/TopLine/StrengthLabel").text = Localization.Get("fortress_strength_label");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/OpponentWidget/FortressInfo/FortressStats/Header").text = Localization.Get("total_fortress_stats");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/OpponentWidget/FortressInfo/AffinityStats/Header").text = Localization.Get("affinity");

            // The three label keys are given one shared one-element list.
            StringList prefixList = new StringList() { string.Empty };
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/OpponentWidget/FortressInfo/FortressStats/Labels/ATK").text = Localization.Get("attack_label", prefixList);
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/OpponentWidget/FortressInfo/FortressStats/Labels/DEF").text = Localization.Get("defense_label", prefixList);
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/OpponentWidget/FortressInfo/FortressStats/Labels/HP").text = Localization.Get("hp_label", prefixList);

            playerNameLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/NameWidget/NameValue");
            fortressScoreLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/OpponentWidget/FortressInfo/TopLine/StrengthValue");
            wavesLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/OpponentWidget/FortressInfo/TopLine/Waves");

            atkLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/OpponentWidget/FortressInfo/FortressStats/Values/ATK");
            defLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/OpponentWidget/FortressInfo/FortressStats/Values/DEF");
            hpLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/OpponentWidget/FortressInfo/FortressStats/Values/HP");

            this.card = GameObjectUtils.FindChildComponent<UICard>(cachedTransform, "Content/OpponentWidget/CommanderCardContainer/UICard");

            affinityView = GameObjectUtils.FindChildComponent<AffinityView>(cachedTransform, "Content/OpponentWidget/FortressInfo/AffinityStats");

            // FindChild returns null if Particles is missing, and ToggleUIParticles allows for
            // that.
            particleSystemContainer = cachedTransform.FindChild("Content/OpponentWidget/Particles");
        }

        public void Init(PlayerProfile profile, BaseUnitDef unitDef) {
            // The card is built directly from unitDef without an empty check. Every stat below
            // reads profile.PvPData, so PvPData must be present.
            this.card.Init(unitDef);
            this.affinityView.Init(profile.PvPData.AffinityCountRock, profile.PvPData.AffinityCountPaper, profile.PvPData.AffinityCountScissors, profile.PvPData.AffinityCountNone);

            this.playerNameLabel.text = profile.Name;
            this.fortressScoreLabel.text = profile.PvPData.FortressScore.ToString();
            // The wave count is passed as the single argument of the localized waves_count string,
            // not shown as a bare number.
            this.wavesLabel.text = Localization.Get("waves_count", new StringList() { profile.PvPData.WaveCount.ToString() });

            this.atkLabel.text = profile.PvPData.Attack.ToString();
            this.defLabel.text = profile.PvPData.Defense.ToString();
            this.hpLabel.text = profile.PvPData.HP.ToString();
        }

        public void ToggleUIParticles(bool on) {
            if (this.particleSystemContainer != null) {
                this.particleSystemContainer.gameObject.SetActive(on);
            }
        }

        /// <summary>
        /// Only the card is released. Calling Init after this fails because card is null.
        /// </summary>
        public void Dispose() {
            if (card != null) {
                card.Dispose();
                card = null;
            }
        }
    }
}
