/*
 * Drives one inventory slot: a unit card plus its surrounding tags, stat text, sell checkmarks and
 * price, promotion pips and press highlight. Initialize looks up child components once, then
 * either blanks the slot for a null unit or binds the unit. Binding refreshes the sell state, stat
 * label, new tag, promotion highlights and in-use marker, and subscribes to sort changes so the
 * stat label follows the active sort. Grow and shrink animations finish through one-shot callbacks
 * fired by animator events; the sell animation's callback runs only through
 * OnSellAnimationComplete. Dispose releases the card, the sort subscription and click subscribers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using TMPro;
using Core;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client;

namespace Poker.Client.GameStates.UnitManagement
{
	/// <summary>
	/// Touch input comes from the base class: TouchOccured raises ClickedEvent, and pointer down
	/// and up toggle the highlight border.
	/// </summary>
	public class AllViewCardContainer : DALVERONestedInputHandler
	{
		public delegate void ClickedDelegate(AllViewCardContainer cardContainer);
		/// <summary>
		/// Raised with this container on every completed touch; Dispose clears all subscribers.
		/// </summary>
		public event ClickedDelegate ClickedEvent;
		
		private PlayerCompanyEditVO playerCompanyEditVO;
		private RectTransform rectTransform;
		private PlayerUnitVO playerUnitVO;
		private UICard card;
		private Animator contentAnimator;
		/// <summary>
		/// One-shot callback stored by PlaySellAnimation and cleared when OnSellAnimationComplete
		/// invokes it.
		/// </summary>
		private System.Action sellAnimationCompleteCallback;
		
		private Image backingImage;
		private Image cardShadowImage;
		private Image highlightImage;
		private Image newTabBackingImage;
		private Image checkMarkOnImage;
		private Image checkMarkOffImage;
		private Image noIconImage;
		private GameObject sellCostCoinImage;
		private Image backing;
		private Image statBacking;
		private Image cardShadow;
		private Image inUseImage;
		private Image emptyCardContainer;
		private GameObject fortressIconGO;
		
		private TextMeshProUGUI newTabLabel;
		private TextMeshProUGUI sellCostLabel;
		private TextMeshProUGUI sellWidgetCostLabel;
		private TextMeshProUGUI sortedStat;
		private TextMeshProUGUI inUseLabel;
		/// <summary>
		/// Starts true so that the first EnableAll(false) on an empty slot actually hides
		/// everything, since EnableAll returns early when the value is unchanged.
		/// </summary>
		private bool allEnabled = true;
		
		//Promotion handling
		private PromotionHighlightHandler highlightHandler;
		/// <summary>
		/// Set by ShowGrow and ShowShrink and consumed by the matching animator event; a second
		/// call before the event replaces the earlier callback, which then never runs.
		/// </summary>
		private System.Action growCompleteCallback;
		private System.Action shrinkCompleteCallback;
		private AllViewPromotionPipContainer pipContainer;
	
		/// <summary>
		/// reset forces a rebind even when the same unit is already shown. The empty placeholder
		/// appears only for a null unit, when the inventory is not over capacity and showEmptyCard
		/// is true.
		/// </summary>
		public void Initialize(PlayerCompanyEditVO playerCompanyEditVO, PlayerUnitVO playerUnitVO, bool reset, bool inventoryOverCapacity, bool showEmptyCard)
		{
			this.playerCompanyEditVO = playerCompanyEditVO;
			// Unsubscribing first keeps repeated Initialize calls on a recycled container from
			// stacking handlers; the handler is added back at the end only when a unit is bound.
			playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;
			
			// rectTransform doubles as the flag that child lookups have already been done.
			if (rectTransform == null)
			{
				CacheContent();
			}
			// Snaps the animator to the idle pose so a recycled slot doesn't keep a grow, shrink
			// or sell pose.
			contentAnimator.Play("IdleDefault", 0, 0.0f);
			if (playerUnitVO == null)
			{
				this.playerUnitVO = null;
				EnableAll(false);
				
				if (emptyCardContainer != null && !inventoryOverCapacity && showEmptyCard)
				{
					EnableMonobehaviour(emptyCardContainer, true);
					emptyCardContainer.gameObject.SetActive(true);
				}
				
				if (pipContainer != null)
				{
					pipContainer.Reset();
				}
				return;
			}
			
			if (emptyCardContainer != null)
			{
				EnableMonobehaviour(emptyCardContainer, false);
				emptyCardContainer.gameObject.SetActive(false);
			}
			
			// Same unit without reset keeps the current display, after the empty placeholder has
			// been hidden.
			if (!reset && playerUnitVO == this.playerUnitVO) {
				playerCompanyEditVO.SortData.SortChangedEvent += OnSortChanged;
				return;
			}
			this.playerUnitVO = playerUnitVO;
			EnableAll(true);
			card.Init(playerUnitVO.PlayerUnitDef);
			
			if (pipContainer != null)
			{
				pipContainer.Init(this.playerUnitVO, playerCompanyEditVO.SortData.ShowPromotionPips);
			}
			
			// Sell state decides which of the sort stat and the sell price is visible;
			// UpdateStatLabel only rewrites the stat text and the fortress icon.
			UpdateSellingState();
			ShowHighlight(false);
			
			UpdateStatLabel();
			UpdateNewUnitState();
			
			if (highlightHandler != null)
			{
				highlightHandler.Init(playerUnitVO);
			}
			
			// The in-use tag shows when the unit is in any company deck or in the fortress.
			bool showInUse = (playerCompanyEditVO.IsInAnyCompanyDeck(playerUnitVO) || playerCompanyEditVO.IsUnitInFortress(playerUnitVO));
			EnableMonobehaviour(inUseImage, showInUse);
			
			playerCompanyEditVO.SortData.SortChangedEvent += OnSortChanged;
		}

		/// <summary>
		/// Finds every child by path under Content, except the sell widget label under the root, so
		/// these paths must match the prefab. The lines that call .gameObject or set .text on a
		/// result straight away need that child to exist.
		/// </summary>
		private void CacheContent()
		{
			if (rectTransform != null) return;
			
			rectTransform = transform as RectTransform;
			Transform contentTransform = rectTransform.FindChild("Content");
			
			contentAnimator = GetComponent<Animator>();
			card = contentTransform.FindChildComponent<UICard>("UICard");
			backing = contentTransform.FindChildComponent<Image>("Backing");
			checkMarkOffImage = contentTransform.FindChildComponent<Image>("Checkmark/Off");
			checkMarkOnImage = contentTransform.FindChildComponent<Image>("Checkmark/On");
			highlightImage = contentTransform.FindChildComponent<Image>("Highlight");
			noIconImage = contentTransform.FindChildComponent<Image>("NoIcon");
			newTabBackingImage = contentTransform.FindChildComponent<Image>("NewTab");
			sellCostCoinImage = contentTransform.FindChild("Stats/PinnedStat/Icon").gameObject;
			cardShadow = contentTransform.FindChildComponent<Image>("CardShadow");
			statBacking = contentTransform.FindChildComponent<Image>("Stats/PinnedStatBacking");
			emptyCardContainer = contentTransform.FindChildComponent<Image>("EmptyCardContainer");
			fortressIconGO = contentTransform.FindChild("Stats/SortedStat/Icon").gameObject;
			
			sortedStat = contentTransform.FindChildComponent<TextMeshProUGUI>("Stats/SortedStat/Value");
			newTabLabel = contentTransform.FindChildComponent<TextMeshProUGUI>("NewTab/Text");
			newTabLabel.text = Localization.Get("new_label");
			inUseLabel = contentTransform.FindChildComponent<TextMeshProUGUI>("NoIcon/Text");
			inUseLabel.text = Localization.Get("in_use");
			inUseImage = contentTransform.FindChildComponent<Image>("InUse");
			sellCostLabel = contentTransform.FindChildComponent<TextMeshProUGUI>("Stats/PinnedStat/Value");
			sellWidgetCostLabel = rectTransform.FindChildComponent<TextMeshProUGUI>("SellWidget/Value");
			
			highlightHandler = contentTransform.FindChildComponent<PromotionHighlightHandler>("PromotionHighlights");
			pipContainer = contentTransform.FindChildComponent<AllViewPromotionPipContainer>("PromotionPips");
			
			contentAnimator = transform.GetComponent<Animator>();
			// Subscribed once per object; routes grow_complete and shrink_complete to
			// OnAnimationEvent.
			transform.GetComponent<AnimatorEventDispatcher>().AnimatorEvent += OnAnimationEvent;
			
			dragEnabled = false;
		}
		
		/// <summary>
		/// Each callback is copied and cleared before it runs, so it can start a new grow or shrink
		/// with a fresh callback without that being wiped afterward, and a repeated event can't
		/// fire it twice.
		/// </summary>
		private void OnAnimationEvent(string eventName)
		{
			switch (eventName)
			{
			case "grow_complete":
				if (growCompleteCallback != null)
				{
					System.Action temp = growCompleteCallback;
					growCompleteCallback = null;
					temp();
				}
				break;
			
			case "shrink_complete":
				if (shrinkCompleteCallback != null)
				{
					System.Action temp = shrinkCompleteCallback;
					shrinkCompleteCallback = null;
					temp();
				}
				break;
			}  
		}
		
		public void ShowIdle()
		{
			contentAnimator.Play("Idle", 0, 0.0f);
		}
		
		/// <summary>
		/// A delay above float.Epsilon goes through DelayedCallController; zero or less plays at
		/// once. The callback is stored immediately, before any delayed Play.
		/// </summary>
		public void ShowGrow(System.Action onComplete, float delay = 0.0f)
		{
			growCompleteCallback = onComplete;
			if (delay > float.Epsilon)
			{
				Core.DelayedCallController.DelayCall(delay, () => { contentAnimator.Play("Grow", 0, 0.0f); });
			}
			else
			{
				contentAnimator.Play("Grow", 0, 0.0f);
			}
		}
		
		public void ShowShrink(System.Action onComplete, float delay = 0.0f, bool delaySpriteLoad = false)
		{
			// Passes delaySpriteLoad to the card before the shrink starts.
			this.card.DelaySpriteLoad = delaySpriteLoad;
			shrinkCompleteCallback = onComplete;
			if (delay > float.Epsilon)
			{
				Core.DelayedCallController.DelayCall(delay, () => { contentAnimator.Play("Shrink", 0, 0.0f); });
			}
			else
			{
				contentAnimator.Play("Shrink", 0, 0.0f);
			}
		}
		
		/// <summary>
		/// Toggles decorations, labels and the card together. On enable, labels get their localized
		/// text back and the stat is rewritten; on disable, every label is blanked. The highlight
		/// handler is re-initialized either way with the current unit, which Initialize has already
		/// set to null for an empty slot.
		/// </summary>
		private void EnableAll(bool enabled)
		{
			if (allEnabled == enabled) return;
			allEnabled = enabled;
			
			EnableMonobehaviour(backing, enabled);
			EnableMonobehaviour(checkMarkOffImage, enabled);
			EnableMonobehaviour(checkMarkOnImage, enabled);
			EnableMonobehaviour(highlightImage, enabled);
			EnableMonobehaviour(noIconImage, enabled);
			EnableMonobehaviour(newTabBackingImage, enabled);
			EnableMonobehaviour(cardShadow, enabled);
			EnableMonobehaviour(inUseImage, enabled);
			EnableMonobehaviour(statBacking, enabled);
			EnableMonobehaviour(pipContainer, enabled);
			sellCostCoinImage.SetActive(enabled);
			
			if (enabled)
			{
				newTabLabel.text = Localization.Get("new_label");
				inUseLabel.text = Localization.Get("in_use");
				UpdateStatLabel();
			}
			else
			{
				sortedStat.text = string.Empty;
				newTabLabel.text = string.Empty;
				inUseLabel.text = string.Empty;
				sellCostLabel.text = string.Empty;
				sellWidgetCostLabel.text = string.Empty;
				// The fortress icon is hidden here only on disable; on enable UpdateStatLabel
				// decides it.
				if (fortressIconGO.activeSelf != enabled) fortressIconGO.SetActive(enabled);
			}
			
			if (highlightHandler != null)
			{
				highlightHandler.Init(playerUnitVO);
			}
			
			card.EnableAll(enabled);
		}

		/// <summary>
		/// AllViewCardRow.Dispose calls this before destroying the container's GameObject.
		/// </summary>
		public void Dispose()
		{
			var dispatcher = transform.FindChildComponent<AnimatorEventDispatcher>("Content");
			
			if (dispatcher != null)
			{
				dispatcher.AnimatorEvent -= OnAnimationEvent;
			}
			
			if (card != null)
			{
				card.Dispose();
				card = null;
			}
			
			if (playerCompanyEditVO != null)
			{
				playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;
			}
			ClickedEvent = null;
		}
		
		//Event for when the sorting style is changed
		private void OnSortChanged()
		{
			UpdateStatLabel();
		}
		
		//Updates the display of the stat showed under the card based on the current sort type.
		private void UpdateStatLabel()
		{	
			// TextMesh Pro colour tags tint the sort prefix light blue and the value white; both
			// strings come from static helpers on PlayerCompanyEditVO for the current sort data.
			this.sortedStat.text = "<#a0edff>" + PlayerCompanyEditVO.GetSortTypePrefix(this.playerCompanyEditVO.SortData.ActiveSortType) + "<#FFFFFF>" + PlayerCompanyEditVO.GetUnitValueString(this.playerUnitVO, this.playerCompanyEditVO.SortData);
			
			// The icon shows only for a bound unit while the PvP stat type is active; the
			// activeSelf check skips redundant SetActive calls.
			bool showFortressIcon = (this.playerUnitVO != null && playerCompanyEditVO.SortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvP);
			if (fortressIconGO.activeSelf != showFortressIcon)
			{
				fortressIconGO.SetActive(showFortressIcon);
			}
		}
		
		/// <summary>
		/// Three layouts. Outside sell mode the sorted stat shows. In sell mode with a sellable
		/// unit a checked or unchecked box and the price show. In sell mode otherwise the no-icon
		/// and in-use text show for a real unit, and stats and price are hidden.
		/// </summary>
		public void UpdateSellingState()
		{
			bool isInSellState = (this.playerCompanyEditVO != null && this.playerCompanyEditVO.IsSellingActive);
			bool canSell = (isInSellState && this.playerUnitVO != null && playerCompanyEditVO.CanSell(this.playerUnitVO));
				
			if (isInSellState)
			{
				if (canSell)
				{
					bool isUnitSelling = (this.playerUnitVO != null && playerCompanyEditVO.IsSelling(this.playerUnitVO));
					EnableMonobehaviour(checkMarkOnImage, (isUnitSelling == true));
					EnableMonobehaviour(checkMarkOffImage, (isUnitSelling == false));
					EnableMonobehaviour(noIconImage, false);
					EnableMonobehaviour(inUseLabel, false);
					
					// The chained assignment puts the same price string on the card label and on
					// the sell widget.
					sellWidgetCostLabel.text = sellCostLabel.text = playerCompanyEditVO.GetSellPrice(this.playerUnitVO).ToString();
					sellCostCoinImage.SetActive(true);
					
					EnableMonobehaviour(sellCostLabel, true);
					EnableMonobehaviour(sortedStat, false);
					
					fortressIconGO.SetActive(false);
					EnableMonobehaviour(statBacking, false);
				}
				else
				{
					EnableMonobehaviour(noIconImage, this.playerUnitVO != null);
					EnableMonobehaviour(inUseLabel, this.playerUnitVO != null);
					
					EnableMonobehaviour(checkMarkOnImage, false);
					EnableMonobehaviour(checkMarkOffImage, false);
					EnableMonobehaviour(sellCostLabel, false);
					EnableMonobehaviour(sortedStat, false);
					EnableMonobehaviour(statBacking, false);
					
					fortressIconGO.SetActive(false);
					sellCostCoinImage.SetActive(false);
				}
			}
			else
			{
				EnableMonobehaviour(checkMarkOnImage, false);
				EnableMonobehaviour(checkMarkOffImage, false);
				EnableMonobehaviour(noIconImage, false);
				EnableMonobehaviour(inUseLabel, false);
				EnableMonobehaviour(sellCostLabel, false);
				EnableMonobehaviour(sortedStat, true);
				
				// Outside sell mode the fortress icon and stat backing need a non-empty unit, and
				// the icon also needs the PvP stat type.
				fortressIconGO.SetActive(this.playerUnitVO != null && !this.playerUnitVO.IsEmpty && playerCompanyEditVO.SortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvP);
				EnableMonobehaviour(statBacking, this.playerUnitVO != null && !this.playerUnitVO.IsEmpty);
				sellCostCoinImage.SetActive(false);
			}
		}
		
		/// <summary>
		/// The new tag is hidden when there is no edit data or no unit; otherwise it follows IsNew.
		/// </summary>
		public void UpdateNewUnitState()
		{
			if (this.playerCompanyEditVO == null || this.playerUnitVO == null)
			{
				EnableMonobehaviour(newTabBackingImage, false);
				EnableMonobehaviour(newTabLabel, false);
			}	
			else
			{
				bool isNew = this.playerCompanyEditVO.IsNew(this.playerUnitVO);
				EnableMonobehaviour(newTabBackingImage, isNew);
				EnableMonobehaviour(newTabLabel, isNew);
			}
		}
		
		public void ShowHighlight(bool show)
		{
			EnableMonobehaviour(highlightImage, show);
		}
		
		/// <summary>
		/// Base handling runs first, then ClickedEvent fires with this container.
		/// </summary>
		protected override void TouchOccured()
		{
			base.TouchOccured();
			
			if (this.ClickedEvent != null) {
				this.ClickedEvent(this);
			}
		}
		
		/// <summary>
		/// PointerUp always clears the border again, whether or not it was shown here.
		/// </summary>
		protected override void PointerDown(PointerEventData eventData)
		{
			base.PointerDown(eventData);
			
			//Only enable the border it the card isn't empty
			if (!MonobehaviourEnabled(emptyCardContainer)) 
				ShowHighlight(true);
		}
		
		protected override void PointerUp(PointerEventData eventData)
		{
			base.PointerUp(eventData);
			
			ShowHighlight(false);
		}

		public PlayerUnitVO PlayerUnitVO
		{
			get { return this.playerUnitVO; }
		}
		
		private void ActivateGameObject(GameObject go, bool active)
		{
			if (go.activeSelf != active) go.SetActive(active);
		}
		
		/// <summary>
		/// Accepts null and writes enabled only when it changes, so optional components such as
		/// pipContainer or emptyCardContainer can be passed as is.
		/// </summary>
		private void EnableMonobehaviour(MonoBehaviour monobehaviour, bool enabled)
		{
			if (monobehaviour != null && monobehaviour.enabled != enabled) monobehaviour.enabled = enabled;
		}
		
		private bool MonobehaviourEnabled(MonoBehaviour monobehaviour)
		{
			return (monobehaviour != null && monobehaviour.enabled);
		}
		
		/// <summary>
		/// The delay goes through DelayedCallController even when it is zero. No animator event
		/// completes this; only OnSellAnimationComplete runs and clears the callback.
		/// </summary>
		public void PlaySellAnimation(float delay, System.Action sellAnimationCompleteCallback)
		{
			this.sellAnimationCompleteCallback = sellAnimationCompleteCallback;
			Core.DelayedCallController.DelayCall(delay, () => { contentAnimator.Play("Sell", 0, 0.0f); });
		}
		
		//Called when the sell animation is complete
		public void OnSellAnimationComplete()
		{
			// Same copy-then-clear pattern as OnAnimationEvent, so the callback runs at most once
			// per PlaySellAnimation.
			if (sellAnimationCompleteCallback != null)
			{
				System.Action temp = sellAnimationCompleteCallback;
				sellAnimationCompleteCallback = null;
				temp();
			}
		}
		
		public UICard Card
		{
			get { return card; }
		}
	}
}
