/*
 * Builds a horizontal strip of card containers for the units captured in a match and reveals them
 * one at a time. Init creates a container for each captured unit still in the inventory, OnVisible
 * positions the strip once layout widths are known, and BeginCardReveal slides the cards in with a
 * stagger. After the last card arrives, currentCardIndex walks the list: each card is set to
 * TapMe, RevealNextCard flips it, and a new unit pauses the walk until the owner returns from the
 * first-time reveal. When the index passes the end, Complete turns on scrolling and clicking and
 * raises the events that tell the owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Core;

using Poker.Shared.DataModel;
using System.Linq;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.PostGame
{
	public class PostGameCardTable : MonoBehaviour
	{
		public delegate void AllCardsRevealedDelegate();

		public delegate void CardsReadyToBeRevealedDelegate();

		public enum AnimationStates
		{
			Enter,
			Exit,
			Idle
		}

		public delegate void ShowFirstTimeRevealDelegate( PlayerUnitVO playerUnitVO );

		public event ShowFirstTimeRevealDelegate ShowFirstTimeReveal;
		public event ShowFirstTimeRevealDelegate ShowUnitInfo;
		public event CardsReadyToBeRevealedDelegate CardsReadyToBeRevealed;
		public event CardsReadyToBeRevealedDelegate ReturnedFromUnitReveal;
		public event AllCardsRevealedDelegate AllCardsRevealed;
		public event Action AnimationsComplete;

		private BattleResultVO battleResultVO;

		private RectTransform cardScrollerContentRectTransform;
		private RectTransform cardScrollerRectTransform;
		private List<PostGameUICardContainer> cardContainers = new List<PostGameUICardContainer>();
		private float contentWidth;
		private float scrollerWidth;

		/// <summary>
		/// Index of the card waiting to be revealed. It only moves forward and equals the card
		/// count once every card is revealed.
		/// </summary>
		private Int32 currentCardIndex;

		private List<PlayerUnitVO> playerUnitVOList = new List<PlayerUnitVO>();

		private Animator animator;
        private DALVEROCenterOnChild centerer;

		public void Init( BattleResultVO battlResultVO )
		{
			battleResultVO = battlResultVO;

			cardScrollerRectTransform = transform.FindChildComponent<RectTransform>( "CardContainer" );
			cardScrollerContentRectTransform = cardScrollerRectTransform.FindChildComponent<RectTransform>( "Content" );

			animator = GetComponent<Animator>();

            GameObjectUtils.DestroyAllChildren(cardScrollerContentRectTransform.gameObject);

            playerUnitVOList = new List<PlayerUnitVO>();

			foreach (var capturedUnitVO in battlResultVO.CapturedUnits) {
				var unit = PlayerModel.Instance.Inventory.GetUnit(capturedUnitVO.PlayerUnitId);

                // The unit can be null if it gets sold to recruit another one to split it
                // see OnUnitRecruitmentCompleted in PostGameUI
                if(unit == null) {
                    continue;
                }
                
				var postGameCardContainerGameObject = ObjectManager.Instantiate( "UI/PostGame/UICardContainer/CardContainer" );
				var cardContainer = postGameCardContainerGameObject.GetComponent<PostGameUICardContainer >();
				postGameCardContainerGameObject.transform.SetParent( cardScrollerContentRectTransform );
				GameObjectUtils.ResetTransform(postGameCardContainerGameObject);

				// cardContainers and playerUnitVOList are filled in the same order, one entry per
				// card.
				cardContainer.Init( unit, capturedUnitVO.ChipMasteryReward );
				cardContainers.Add( cardContainer );

				playerUnitVOList.Add( unit );
			}

            centerer = cardScrollerRectTransform.GetComponent<DALVEROCenterOnChild>();

            // Forces layout now so the content's rect width is final before OnVisible reads it.
            Canvas.ForceUpdateCanvases();
		}

		public void OnVisible()
		{
			contentWidth = cardScrollerContentRectTransform.rect.width;
			scrollerWidth = cardScrollerRectTransform.rect.width;

			Vector2 anchoredPosition = cardScrollerContentRectTransform.anchoredPosition;
			// Positions are measured from the scroller's center, as EnableNextCardReveal also
			// assumes. A strip narrower than the view is centered at 0; a wider one is shifted so
			// its left edge sits 5 units inside the view. Example: content 1000 and scroller 600
			// give x = 500 - 300 + 5 = 205.
			if ( contentWidth < scrollerWidth ) {
				anchoredPosition.x = 0;
			}
			else {
				anchoredPosition.x = ( contentWidth * 0.5f ) - scrollerWidth * 0.5f + 5;
			}
			cardScrollerContentRectTransform.anchoredPosition = anchoredPosition;
		}

		public void Dispose()
		{
			if ( playerUnitVOList != null ) {
				playerUnitVOList.Clear();
				// After Dispose, PlayerUnitVOList returns null until Init builds a new list.
				playerUnitVOList = null;
			}

			foreach ( var cardContainer in cardContainers ) {
				cardContainer.Clicked -= OnCardClickedAfterReveal;
				cardContainer.Dispose();
				Destroy( cardContainer.gameObject );
			}
			cardContainers.Clear();
		}

		public void ChangeState( AnimationStates state )
		{
			switch ( state ) {
			case AnimationStates.Enter:
				animator.Play( "Enter", 0, 0.0f );
				break;
			case AnimationStates.Exit:
				animator.Play( "Exit", 0, 0.0f );
				break;
			case AnimationStates.Idle:
				animator.Play( "Idle", 0, 0.0f );
				break;
			}
		}

		public void BeginCardReveal()
		{
			// Card i starts entering 0.1*i seconds after this call, so the fourth card waits 0.3
			// seconds. Only the last card gets the Entered handler, since by then every earlier
			// card has already started. With no cards, nothing is attached and
			// CardsReadyToBeRevealed does not fire from here.
			for ( Int32 i = 0; i < cardContainers.Count; ++i ) {
				if ( i == cardContainers.Count - 1 ) {
					cardContainers[i].Entered += OnLastCardTweenedIn;
				}
				TweenCardInDelayed( cardContainers[i], 0.1f * (Single)i );
			}
		}

		private void TweenCardInDelayed( PostGameUICardContainer cardContainer, Single delay )
		{
			DelayedCallController.DelayCall( delay, () =>
			                                {
				 cardContainer.ChangeState( PostGameUICardContainer.AnimationStates.Enter );
			 } );
		}

		private void OnLastCardTweenedIn( PostGameUICardContainer cardContainer )
		{
			// Unsubscribes at once so this handler runs a single time.
			cardContainer.Entered -= OnLastCardTweenedIn;
			EnableNextCardReveal();

			if ( CardsReadyToBeRevealed != null ) {
				CardsReadyToBeRevealed();
			}
		}

		private void EnableNextCardReveal()
		{
			if ( HasReveledAllCards() ) {
				Complete();
				return;
			}

			// Converts the card's right edge into coordinates centered on the scroller. If the
			// edge passes the right side of the view, the content tweens left by the overflow, at
			// least 0.1. Example: a scroller of 600 gives a limit of 300, so a card edge at 380
			// moves the content by -80.
			var nextCardContainer = cardContainers[currentCardIndex].transform as RectTransform;
			float contentLeftPosition = cardScrollerContentRectTransform.anchoredPosition.x - ( contentWidth * 0.5f );
			float cardRightPosition = contentLeftPosition + nextCardContainer.anchoredPosition.x + ( nextCardContainer.rect.width * 0.5f );
			if ( cardRightPosition > scrollerWidth * 0.5f ) {
				var cardOffset = Mathf.Min( scrollerWidth * 0.5f - cardRightPosition, -0.1f );
				MoveContentForNextReveal( cardOffset );
			}
			cardContainers[currentCardIndex].ChangeState( PostGameUICardContainer.AnimationStates.TapMe );
		}

		public void RevealNextCard()
		{
			// A new unit leaves currentCardIndex unchanged and waits for the reveal sequence. Any
			// other card flips in place and the walk moves on at once.
			if ( battleResultVO.IsNewUnit( cardContainers[currentCardIndex].PlayerUnitVO ) ) {
				cardContainers[currentCardIndex].Revealed += OnPerformNewCardReveal;
				cardContainers[currentCardIndex].ChangeState( PostGameUICardContainer.AnimationStates.NewCardReveal );
			}
			else {
				cardContainers[currentCardIndex].ChangeState( PostGameUICardContainer.AnimationStates.RevealNormal );
				++currentCardIndex;
				EnableNextCardReveal();
			}
		}

		private void OnPerformNewCardReveal( PostGameUICardContainer cardContainer )
		{
			cardContainer.Revealed -= OnPerformNewCardReveal;
			if ( ShowFirstTimeReveal != null ) {
				ShowFirstTimeReveal( cardContainer.PlayerUnitVO );
			}
		}

		private void MoveContentForNextReveal( Single xDelta )
		{
			// The tween runs on the content object, but each step is sent by name to this
			// GameObject's OnUpdateContentPosition, which applies the value. The move takes 0.1
			// seconds at a linear rate.
			Hashtable tweenArgs = new Hashtable();
			var time = 0.1f;
			tweenArgs.Add( "from", cardScrollerContentRectTransform.anchoredPosition );
			tweenArgs.Add( "to", new Vector2( cardScrollerContentRectTransform.anchoredPosition.x + xDelta,
											  cardScrollerContentRectTransform.anchoredPosition.y ) );
			tweenArgs.Add( "onupdate", "OnUpdateContentPosition" );
			tweenArgs.Add( "onupdatetarget", gameObject );
			tweenArgs.Add( "time", time );
			tweenArgs.Add( "easeType", iTween.EaseType.linear );
			iTween.ValueTo( cardScrollerContentRectTransform.gameObject, tweenArgs );
		}

		private void OnUpdateContentPosition( Vector2 anchoredPosition )
		{
			cardScrollerContentRectTransform.anchoredPosition = anchoredPosition;
		}

		public Boolean HasReveledAllCards()
		{
			// True at once when there are no cards.
			return currentCardIndex >= cardContainers.Count;
		}

		private void Complete()
		{
			cardScrollerRectTransform.gameObject.GetComponent<DALVEROScrollRect>().enabled = true;
			if ( AnimationsComplete != null ) {
				AnimationsComplete();
			}

			// Removing the handler before adding it keeps each container with a single Clicked
			// handler even if Complete runs again.
			foreach ( var cardContainer in cardContainers ) {
				cardContainer.Clicked -= OnCardClickedAfterReveal;
				cardContainer.Clicked += OnCardClickedAfterReveal;
				cardContainer.EnableClick( true );
			}

			if ( AllCardsRevealed != null ) {
				AllCardsRevealed();
			}
		}

		private void OnExitedForReveal()
		{
			// Guards against an index past the last card, which is where it sits once every card
			// is revealed.
			if ( currentCardIndex < 0 || currentCardIndex >= cardContainers.Count ) {
				return;
			}
			cardContainers[currentCardIndex].ChangeState( PostGameUICardContainer.AnimationStates.IdleRevealed );
		}

		private void OnReenteredAfterReveal()
		{
			// Advancing the index here, not in RevealNextCard, is what resumes the walk after a
			// new unit's reveal.
			++currentCardIndex;
			EnableNextCardReveal();
			if ( ReturnedFromUnitReveal != null ) {
				ReturnedFromUnitReveal();
			}
		}

		private void OnCardClickedAfterReveal( PostGameUICardContainer cardContainer )
		{
			if ( ShowUnitInfo != null ) {
				ShowUnitInfo( cardContainer.PlayerUnitVO );
			}
		}

		public GameObject GetCardContainerFromPlayerUnitVO( PlayerUnitVO playerUnitVO )
		{
			foreach ( PostGameUICardContainer cardContainer in cardContainers ) {
				// Returns the first container whose unit matches by ==, or null if none does.
				if ( cardContainer.PlayerUnitVO == playerUnitVO ) {
					return cardContainer.gameObject;
				}
			}

			return null;
		}

		public List<PlayerUnitVO> PlayerUnitVOList
		{
			get { return playerUnitVOList; }
		}

        public DALVEROCenterOnChild Centerer
        {
            get { return centerer; }
        }
    }
}
