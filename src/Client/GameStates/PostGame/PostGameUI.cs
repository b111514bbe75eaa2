/*
 * Runs the post-battle results screen as a chain of one-shot animation steps driven by widget
 * events. Init finds the child widgets under Content and picks either the versus layout (results
 * plus points tally) or the mission layout, hiding the other. BeginAnimationSequence then starts
 * the chain: tally (versus only), rewards, optional level-up with analytics, optional autoplay
 * success-rate, optional completion reward, then either the captured-card reveal or the buttons
 * directly. During the reveal, a touch panel turns taps into card reveals, first-time units are
 * shown on the shared UnitInfo screen, and tapping a revealed card opens a quick-view popup whose
 * unit is kept on QuickViewPopup.RestoreStates. Init must run before BeginAnimationSequence, and
 * Dispose removes the subscriptions made here.
 */
using System;
using System.Collections;
using UnityEngine;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Shared.DataModel;


namespace Poker.Client.GameStates.PostGame
{
	public class PostGameUI : BaseGameStateUI<PostGameState>
	{
        #region Fields, Properties, and Event Delegates
		//data
		private BattleResultVO battleResultsVO;

		//child components
		private MissionResultsWidget missionResultsWidget;
        /// <summary>
        /// Used in both layouts; its EntryComplete event starts the level-up check that follows the
        /// rewards animation.
        /// </summary>
        private MissionRewardsWidget missionRewardsWidget;
        private PvPPointTallyWidget pvpPointTallyWidget;
        /// <summary>
        /// Looked up only when a level-up is detected, so on other battles it stays null and
        /// Dispose skips it.
        /// </summary>
        private LevelUpWidget levelUpWidget;
		/// <summary>
		/// Looked up only when the autoplay win percentage changed during this battle; otherwise it
		/// stays null.
		/// </summary>
		private AutoplaySuccessRateWidget autoplaySuccessRateWidget;
		/// <summary>
		/// Looked up only when MissionSetFirstComplete is set on the battle result.
		/// </summary>
		private CompletionRewardWidget completionRewardWidget;
		private PostGameCardTable cardTable;
		/// <summary>
		/// Active only while the card table waits for the player to tap out the next card.
		/// </summary>
		private CardRevealTouchPanel cardRevealTouchPanel;

        //cached references
        private Transform cachedTransform;

        //data
        private PlayerUnitVO curQuickViewUnit;
        /// <summary>
        /// Found on Content itself; it pulses the card the player was last viewing once the
        /// quick-view popup closes, and Dispose stops it.
        /// </summary>
        private QuickViewCardHighlightEffect quickViewCardHighlightEffect;

        #endregion

        #region Monobehavior Functions
        //-------------------------------------------------------------
        private void Awake()
        {
            InitCamera();
        }

        #endregion

        #region Public Interface

		/// <summary>
		/// Raised only from OnClickContinue; when nothing is subscribed, continuing does nothing.
		/// </summary>
		public event System.Action ClickedContinue;

		//-------------------------------------------------------------
		public void Init( BattleResultVO battleResultsVO )
        {
			// Kept for every later step, which reads the versus flag, XP earned, autoplay
			// percentages, first-completion flag and captured units from it.
			this.battleResultsVO = battleResultsVO;
			cachedTransform = transform;

			Transform contentTransform = cachedTransform.FindChild( "Content" );
			// Content may be saved inactive, and it has to be active before the child widgets
			// below are initialised and animated.
			if( contentTransform.gameObject.activeSelf == false )
			{
				contentTransform.gameObject.SetActive( true );
			}
			
			// A versus battle uses the separate results widget plus the points tally and hides the
			// mission results widget; any other battle shows the mission results and hides both
			// versus widgets.
			if( battleResultsVO.BattleInfo.IsPvP )
			{
				missionResultsWidget = Core.GameObjectUtils.FindChildComponent<MissionResultsWidget>( cachedTransform, "Content/PvPResultsWidget" );
				missionResultsWidget.Init( this.battleResultsVO );

                pvpPointTallyWidget = Core.GameObjectUtils.FindChildComponent<PvPPointTallyWidget>( cachedTransform, "Content/PvPPointsTallyWidget" );
                pvpPointTallyWidget.Init( this.battleResultsVO );

				Core.GameObjectUtils.FindChildComponent<MissionResultsWidget>( cachedTransform, "Content/MissionResultsWidget" ).gameObject.SetActive( false );
			}
			else
			{
				missionResultsWidget = Core.GameObjectUtils.FindChildComponent<MissionResultsWidget>( cachedTransform, "Content/MissionResultsWidget" );
				missionResultsWidget.Init( this.battleResultsVO );

				Core.GameObjectUtils.FindChildComponent<MissionResultsWidget>( cachedTransform, "Content/PvPResultsWidget" ).gameObject.SetActive( false );
				Core.GameObjectUtils.FindChildComponent<PvPPointTallyWidget>( cachedTransform, "Content/PvPPointsTallyWidget" ).gameObject.SetActive( false );
			}

            missionRewardsWidget = Core.GameObjectUtils.FindChildComponent<MissionRewardsWidget>( cachedTransform, "Content/MissionRewardsWidget" );
            missionRewardsWidget.Init( this.battleResultsVO );
			
            cardTable = Core.GameObjectUtils.FindChildComponent<PostGameCardTable>( cachedTransform, "Content/CardTable" );
            cardTable.Init( battleResultsVO );
			// The reveal events are wired only when there is something to reveal.
			// CardsReadyToBeRevealed and AllCardsRevealed are added later, at the point in the
			// chain where they matter.
			if( battleResultsVO.CapturedUnits.Count > 0 )
			{ 
				cardTable.ShowFirstTimeReveal += OnShowFirstTimeUnitReveal;
				cardTable.ShowUnitInfo += OnShowUnitInfo;
				cardTable.AnimationsComplete += OnUnitAnimationsComplete;
				cardTable.ReturnedFromUnitReveal += OnReturnedFromUnitReveal;
			}

            quickViewCardHighlightEffect = Core.GameObjectUtils.FindChildComponent<QuickViewCardHighlightEffect>( cachedTransform, "Content" );

            // Must run before the HiddenEvent subscription below, which reads
            // GameStateController.Instance.UnitInfo.
            GameStateController.Instance.InitUnitInfo();

			//create/init the unit info screen so we are not dependent on the overlay state's enterComplete callback
			GameStateController.Instance.UnitInfo.HiddenEvent += OnRevealComplete;

			cardRevealTouchPanel = Core.GameObjectUtils.FindChildComponent<CardRevealTouchPanel>( cachedTransform, "CardRevealTouchPanel" );
			// Starts hidden and unsubscribed, so taps cannot reveal cards before the table reports
			// it is ready.
			DeactivateCardRevealTouchPanel();
		}

        //-------------------------------------------------------------
		public override void Dispose()
        {
			base.Dispose();

			// Each widget is unsubscribed, disposed and nulled, so a second Dispose skips it. The
			// null checks cover widgets that were only looked up on some branches of the chain.
			if( missionResultsWidget != null )
			{
				missionResultsWidget.EntryComplete -= OnXPAnimationComplete;
				missionResultsWidget.Dispose();
				missionResultsWidget = null;
			}

			if( autoplaySuccessRateWidget != null )
			{
				autoplaySuccessRateWidget.Complete -= OnAutoplaySuccessRateAnimationComplete;
				autoplaySuccessRateWidget.Dispose();
				autoplaySuccessRateWidget = null;
			}

            if( pvpPointTallyWidget != null )
            {
                pvpPointTallyWidget.Exiting -= OnPvPTallyExiting;
                pvpPointTallyWidget.Dispose();
                pvpPointTallyWidget = null;
            }

			if( missionRewardsWidget != null )
			{
                missionRewardsWidget.Dispose();
                missionRewardsWidget = null;
            }

			if( levelUpWidget != null )
			{
				levelUpWidget.Complete -= OnLevelUpAnimationComplete;
				levelUpWidget.Dispose();
				levelUpWidget = null;
			}
			
			// Every table event this class may have subscribed to is removed, whether or not that
			// stage was reached; removing a handler that was never added does nothing for C#
			// events.
			if( cardTable != null )
			{
				cardTable.ShowFirstTimeReveal -= OnShowFirstTimeUnitReveal;
				cardTable.ShowUnitInfo -= OnShowUnitInfo;
				cardTable.AnimationsComplete -= OnUnitAnimationsComplete;
				cardTable.CardsReadyToBeRevealed -= OnCardsReadyToBeRevealed;
				cardTable.AllCardsRevealed -= OnAllCardsRevealed;
				cardTable.ReturnedFromUnitReveal -= OnReturnedFromUnitReveal;
				cardTable.Dispose();
				cardTable = null;
			}

			if( cardRevealTouchPanel != null )
			{
				cardRevealTouchPanel.PanelTouchedEvent -= OnRevealNextUnitCard;

				cardRevealTouchPanel = null;
			}

			curQuickViewUnit = null;
			// Stops any pulse still running from the last quick view.
			quickViewCardHighlightEffect.StopPulseEffect();

			// The handler is removed while UnitInfo still exists, before DestroyUnitInfo tears it
			// down.
			GameStateController.Instance.UnitInfo.HiddenEvent -= OnRevealComplete;
			GameStateController.Instance.DestroyUnitInfo();
		}

		#endregion

		#region Animation Methods

        //-------------------------------------------------------------
        public void BeginAnimationSequence()
        {
            cardTable.OnVisible();

            //play mission results first
            missionResultsWidget.ChangeState( MissionResultsWidget.AnimationStates.Enter );

			// Versus: the rewards wait until the player dismisses the tally, which is handled in
			// OnPvPTallyExiting. Mission battles go straight to the rewards.
			if( battleResultsVO.BattleInfo.IsPvP )
			{
                pvpPointTallyWidget.Exiting += OnPvPTallyExiting;
                pvpPointTallyWidget.ChangeState( PvPPointTallyWidget.AnimationStates.Enter );
			}
			else
			{
                //PvE
                missionRewardsWidget.EntryComplete += OnXPAnimationComplete;
                missionRewardsWidget.ChangeState( MissionRewardsWidget.AnimationStates.Enter );
			}
        }

        //-------------------------------------------------------------
        private void OnPvPTallyExiting()
        {
            // Fires when the tally starts its exit, not when the exit finishes, so the rewards
            // enter while the tally is still animating out.
            pvpPointTallyWidget.Exiting -= OnPvPTallyExiting;

            missionRewardsWidget.EntryComplete += OnXPAnimationComplete;
            missionRewardsWidget.ChangeState( MissionRewardsWidget.AnimationStates.Enter );
        }

        //-------------------------------------------------------------
		private void OnXPAnimationComplete()
		{
            missionRewardsWidget.EntryComplete -= OnXPAnimationComplete;

            // A level-up happened if the level worked out from the XP held before this battle is
            // below the current level. For example, XP 1200 with 300 earned checks the level for
            // 900 XP; if that is 4 and Level is 5, the level-up widget plays, otherwise the chain
            // skips to the autoplay step.
            if( PlayerModel.Instance.Level > Poker.Shared.Managers.PlayerSettingsManager.GetLevelFromXP( PlayerModel.Instance.XP - battleResultsVO.XpEarned ) )
            {
                levelUpWidget = Core.GameObjectUtils.FindChildComponent<LevelUpWidget>( cachedTransform, "Content/LevelUpWidget" );
                levelUpWidget.Init( battleResultsVO );

                levelUpWidget.Complete += OnLevelUpAnimationComplete;
                // The chain resumes in OnLevelUpAnimationComplete once this animation reports
                // Complete.
                levelUpWidget.Animate();
                Audio.AudioManager.PlayAudio( "ID_PLAYER_LEVEL_UP" );

				//Analytics
				Analytics.GameEvent gameEvent = Analytics.GameEventTracker.RecordGameEvent( "gameplay.playerlevel." + PlayerModel.Instance.Level.ToString() );

                // Defaults to 10 when the setting is absent. Signup fires only when the new level
                // equals it exactly, so level-ups to any other level send nothing to Kochava.
                int playerChurnLevel = GameSettings.GetInt( "kochava", "player_churn_level", 10 );

                if (PlayerModel.Instance.Level == playerChurnLevel)
                {
                    Kochava.FireEvent("Signup", string.Empty);
                }

				gameEvent.AddPayload( "coins", PlayerModel.Instance.Currency.SoftCurrency.ToString() );
				gameEvent.AddPayload( "gems", PlayerModel.Instance.Currency.PremiumCurrency.ToString() );
				gameEvent.AddPayload( "social currency", PlayerModel.Instance.Currency.SocialCurrency.ToString() );
				gameEvent.AddPayload( "pvp currency", PlayerModel.Instance.Currency.PvPCurrency.ToString() );
				gameEvent.AddPayload( "card count", PlayerModel.Instance.Inventory.UnitCount.ToString() );

				//get the company deck with the highest power rating
				int highestPowerRating = int.MinValue;
				int topAttack = 0;
				int topRecover = 0;
				int topDefense = 0;
				int topHp = 0;
				int topCost = 0;
				int topCardCount = 0;

				foreach( PlayerCompanyVO company in PlayerModel.Instance.Companies )
				{
					if( company.PowerRating > highestPowerRating )
					{
						highestPowerRating = company.PowerRating;
						topAttack = company.Attack;
						topRecover = company.Recovery;
						topDefense = company.Defense;
						topHp = company.HP;
						topCost = company.Cost;
						topCardCount = company.GetUnitsInDeck( false ).Count;
					}
				}

				gameEvent.AddPayload( "top deck power", highestPowerRating.ToString() );
				gameEvent.AddPayload( "top deck atk", topAttack.ToString() );
				gameEvent.AddPayload( "top deck rcv", topRecover.ToString() );
				gameEvent.AddPayload( "top deck def", topDefense.ToString() );
				gameEvent.AddPayload( "top deck hp", topHp.ToString() );
				gameEvent.AddPayload( "top deck card count", topCardCount.ToString() );
				gameEvent.AddPayload( "top deck cost", topCost.ToString() );

				gameEvent.AddPayload( "music", PlayerModel.Instance.MusicOn.ToString() );
				gameEvent.AddPayload( "sound fx", PlayerModel.Instance.SoundOn.ToString() );
				gameEvent.AddPayload( "battle anim speed", PlayerModel.Instance.BattleAnimationSpeedIndex.ToString() );

				// Pushes the level event now. The other Flush runs only after captured cards have
				// all been revealed.
				Analytics.GameEventTracker.Flush();
			}
            else
            {
                // No level-up, so the chain continues here directly; after a level-up it continues
                // from OnLevelUpAnimationComplete instead.
                ShowAutoplaySuccessRateIncrease();
            }
		}

        //-------------------------------------------------------------
        private void OnLevelUpAnimationComplete()
        {
            levelUpWidget.Complete -= OnLevelUpAnimationComplete;

            ShowAutoplaySuccessRateIncrease();
        }

        //-------------------------------------------------------------
        private void ShowAutoplaySuccessRateIncrease()
        {
			// The success-rate widget appears only if the autoplay win percentage changed. Either
			// way, the next step is the completion reward when this battle first completed the
			// mission set, and the card reveal otherwise.
			if( battleResultsVO.PreviousAutoplayWinPercentage != battleResultsVO.NewAutoplayWinPercentage )
			{
				autoplaySuccessRateWidget = Core.GameObjectUtils.FindChildComponent<AutoplaySuccessRateWidget>( cachedTransform, "Content/AutoPlayWidget" );
				autoplaySuccessRateWidget.Init( battleResultsVO );

				autoplaySuccessRateWidget.Complete += OnAutoplaySuccessRateAnimationComplete;
				autoplaySuccessRateWidget.Animate();
			}
			else if( battleResultsVO.MissionSetFirstComplete )
			{
				ShowCompletionRewardAnimation();
			}
			else
			{
				ShowUnitAnimations();
			}
        }
        
        //-------------------------------------------------------------
        private void OnAutoplaySuccessRateAnimationComplete()
        {
            // Unsubscribing before moving on keeps this step from running twice if the widget
            // raises Complete again.
            autoplaySuccessRateWidget.Complete -= OnAutoplaySuccessRateAnimationComplete;

			if( battleResultsVO.MissionSetFirstComplete )
			{
				ShowCompletionRewardAnimation();
			}
			else
			{
				ShowUnitAnimations();	
			}
        }

		//-------------------------------------------------------------
		private void ShowCompletionRewardAnimation()
		{
			// Its Complete event leads to ShowUnitAnimations through
			// OnCompletionRewardsAnimationComplete.
			completionRewardWidget = Core.GameObjectUtils.FindChildComponent<CompletionRewardWidget>( cachedTransform, "Content/CompletionRewardWidget" );
			completionRewardWidget.Init( battleResultsVO );

			completionRewardWidget.Complete += OnCompletionRewardsAnimationComplete;
			completionRewardWidget.Animate();
		}

		//-------------------------------------------------------------
		private void OnCompletionRewardsAnimationComplete()
		{
			completionRewardWidget.Complete -= OnCompletionRewardsAnimationComplete;

			ShowUnitAnimations();
		}

        //-------------------------------------------------------------
        private void ShowUnitAnimations()
        {
            // With no captured cards there is nothing to reveal, so the buttons enter immediately.
            // Otherwise they wait for the table's AnimationsComplete event, which reaches
            // OnUnitAnimationsComplete.
            if( battleResultsVO.CapturedUnits.Count > 0 )
            {
				cardTable.CardsReadyToBeRevealed += OnCardsReadyToBeRevealed;
                cardTable.BeginCardReveal();
            }
            else
            {
                Complete();
            }
        }

		//-------------------------------------------------------------
		private void ActivateCardRevealTouchPanel()
		{
			if( cardRevealTouchPanel != null )
			{
				cardRevealTouchPanel.gameObject.SetActive( true );
				// Removing before adding keeps exactly one handler, even though this runs again
				// after every return from a unit reveal; a duplicate handler would reveal two
				// cards per tap.
				cardRevealTouchPanel.PanelTouchedEvent -= OnRevealNextUnitCard;
				cardRevealTouchPanel.PanelTouchedEvent += OnRevealNextUnitCard;
			}
		}

		//-------------------------------------------------------------
		private void DeactivateCardRevealTouchPanel()
		{
			if( cardRevealTouchPanel != null )
			{
				cardRevealTouchPanel.gameObject.SetActive( false );
				cardRevealTouchPanel.PanelTouchedEvent -= OnRevealNextUnitCard;
			}
		}

		//-------------------------------------------------------------
		private void OnCardsReadyToBeRevealed()
		{
			// From here on, AllCardsRevealed is listened for and taps on the panel reveal cards.
			cardTable.CardsReadyToBeRevealed -= OnCardsReadyToBeRevealed;
			cardTable.AllCardsRevealed += OnAllCardsRevealed;

			ActivateCardRevealTouchPanel();
		}

		//-------------------------------------------------------------
		private void OnRevealNextUnitCard()
		{
			// Taps after the last card has been revealed do nothing.
			if( !cardTable.HasReveledAllCards() )
			{
				cardTable.RevealNextCard();
			}
		}

		//-------------------------------------------------------------
		private void OnShowFirstTimeUnitReveal( PlayerUnitVO playerUnitVO )
		{
			// The panel is turned off so taps during the full-screen unit reveal cannot reveal
			// more cards; OnReturnedFromUnitReveal decides whether to turn it back on.
			DeactivateCardRevealTouchPanel();

			// The table and both result widgets exit so the UnitInfo screen has the stage, and
			// OnRevealComplete brings them back.
			cardTable.ChangeState( PostGameCardTable.AnimationStates.Exit );
			missionResultsWidget.ChangeState( MissionResultsWidget.AnimationStates.Exit );
			missionRewardsWidget.ChangeState( MissionRewardsWidget.AnimationStates.Exit );
			GameStateController.Instance.ShowUnitInfo( playerUnitVO, Shared.UnitInfo.UnitInfo.TransitionTypes.NewUnitReveal, false, true, true, Shared.UnitInfo.UnitInfoStatsWidget.Tabs.Battle, true );
		}

		//-------------------------------------------------------------
		private void OnRevealComplete()
		{
			// Runs when UnitInfo hides after a first-time reveal, and uses the Reenter states to
			// undo the exits made in OnShowFirstTimeUnitReveal.
			cardTable.ChangeState( PostGameCardTable.AnimationStates.Enter );
			missionResultsWidget.ChangeState( MissionResultsWidget.AnimationStates.Reenter );
			missionRewardsWidget.ChangeState( MissionRewardsWidget.AnimationStates.Reenter );
		}

		//-------------------------------------------------------------
		private void OnReturnedFromUnitReveal()
		{
			// Taps are re-armed only while cards remain hidden; after the last reveal the panel
			// stays off.
			if( !cardTable.HasReveledAllCards() )
			{
				ActivateCardRevealTouchPanel();
			}
			else
			{
				DeactivateCardRevealTouchPanel();
			}
		}

		//-------------------------------------------------------------
		private void OnAllCardsRevealed()
		{
			//we don't want to cleanup the unit reveal screen 
			//until we've revealed all cards because a unit might 
			//be part of our schedule multiple times and we don't 
			//want to reveal that unit screen recurringly
			if( GameStateController.Instance.UnitInfo != null )
			{
				GameStateController.Instance.UnitInfo.HiddenEvent -= OnRevealComplete;
			}
			// Taps are no longer needed once every card is face up.
			DeactivateCardRevealTouchPanel();

			//when the player has captured a new 
			//unit or unlocked a new mission, push all 
			//analytics events
			Analytics.GameEventTracker.Flush();
		}

        //-------------------------------------------------------------
        public void OnUnitAnimationsComplete()
        {
			// Subscribed to the card table's AnimationsComplete in Init, and only when cards were
			// captured.
			Complete();
		}

		//-------------------------------------------------------------
        private void Complete()
        {
            // This is the last step of the chain: the buttons' Enter animation is looked up each
            // time and restarted from its first frame.
            Animator buttonsWidgetAnimator = Core.GameObjectUtils.FindChildComponent<Animator>( cachedTransform, "Content/ButtonsWidget/Content" );
            buttonsWidgetAnimator.Play( "Enter", 0, 0.0f );
        }

        //-------------------------------------------------------------
        public void OnClickContinue()
        {
			// The null check avoids invoking an event that has no subscribers.
			if( ClickedContinue != null )
			{
				ClickedContinue();
			}
        }

        #endregion

        #region Private Methods

        //------------------------------------------------------------------------
        private void OnShowUnitInfo( PlayerUnitVO playerUnitVO )
        {
            OnShowUnitInfo( playerUnitVO, true );
        }

        private void OnShowUnitInfo( PlayerUnitVO playerUnitVO, bool pushRestoreState = true )
        {
            // Remembered so later popup callbacks and OnQuickViewUnitChanged can track which unit
            // is on show.
            curQuickViewUnit = playerUnitVO;

            PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;
            OverlayUI overlayUI = OverlayUI.Instance;

            Hashtable popupPayload = new Hashtable();
            popupPayload.Add("playerUnitVOs", cardTable.PlayerUnitVOList);
            // IndexOf returns -1 when the unit is not in the table's list.
            popupPayload.Add("initialUnitVOIndex", cardTable.PlayerUnitVOList.IndexOf(curQuickViewUnit));
            // The popup reports back through these three callbacks: unit info closed, popup
            // closed, and the shown unit changed.
            popupPayload.Add("unitInfoClosedCallback", new Action(this.OnQuickViewUnitInfoClosed));
            popupPayload.Add("popupClosedCallback", new Action<PlayerUnitVO>(this.OnQuickViewPopupClosed));
            popupPayload.Add("unitChangedCallback", new Action<PlayerUnitVO, int>(this.OnQuickViewUnitChanged));

			popupStateMachine.PushState(new QuickViewPopupState(overlayUI, popupPayload));

            // Only a fresh open pushes a restore entry. Reopening from OnQuickViewUnitInfoClosed
            // passes false, so the stack does not grow for the same view.
            if(pushRestoreState)
                QuickViewPopup.RestoreStates.Push(new QuickViewPopup.RestoreState(playerUnitVO, QuickViewPopup.UnitLocations.INVALID, -1));
        }

        //------------------------------------------------------------------------
        private void OnQuickViewPopupClosed( PlayerUnitVO playerUnitVO )
        {
            // Returns null when the unit has no card on the table; in that case no pulse plays.
            GameObject cardContainer = cardTable.GetCardContainerFromPlayerUnitVO(playerUnitVO);
            if (cardContainer != null)
            {
                quickViewCardHighlightEffect.PlayPulseEffect(cardContainer);
            }

            // The Count check keeps an empty stack from throwing on Pop.
            if (QuickViewPopup.RestoreStates.Count > 0)
                QuickViewPopup.RestoreStates.Pop();
        }

        //------------------------------------------------------------------------
        private void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex)
        {
            curQuickViewUnit = playerUnitVO;
            // The table is centred on the unit's position in its own list, found with IndexOf.
            int unitIndex = cardTable.PlayerUnitVOList.IndexOf(playerUnitVO);
            cardTable.Centerer.CenterOn(unitIndex, true, true);
            // Updating the top entry makes a later restore reopen on the unit that was last viewed
            // rather than the one first tapped.
            if (QuickViewPopup.RestoreStates.Count > 0)
                QuickViewPopup.RestoreStates.Peek().playerUnitVO = playerUnitVO;
        }

        //------------------------------------------------------------------------
        private void OnQuickViewUnitInfoClosed()
        {
            // Reopens the quick view on the unit held in the top restore entry, without pushing
            // another entry.
            if (QuickViewPopup.RestoreStates.Count > 0)
            {
                QuickViewPopup.RestoreState restoreState = QuickViewPopup.RestoreStates.Peek();
                OnShowUnitInfo(restoreState.playerUnitVO, false);
            }

            // Removes this handler from HiddenEvent only while UnitInfo still exists.
            if (GameStateController.Instance.UnitInfo != null)
            {
                GameStateController.Instance.UnitInfo.HiddenEvent -= OnQuickViewUnitInfoClosed;
            }
        }

        #endregion
	}
}
