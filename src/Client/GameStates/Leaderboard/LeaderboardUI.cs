/*
 * Builds the leaderboard from PvPEventManager.PvPEvent. It clones one of two hidden row templates
 * per event user, with the player's own row using the "Me" template. Then, by event status, it
 * starts the reward flow, shows a no-active-event popup or runs a countdown to expiry, and scrolls
 * the content to the player's row. When the countdown ends or the event has completed, the event
 * is refreshed and a popup offers the reward. Claiming calls CompleteEvent and points the player
 * to the inbox. The state's back listener is removed while these popups are open and added back
 * when they are dismissed.
 */
using System;
using System.Collections;

using UnityEngine;

using TMPro;

using Poker.Client.UI;

using Core;

using Poker.Client.GameStates.Overlay;
using Poker.Client.Managers;
using Poker.Shared.DataModel;
using Poker.Shared.Error;

namespace Poker.Client.GameStates.Leaderboard
{
    public class LeaderboardUI: BaseGameStateUI<LeaderboardState>
    {
        public const string LOG_CATEGORY = "Leaderboard UI";

        /// <summary>
        /// Title-bar text showing the countdown or the event status. Init clears it.
        /// </summary>
        private TextMeshProUGUI completionTimerText;

        private DALVEROScrollRect scrollRect;
        private RectTransform scrollContent;

        /// <summary>
        /// The templates sit inside the scroll content and are deactivated in Init. Only their
        /// clones are made active.
        /// </summary>
        private GameObject leaderboardUserItemTemplate;
        private GameObject currentLeaderboardUserItemTemplate;
        private Transform cachedTransform;

        private void Awake()
        {
            InitCamera();
        }

        public override void Init()
        {
            base.Init();

            cachedTransform = transform;
            completionTimerText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Navigation/TitleBar/CompletionTimer/CompletionText");
            completionTimerText.text = string.Empty;

            scrollRect = GameObjectUtils.FindChildComponent<DALVEROScrollRect>(cachedTransform, "Content/ScrollView");
            scrollContent = GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/ScrollView/Content");
            leaderboardUserItemTemplate = cachedTransform.Find("Content/ScrollView/Content/LeaderboardItem").gameObject;
            leaderboardUserItemTemplate.gameObject.SetActive(false);
            currentLeaderboardUserItemTemplate = cachedTransform.Find("Content/ScrollView/Content/LeaderboardMe").gameObject;
            currentLeaderboardUserItemTemplate.gameObject.SetActive(false);
        }

        /// <summary>
        /// Destroys the countdown keyed by this instance, so its callbacks stop after disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            CountdownController.DestroyCountdown(this);
        }

        public void OnBack()
        {
            State.Back();
        }

        /// <summary>
        /// With no event, shows a message and the no-active-event popup. Otherwise the scroll
        /// content's rows are rebuilt on each call.
        /// </summary>
        public void UpdateLeaderboardUI()
        {
            if (PvPEventManager.PvPEvent == null)
            {
                completionTimerText.text = Localization.Get("no_pvp_event_found");
                ShowNoActivePvPEvent();
            }
            else
            {
                GameObject userLeaderboardEntry = null;

                // Rows of an earlier build are destroyed, so each user is listed once.
                for (int i = scrollContent.childCount - 1; i >= 0; i--)
                {
                    GameObject row = scrollContent.GetChild(i).gameObject;
                    if (row != leaderboardUserItemTemplate && row != currentLeaderboardUserItemTemplate)
                    {
                        row.transform.SetParent(null);
                        Destroy(row);
                    }
                }

                foreach (PvPEvent.PvPEventUser eventUser in PvPEventManager.PvPEvent.EventUsers)
                {
                    // The row flagged IsUser gets the "Me" template and is remembered for
                    // scrolling. If several rows are flagged, the last one wins.
                    var templateToUse = eventUser.IsUser ? currentLeaderboardUserItemTemplate : leaderboardUserItemTemplate;

                    var spawnedItem = ObjectManager.Instantiate(templateToUse);
                    GameObjectUtils.ResetTransform(spawnedItem);
                    // worldPositionStays false lets the clone take its layout position under the
                    // content, not keep the template's world position.
                    spawnedItem.transform.SetParent(scrollContent, false);
                    spawnedItem.gameObject.SetActive(true);

                    spawnedItem.GetComponent<LeaderboardUserItem>().SetEventUser(eventUser);

                    if (eventUser.IsUser)
                    {
                        userLeaderboardEntry = spawnedItem;
                    }
                }

                // Completed starts the reward flow without forcing a refresh. PreviouslyCompleted
                // shows the finished text and the no-active popup. Otherwise a countdown to
                // ExpirationTimestamp updates the text and, when it runs out, starts the reward
                // flow with a forced refresh.
                if (PvPEventManager.PvPEvent.Completed)
                {
                    completionTimerText.text = Localization.Get("pvp_event_finished");
                    ShowEventComplete(false);
                }
                else if (PvPEventManager.PvPEvent.PreviouslyCompleted)
                {
                    completionTimerText.text = Localization.Get("pvp_event_finished");
                    ShowNoActivePvPEvent();
                }
                else
                {
                    CountdownController.CreateCountdown(
                        this,
                        DateUtils.FromTimestamp(PvPEventManager.PvPEvent.ExpirationTimestamp),
                        OnUpdateTextWithCountdown,
                        OnEventEnded);
                }

                // Runs for every status once the rows exist.
                CenterOnUserLeaderboardEntry(userLeaderboardEntry);
            }
        }

        /// <summary>
        /// Moves the content so the entry's top meets the viewport's top, then pulls it back if
        /// that would leave empty space below the content. Returns early when the player has no
        /// row.
        /// </summary>
        private void CenterOnUserLeaderboardEntry(GameObject userLeaderboardEntry)
        {
            // if no user leaderboard entry, can't center it
            if (userLeaderboardEntry == null)
            {
                return;
            }
            
            // force canvas to update or widget size will be off
            Canvas.ForceUpdateCanvases();
            
            // calculate the offset needed to center the user in the scroll content
            var viewportRect = RectTransformUtils.GetWorldRect(scrollRect.transform as RectTransform);
            var contentRect = RectTransformUtils.GetWorldRect(scrollContent);
            var userEntryRect = RectTransformUtils.GetWorldRect(userLeaderboardEntry.transform as RectTransform);
            
            // get y offset between top of scroll content container and user leaderboard entry
            float offsetY = viewportRect.yMax - userEntryRect.yMax;
            
            // get y position of bottom of scroll content if we offset it by the above amount
            float offsetBottomY = contentRect.yMin + offsetY;
            
            // if the bottom of the content at the offset above is above the viewport position, the scroll content height is short of filling the viewport.
            // we need to trim the offset by how short from the bottom, to make sure we are filling the viewport and we can keep the player's entry centered if possible
            if (offsetBottomY > viewportRect.yMin && contentRect.height > viewportRect.height)
            {
                // Example: viewport y from 0 to 1000, content from -1000 to 1000, entry top at
                // -600. offsetY = 1600 and offsetBottomY = 600, so offsetY becomes 1000 and the
                // content bottom lands on the viewport bottom. The trim applies only when the
                // content is taller than the viewport.
                offsetY -= offsetBottomY - viewportRect.yMin;
            }
            
            // offset scroll content to center user leaderboard entry
            Vector3 contentPosition = scrollContent.position;
            contentPosition.y += offsetY;
            scrollContent.position = contentPosition;
            
            scrollRect.ClearVelocity();
        }

        /// <summary>
        /// Removes the back listener while the popup is open. OK and back-cancel restore it. Invade
        /// goes to TryGoToPvPPregame, which manages the listener itself.
        /// </summary>
        private void ShowNoActivePvPEvent()
        {
            State.RemoveBackListener();
            OverlayUI.Instance.ShowSimpleNotif2BtnPopup(
                Localization.Get("no_active_pvp_event"), Localization.Get("ok"),
                Localization.Get("invade"),
                ok =>
                {
                    State.AddBackListener();
                },
                click =>
                {
                    State.TryGoToPvPPregame();
                },
                null,
                backButtonCancel =>
                {
                    State.AddBackListener();
                });
        }

        private void OnUpdateTextWithCountdown(object key, TimeSpan timeRemaining)
        {
            // The localized "ends_in" text followed by the remaining time formatted by
            // "countdown_timer_dhms".
            completionTimerText.text = Localization.Get("ends_in") + " " + Localization.Get("countdown_timer_dhms", null, timeRemaining);
        }

        private void OnEventEnded(object key)
        {
            ShowEventComplete(true);
        }

        /// <summary>
        /// Refreshes the event, forcing it when the countdown has just ended. A failed refresh
        /// shows an error popup, and a missing player row logs an error. Otherwise the completion
        /// popup is pushed with the player's rank and score. Claim and close both route to
        /// CollectReward, so closing the popup also claims.
        /// </summary>
        private void ShowEventComplete(bool forceRefresh)
        {
            State.RemoveBackListener();
            PvPEventManager.Refresh(ret =>
            {
                if (!ret)
                {
                    OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("error"), Localization.Get("general_failure"), click => { State.AddBackListener(); }, null);
                    return;
                }

                PvPEvent.PvPEventUser user = PvPEventManager.PvPEvent.FindUser();
                if (user == null)
                {
                    Core.Logger.LogError(LOG_CATEGORY, "Unable to locate user");
                    return;
                }

                string scoreString = Localization.Get("pvp_event_your_score") + " " + user.Score;

                OverlayUI.Instance.PopupStateMachine.PushState(new PvPEventCompletePopupState(OverlayUI.Instance,
                    new Hashtable
                    {
                        {"rankText", user.RankText},
                        {"scoreText", scoreString},
                        {"onClaimRewardBtnClick", (BasePopupState.PopupStateCallbackDelegate)CollectReward},
                        {"onCloseBtnClick", (BasePopupState.PopupStateCallbackDelegate)CollectReward},
                    }));
            }, forceRefresh);
        }

        /// <summary>
        /// On success, marks the event finished and offers a link to the PvP inbox. OK and
        /// back-cancel restore the back listener. A failure shows the general error popup with
        /// NO_ACTIVE_PVP_EVENT.
        /// </summary>
        public void CollectReward(BasePopupState popupState)
        {
            PvPEventManager.CompleteEvent(ret =>
            {
                if (ret)
                {
                    completionTimerText.text = Localization.Get("pvp_event_finished");
                    OverlayUI.Instance.ShowSimpleNotif2BtnPopup(
                        Localization.Get("pvp_check_your_inbox_for_your_reward"),
                        Localization.Get("ok"),
                        Localization.Get("inbox"),
                        ok =>
                        {
                            State.AddBackListener();
                        },
                        click =>
                        {
                            DeepLinkManager.FollowLink(DeepLinkManager.Categories.Inbox_PvP);
                        }, null, backButtonCancel =>
                        {
                            State.AddBackListener();
                        });
                }
                else
                {
                    OverlayUI.Instance.ShowGeneralErrorPopup(ErrorCodes.NO_ACTIVE_PVP_EVENT);
                }
            }
            );
        }
    }
}
