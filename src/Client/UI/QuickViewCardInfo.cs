/*
 * Fills a quick-view panel for one unit card: its artwork, a joker or face-value image, its name,
 * up to eight tier stars and one of three stat views. Init must run first; it looks up every child
 * element by path, initializes the three stat views and creates a UnitManagementModel. UpdateView
 * can then be called repeatedly. It either switches to the unknown-card state when the unit or
 * stat type is missing, or refreshes every element for the given unit and leaves active only the
 * stat view for the requested type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Poker.Client;
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Client.GameStates.UnitManagement;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Core;

namespace Poker.Client.UI
{
    public class QuickViewCardInfo : MonoBehaviour
    {
        /// <summary>
        /// UNKNOWN makes UpdateView show the unknown card instead of any stats.
        /// </summary>
        public enum StatTypes
        {
            BATTLE   = 0,
            FORTRESS = 1,
            PROMOTION = 2,
            UNKNOWN  = 3
        }

        // Private vars.
        protected Transform cachedTransform = null;
        private PlayerUnitVO playerUnitVO = null;

        // GameObjects, Scripts for each different screen.
        private Transform cardTransform = null;
        private Image cardValueImage = null;
        private Image cardJokerImage = null;
        private UICard uiCard = null;
        private Image unknownCard = null;

        /// <summary>
        /// When false, the face-value image stays hidden even if a value can be computed.
        /// </summary>
        private bool canShowDeckValue = false;
        /// <summary>
        /// Company whose deck assigns face values; when null, no face value is ever looked up.
        /// </summary>
        private PlayerCompanyVO deckValueCompanyVO = null;

        private PromotionHighlightHandler promotionhighlightHandler = null;

        private TextMeshProUGUI unitName = null;
        private UnitInfoBattleStatView battleStatsView = null;
        private UnitInfoFortressStatView fortressStatsView = null;
        private QuickViewPromotionStatView promotionStatsView = null;
        private GameObject cardStatsContainer = null;
        private Transform cardStatsContainerTransform = null;

        private GameObject unknownCardInfo = null;

        // Images
        private List<Transform> starContainers = new List<Transform>();
        private List<Image> starsOn            = new List<Image>();
        private List<Image> starsOff           = new List<Image>();
        /// <summary>
        /// Written as a side effect of GetUnitDeckImageString and read right after it in
        /// UpdateView.
        /// </summary>
        private string faceValueImageString     = null;

        private UnitManagementModel unitManagementModel = null;

        public virtual void Init(bool canShowDeckValue, PlayerCompanyVO playerCompanyVO)
        {
            this.canShowDeckValue = canShowDeckValue;
            deckValueCompanyVO = playerCompanyVO;

            cachedTransform = transform;
            cardTransform        = cachedTransform.FindChild("Card");
            cardValueImage       = GameObjectUtils.FindChildComponent<Image>(cardTransform, "Content/Value");
            cardJokerImage       = GameObjectUtils.FindChildComponent<Image>(cardTransform, "Content/Joker");
            uiCard               = GameObjectUtils.FindChildComponent<UICard>(cardTransform, "Content/UICard");
            unknownCard          = GameObjectUtils.FindChildComponent<Image>(cardTransform, "Content/Unknown");

            cardStatsContainer = cachedTransform.FindChild("CardInfo").gameObject;
            cardStatsContainerTransform = cardStatsContainer.transform;
            unitName = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cardStatsContainerTransform, "UnitNameText");

            Transform starsTransform = cardStatsContainerTransform.FindChild("StarsContainer");
            {
                // Exactly eight star slots are expected under StarsContainer, and UpdateView
                // iterates the same fixed count.
                for (int i = 0; i < 8; i++)
                {
                    string istring = i.ToString();

                    starContainers.Add(GameObjectUtils.FindChildComponent<Transform>(starsTransform, "Star" + istring));
                    starsOn.Add(GameObjectUtils.FindChildComponent<Image>(starsTransform, "Star" + istring + "/StarOn"));
                    starsOff.Add(GameObjectUtils.FindChildComponent<Image>(starsTransform, "Star" + istring + "/StarOff"));
                }
            }

            battleStatsView = GameObjectUtils.FindChildComponent<UnitInfoBattleStatView>(cardStatsContainerTransform, "Stats/BattleStats");
            battleStatsView.Init();
            fortressStatsView = GameObjectUtils.FindChildComponent<UnitInfoFortressStatView>(cardStatsContainerTransform, "Stats/FortressStats");
            fortressStatsView.Init();
            promotionStatsView = GameObjectUtils.FindChildComponent<QuickViewPromotionStatView>(cardStatsContainerTransform, "Stats/PromotionStats");
            promotionStatsView.Init();

            unknownCardInfo         = cachedTransform.FindChild("UnknownCardInfo").gameObject;

            unitManagementModel = new UnitManagementModel();

            promotionhighlightHandler = GameObjectUtils.FindChildComponent<PromotionHighlightHandler>(cardTransform, "Content/PromotionHighlights");
        }

        public virtual void Dispose()
        {
        }

        public void UpdateView(PlayerUnitVO playerUnitVO, StatTypes statType, bool isAlly)
        {
            this.playerUnitVO = playerUnitVO;

            // A null unit, a unit without a definition or the UNKNOWN type hides the stats and the
            // joker and value images and shows only the unknown-card image; the unit is still
            // stored.
            if (statType == StatTypes.UNKNOWN || this.playerUnitVO == null || this.playerUnitVO.PlayerUnitDef == null)
            {
                EnableAll(false);
                unknownCard.gameObject.SetActive(true);
                return;
            }

            // Re-enables everything an earlier unknown state may have hidden before the images are
            // set below.
            EnableAll(true);

            cardJokerImage.enabled = false;
            cardValueImage.enabled = false;

            // Allies always show the joker. For other units the face value is computed and shown
            // only when a company was given and canShowDeckValue is true.
            if (isAlly)
            {
                cardJokerImage.enabled = true;
            }
            else if (GetUnitDeckImageString())
            {
                if (canShowDeckValue)
                {
                    cardValueImage.enabled = true;
                    cardValueImage.sprite = ResourceManager<Sprite>.LoadAndGet(faceValueImageString);
                }
            }

            // EnableAll(true) turned unknownCardInfo on, so it is switched off again here; both
            // paths leave it hidden.
            unknownCard.gameObject.SetActive(false);
            unknownCardInfo.SetActive(false);

            uiCard.Init(playerUnitVO.PlayerUnitDef);

            promotionhighlightHandler.Init(playerUnitVO);

            unitName.text = Localization.Get(playerUnitVO.PlayerUnitDef.DisplayNameId);
            int starLevel = playerUnitVO.PlayerUnitDef.Tier;
            int maxTiers = playerUnitVO.PlayerUnitDef.MaxTier;
            // For Tier 3 and MaxTier 5, slots 0-2 show both StarOn and StarOff, slots 3-4 show
            // only StarOff, and slots 5-7 are hidden entirely.
            for (int i = 0; i < 8; i++)
            {
                starsOff[i].enabled = i < maxTiers;
                starsOn[i].enabled = i < starLevel;
                if (!starsOff[i].enabled && !starsOn[i].enabled)
                {
                    starContainers[i].gameObject.SetActive(false);
                }
                else
                {
                    starContainers[i].gameObject.SetActive(true);
                }
            }

            // Only the chosen stat view stays active; the promotion view is updated without a Show
            // call.
            switch (statType)
            {
                case StatTypes.BATTLE:
                    battleStatsView.gameObject.SetActive(true);
                    fortressStatsView.gameObject.SetActive(false);
                    promotionStatsView.gameObject.SetActive(false);
                    battleStatsView.UpdateView(playerUnitVO, null);
                    battleStatsView.Show(true);
                    break;

                case StatTypes.FORTRESS:
                    battleStatsView.gameObject.SetActive(false);
                    fortressStatsView.gameObject.SetActive(true);
                    promotionStatsView.gameObject.SetActive(false);
                    // Builds an enemy counterpart from the unit's PvP id and level, which is
                    // passed with the unit to the fortress view.
                    EnemyUnitVO enemyUnitVO = UnitManager.TryCreateEnemyUnitVO(playerUnitVO.PlayerUnitDef.PvPUnitId, playerUnitVO.Level);
                    fortressStatsView.UpdateView(playerUnitVO, enemyUnitVO);
                    fortressStatsView.Show(true);
                    break;

                case StatTypes.PROMOTION:
                    battleStatsView.gameObject.SetActive(false);
                    fortressStatsView.gameObject.SetActive(false);
                    promotionStatsView.gameObject.SetActive(true);
                    promotionStatsView.UpdateView(playerUnitVO);
                    break;
            }
        }

        /// <summary>
        /// Toggles the stats panel, the unknown-card info, the joker and value images and the
        /// card's skill icon together.
        /// </summary>
        private void EnableAll(bool enable)
        {
            cardStatsContainer.SetActive(enable);
            unknownCardInfo.SetActive(enable);

            cardValueImage.gameObject.SetActive(enable);
            cardJokerImage.gameObject.SetActive(enable);
            uiCard.ShowSkillIcon(enable);
        }

        /// <summary>
        /// Returns false when there is no unit or company. Otherwise a face value of Seven yields the
        /// resource path Card/FaceValues/Value_Seven, and the method returns true.
        /// </summary>
        private bool GetUnitDeckImageString()
        {
            if (playerUnitVO == null || deckValueCompanyVO == null)
            {
                return false;
            }

            FaceValues deckValue = deckValueCompanyVO.GetUnitFaceValue(playerUnitVO);
            string deckValueString = deckValue.ToString();
            faceValueImageString = "Card/FaceValues/Value_" + deckValueString;
            
            return true;
       }
    }
}
