/*
 * Runs the unit level-up screen: the player drags unit cards from an inventory drawer into scrap
 * slots, and the screen previews the stat gain, checks coin cost and valuable-card warnings, then
 * plays a chain of animations that retire the cards and tally the XP. Control moves through the
 * States machine in ChangeState. Animator events arrive in OnAnimatorEvent, and completion
 * callbacks from the scrap containers and the large stats widget push the sequence forward.
 * upgradeEffectInfo holds the snapshot the animations read. The global Time.timeScale is raised
 * during the sequence and restored at completion or on Dispose. Quick-view popups are opened from
 * held cards, and a shared restore stack lets an open popup be restored when the screen is shown
 * again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Poker.Shared.DataModel;
using UnityEngine.Events;
using UnityEngine.UI;
using Poker.Shared;
using Poker.Shared.Managers;
using Poker.Client.UI;
using Poker.Client.Audio;
using Poker.Client.Upgrade;
using Poker.Client.GameStates.Overlay;
using Core;
using static Core.SpriteManager;
using Poker.Client.FTUE;
using UnityEngine.EventSystems;
using TMPro;
namespace Poker.Client.GameStates.UnitManagement
{
	/// <summary>
	/// Also handles clicks on the empty screen, which either speed up the level-up animation or,
	/// once it is complete, start the next upgrade.
	/// </summary>
	public class UpgradeView : BaseUnitManagementView, IPointerClickHandler 
	{
		/// <summary>
		/// Logical phases, in the only order ChangeState accepts: Off, LevelUpSelect, LevelUp,
		/// TallyUp, LevelUpComplete. ResetForNextUpgrade returns to Off.
		/// </summary>
		public enum States
		{
			Off,
			LevelUpSelect,
			LevelUp,
			TallyUp,
			LevelUpComplete,
		}

		/// <summary>
		/// Each name is passed as a string to viewAnimator.Play, so it must match an animator state
		/// name exactly.
		/// </summary>
		public enum AnimationStates
		{
			IdleOff,
			IdleCardSelect,
			EnterLevelUp,
			IdleLevelUp,
			EnterTally,
			IdleTally,
			TallyLevelUp,
			AddXPToUnit
		}

		/// <summary>
		/// Snapshot of one upgrade, taken in PerformLevelUp before the animations start, so the
		/// tally can run from the pre-upgrade values to the final ones.
		/// </summary>
		public class UpgradeEffectInfo
		{
			public PlayerUnitVO UpgradedPlayerUnitVO;
			public PlayerUnitVO PreUpgradePlayerUnitVO;
			public int UpgradeUnitFinalXP;
			public PlayerUnitVO.UpgradeStats UpgradeStats;
			/// <summary>
			/// Only the slots that actually hold a card, in slot order. RetireCards and
			/// OnLastCardRetired use the last entry to know when the whole group has finished.
			/// </summary>
			public List<UpgradeScrapCardContainer> ActiveScrapCardContainers = new List<UpgradeScrapCardContainer>(PlayerCompanyVO.MAX_NUM_UPGRADE_SLOTS);

			public void Reset()
			{
				ActiveScrapCardContainers.Clear();

				UpgradedPlayerUnitVO = null;
				PreUpgradePlayerUnitVO = null;
				UpgradeUnitFinalXP = 0;
				UpgradeStats = null;
			}
		}

		/// <summary>
		/// Animator event payloads, matched in OnAnimatorEvent to advance the level-up sequence.
		/// </summary>
		const string AE_LEVEL_UP_ENTERED = "level_up_entered";
		const string AE_TALLY_ENTERED = "tally_entered";
		const string AE_TALLY_LEVEL_UP_COMPLETE = "tally_level_up_complete";
		const string AE_ADD_XP_COMPLETE = "add_xp_complete";
		const string AE_PLAY_ADD_XP_PARTICLE_SYSTEM = "PlayAddXPParticleSystem";

		/// <summary>
		/// Static, so every instance of this view shares the same value. EnableUpgradeEditing is
		/// the only code here that sets it.
		/// </summary>
		public static bool UpgradeCardDraggingEnabled = false;

		ParticleSystem addXPParticleSystem;
		List<UpgradeScrapCardContainer> scrapCardContainers = new List<UpgradeScrapCardContainer>();
		PlayerUnitVO playerUnitVO;
		UnityEngine.UI.Image unitImage;
		GameObject loadSpinner;
		UpgradeSmallStatsWidget smallStatsWidget;
		UpgradeLargeStatsWidget largeStatsWidget;
		States currentState = States.Off;
		
		UICardDragManager cardDragManager;
		UpgradeInventoryView inventoryView;

		/// <summary>
		/// Keyed by warning kind ("promo_mat", "very_rare_unit"), so each kind is shown at most
		/// once however many scrap cards trigger it.
		/// </summary>
		Dictionary<string, string> retiringValuableUnitWarnings = new Dictionary<string, string>();
		UpgradeEffectInfo upgradeEffectInfo = new UpgradeEffectInfo();

		/// <summary>
		/// Time.timeScale captured in Init. Every path out of the speed-up restores it.
		/// </summary>
		float origTimeScale;
		/// <summary>
		/// Toggled flips on each click while speed-up is enabled; Enabled is true only from the
		/// LevelUp state until LevelUpComplete.
		/// </summary>
		bool levelUpAnimationSpeedUpToggled;
		bool levelUpAnimationSpeedUpEnabled;
		TextMeshProUGUI largeSweetenerLevelUpText;
		TextMeshProUGUI largeSweetenerXPText;
		/// <summary>
		/// Set when the last star reaches the unit, so the next add_xp_complete event starts the
		/// tally instead of returning to idle.
		/// </summary>
		bool waitingForLastAddXPToComplete;
		/// <summary>
		/// Set when the final tally round included a level-up, so LevelUpComplete waits for that
		/// level-up animation to end.
		/// </summary>
		bool waitingForTallyLevelUpComplete;
		Animator levelUpQualifierAnimator;
        TextMeshProUGUI levelUpQualifierLabel;
        Animator continueTextAnimator;
		SpriteProxy spriteProxy;
		bool resetForNextUpgrade;
        QuickViewCardHighlightEffect quickViewCardHighlightEffect;
		QuickViewPopup.UnitLocations quickViewUnitLocation;

		/// <summary>
		/// Upper bound on the speed-up factor before the level ratio is applied. PerformLevelUp
		/// clamps the result to 2 in any case.
		/// </summary>
		[Range(1f, 2f)]
		public float LevelUpAnimationMultiplier = 2f;
		float levelUpAnimationSpeed = 1f;

		public event Action ClickedBackEvent;
		public event Action HideTitleBarEvent;
		public event Action ShowTitleBarEvent;
		public event Action UpgradeUnitEvent;

		void Awake()
		{
		}

		/// <summary>
		/// Subscribes to the drag manager before building the slots, because the inventory and slot
		/// containers are given the same cardDragManager and report drops through it.
		/// </summary>
		public override void Init(PlayerCompanyEditVO playerCompanyEditVO)
		{
			base.Init(playerCompanyEditVO);

			cardDragManager = new UICardDragManager();
			cardDragManager.Init((RectTransform)transform);
			cardDragManager.CardDroppedEvent += OnCardDropped;
			cardDragManager.CardDragBegunEvent += OnCardDragBegun; 
			cardDragManager.CardOverSlotEvent += OnCardOverCard;
			cardDragManager.CardExitSlotEvent += OnCardOutCard;

			unitImage = content.FindChildComponent<Image>("Hangar/UnitContainer/Unit");
			loadSpinner = content.FindChild("Hangar/Spinner").gameObject;

			inventoryView = content.FindChildComponent<UpgradeInventoryView>("Inventory");
			inventoryView.Init(playerCompanyEditVO, cardDragManager);

			smallStatsWidget = content.FindChildComponent<UpgradeSmallStatsWidget>("SmallStatsWidget");
			smallStatsWidget.Init(playerCompanyEditVO);

			largeSweetenerXPText = content.FindChildComponent<TextMeshProUGUI>("LargeSweetenerText/XP/Content/Text");
			largeSweetenerLevelUpText = content.FindChildComponent<TextMeshProUGUI>("LargeSweetenerText/Text");
			largeSweetenerLevelUpText.text = Localization.Get("level_up");

			largeStatsWidget = content.FindChildComponent<UpgradeLargeStatsWidget>("LargeStatsWidget");
			largeStatsWidget.Init();

			levelUpQualifierAnimator = content.FindChildComponent<Animator>("LevelUpSweetenerText/Content");
			levelUpQualifierLabel = content.FindChildComponent<TextMeshProUGUI>("LevelUpSweetenerText/Content/Text");
			continueTextAnimator = content.FindChildComponent<Animator>("ContinueText/ContinueTextContent");

			helpButtonAnimator = transform.FindChildComponent<Animator>("Navigation/HelpButton");


			levelUpAnimationSpeedUpEnabled = false;
			levelUpAnimationSpeedUpToggled = false;
			// Slots are looked up as CardHolders/Container1 through ContainerN. A missing one is
			// skipped, but the others still get index i - 1, which must line up with the positions
			// in UpgradeScrapUnits.
			for (int i = 1; i <= (int)PlayerCompanyVO.MAX_NUM_UPGRADE_SLOTS; i++)
			{
				var retireSlotGO = content.FindChildComponent<UpgradeScrapCardContainer>( "CardHolders/Container" + i + "/CardHolder" );
				if (null == retireSlotGO)
				{
					continue;
				}

				retireSlotGO.Initialize(playerCompanyEditVO, cardDragManager, i - 1);
				scrapCardContainers.Add(retireSlotGO);
			}

			addXPParticleSystem = content.FindChildComponent<ParticleSystem>("Particles/FX_SparksBurstUI");

			RegisterForQuickViewEvents();
			
			quickViewCardHighlightEffect = content.gameObject.GetComponent<QuickViewCardHighlightEffect>();

			// Read after setup. Dispose and the speed toggle restore this value later, so it has
			// to be the scale in effect before any speed-up.
			origTimeScale = Time.timeScale;
		}

		/// <summary>
		/// Turning editing on also empties every slot. ChangeState calls this with false on every
		/// transition and with true only when entering LevelUpSelect.
		/// </summary>
		private void EnableUpgradeEditing(bool enabled)
		{
			UpgradeCardDraggingEnabled = enabled;
			inventoryView.UpdateEditingState();
			foreach(var retiringCardContainer in scrapCardContainers)
			{
				if (enabled)
				{
					retiringCardContainer.ResetToEmpty();
				}
				retiringCardContainer.UpdateEditingState();
			}
		}

		/// <summary>
		/// Undoes the Init subscriptions and restores the time scale, since the view can be torn
		/// down mid-animation while the speed-up is active.
		/// </summary>
		public override void Dispose()
		{
			ESCKeyHandler.RemoveListener(OnClickCancelLevelUp);

			base.Dispose();

			// Stop the pulsing effect if it is active.
            quickViewCardHighlightEffect.StopPulseEffect();
			
			cardDragManager.UnregisterCardHeldListener(OnShowQuickViewPopup);
            CleanupUnitSprite();

			if (unitImage != null)
			{
				unitImage.sprite = null;
			}

			if (inventoryView != null)
			{
				inventoryView.Dispose();
				inventoryView = null;
			}

			if (largeStatsWidget != null)
			{
				largeStatsWidget.XPChangedEvent -= UpdateXPLabel;
				largeStatsWidget.RoundCompleteEvent -= OnLargeStatsWidgetRoundComplete;
				largeStatsWidget = null;
			}

			foreach (UpgradeScrapCardContainer scrapCardContainer in scrapCardContainers)
			{
				scrapCardContainer.Dispose();
			}
			scrapCardContainers = null;

			if (cardDragManager != null)
			{
				cardDragManager.CardDroppedEvent -= OnCardDropped;
				cardDragManager.CardDragBegunEvent -= OnCardDragBegun; 
				cardDragManager.CardOverSlotEvent -= OnCardOverCard;
				cardDragManager.CardExitSlotEvent -= OnCardOutCard;

				cardDragManager.Dispose();
			}
			
			// reset just in case we exit from middle of level up
			Time.timeScale = origTimeScale;
		}

		/// <summary>
		/// Reloads the unit portrait. The spinner stays visible until the sprite callback runs; if
		/// the sprite was already loaded, the callback has already hidden it.
		/// </summary>
		public override void UpdateView()
		{
			base.UpdateView();

			if (null == playerUnitVO)
			{
				return;
			}

			CleanupUnitSprite();
			spriteProxy = SpriteManager.GetSprite(UnitManager.GetUnitFullAssetId(playerUnitVO.UnitDef.AssetKey), (SpriteProxy sp) =>
			{
				unitImage.sprite = sp.Sprite;
				unitImage.enabled = true;
				loadSpinner.SetActive(false);
			});

			//show load spinner if sprite is not loaded.
			if (!spriteProxy.Loaded)
				loadSpinner.SetActive(true);
		}

		/// <summary>
		/// Releases the previous sprite handle before a new one is requested, so repeated
		/// UpdateView calls do not keep old sprites loaded.
		/// </summary>
		void CleanupUnitSprite()
		{
			unitImage.enabled = false;
			if ( unitImage != null ) 
			{
				unitImage.sprite = null;
			}
			if (null != spriteProxy)
			{
				SpriteManager.FreeSprite(spriteProxy);
				spriteProxy = null;
			}
		}

		/// <summary>
		/// Editing is switched off before the guard, so even a rejected transition leaves dragging
		/// disabled. A rejected transition returns early and leaves currentState unchanged; an
		/// accepted one records the new state at the end. Off is not handled in the switch, so
		/// ChangeState(Off) only disables editing and records the state.
		/// </summary>
		void ChangeState(States state)
		{
			EnableUpgradeEditing(false);

			switch (state)
			{
			case States.LevelUpSelect:
				{
					if (currentState != States.Off)
						return;

					// On the first entry stats snap into place. After ResetForNextUpgrade they
					// tween from the values just reached.
					smallStatsWidget.TweenStatsOnUpdate = !resetForNextUpgrade;

					UpdateView();
					PrepareUpgradeSelect();
					PlayAnimation(AnimationStates.IdleCardSelect);
					EnableUpgradeEditing(true);

					if (FTUEManager.CheckEvent(FTUEEvent.FTUE_FIRST_VISIT_UPGRADE))
					{
						BeginUpgradeFTUE();
					}
				}
				break;
			case States.LevelUp:
				{
					if (currentState != States.LevelUpSelect)
						return;

					// TweenStatsOnUpdate is set to true here and in the later states, because
					// after this point stat changes are meant to animate.
					smallStatsWidget.TweenStatsOnUpdate = true;

					OverlayUI.Instance.HideAll();

					// From here on, a click on the screen toggles the speed-up (see
					// OnPointerClick).
					levelUpAnimationSpeedUpEnabled = true;
					PlayAnimation(AnimationStates.EnterLevelUp);
				}
				break;
			case States.TallyUp:
				{
					if (currentState != States.LevelUp)
						return;

					smallStatsWidget.TweenStatsOnUpdate = true;

					PlayAnimation(AnimationStates.EnterTally);
				}
				break;
			case States.LevelUpComplete:
				{
					if (currentState != States.TallyUp)
						return;

					continueTextAnimator.Play(Animator.StringToHash("Enter"), 0, 0);

					levelUpAnimationSpeedUpEnabled = false;
					// Ends any speed-up before the player gets control back, so the continue
					// prompt and later screens run at normal speed.
					Time.timeScale = origTimeScale;
					PlayAnimation(AnimationStates.IdleTally);
					// Removed first so that adding it cannot register the handler twice.
					ESCKeyHandler.RemoveListener(OnClickCancelLevelUp);
					ESCKeyHandler.AddListener(OnClickCancelLevelUp);
					OverlayUI.EnableAllGraphicRaycasters(true);
				}
				break;
			}

			currentState = state;
		}

		/// <summary>
		/// The tutorial event is marked complete at once, before the delayed popup appears, so it
		/// will not start again even if the screen is left within the half second. Raycasters stay
		/// off until one of the popup callbacks turns them back on.
		/// </summary>
		void BeginUpgradeFTUE()
		{
			OverlayUI.EnableGraphicRaycasters(false);

			DelayedCallController.DelayCall(0.5f, ()=>
				{
					OverlayUI.Instance.ShowFTUEPopup(FTUEManager.FindEvent(FTUEEvent.FTUE_FIRST_VISIT_UPGRADE), OnFTUEComplete, OnFTUECompleteShowHelp, OnFTUEComplete);
				});
			
			FTUEManager.MarkFTUEEventComplete(FTUEEvent.FTUE_FIRST_VISIT_UPGRADE);
		}

		void OnFTUEComplete(Client.UI.BasePopupState popupState)
		{
			OverlayUI.EnableGraphicRaycasters(true);
			PlayHelpAttentionAnimation();
		}
		
		void OnFTUECompleteShowHelp(Client.UI.BasePopupState popupState)
		{
			ShowHelpMenu();
			OverlayUI.EnableGraphicRaycasters(true);
		}

		void ShowTitleBar()
		{
			if (ShowTitleBarEvent != null)
			{
				ShowTitleBarEvent();
			}

			OverlayUI.Instance.ShowNavigationAndHUD();
		}

		/// <summary>
		/// Clears the edit model's scrap list before refreshing the widgets and inventory, so none
		/// of them show cards left over from the previous upgrade.
		/// </summary>
		void PrepareUpgradeSelect()
		{
			playerCompanyEditVO.ClearUpgradeUnits();
			
			smallStatsWidget.UpdateView();
			
			UpdateInventory(true);
			
			foreach (UpgradeScrapCardContainer scrapCardContainer in scrapCardContainers)
			{
				scrapCardContainer.ResetToEmpty();
			}
			
			if (HideTitleBarEvent != null)
				HideTitleBarEvent();
		}

		void PlayAnimation(AnimationStates animationState)
		{
			viewAnimator.Play(animationState.ToString(), 0, 0);
		}

		/// <summary>
		/// Must be called while the state is Off. Otherwise ChangeState ignores the LevelUpSelect
		/// request.
		/// </summary>
		public void Show(PlayerUnitVO playerUnitVO)
		{
			base.Show();
			this.playerUnitVO = playerUnitVO;
			smallStatsWidget.PlayerUnitVO = this.playerUnitVO;
			inventoryView.PlayerUnitVO = this.playerUnitVO;
			playerCompanyEditVO.SelectedUpgradeUnit = this.playerUnitVO;
			playerCompanyEditVO.ClearUpgradeUnits();

			ChangeState(States.LevelUpSelect);

			// If the restore stack has a quick view popup to be restored, take care of it now. 
			if (QuickViewPopup.RestoreStates.Count > 0)
			{
				QuickViewPopup.RestoreState quickViewState = QuickViewPopup.RestoreStates.Peek();
				// Passes false so the restore entry already on the stack is reused and not pushed
				// a second time.
				OnShowQuickViewPopup(quickViewState.whereFound, quickViewState.playerUnitVO, false);
			}

			// Listen for ESC key events. 
			ESCKeyHandler.AddListener(OnClickCancelLevelUp);
		}

		public override void Hide()
		{
			base.Hide();
		}

		/// <summary>
		/// Drives most of the level-up sequence: level_up_entered starts retiring cards, each
		/// add_xp_complete either idles or starts the tally, and tally events run the widget's
		/// effect rounds until the last round ends.
		/// </summary>
		protected override void OnAnimatorEvent(string data)
		{
			base.OnAnimatorEvent(data);

			switch (data)
			{
			case AE_PLAY_ADD_XP_PARTICLE_SYSTEM:
				{
					PlayAddXPParticleSystem();
				}
				break;
			case AE_LEVEL_UP_ENTERED:
				{
					RetireCards();
				}
				break;
			case AE_ADD_XP_COMPLETE:
				{
					if (waitingForLastAddXPToComplete)
					{
						largeStatsWidget.InitializeView(upgradeEffectInfo);
						// Shows the whole XP gain at once before the tally starts, so the tally
						// can report its progress from there through XPChangedEvent.
						UpdateXPLabel(upgradeEffectInfo.UpgradeStats.TotalXPDelta);

						ChangeState(States.TallyUp);
					}
					else
					{
						PlayAnimation(AnimationStates.IdleLevelUp);
					}

					waitingForLastAddXPToComplete = false;
				}
				break;
			case AE_TALLY_ENTERED:
				{
					PlayAnimation(AnimationStates.IdleTally);

					waitingForTallyLevelUpComplete = false;
					// Each handler is removed and then added so that running the tally more than
					// once never doubles the subscription.
					largeStatsWidget.XPChangedEvent -= UpdateXPLabel;
					largeStatsWidget.XPChangedEvent += UpdateXPLabel;

					largeStatsWidget.RoundCompleteEvent -= OnLargeStatsWidgetRoundComplete;
					largeStatsWidget.RoundCompleteEvent += OnLargeStatsWidgetRoundComplete;
	
					largeStatsWidget.PlayNextEffectRound();
				}
				break;
			case AE_TALLY_LEVEL_UP_COMPLETE:
				{
					// waiting for Tally Level up to go out of scope, then do the regular level up complete
					// otherwise go back to the idle tally state and play next effect round
					if (waitingForTallyLevelUpComplete)
					{
						ChangeState(States.LevelUpComplete);
					}
					else
					{
						PlayAnimation(AnimationStates.IdleTally);
						largeStatsWidget.PlayNextEffectRound();
					}

					waitingForTallyLevelUpComplete = false;
				}
				break;
			case EXITED_EVENT_DATA:
				{
					CleanupUnitSprite();
				}
				break;
			}
		}

		void UpdateXPLabel(int xp)
		{
			largeSweetenerXPText.text = Localization.Get("plus_xp", new StringList { xp.ToString() });
		}

		/// <summary>
		/// Called by the large stats widget after each round. A round that levels up plays the
		/// TallyLevelUp animation, and its tally_level_up_complete event then plays the next round
		/// or finishes. The max-level sound plays only on the final round and only when the unit
		/// ends at max level.
		/// </summary>
		void OnLargeStatsWidgetRoundComplete(bool levelUp, bool complete)
		{
			if (levelUp)
			{
				PlayAnimation(AnimationStates.TallyLevelUp);

				if (complete && upgradeEffectInfo.UpgradedPlayerUnitVO.IsMaxLevel == true)
				{
					AudioManager.PlayAudio(AudioId.ID_UNIT_LEVEL_MAX);
				}
				else
				{
					AudioManager.PlayAudio(AudioId.ID_UNIT_LEVEL_UP);
				}
			}

			if (complete)
			{
				// waiting for level up to finish animating
				if (levelUp)
				{
					waitingForTallyLevelUpComplete = true;
				}
				else
				{
					ChangeState(States.LevelUpComplete);
				}
			}
		}

		/// <summary>
		/// Each card's retire animation starts 0.2 s after the one before it; with three cards the
		/// delays are 0, 0.2 and 0.4 s. Only the last card gets a callback, so the star flight
		/// starts once.
		/// </summary>
		void RetireCards()
		{
			for (int i = 0; i < upgradeEffectInfo.ActiveScrapCardContainers.Count; ++i)
			{
				upgradeEffectInfo.ActiveScrapCardContainers[i].RetireCard(i == upgradeEffectInfo.ActiveScrapCardContainers.Count - 1 ? OnLastCardRetired : (Action)null, i * 0.2f);
			}
		}
		
		/// <summary>
		/// Every star is aimed at the centre of the unit image, with the image's own z so the stars
		/// stay on its plane, and each leaves 0.1 s after the one before it.
		/// </summary>
		void OnLastCardRetired()
		{
			Vector3 target = (unitImage.transform as RectTransform).GetWorldRect().center;
			target.z = unitImage.transform.position.z;

			for (int i = 0; i < upgradeEffectInfo.ActiveScrapCardContainers.Count; ++i)
			{
				upgradeEffectInfo.ActiveScrapCardContainers[i].FlyStarToUnit(target, ((i == upgradeEffectInfo.ActiveScrapCardContainers.Count - 1) ? (Action)OnLastStarFlownToUnit : OnStarFlownToUnit), i * 0.1f);
			}
		}
		
		public void PlayAddXPParticleSystem()
		{
			addXPParticleSystem.Play(true);
		}

		/// <summary>
		/// Runs for every star, so the AddXPToUnit animation restarts from frame 0 each time one
		/// arrives.
		/// </summary>
		void OnStarFlownToUnit()
		{
			PlayAnimation(AnimationStates.AddXPToUnit);
		}

		/// <summary>
		/// The flag has to be set before the animation restarts, because the add_xp_complete event
		/// it raises reads the flag.
		/// </summary>
		void OnLastStarFlownToUnit()
		{
			waitingForLastAddXPToComplete = true;
			OnStarFlownToUnit();
			PlaySweetenerText();
		}

		void PlaySweetenerText()
		{
			levelUpQualifierLabel.text = UpgradeSweetenerModel.GetRandomLocalizedSweetenerText();
			levelUpQualifierAnimator.Play("Play", 0, 0) ;
		}

		protected override void ExitComplete()
		{
			ESCKeyHandler.RemoveListener(OnClickCancelLevelUp);

			base.ExitComplete();

			PlayAnimation(AnimationStates.IdleOff);
		}

		/// <summary>
		/// Ignored while the base view says it cannot exit. Otherwise it stops ESC handling and
		/// lets the ClickedBackEvent subscriber do the navigation.
		/// </summary>
		public void OnClickCancelLevelUp()
		{
			if (!CanExit)
			{
				return;
			}

			// Stop listening for ESC key events. 
			ESCKeyHandler.RemoveListener(OnClickCancelLevelUp);

			if (ClickedBackEvent != null)
			{
				ClickedBackEvent();
			}
		}

		//used for CTA. same functionality.
		public void OnClickClickPerformLevelUp()
		{
			// Stop listening for ESC key events. 
			ESCKeyHandler.RemoveListener(OnClickCancelLevelUp);

			// Warnings are rebuilt on every press, because the scrap cards may have changed since
			// the last one.
			retiringValuableUnitWarnings.Clear();

			// Check if the player has enough coins to do the consumption
			if(PlayerModel.Instance.SoftCurrency < playerCompanyEditVO.UpgradeStats.Cost)
			{
				OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("upgrade_not_enough_coins"), Localization.Get("ok"));
				return;
			}

			foreach(var scrapUnit in playerCompanyEditVO.UpgradeScrapUnits)
			{
				WarnIfRetiringValuableCard(scrapUnit);
			}

			if (retiringValuableUnitWarnings.Count > 0)
			{
				WarnBeforePerformingLevelUp(null);
			}
			else
			{
				PerformLevelUp();
			}
		}

		/// <summary>
		/// Shows one pending warning per call and removes it. The Continue button calls this method
		/// again, so the warnings are shown one after another, and PerformLevelUp runs only after
		/// the last one is accepted. Cancel and back only restore ESC handling. The return right
		/// after Remove stops the loop before the enumerator moves again, so changing the
		/// dictionary inside the foreach does no harm.
		/// </summary>
		void WarnBeforePerformingLevelUp(Client.UI.BasePopupState popupState)
		{
			foreach(var key in retiringValuableUnitWarnings.Keys)
			{
				OverlayUI.Instance.ShowSimpleNotif2BtnPopup(retiringValuableUnitWarnings[key], Localization.Get("cancel"), Localization.Get("continue"), (cancel) =>
				{
					// Listen for ESC key events. 
					ESCKeyHandler.AddListener(OnClickCancelLevelUp);
				}, WarnBeforePerformingLevelUp, null, (backButtonCancel) =>
				{
					// Listen for ESC key events. 
					ESCKeyHandler.AddListener(OnClickCancelLevelUp);
				});

				retiringValuableUnitWarnings.Remove(key);
				return;
			}
			
			PerformLevelUp();
		}

		private void PerformLevelUp()
		{
			// Clears the previous upgrade's snapshot before the new one is built.
			upgradeEffectInfo.Reset();

			//get the list of the cards being retired (remove gaps from the list)
			for (int i = 0; i < playerCompanyEditVO.UpgradeScrapUnits.Count; i++)
			{
				if (null != playerCompanyEditVO.UpgradeScrapUnits[i])
				{
					upgradeEffectInfo.ActiveScrapCardContainers.Add(scrapCardContainers[i]);
				}
			}

			// The XP the unit will have after the upgrade: its current XP plus the edit model's
			// TotalXPDelta.
			upgradeEffectInfo.UpgradeUnitFinalXP = playerUnitVO.XP + playerCompanyEditVO.UpgradeStats.TotalXPDelta;

			upgradeEffectInfo.UpgradedPlayerUnitVO = playerUnitVO;
			// A separate copy built from the unit's def id and its current XP, so the tally still
			// has the starting level and XP when playerUnitVO changes.
			upgradeEffectInfo.PreUpgradePlayerUnitVO = new PlayerUnitVO("uEmpty", playerUnitVO.PlayerUnitDef.Id, playerUnitVO.XP);
			upgradeEffectInfo.UpgradeStats = playerCompanyEditVO.UpgradeStats;

			// The speed-up grows with the number of levels gained. For example, a multiplier of
			// 1.2, NewLevel 5 and current level 4 give 1.2 × 1.25 = 1.5. The default 2 with any
			// gain of a level or more is clamped to 2.
			levelUpAnimationSpeed = LevelUpAnimationMultiplier * ((float)smallStatsWidget.LatestUpgradeStats.NewLevel / (float)playerUnitVO.Level);
			levelUpAnimationSpeed = Mathf.Min(levelUpAnimationSpeed, 2);

			UpgradeUnitEvent();
		}

		/// <summary>
		/// Promotion material is checked first, so a card that is both promotion material and tier
		/// 4 or higher adds only the promotion warning.
		/// </summary>
		void WarnIfRetiringValuableCard(PlayerUnitVO scrapUnit)
		{
			// empty card
			if (null == scrapUnit)
				return;

			// Valor constraints
			int veryRareTierThreshold = 4;

			// Check to see if the the consuming unit will be very rare, or if the unit is a promotion material
			if (FieldPromotionManager.IsPromotionMaterial(scrapUnit.UnitId))
			{
				if (!retiringValuableUnitWarnings.ContainsKey("promo_mat"))
				{
					retiringValuableUnitWarnings["promo_mat"] = Localization.Get("losing_promotion_materials");
				}
			}
			else if (scrapUnit.PlayerUnitDef.Tier >= veryRareTierThreshold && !retiringValuableUnitWarnings.ContainsKey("very_rare_unit"))
			{
				retiringValuableUnitWarnings["very_rare_unit"] = Localization.Get("retiring_very_rare_unit");
				return;
			}
		}

		/// <summary>
		/// Public entry to the animation sequence. ChangeState accepts it only while the state is
		/// LevelUpSelect.
		/// </summary>
		public void PlayUpgradeEffects()
		{
			ChangeState(States.LevelUp);
		}

		void UpdateInventory( bool resetWindow ) 
		{
			inventoryView.UpdateView(resetWindow);
		}

		void OnCardDragBegun(UICardDragManager.DragParameters dragParameters)
		{
		}

		/// <summary>
		/// Only an inventory card over a scrap slot previews its stats, using that slot's index;
		/// any other hover clears the highlight.
		/// </summary>
		void OnCardOverCard(UICardDragManager.OverOutParameters parameters)
		{
			if (parameters.DropSlot is UpgradeScrapCardContainer && parameters.SourceDragger is UpgradeInventoryCardContainer)
			{
				smallStatsWidget.CompareStats(parameters.PlayerUnitVO, scrapCardContainers.IndexOf(parameters.DropSlot as UpgradeScrapCardContainer));
			}
			else
			{
				smallStatsWidget.ResetNewLevelColor();
			}
		}

		/// <summary>
		/// Undoes the hover preview by recomputing stats from the cards actually placed.
		/// </summary>
		void OnCardOutCard(UICardDragManager.OverOutParameters parameters)
		{
			if (parameters.DropSlot is UpgradeScrapCardContainer && parameters.SourceDragger is UpgradeInventoryCardContainer)
			{
				smallStatsWidget.UpdateStats();
				smallStatsWidget.ResetNewLevelColor();
			}
		}

		/// <summary>
		/// Decides what a drop means from where it landed and where it came from. Cards that are in
		/// a company deck or in the fortress are refused with a popup. Scrap-to-scrap moves are
		/// swaps, and scrap-to-inventory drops take the card out of the upgrade. The drop sound
		/// plays in every case.
		/// </summary>
		void OnCardDropped(UICardDragManager.DropParameters dropParameters)
		{
			if (dropParameters.DropSlot == null)
			{
				// No Drop No Harm
				dropParameters.ReturnCardHome();
				smallStatsWidget.ResetNewLevelColor();
			}
			else if (dropParameters.DropSlot is UpgradeScrapCardContainer)
			{
				UpgradeScrapCardContainer dropSlot = dropParameters.DropSlot as UpgradeScrapCardContainer;

				//check for trying to move card from upgrade slot to same upgrade slots.
				if (dropSlot == dropParameters.SourceDragger as UpgradeScrapCardContainer)
				{
					dropParameters.ReturnCardHome();
				}
				//Is the unit in a company deck?
				else if(playerCompanyEditVO.IsInAnyCompanyDeck(dropParameters.PlayerUnitVO))
				{
					OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("upgrade_unit_in_deck"), Localization.Get("ok"));
					// The slot is told the card left, so any hover state shown on it is cleared
					// before the card goes back.
					dropParameters.DropSlot.OnOut(dropParameters);
					dropParameters.ReturnCardHome();
					smallStatsWidget.UpdateStats();
					smallStatsWidget.ResetNewLevelColor();
				}
				//Is the unit in Fortress?
				else if(playerCompanyEditVO.IsUnitInFortress(dropParameters.PlayerUnitVO))
				{
					OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("upgrade_unit_in_fortress"), Localization.Get("ok"));
					dropParameters.DropSlot.OnOut(dropParameters);
					dropParameters.ReturnCardHome();
					smallStatsWidget.UpdateStats();
					smallStatsWidget.ResetNewLevelColor();
				}
				//handle swap
				else if (dropParameters.SourceDragger is UpgradeScrapCardContainer)
				{
					HandleUpgradeCardSwap(dropParameters, dropParameters.SourceDragger as UpgradeScrapCardContainer, dropSlot);
				}
				else
				{
					HandleCardDroppedFromInventory(dropParameters, dropSlot);
				}
			}
			else if (dropParameters.DropSlot is UpgradeInventoryView)
			{
				smallStatsWidget.ResetNewLevelColor();
				if(dropParameters.SourceDragger is UpgradeInventoryCardContainer)
				{
					dropParameters.ReturnCardHome();
				}
				else
				{
					HandleCardReturnedToInventory(dropParameters, dropParameters.SourceDragger as UpgradeScrapCardContainer);
				}
			}

			AudioManager.PlayAudio(AudioId.ID_CARDDROP_08, 0.25f);
		}

		/// <summary>
		/// A move is allowed only into an empty slot. The source slot is then set to the target's
		/// null value, so the card moves and does not swap.
		/// </summary>
		public void HandleUpgradeCardSwap(UICardDragManager.DropParameters dropParameters, UpgradeScrapCardContainer sourceSlot, UpgradeScrapCardContainer dropSlot)
		{
			if (null != dropSlot.PlayerUnitVO)
			{
				//not allowed to swap into anowned card.
				dropParameters.ReturnCardHome();
			}
			else
			{
				playerCompanyEditVO.SetUpgradeUnit(sourceSlot.Index, dropSlot.PlayerUnitVO);
				playerCompanyEditVO.SetUpgradeUnit(dropSlot.Index, dropParameters.PlayerUnitVO);

				MoveDroppedCardToSlot(dropParameters, dropSlot);
			}
		}

		public void HandleCardDroppedFromInventory(UICardDragManager.DropParameters dropParameters, UpgradeScrapCardContainer dropSlot)
		{
			// If the retiring card slot is empty, and the player is already at max level, don't let them 
			// upgrade the card. 
			if (dropSlot.PlayerUnitVO == null && playerCompanyEditVO.UpgradeHasReachedMaxLevel)
			{
				smallStatsWidget.ResetNewLevelColor();
				dropParameters.ReturnCardHome();
				OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("upgrade_will_be_at_max_level"), Localization.Get("ok"));
				dropSlot.ForceHandleCardOut();
				return;
			}

			// Kept before the model is updated, so the inventory can bring back the displaced card
			// as it slides the window.
			PlayerUnitVO replacedCard = dropSlot.PlayerUnitVO;

			playerCompanyEditVO.SetUpgradeUnit(dropSlot.Index, dropParameters.PlayerUnitVO);

			MoveDroppedCardToSlot(dropParameters, dropSlot);

			inventoryView.SlideDownWindow(dropParameters.SourceDragger as UpgradeInventoryCardContainer, replacedCard, dropParameters.PlayerUnitVO);
			inventoryView.UpdateLevelUpButton();
		}

		/// <summary>
		/// Stats and the level-up button refresh in the slot's completion callback, once the card
		/// has settled into the slot.
		/// </summary>
		void MoveDroppedCardToSlot(UICardDragManager.DropParameters dropParameters, UpgradeScrapCardContainer dropSlot)
		{
			dropSlot.HandleDrop
			(
				dropParameters,
				() =>
				{
					smallStatsWidget.UpdateStats();
					inventoryView.UpdateLevelUpButton();
				}
			);
		}

		/// <summary>
		/// The dragged card object is removed instead of sent home, because the inventory view
		/// rebuilds its window and shows the unit again.
		/// </summary>
		public void HandleCardReturnedToInventory(UICardDragManager.DropParameters dropParameters, UpgradeScrapCardContainer sourceSlot)
		{
			// bye bye sent to scrap heap.
			dropParameters.RemoveCard();
			playerCompanyEditVO.SetUpgradeUnit( sourceSlot.Index, null);
			
			inventoryView.UpdateWindowAnimated(false);
			inventoryView.UpdateLevelUpButton();

			smallStatsWidget.UpdateStats();
		}

		// when clicking anywhere on the screen that is not a button, lets call this function.
		public void OnPointerClick(PointerEventData eventData)
		{
			if (currentState == States.LevelUpComplete)
			{
				ResetForNextUpgrade();
			}
			else if (levelUpAnimationSpeedUpEnabled)
			{
				OnClickedToggleLevelUpAnimationSpeed();
			}
		}

		/// <summary>
		/// Switches between levelUpAnimationSpeed and the original scale. Time.timeScale is global,
		/// so every scaled timer and animator runs at that speed too.
		/// </summary>
		public void OnClickedToggleLevelUpAnimationSpeed()
		{
			levelUpAnimationSpeedUpToggled = !levelUpAnimationSpeedUpToggled;
			Time.timeScale = levelUpAnimationSpeedUpToggled ? levelUpAnimationSpeed : origTimeScale;
		}

		/// <summary>
		/// currentState is set to Off directly, because ChangeState only accepts LevelUpSelect from
		/// Off.
		/// </summary>
		void ResetForNextUpgrade()
		{
			resetForNextUpgrade = true;
			currentState = States.Off;
			ChangeState(States.LevelUpSelect);
			continueTextAnimator.Play(Animator.StringToHash("Exit"), 0, 1);
		}

		#region Quick Viewer

		/// <summary>
		/// Unregisters first, so calling this again never subscribes the handlers twice.
		/// </summary>
		private void RegisterForQuickViewEvents()
		{
			UnregisterForQuickViewEvents();

			// Register for Card Drag Manager events concerning the Quick View functionality.
			if (cardDragManager != null)
			{
               cardDragManager.RegisterCardHeldListener(OnShowQuickViewPopup);
			}

			// Register for scrap card container Quick View events.
			if (scrapCardContainers != null)
			{
				foreach (UpgradeScrapCardContainer container in scrapCardContainers)
				{
					container.ShowQuickViewEvent += OnShowQuickViewPopup;
				}
			}
		}

		private void UnregisterForQuickViewEvents()
		{
			// Unregister for Card Drag Manager events concerning the Quick View functionality.
			if (cardDragManager != null)
			{
				cardDragManager.UnregisterCardHeldListener(OnShowQuickViewPopup);
			}

			// Unregister for scrap card container Quick View events.
			if (scrapCardContainers != null)
			{
				foreach (UpgradeScrapCardContainer container in scrapCardContainers)
				{
					container.ShowQuickViewEvent -= OnShowQuickViewPopup;
				}
			}
		}

		private void OnShowQuickViewPopup(QuickViewPopup.UnitLocations whereFound, PlayerUnitVO playerUnitVO)
		{
			OnShowQuickViewPopup(whereFound, playerUnitVO, true);
		}

		/// <summary>
		/// pushRestoreState is false only when an existing restore entry is being reopened. The
		/// call returns without effect if the unit is not in the current location's list. While the
		/// popup is open, further quick-view triggers are ignored until OnQuickViewPopupClosed
		/// registers them again.
		/// </summary>
		private void OnShowQuickViewPopup(QuickViewPopup.UnitLocations whereFound, PlayerUnitVO playerUnitVO, bool pushRestoreState = true)
		{
			quickViewUnitLocation = whereFound;

			// Get the list of player unit VO's from the currently selected location (i.e. Upgrade screen retiring 
			// unit slot, or the card inventory drawer). 
			List<PlayerUnitVO> origPlayerUnitVOs = GetQuickViewPlayerUnitVOs();
			if (null == origPlayerUnitVOs || origPlayerUnitVOs.Count == 0 || playerUnitVO == null)
			{
				return;
			}

			// Get the index of the unit in the quick view popup.
			int initialUnitVOIndex = origPlayerUnitVOs.IndexOf(playerUnitVO);
			if (initialUnitVOIndex == -1)
			{
				return;
			}

			// If the calling function wants us to push the restore state, do it, if not, don't.
			if (pushRestoreState == true)
			{
				QuickViewPopup.RestoreStates.Push(new QuickViewPopup.RestoreState(playerUnitVO, whereFound, -1));
			}

            // If the required parameters for the Quick View popup exist, fire it away, if not, don't.
			var popupStateMachine = OverlayUI.Instance.PopupStateMachine;
			var overlayUI = OverlayUI.Instance;
			Hashtable popupParameters = new Hashtable()
			{
                {"playerUnitVOs", origPlayerUnitVOs},
                {"initialUnitVOIndex", initialUnitVOIndex},
				{"unitManagementUI", State.UnitManagementUI},
                {"hideCTAButtons", true},
                {"popupClosedCallback", new Action<PlayerUnitVO>(OnQuickViewPopupClosed)},
                {"unitChangedCallback", new Action<PlayerUnitVO, int>(OnQuickViewUnitChanged)},
			};
            popupStateMachine.PushState(new QuickViewPopupState(overlayUI, popupParameters));

			// Unregister for quick view events until the Quick View popup is exited. 
			UnregisterForQuickViewEvents();

			// Scroll the selected card to the middle. 
			inventoryView.Scroller.CenterScrollerItem(initialUnitVOIndex, 1, 1);
		}

		/// <summary>
		/// Registers the triggers again, pulses the card the popup last showed, and pops the
		/// restore entry, since the popup no longer needs to be restored.
		/// </summary>
		void OnQuickViewPopupClosed(PlayerUnitVO playerUnitVO)
		{
			// Register for quick view events. 
			RegisterForQuickViewEvents();

			// When the Quick View popup closes, we give the highlighted card the pulse highlight effect.
			GameObject cardChrome = GetContainerGameObjectFromPlayerUnitVO(playerUnitVO);
			if (cardChrome != null)
			{
				quickViewCardHighlightEffect.PlayPulseEffect(cardChrome);
			}

			// Pop the restore state off the stack, as the Quick View popup is being closed successfully. 
			if (QuickViewPopup.RestoreStates.Count > 0)
			{
				QuickViewPopup.RestoreStates.Pop();
			}
		}

		void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex)
		{
			if (quickViewUnitLocation == QuickViewPopup.UnitLocations.INVENTORY)
			{
				// When switching to a different unit in the Quick View popup, scroll the loop scroller 
				// to make the highlighted card in the middle.
				int index = inventoryView.CurrentUnits.IndexOf(playerUnitVO);
				inventoryView.Scroller.CenterScrollerItem(index, 1, 1);
			}

			if (QuickViewPopup.RestoreStates.Count > 0)
			{
				// Keeps the restore entry on the unit currently shown, so a restored popup opens
				// on the last viewed unit.
				QuickViewPopup.RestoreStates.Peek().playerUnitVO = playerUnitVO;
			}
		}

		/// <summary>
		/// The scrap-slot location returns a new list without the empty slots. The inventory
		/// location returns the inventory's own list. Any other location returns null, and
		/// OnShowQuickViewPopup treats null as nothing to show.
		/// </summary>
		List<PlayerUnitVO> GetQuickViewPlayerUnitVOs()
		{
			List<PlayerUnitVO> playerUnitVOs = null;
			switch (quickViewUnitLocation)
			{
				case QuickViewPopup.UnitLocations.UPGRADE_RETIRE_LIST:
				{
					playerUnitVOs = new List<PlayerUnitVO>();
					for (int i = 0; i < playerCompanyEditVO.UpgradeScrapUnits.Count; ++i)
					{
						if (playerCompanyEditVO.UpgradeScrapUnits[i] != null)
						{
							playerUnitVOs.Add(playerCompanyEditVO.UpgradeScrapUnits[i]);
						}
					}
				}
				break;
				case QuickViewPopup.UnitLocations.INVENTORY:
				{
					playerUnitVOs = inventoryView.CurrentUnits;
				}
				break;
			}

			return playerUnitVOs;
		}

		/// <summary>
		/// Finds the on-screen card for a unit by checking the location the popup was opened from.
		/// It returns null when the unit is null or has no card there, and then no pulse is played.
		/// </summary>
		GameObject GetContainerGameObjectFromPlayerUnitVO(PlayerUnitVO playerUnitVO)
		{
			GameObject cardChrome = null;

			// No corresponding PlayerUnitVO, no highlight.  
			if (playerUnitVO == null)
			{
				return null;
			}

			switch (quickViewUnitLocation)
			{
				case QuickViewPopup.UnitLocations.UPGRADE_RETIRE_LIST:
				{
					for (int i = 0; i < scrapCardContainers.Count; ++i)
					{
						if (scrapCardContainers[i] == null)
						{
							continue;
						}

						if (scrapCardContainers[i].PlayerUnitVO == playerUnitVO)
						{
							cardChrome = scrapCardContainers[i].gameObject;
							break;
						}
					}
				}
				break;
				case QuickViewPopup.UnitLocations.INVENTORY:
				{
					// Find the card chrome game object that has the PlayerUnitVO we are looking for. 
					var container = inventoryView.GetCardContainerForPlayerUnitVO(playerUnitVO);
					cardChrome = container != null ? container.gameObject : null;
				}
				break;
			}
			return cardChrome;
		}

		#endregion 

		public override FTUEHelpMenuDef.Locations HelpMenuLocation
		{
			get { return FTUEHelpMenuDef.Locations.Upgrade; }
		}
	}
}
