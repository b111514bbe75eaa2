/*
 * One row in the list of places where a promotion material drops. UpdateView takes an ItemDropDef
 * and works out three things by location type (mission, recruitment offer or recruitment box): the
 * name to show, the mission affinity icons, and whether the player can reach that place now, which
 * it stores in isAvailable. The animator then plays Unlocked or Locked, and Disabled overrides
 * both when the unit info screen forbids navigation. Show replays that choice. Init must run
 * before UpdateView, because it caches the child references every later call uses. OnGOButtonClick
 * rechecks the same conditions, then either shows a notice or follows a deep link.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Poker.Shared.Managers;
using Core;
using Poker.Client.Managers;
using Poker.Client.Audio;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Shared.UnitInfo
{
    public class UnitInfoPromoLocationItem : MonoBehaviour
    {
        public const string LOG_CATEGORY = "Unit Info Promo Location Item";

        ItemDropDef itemDropDef;
        TextMeshProUGUI txtDropLocation;
        TextMeshProUGUI txtRarityLevel;
        Image imgLock;
        GameObject imgAffinityRock;
        GameObject imgAffinityScissors;
        GameObject imgAffinityPaper;
        Animator contentAnimator;
        bool isAvailable;

        Transform cachedTransform;

        /// <summary>
        /// Child paths are fixed. The rock, scissors and paper icons are the Red, Green and
        /// Blue/Icon children. All three icons are hidden so that non-mission rows show none.
        /// </summary>
        public void Init()
        {
            cachedTransform = transform;
            txtDropLocation = cachedTransform.FindChildComponent<TextMeshProUGUI>("Content/TitleContainer/Title");
            txtRarityLevel = cachedTransform.FindChildComponent<TextMeshProUGUI>("Content/Layout/Rarity");
            imgLock = cachedTransform.FindChildComponent<Image>("Content/Lock");
            imgAffinityRock = cachedTransform.FindChild("Content/Layout/Red").gameObject;
            imgAffinityScissors = cachedTransform.FindChild("Content/Layout/Green").gameObject;
            imgAffinityPaper = cachedTransform.FindChild("Content/Layout/Blue/Icon").gameObject;
            SetMissionAffinity(false, false, false);

            contentAnimator = cachedTransform.FindChild("Content").GetComponent<Animator>();
        }

        public void Dispose()
        {
            if (imgLock != null)
            {
                imgLock = null;
            }

            if (imgAffinityRock != null)
            {
                imgAffinityRock = null;
            }

            if (imgAffinityScissors != null)
            {
                imgAffinityScissors = null;
            }

            if (imgAffinityPaper != null)
            {
                imgAffinityPaper = null;
            }
        }

        public void UpdateView(ItemDropDef itemDropDef)
        {
            this.itemDropDef = itemDropDef;

            // A null def is logged and returns before any view change, so the row keeps whatever
            // it showed before.
            if (this.itemDropDef == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "ItemDropDef was null!");
                return;
            }
            
            // Starts unavailable; only a branch that finds a reachable place raises it.
            isAvailable = false;

            if (itemDropDef.LocationType == ItemDropDef.LocationTypeEnum.Mission)
            {
                MissionDef missionDef = MissionManager.FindMissionDef(itemDropDef.LocationId);
                // Unknown mission id: shows the not-applicable abbreviation with no affinity
                // icons, stays locked, and logs the def.
                if (missionDef == null)
                {
                    SetMissionAffinity(false, false, false);
                    txtDropLocation.text = Localization.Get("non_applicable_abbrev");
                    isAvailable = false;

                    Core.Logger.LogError(LOG_CATEGORY, "Could not find mission def for item drop def: " + itemDropDef.ToString());
                }
                else
                {
                    // Each flag is true when that group appears in the mission's active affinity
                    // groups; a result of -1 is read as absent.
                    bool containsAffinityRock = (Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Rock) != -1);
                    bool containsAffinityScissors = (Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Scissors) != -1);
                    bool containsAffinityPaper = (Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Paper) != -1);

                    SetMissionAffinity(containsAffinityRock, containsAffinityScissors, containsAffinityPaper);

                    txtDropLocation.text = missionDef.Name;
                    isAvailable = CanNavigateToMission(missionDef);
                }
            }
            else if (itemDropDef.LocationType == ItemDropDef.LocationTypeEnum.Gacha)
            {
                // LocationId must name a GachaTypes value; otherwise nothing in this branch runs
                // and the row stays unavailable.
                if (EnumUtils.IsValidEnumValue<GachaDef.GachaTypes>(itemDropDef.LocationId))
                {
                    GachaDef.GachaTypes gachaType = EnumUtils.StringToEnum<GachaDef.GachaTypes>(itemDropDef.LocationId, GachaDef.GachaTypes.Premium);

                    // Looks up whichever offer of this type is active now. If there is none, the
                    // name falls back to not-applicable and CanNavigateToGacha returns false.
                    GachaDef gachaDef = GachaDefinitionManager.GetActiveGachaDefByType(gachaType);
                    isAvailable = CanNavigateToGacha(gachaDef);

                    if (gachaDef != null)
                    {
                        txtDropLocation.text = Localization.Get(gachaDef.DisplayNameId);
                    }
                    else
                    {
                        txtDropLocation.text = Localization.Get("non_applicable_abbrev");
                    }
                }
            }
            else if (itemDropDef.LocationType == ItemDropDef.LocationTypeEnum.GachaBox)
            {
                // A box is looked up by its own id rather than by type, so it names one specific
                // def.
                GachaDef gachaDef = GachaDefinitionManager.GetGachaDef(itemDropDef.LocationId);
                isAvailable = CanNavigateToGachaBox(gachaDef);

                if (gachaDef != null)
                {
                    txtDropLocation.text = Localization.Get(gachaDef.DisplayNameId);
                }
                else
                {
                    txtDropLocation.text = Localization.Get("non_applicable_abbrev");
                }
            }
            else
            {
                // Any other location type shows not-applicable and stays unavailable.
                txtDropLocation.text = Localization.Get("non_applicable_abbrev");
            }
            
            // Rarity comes straight from the drop def, whatever the location type.
            txtRarityLevel.text = itemDropDef.LocRarityLevel;

            if (isAvailable)
            {
                // Playing on layer 0 at time 0 restarts the state, even if it is already playing.
                contentAnimator.Play(Animator.StringToHash("Unlocked"), 0, 0.0f);
            }
            else
            {
                contentAnimator.Play(Animator.StringToHash("Locked"), 0, 0.0f);
            }

            // Runs after the lock state, so Disabled overrides it. If there is no unit info state,
            // this check is skipped.
            if (GameStateController.Instance.UnitInfo != null && !GameStateController.Instance.UnitInfo.AllowPromoViewNav)
            {
                contentAnimator.Play(Animator.StringToHash("Disabled"));
            }
        }

        /// <summary>
        /// Uses the cached isAvailable without querying again, so it reflects the state at the last
        /// UpdateView.
        /// </summary>
        public void Show()
        {
            if (isAvailable)
            {
                contentAnimator.Play(Animator.StringToHash("Unlocked"), 0, 0.0f);
            }
            else
            {
                contentAnimator.Play("Locked", 0, 0.0f);
            }

            if (GameStateController.Instance.UnitInfo != null && !GameStateController.Instance.UnitInfo.AllowPromoViewNav)
            {
                contentAnimator.Play(Animator.StringToHash("Disabled"));
            }
        }

        /// <summary>
        /// Three conditions must hold: the mission's calendar event, if one exists, is available;
        /// the mission set is available; and the mission itself is available. With no event, the
        /// event condition counts as met. For example, an available set whose event is not
        /// available returns false without checking the mission.
        /// </summary>
        bool CanNavigateToMission(MissionDef missionDef)
        {
            bool availableFromEvent = true;
            CalendarEventDef calEvent = CalendarEventManager.GetMissionAvailabilityEvent(missionDef.MissionSetId);
            if (calEvent != null)
            {
                availableFromEvent = calEvent.IsAvailable;
            }
            if (PlayerModel.Instance.IsMissionSetAvailable(missionDef.MissionSetId) && availableFromEvent)
            {
                return PlayerModel.Instance.IsMissionAvailable(itemDropDef.LocationId);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Null gives false. An offer paid in PvP currency also needs PvP unlocked; otherwise the
        /// result is whether the offer is active.
        /// </summary>
        bool CanNavigateToGacha(GachaDef gachaDef)
        {
            if (gachaDef != null)
            {
                if (gachaDef.CurrencyType == PlayerModel.CurrencyTypes.PvP && !PlayerModel.Instance.IsPvPUnlocked)
                {
                    return false;
                }
                else
                {
                    return GachaDefinitionManager.IsGachaActive(gachaDef);
                }
            }

            return false;
        }

        /// <summary>
        /// Same rules as CanNavigateToGacha, applied to a box def.
        /// </summary>
        bool CanNavigateToGachaBox(GachaDef gachaDef)
        {
            if (gachaDef != null)
            {
                if (gachaDef.CurrencyType == PlayerModel.CurrencyTypes.PvP && !PlayerModel.Instance.IsPvPUnlocked)
                {
                    return false;
                }
                else
                {
                    return GachaDefinitionManager.IsGachaActive(gachaDef);
                }
            }

            return false;
        }

        /// <summary>
        /// The argument order is rock, scissors, paper, which differs from the order of the Red,
        /// Green and Blue children in Init.
        /// </summary>
        void SetMissionAffinity(bool rock, bool scissors, bool paper)
        {
            imgAffinityRock.gameObject.SetActive(rock);
            imgAffinityScissors.gameObject.SetActive(scissors);
            imgAffinityPaper.gameObject.SetActive(paper);
        }

        public void OnGOButtonClick()
        {
            // Uses the same conditions that chose Locked or Disabled in UpdateView, so a row that
            // looks locked or disabled only shows a one-button notice.
            if (!isAvailable || (GameStateController.Instance.UnitInfo != null && !GameStateController.Instance.UnitInfo.AllowPromoViewNav))
            {
                OverlayUI.Instance.ShowSimpleNotif1BtnPopup(
                    Localization.Get("not_currently_navigable"),
                    Localization.Get("ok"),
                    null,
                    null);
                return;
            }

            if (itemDropDef != null)
            {
                // Navigate to mission.
                if (itemDropDef.LocationType == ItemDropDef.LocationTypeEnum.Mission)
                {
                    AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
                    // isAvailable is true here, so UpdateView found this mission. Special-ops sets
                    // link to the special-ops mission select, and all other sets link to the
                    // normal one.
                    MissionDef missionDef = MissionManager.FindMissionDef(itemDropDef.LocationId);
                    MissionSetDef missionSetDef = MissionManager.FindMissionSetDef(missionDef.MissionSetId);
                    if (missionSetDef.MissionSetType == MissionSetDef.MissionSetTypes.SpecialOps)
                    {
                        DeepLinkManager.FollowLink(DeepLinkManager.Categories.MissionSelect_SpecialOps, missionDef.Id);
                    }
                    else
                    {
                        DeepLinkManager.FollowLink(DeepLinkManager.Categories.MissionSelect_Normal, missionDef.Id);
                    }
                }
                // Navigate to gacha screen.
                else if (itemDropDef.LocationType == ItemDropDef.LocationTypeEnum.Gacha)
                {
                    AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
                    // Recruitment offers and boxes both open the recruit screen, passing
                    // LocationId through as the link argument.
                    DeepLinkManager.FollowLink(DeepLinkManager.Categories.Recruit, itemDropDef.LocationId);
                }
                // Navigate to gacha box screen.
                else if (itemDropDef.LocationType == ItemDropDef.LocationTypeEnum.GachaBox)
                {
                    AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
                    DeepLinkManager.FollowLink(DeepLinkManager.Categories.Recruit, itemDropDef.LocationId);
                }
                else
                {
                    Core.Logger.LogError(LOG_CATEGORY, "We don't allow navigation to LocationType " + itemDropDef.LocationType + "!");
                }
            }
            else
            {
                Core.Logger.LogError(LOG_CATEGORY, "ItemDropDef object was null!");
            }
        }
    }
}
