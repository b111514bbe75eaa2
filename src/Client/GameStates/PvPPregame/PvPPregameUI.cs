/*
 * Runs the PvP pregame screen: a swipeable deck carousel plus an opponent panel, driven by a small
 * States machine whose ChangeState chooses the animations and gates the invade button. A search
 * asks MatchmakingManager for an opponent, preloads the commander portrait, fills the stat view
 * and only then enters MatchFound. Paying coins or retrying starts the search again. Invade checks
 * energy, shows the loading doors and starts the battle through PvPAPI. A countdown to the event's
 * expiry opens the completion and reward flow, and deck or opponent cards open quick-view popups
 * tracked on QuickViewPopup's restore stack.
 */
using Core;
using Poker.Client.API;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Managers;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Error;
using Poker.Shared.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Poker.Client.GameStates.PvPPregame
{
	/// <summary>
	/// The UI for the pvp pregame page.
	/// This is where the player selects a deck and waits for an opponent copmapy to be found.
	/// </summary>
	public class PvPPregameUI : BaseGameStateUI<PvPPregameState>
	{
		/*============================CONSTRUCTORS-REGION===========================*/
		/// <summary>
		/// Initializes a new instance of the <see cref="Poker.Client.GameStates.PvPPregame.PvPPregameUI"/> class.
		/// </summary>
		public PvPPregameUI(){}
		/*============================END-CONSTRUCTORS-REGION========================*/

		/*===============================PRIVATE-REGION============================*/
		private enum States {IdleOff, FindMatch, FindAnotherMatch, TryAgain, MatchFound, MatchNotFound};
		/// <summary>
		/// Starts as IdleOff, the enum's first value; CollectReward treats IdleOff as meaning
		/// matchmaking never began.
		/// </summary>
		private States currentState;
		private List<PlayerCompanyVO> companies;
		private int activeCompanyIndex;
		/// <summary>
		/// Active overlays of the five page dots, filled in Init and indexed like company indices.
		/// </summary>
		private List<GameObject> activeDots = new List<GameObject>();
		/// <summary>
		/// Every opponent portrait preload adds one proxy here, and Dispose unloads them all.
		/// </summary>
		private List<AssetManager.AssetLoadProxy> assetLoadProxies = new List<AssetManager.AssetLoadProxy>();
		private DALVEROOptimizedScrollRect deckScroller;
		private DALVEROCenterOnChild deckScrollCenterer;
		private SimpleFortressStatView matchStatView;
		private EnemyUnitDef opponentUnitDef;
		private PlayerProfile opponentProfile;
		private Animator opponentViewAnimator;
		private Animator deckViewAnimator;
		private Button invadeButton;
		/// <summary>
		/// Coin price of finding another opponent, read in Init with 1000 as the default when the
		/// setting is absent.
		/// </summary>
		private int skipCost;
		private TextMeshProUGUI cantFindMatchLabel;
		private Transform cachedTransform;
		private PlayerUnitVO curQuickViewUnit;
		private PlayerUnitVO curDeckPlayerUnitVO;
		private PlayerUnitVO opponentPlayerUnitVO;

        /// <summary>
        /// Awake this instance.
        /// </summary>
		private void Awake()
		{
			InitCamera();
		}
		
		/// <summary>
		/// Handles initialization of this UI
		/// </summary>
		/// <inheritdoc />
		public override void Init()
		{
			base.Init();
            cachedTransform = transform;

            skipCost = GameSettings.GetInt("PvPSettings", "skip_opponent_coin_cost", 1000);
			companies = PlayerModel.Instance.Companies;
			activeCompanyIndex = PlayerModel.Instance.ActiveCompanyIndex;

            //initialize enemy view
            Transform opponentViewTransform = cachedTransform.FindChild("Content/OpponentView/Content");
            opponentViewAnimator = opponentViewTransform.gameObject.GetComponent<Animator>();
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(opponentViewTransform, "TopUIWidget/YourOpponent").text = Localization.Get("your_opponent_label");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(opponentViewTransform, "TopUIWidget/Shuffle/Text").text = Localization.Get("find_another_match");
			cantFindMatchLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(opponentViewTransform, "NoOpponentFoundWidget/Text");
            cantFindMatchLabel.text = Localization.Get("cant_find_opponent");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(opponentViewTransform, "NoOpponentFoundWidget/YellowButton/Text").text = Localization.Get("retry");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(opponentViewTransform, "SearchingWidget/Text").text = Localization.Get("searching_for_opponent");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(opponentViewTransform, "TopUIWidget/Shuffle/Price/Value").text = skipCost.ToString();
            matchStatView = GameObjectUtils.FindChildComponent<SimpleFortressStatView>(cachedTransform, "Content/OpponentView");

            //initialize deck view
            Transform deckViewTransform = cachedTransform.FindChild("Content/DeckView/Content");
            deckViewAnimator = deckViewTransform.gameObject.GetComponent<Animator>();
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(deckViewTransform, "InvadeButtonContainer/InvadeButton/Text").text = Localization.Get("invade");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(deckViewTransform, "ChooseYourDeckContainer/SwipeArrows/Title").text = Localization.Get("swipe_to_switch_decks");
            // Placeholder energy cost; EnableInvadeButton writes the real value once an opponent
            // profile is known.
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(deckViewTransform, "InvadeButtonContainer/InvadeButton/Value").text = "0";

            invadeButton = GameObjectUtils.FindChildComponent<Button>(deckViewTransform, "InvadeButtonContainer/InvadeButton");
            // Invade stays off until a match is found, because its displayed cost comes from the
            // opponent profile.
            EnableInvadeButton(false);

            // Exactly five dots are fetched, PageDot1 through PageDot5.
            for (int i = 1; i <= 5; i++)
            {
                activeDots.Add(deckViewTransform.FindChild("PageDotsContainer/PageDot" + i.ToString() + "/Active").gameObject);
            }

            deckScroller = GameObjectUtils.FindChildComponent<DALVEROOptimizedScrollRect>(deckViewTransform, "DeckViewScroller");
            deckScrollCenterer = deckScroller.gameObject.GetComponent<DALVEROCenterOnChild>();

            // The scroller starts one item before the active company, wrapping around to the end;
            // see GetStartingIndex.
            int startingIndex = GetStartingIndex(activeCompanyIndex);
            deckScroller.Initialize(companies.Count, startingIndex);
            UpdatePageDots();
            // Subscribed after Initialize and removed again in Dispose.
            deckScrollCenterer.CenterItemChanged += CenterItemChanged;
        }
		
		/// <summary>
		/// Called when we're being destroyed
		/// </summary>
		/// <inheritdoc />
		public override void Dispose()
		{
			base.Dispose();
			
            // Removes the back-key listener in case it is still registered, and stops the event
            // countdown keyed by this instance.
            ESCKeyHandler.RemoveListener(OnClickBack);
			CountdownController.DestroyCountdown(this);
			
			//Cleanup the Deck Scroller
			if (deckScroller != null)
			{
				deckScroller.Dispose();
				deckScroller = null;
			}

			//Cleanup the Deck Scroll Centerer
            if (deckScrollCenterer != null)
			{
				deckScrollCenterer.CenterItemChanged -= CenterItemChanged;
				deckScrollCenterer = null;
			}

            if (matchStatView != null)
            {
                matchStatView.Dispose();
                matchStatView = null;
            }

			opponentPlayerUnitVO = null;
			curDeckPlayerUnitVO = null;

			// Releases every opponent portrait preloaded during this screen's lifetime.
			foreach (AssetManager.AssetLoadProxy assetLoadProxy in assetLoadProxies)
			{
				AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);
			}

			GameStateController.Instance.DestroyUnitInfo();
        }

        /// <summary>
        /// If the event has already completed, the completion flow runs and no search starts, so
        /// currentState stays IdleOff until the reward popup resumes matchmaking. Otherwise, for an
        /// event not previously completed, a countdown to its expiration is created so that
        /// OnEventEnded fires when it runs out.
        /// </summary>
        public void BeginMatchmaking()
        {
            if (PvPEventManager.PvPEvent != null)
            {
                if (PvPEventManager.PvPEvent.Completed)
                {
                    ShowEventComplete(false);
                    return;
                }
                else if (!PvPEventManager.PvPEvent.PreviouslyCompleted)
                {
                    CountdownController.CreateCountdown(this, PvPEventManager.PvPEvent.ExpirationTimestamp.FromTimestamp(), null, OnEventEnded);
                }
            }

            ChangeState(States.FindMatch);
        }

        /// <summary>
        /// Blocks overlay input while the event refreshes. On failure, or when the current player
        /// is not found in the event, input is restored and nothing more happens. On success input
        /// stays blocked until CollectReward's callback turns it back on.
        /// </summary>
        private void ShowEventComplete(bool forceRefresh)
        {
            OverlayUI.EnableGraphicRaycasters(false);

            PvPEventManager.Refresh(ret =>
            {
                if (!ret)
                {
                    OverlayUI.EnableGraphicRaycasters(true);
                    OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("error"),
                                                                Localization.Get("general_failure"),
                                                                (click) => { return; });
                    return;
                }

                //Need to populate player data for the current player        
                PvPEvent.PvPEventUser user = PvPEventManager.PvPEvent.FindUser();

                if (user == null)
                {
                    OverlayUI.EnableGraphicRaycasters(true);
                    return;
                }

                string scoreText = Localization.Get("pvp_event_your_score") + " " + user.Score;

                // Claiming and closing both route to CollectReward, so dismissing the popup still
                // completes the event.
                OverlayUI.Instance.PopupStateMachine.PushState(new PvPEventCompletePopupState(OverlayUI.Instance, new Hashtable()
                                    {
                                        { "rankText"    , user.RankText},
                                        { "scoreText"   , scoreText},
                                        { "onClaimRewardBtnClick", (BasePopupState.PopupStateCallbackDelegate)CollectReward },
                                        { "onCloseBtnClick", (BasePopupState.PopupStateCallbackDelegate)CollectReward }
                                    }));
            }, forceRefresh);
        }

        /// <summary>
        /// Completes the event through PvPEventManager. On success, the popup's OK and back-cancel
        /// resume searching only when currentState is still IdleOff, and the second button follows
        /// the PvP inbox deep link. Failure shows the no-active-event error. Input is re-enabled in
        /// both cases.
        /// </summary>
        public void CollectReward(BasePopupState popupState)
        {
            PvPEventManager.CompleteEvent(ret =>
            {
                if (ret == true)
                {
                    Overlay.OverlayUI.Instance.ShowSimpleNotif2BtnPopup(Localization.Get("pvp_check_your_inbox_for_your_reward"),
                                                                        Localization.Get("ok"),
                                                                        Localization.Get("inbox"),
                                                                        (click) =>
                    {
                        if (currentState == States.IdleOff) ChangeState(States.FindMatch);
                    },
                                                                        click => DeepLinkManager.FollowLink(DeepLinkManager.Categories.Inbox_PvP),
                                                                        null,
                                                                        (backButtonCancel) =>
                    {
                        if (currentState == States.IdleOff) ChangeState(States.FindMatch);
                    });
                }
                else
                {
                    Overlay.OverlayUI.Instance.ShowGeneralErrorPopup(ErrorCodes.NO_ACTIVE_PVP_EVENT);
                }

                OverlayUI.EnableGraphicRaycasters(true);
            });
        }

        /// <summary>
        /// Countdown callback; unlike the initial load it passes forceRefresh as true.
        /// </summary>
        private void OnEventEnded(object key)
        {
            ShowEventComplete(true);
        }

		/// <summary>
		/// Every transition first disables invade, and only MatchFound turns it back on.
		/// currentState is assigned at the end, after the MatchFound branch has read the previous
		/// state to choose its animations.
		/// </summary>
		private void ChangeState(States state)
        {
            EnableInvadeButton(false);

			switch (state)
            {
				case States.FindMatch:
                    // True means a profile came back at once and OnMatchFound has already started
                    // the portrait preload, so the searching animation is skipped. Assigned before
                    // the search, as in TryAgain, so a preload that completes at once enters
                    // MatchFound inside FindMatch and keeps it.
                    currentState = state;
                    if (FindMatch(false))
                    {
                        return;
                    }

                    //Play the loading animation here in case the match has been cached, I didn't want a weird animation gap while the player waits for their request
                    opponentViewAnimator.Play("EnterSearching", 0, 0.0f);
					break;
				case States.FindAnotherMatch:
                    // The result is not checked: the searching animation always replays, and the
                    // search is flagged as skipped.
                    FindMatch(true);
                    opponentViewAnimator.Play("ReEnterSearching", 0, 0.0f);
					break;
				case States.TryAgain:
                    // Assigned before the search, so any callback that runs during FindMatch
                    // already sees TryAgain.
                    currentState = state;
                    if (FindMatch(false))
                    {
                        return;
                    }
                    
                    opponentViewAnimator.Play("ReEnterSearching", 0, 0.0f);
					break;
				case States.MatchFound:
					// From IdleOff or FindMatch the deck view is brought in as well; after
					// FindAnotherMatch or TryAgain only the opponent panel animates. A previous
					// MatchNotFound matches no case and plays nothing.
					switch (currentState)
                    {
						case States.IdleOff:
							deckViewAnimator.Play("Enter", 0, 0.0f);
							opponentViewAnimator.Play("EnterOpponentFound", 0, 0.0f);
							break;
						case States.FindMatch:
							deckViewAnimator.Play("Enter", 0, 0.0f);
							opponentViewAnimator.Play("EnterOpponentFound", 0, 0.0f);
							break;
						case States.FindAnotherMatch:
							opponentViewAnimator.Play("EnterOpponentFound", 0, 0.0f);
							break;
						case States.TryAgain:
							opponentViewAnimator.Play("EnterOpponentFound", 0, 0.0f);
							break;
					}

					EnableInvadeButton(true);
					break;
				case States.MatchNotFound:
					opponentViewAnimator.Play("EnterNoOpponentFound", 0, 0.0f);
					break;
			}
			
			currentState = state;
        }

        /// <summary>
        /// The manager may return a profile immediately instead of calling back later; that
        /// immediate case is forwarded to OnMatchFound here.
        /// </summary>
        private bool FindMatch(bool skipped)
        {
            PlayerProfile profile = MatchmakingManager.FindMatch(OnMatchFound, OnFailedToFindMatch, skipped);

            if (profile != null)
            {
                OnMatchFound(profile);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hides the energy icon and value while disabled. Enabling reads opponentProfile, so it
        /// must only be called after OnMatchFound has stored one.
        /// </summary>
        private void EnableInvadeButton(bool enabled)
        {
            invadeButton.interactable = enabled;
            Transform icon = invadeButton.transform.FindChild("Icon");
            Transform energyValue = invadeButton.transform.FindChild("Value");

            icon.gameObject.SetActive(enabled);
            energyValue.gameObject.SetActive(enabled);

            if (enabled)
            {
                energyValue.GetComponent<TextMeshProUGUI>().text = opponentProfile.PvPData.EnergyAttackCost.ToString();
            }
        }

        /// <summary>
        /// A null profile, or a commander id with no enemy unit definition, is handled as a failed
        /// search. Otherwise the opponent's small portrait is preloaded, and the flow continues in
        /// OnPreloadAssetsComplete.
        /// </summary>
        private void OnMatchFound(PlayerProfile profile)
        {
            if(profile == null)
            {
                OnFailedToFindMatch(string.Empty);
                return;
            }

            opponentProfile = profile;

            opponentUnitDef = UnitManager.GetEnemyUnitDef(profile.PvPData.CommanderUnitId);

            if (opponentUnitDef == null)
            {
                OnFailedToFindMatch(string.Empty);
                return;
            }

            StringList unitImages = new StringList() { UnitManager.GetUnitPortraitSmallAssetId(opponentUnitDef.AssetKey) };

            assetLoadProxies.Add(AssetManager.PreloadAssets(unitImages, OnPreloadAssetsComplete, true));
        }

        private void OnFailedToFindMatch(string error)
        {
			// The "104" code switches to the no-opponent panel with its retry button; any other
			// error shows a popup whose OK returns to the landing page.
			if(error == "104")
			{
				ChangeState(States.MatchNotFound);
				return;
			}
			
			GameStateController.Instance.Overlay.ShowSimpleNotif1BtnPopup(Localization.Get("request_failed_error", new StringList() { error }),
																		Localization.Get("ok"),
                														OnBootToLandingPage);
        }

        /// <summary>
        /// Runs once the portrait has loaded: it registers the back key, fills the opponent stat
        /// view, then enters MatchFound, which enables invade.
        /// </summary>
        private void OnPreloadAssetsComplete(AssetManager.AssetLoadProxy assetLoadProxy)
        {
            ESCKeyHandler.AddListener(OnClickBack);

            matchStatView.Init(opponentProfile, opponentUnitDef);
			
            ChangeState(States.MatchFound);
        }

        /// <summary>
        /// Binds a carousel item to the company at index, with a click callback that opens quick
        /// view for the centered deck's Ace unit; items of any other type are left untouched.
        /// </summary>
        public void InitializeDeckView(IFRGOptimizedScrollRectItem deckViewItem, int index, bool reset)
        {
            SimpleDeckStatView SimpleDeckStatView = deckViewItem as SimpleDeckStatView;

            if (SimpleDeckStatView == null)
            {
                return;
            }

            SimpleDeckStatView.Init(companies[index], index, OnClickCurDeckCard);
        }

        /// <summary>
        /// Steps one back from the target and wraps below zero: with 5 companies, index 2 gives 1,
        /// and index 0 gives -1 + 5 = 4.
        /// </summary>
        private int GetStartingIndex(int targetStartingIndex)
        {
            targetStartingIndex--;

            if (targetStartingIndex < 0)
            {
                targetStartingIndex = companies.Count + targetStartingIndex;
            }

            return targetStartingIndex;
        }

        /// <summary>
        /// Maps the centered view back to a company index through the scroller's cached items, then
        /// moves the page dot. An unlocked company becomes the player's active company and enables
        /// invade; a locked one disables invade without changing the stored active index. Views
        /// that are not in the cache are ignored.
        /// </summary>
        private void CenterItemChanged(RectTransform rectTransform)
        {
            SimpleDeckStatView SimpleDeckStatView = rectTransform.GetComponent<SimpleDeckStatView>();

            if (SimpleDeckStatView == null)
            {
                return;
            }

            int cachedItemIndex = deckScroller.CachedItems.IndexOf(SimpleDeckStatView);

            if (cachedItemIndex < 0)
                return;

            activeCompanyIndex = deckScroller.GetIndexFromCachedItemIndex(cachedItemIndex);
            UpdatePageDots();

            if (PlayerModel.Instance.IsCompanyUnlocked(activeCompanyIndex))
            {
                PlayerModel.Instance.ActiveCompanyIndex = activeCompanyIndex;
                invadeButton.interactable = currentState == States.MatchFound;
            }
            else
            {
                invadeButton.interactable = false;
            }

            //If a company exists, store its ace unit
            if (activeCompanyIndex > -1 && activeCompanyIndex < PlayerModel.Instance.Companies.Count)
            {
                PlayerCompanyVO playerCompanyVO = PlayerModel.Instance.Companies[activeCompanyIndex];
                curDeckPlayerUnitVO = playerCompanyVO.GetUnit(FaceValues.Ace);
            }
        }

        /// <summary>
        /// Lights only the dot whose position equals activeCompanyIndex; an index of 5 or more
        /// lights none.
        /// </summary>
        private void UpdatePageDots()
        {
            for (int i = 0; i < activeDots.Count; i++)
            {
                activeDots[i].SetActive(i == activeCompanyIndex);
            }
        }

        /// <summary>
        /// Compares coins with skipCost only; the search itself is then started with skipped set to
        /// true.
        /// </summary>
        public void OnClickedFindNewMatch()
        {
            if (PlayerModel.Instance.SoftCurrency < skipCost)
            {
                GameStateController.Instance.Overlay.PopupStateMachine.PushState(new InsufficientSoftFundsPopupState(GameStateController.Instance.Overlay, null));
            }
            else
            {
                ChangeState(States.FindAnotherMatch);
            }
        }

        /// <summary>
        /// Does nothing while ESCKeyHandler forbids leaving; otherwise the listener is removed
        /// before the base back handling runs.
        /// </summary>
        public override void OnClickBack()
        {
            if (!ESCKeyHandler.CanExitState)
            {
                return;
            }

            ESCKeyHandler.RemoveListener(OnClickBack);
            base.OnClickBack();
        }

        /// <summary>
        /// Requires enough PvP energy to cover the opponent's attack cost, otherwise it shows the
        /// energy popup. The doors-shown handler is subscribed before ShowLoadingDoors, so the
        /// battle request goes out only once the doors are shown.
        /// </summary>
        public void OnClickedGo()
        {
            if(PlayerModel.Instance.PvPEnergy < opponentProfile.PvPData.EnergyAttackCost)
            {
                OverlayUI.Instance.PopupStateMachine.PushState(new InsufficientEnergyPopupState(PlayerModel.EnergyTypes.PvP, OverlayUI.Instance, null));
                return;
            }

            ESCKeyHandler.RemoveListener(OnClickBack);

			GameStateController.Instance.Overlay.LoadingPanelShown += OnLoadingDoorsShow;
            GameStateController.Instance.Overlay.ShowLoadingDoors(true);
        }

        private void OnLoadingDoorsShow()
        {
            // One-shot: it unsubscribes itself so later door animations cannot start another
            // battle.
            GameStateController.Instance.Overlay.LoadingPanelShown -= OnLoadingDoorsShow;
            PvPAPI.Instance.StartPvPBattle(OnStartPvPBattleSuccess, OnStartPvPBattleFailure);
        }

        private void OnStartPvPBattleSuccess(JSONObject response, PlayerProfile opponentProfile)
        {
            //Create the mission and add it to the mission manager
            JSONObject data = response["data"];
            // The response's data object defines the mission, which is registered with
            // MissionManager before BeginPvPBattle refers to it by id.
            MissionDef mission = new MissionDef(data, true);
            MissionManager.AddMissionDef(mission);

            GameStateController.Instance.Overlay.HideSimpleLoadingPanel();
            GameStateController.Instance.BeginPvPBattle(mission.Id, opponentProfile);
        }

        private void OnStartPvPBattleFailure(string response)
        {
			// Declared as null first so the lambda can remove itself from LoadingPanelHidden. The
			// failure popup appears only after the doors are hidden, and its OK returns to the
			// landing page.
			Action onDoorsOpen = null;
			onDoorsOpen = () =>
			{
				OverlayUI.Instance.LoadingPanelHidden -= onDoorsOpen;
                GameStateController.Instance.Overlay.ShowSimpleNotif1BtnPopup(Localization.Get("cannot_start_pvp_match"),
                                                                              Localization.Get("ok"),
                                                                              OnBootToLandingPage);
			};

			OverlayUI.Instance.LoadingPanelHidden += onDoorsOpen;
			OverlayUI.Instance.HideLoadingDoors();
        }

        private void OnBootToLandingPage(BasePopupState popupState)
        {
            GameStateController.Instance.ReturnToLandingPage();
        }

        public void OnClickedRefresh()
        {
            // Retry from the no-opponent panel; unlike FindAnotherMatch it has no coin check and
            // passes skipped as false.
            ChangeState(States.TryAgain);
        }

		/// <summary>Called when the player clicks on the opponent UI card</summary>
		public void OnClickOpponentCard()
        {
            if (opponentPlayerUnitVO != null)
            {
                OnViewUnitInfo(opponentPlayerUnitVO);
            }
		}

		/// <summary>Called when the player clicks on their deck card and we need to expand out so they can check game stats while crafting</summary>
        public void OnClickCurDeckCard()
        {
            if (curDeckPlayerUnitVO != null)
            {
                OnViewUnitInfo(curDeckPlayerUnitVO);
            }
        }

        /// <summary>
        /// Handles the UnitInfo screen
        /// </summary>
        /// <param name="playerUnitVO"></param>
        private void OnViewUnitInfo(PlayerUnitVO playerUnitVO, bool pushRestoreState = true)
        {
            // Remembers the shown unit, then opens quick view on a one-item list holding the
            // current deck's Ace, hiding the fortress tab and passing callbacks for unit change,
            // unit-info close and popup close.
            curQuickViewUnit = playerUnitVO;            

            List<PlayerUnitVO> list = new List<PlayerUnitVO>() { curDeckPlayerUnitVO };

            OverlayUI.Instance.PopupStateMachine.PushState(new QuickViewPopupState(OverlayUI.Instance, new Hashtable()
            {
                { "playerUnitVOs", list },
                { "initialUnitVOIndex", list.IndexOf(curQuickViewUnit) },
                { "hideFortressTab", true },
                { "restoreHUDStateOnHideUnitInfo", true },
                { "unitInfoClosedCallback", (Action)OnQuickViewUnitInfoClosed },
                { "popupClosedCallback", (Action<PlayerUnitVO>)OnQuickViewClosed },
                { "unitChangedCallback", (Action<PlayerUnitVO, int>)OnQuickViewUnitChanged }
            }));

			// UI particles stay off while the popup is open, and OnQuickViewClosed switches them
			// back on.
			ToggleUIParticles(false);
            
            // Each opening pushes one restore entry; OnQuickViewUnitInfoClosed reopens with false,
            // so one view never adds two entries.
            if (pushRestoreState)
            {
                QuickViewPopup.RestoreStates.Push(new QuickViewPopup.RestoreState(playerUnitVO, QuickViewPopup.UnitLocations.INVALID, -1)); //We dont care if its a war unit or not, just that it matches the unit like in the previous statement
            }
        }
        
        /// <summary>
        /// Keeps the top restore entry pointing at whichever unit the popup now shows.
        /// </summary>
        private void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex)
        {
            curQuickViewUnit = playerUnitVO;

            if (QuickViewPopup.RestoreStates.Count > 0)
            {
                QuickViewPopup.RestoreStates.Peek().playerUnitVO = playerUnitVO;
            }
        }
        
        /// <summary>
        /// Pops the entry pushed when this quick view opened, and leaves an empty stack alone.
        /// </summary>
        private void OnQuickViewClosed(PlayerUnitVO playerUnitVO)
        {
            ToggleUIParticles(true);

            if (QuickViewPopup.RestoreStates.Count > 0)
            {
                QuickViewPopup.RestoreStates.Pop();
            }
        }
        
        private void ToggleUIParticles(bool on)
        {
            // Applies to the opponent stat view and to every deck view currently under the
            // scroller.
            matchStatView.ToggleUIParticles(on);

            SimpleDeckStatView[] simpleDeckStatViews = deckScroller.GetComponentsInChildren<SimpleDeckStatView>();

            foreach (SimpleDeckStatView item in simpleDeckStatViews)
            {
                item.ToggleUIParticles(on);
            }
        }
        
        /// <summary>
        /// Reopens quick view for the unit in the top restore entry without pushing a new one, then
        /// unsubscribes from the unit info's HiddenEvent if a unit info exists.
        /// </summary>
        private void OnQuickViewUnitInfoClosed()
        {
            if (QuickViewPopup.RestoreStates.Count > 0)
            {
                QuickViewPopup.RestoreState restoreState = QuickViewPopup.RestoreStates.Peek();
                OnViewUnitInfo(restoreState.playerUnitVO, false);
            }            

            if (GameStateController.Instance.UnitInfo != null)
            {
                GameStateController.Instance.UnitInfo.HiddenEvent -= OnQuickViewUnitInfoClosed;
            }
        }
        /*============================END-PRIVATE-REGION============================*/
    }
}
