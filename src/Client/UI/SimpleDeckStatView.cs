/*
 * Fills one deck entry in a scrolling list. It shows the leader card, deck number, name, strength,
 * four battle stats and affinity counts, or, for a deck not yet unlocked, a lock overlay with the
 * unlock level. Awake caches the child labels and writes the localized fixed headers once. Init is
 * then called for each deck with its list index, and Dispose releases the card and the callback.
 * OnCardClicked forwards to the callback that Init stored.
 */
using Core;
using Poker.Shared.DataModel;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Poker.Client.UI {
    public class SimpleDeckStatView : MonoBehaviour, IFRGOptimizedScrollRectItem {
        private UICard card;
        private AffinityView affinityView;

        private TextMeshProUGUI deckNumberLabel;
        private TextMeshProUGUI deckNameLabel;
        private TextMeshProUGUI deckRankLabel;

        private TextMeshProUGUI atkLabel;
        private TextMeshProUGUI defLabel;
        private TextMeshProUGUI hpLabel;
        private TextMeshProUGUI rcvLabel;

        private GameObject deckLockedOverlay;

        private Transform cachedTransform;

        /// <summary>
        /// Set only by Init for an unlocked deck and cleared by Dispose. OnCardClicked does nothing
        /// while it is null.
        /// </summary>
        public System.Action OnCardClickedCallback;

        /// <summary>
        /// Public, but Awake overwrites it with the Particles child, which may be null.
        /// ToggleUIParticles checks for that.
        /// </summary>
        public Transform particleSystemContainer;

        public SimpleDeckStatView() : base() { }

        private void Awake() {
            cachedTransform = transform;

            // grab cached references
            this.card = GameObjectUtils.FindChildComponent<UICard>(cachedTransform, "AceCardContainer/UICard");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/BattleStats/Header").text = Localization.Get("total_battle_stats");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/AffinityStats/Header").text = Localization.Get("affinity");

            // These label keys are given a one-element list, and the same list is reused for all
            // four.
            StringList prefixList = new StringList() { string.Empty };
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/BattleStats/Labels/ATK").text = Localization.Get("attack_label", prefixList);
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/BattleStats/Labels/DEF").text = Localization.Get("defense_label", prefixList);
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/BattleStats/Labels/HP").text = Localization.Get("hp_label", prefixList);
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/BattleStats/Labels/RCV").text = Localization.Get("recovery_label", prefixList);
            deckNameLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/DeckName");
            deckNumberLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/DeckNumber");
            deckRankLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/DeckRank");

            atkLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/BattleStats/Values/ATK");
            defLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/BattleStats/Values/DEF");
            hpLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/BattleStats/Values/HP");
            rcvLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "DeckInfo/BattleStats/Values/RCV");

            affinityView = GameObjectUtils.FindChildComponent<AffinityView>(cachedTransform, "DeckInfo/AffinityStats");

            this.deckLockedOverlay = cachedTransform.FindChild("DeckLock").gameObject;
            // Hidden at start. Init shows it only for a locked deck.
            this.deckLockedOverlay.SetActive(false);

            particleSystemContainer = cachedTransform.FindChild("Particles");
        }

        public void Init(PlayerCompanyVO company, int companyIndex, System.Action OnCardClickedCallback) {
            PlayerUnitVO ace = company.GetUnit(FaceValues.Ace);
            // The card is hidden when the deck's ace slot is empty. Otherwise it is built from
            // that unit's definition.
            if (ace.IsEmpty) {
                this.card.gameObject.SetActive(false);
            } else {
                this.card.Init(ace.PlayerUnitDef);
                this.card.gameObject.SetActive(true);
            }

            // companyIndex is the zero-based deck index. It is used both for the unlock checks
            // and, plus one, for the displayed number.
            bool companyLocked = !(PlayerModel.Instance.IsCompanyUnlocked(companyIndex));

            if (companyLocked) {
                int unlockLevel = PlayerModel.Instance.GetCompanyUnlockLevel(companyIndex);
                // The overlay text is looked up on each call. In this branch the name, number,
                // stats, affinity counts and OnCardClickedCallback are left as they were before.
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.deckLockedOverlay.transform, "Text").text = Localization.Get("unlocks_at_level", new StringList() { unlockLevel.ToString() });
                this.deckLockedOverlay.SetActive(true);
            } else {
                StringList prefixList = new StringList() { string.Empty };

                this.deckNameLabel.text = company.Name;
                // The one-element list is reused, with element 0 replaced just before each Get.
                // Index 0 therefore shows as number 1, and the power rating then fills the
                // strength label.
                prefixList[0] = (companyIndex + 1).ToString();
                this.deckNumberLabel.text = Localization.Get("number", prefixList);
                prefixList[0] = company.PowerRating.ToString();
                this.deckRankLabel.text = Localization.Get("strength_label", prefixList);

                this.atkLabel.text = company.Attack.ToString();
                this.defLabel.text = company.Defense.ToString();
                this.hpLabel.text = company.HP.ToString();
                this.rcvLabel.text = company.Recovery.ToString();

                this.affinityView.Init(company.GetAffinityCount(AffinityGroups.Rock), company.GetAffinityCount(AffinityGroups.Paper), company.GetAffinityCount(AffinityGroups.Scissors), company.GetAffinityCount(AffinityGroups.None));
                this.deckLockedOverlay.SetActive(false);

                this.OnCardClickedCallback = OnCardClickedCallback;
            }
        }

        public void OnCardClicked() {
            if (OnCardClickedCallback != null) {
                OnCardClickedCallback();
            }
        }

        public void ToggleUIParticles(bool on) {
            if (this.particleSystemContainer != null) {
                this.particleSystemContainer.gameObject.SetActive(on);
            }
        }

        /// <summary>
        /// After Dispose, card is null, so Init must not be called again on this view.
        /// </summary>
        public void Dispose() {
            if (card != null) {
                card.Dispose();
                card = null;
            }
            OnCardClickedCallback = null;
        }
    }
}
