/*
 * Runs card dragging for the interface. BeginDrag records the source and its card, shows a single
 * reused floating copy at reduced alpha, and listens to the source's drag events. Each pointer
 * move repositions the copy. Each move of the copy rescans the registered drop slots, picks the
 * one with the largest overlap area, and raises leave and enter events when that choice changes.
 * When the drag ends, a DropParameters goes to listeners and then to the slot under the card, and
 * the copy hides itself once it reaches its destination. Init must run before BeginDrag, and
 * Dispose tears everything down.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.UI
{
	public class UICardDragManager
	{
		const string LOG_CATEGORY = "UI Card Drag Manager";
		
		public delegate void CardOverOutDelegate (OverOutParameters parameters);
		public delegate void CardDroppedDelegate (DropParameters parameters);
		public delegate void CardDragBegunDelegate (DragParameters parameters);
		public delegate void CardHeldDelegate (QuickViewPopup.UnitLocations whereFound, PlayerUnitVO playerUnitVO);
		
		/// <summary>
		/// Describes one drag: the dragger whose events drive it, the card being dragged, a
		/// caller-chosen identifier, and an optional callback for when the card has finished
		/// returning home.
		/// </summary>
		public class DragParameters
		{
			public DALVERODrag SourceDragger;
			public PlayerUnitVO PlayerUnitVO;
			public string SourceIdentifier;
			public CardDroppedDelegate ReturnedHomeCallback;
			public RectTransform OverrideSourceRectTransform = null; //This is a bit hacky, but stops the card from always drawing above its source.

			/// <summary>
			/// This is the rect the floating copy is initialised from: the override when one was
			/// given, otherwise the dragger's own transform, which must be a RectTransform.
			/// </summary>
			public RectTransform SourceRectTransform
			{
				get
				{
					if (OverrideSourceRectTransform != null)
					{
						return OverrideSourceRectTransform;
					}
					else
					{
						return SourceDragger.transform as RectTransform;
					}
				}
			}

			public DragParameters (DALVERODrag sourceDragger, PlayerUnitVO playerUnitVO, string sourceIdentifier, CardDroppedDelegate returnedHomeCallback, RectTransform overrideSourceRectTransform = null)
			{
				SourceDragger = sourceDragger;
				PlayerUnitVO = playerUnitVO;
				SourceIdentifier = sourceIdentifier;
				ReturnedHomeCallback = returnedHomeCallback;
				OverrideSourceRectTransform = overrideSourceRectTransform;
			}
		}

		/// <summary>
		/// Snapshot passed with enter and leave events. It holds the drag's source fields, the
		/// shared floating copy and the slot involved.
		/// </summary>
		public class OverOutParameters
		{
			public DALVERODrag SourceDragger;
			public string SourceIdentifier;
			public PlayerUnitVO PlayerUnitVO;
			public UICardDragContainer CardDragContainer;
			public IUICardDropHandler DropSlot;

			public OverOutParameters (DragParameters dragParameters, UICardDragContainer cardDragContainer, IUICardDropHandler droppedSlot)
			{
				SourceDragger = dragParameters.SourceDragger;
				SourceIdentifier = dragParameters.SourceIdentifier;
				PlayerUnitVO = dragParameters.PlayerUnitVO;
				CardDragContainer = cardDragContainer;
				DropSlot = droppedSlot;
			}
		}

		/// <summary>
		/// Adds the actions a listener can take after a drop. DropSlot is null when the card was
		/// released over no slot.
		/// </summary>
		public class DropParameters : OverOutParameters
		{
			CardDroppedDelegate returnedHomeCallback;

			public DropParameters (DragParameters dragParameters, UICardDragContainer cardDragContainer, IUICardDropHandler droppedSlot) : base (dragParameters, cardDragContainer, droppedSlot)
			{
				returnedHomeCallback = dragParameters.ReturnedHomeCallback;
			}

			/// <summary>
			/// Subscribes before starting the return, so the callback is raised once the copy
			/// arrives. With no callback the copy still returns, just without notification.
			/// </summary>
			public void ReturnCardHome ()
			{
				if (returnedHomeCallback != null)
				{
					CardDragContainer.ReachedDestinationEvent += OnCardReturnedHome;
				}
				CardDragContainer.ReturnHome();
			}

			public void RemoveCard ()
			{
				CardDragContainer.ForceReturnedHome ();
			}

			public void AnimateCardToInventory ()
			{
				CardDragContainer.AnimateCardToInventory ();
			}

			/// <summary>
			/// Unsubscribes first so this runs once per ReturnCardHome, then hands itself to the
			/// stored callback.
			/// </summary>
			void OnCardReturnedHome (UICardDragContainer cardDragContainer)
			{
				cardDragContainer.ReachedDestinationEvent -= OnCardReturnedHome;
				if (returnedHomeCallback != null)
				{
					returnedHomeCallback (this);
				}
			}
		}

		/// <summary>
		/// One floating copy is shared by every drag; it is created on the first BeginDrag and
		/// reinitialised for each later one.
		/// </summary>
		UICardDragContainer cardDragContainer;
		RectTransform cardDragContainerRectTransform;
		RectTransform cardDragContainerParent;

		/// <summary>
		/// The drag in progress and the slot currently under the card; the slot is null while no
		/// registered slot overlaps the copy.
		/// </summary>
		DragParameters currentDragParameters;
		IUICardDropHandler currentDropHandler;
		
		/// <summary>
		/// Registered slots mapped to their RectTransforms. The second map is scratch space,
		/// refilled on every move with only the slots that overlap.
		/// </summary>
		Dictionary<IUICardDropHandler, RectTransform> dropHandlerMap = new Dictionary<IUICardDropHandler, RectTransform> ();
		Dictionary<IUICardDropHandler, Rect> overlapTestMap = new Dictionary<IUICardDropHandler, Rect> ();
		/// <summary>
		/// Alpha applied to the floating copy at the start of every drag.
		/// </summary>
		float dragCardAlpha = 0.6f;

		public event CardDroppedDelegate CardDroppedEvent;
		public event CardOverOutDelegate CardOverSlotEvent;
		public event CardOverOutDelegate CardExitSlotEvent;
		public event CardDragBegunDelegate CardDragBegunEvent;
		event CardHeldDelegate CardHeldEvent;

		/// <summary>
		/// Must be called before BeginDrag: this parent holds the floating copy and defines the
		/// plane that pointer positions are projected onto.
		/// </summary>
		public void Init (RectTransform dragContainerParent)
		{
			cardDragContainerParent = dragContainerParent;
		}

		/// <summary>
		/// Unhooks and destroys the copy, detaches from the active dragger, and drops both maps and
		/// every event listener.
		/// </summary>
		public void Dispose ()
		{
			if (cardDragContainer != null)
			{
				cardDragContainer.MovedEvent -= OnDragCardMoved;
				cardDragContainer.ReachedDestinationEvent -= OnCardDragContainerReachedFinalDestination;
				cardDragContainer.Dispose ();
				GameObject.Destroy (cardDragContainer.gameObject);
			}

			if (currentDragParameters != null && currentDragParameters.SourceDragger != null)
			{
				currentDragParameters.SourceDragger.DragEvent -= OnDrag;
				currentDragParameters.SourceDragger.EndDragEvent -= OnEndDrag;
				currentDropHandler = null;
			}
			dropHandlerMap = null;
			overlapTestMap = null;

			CardDroppedEvent = null;
			CardOverSlotEvent = null;
			CardExitSlotEvent = null;
			CardDragBegunEvent = null;
			CardHeldEvent = null;
		}
		
		/// <summary>
        /// Begins a card drag
        /// </summary>
        /// <param name="pointerEventData">The pointer event that started the drag</param>
        /// <param name="dragParameters">The dragger and the scoped card</param>
        public void BeginDrag (PointerEventData pointerEventData, DragParameters dragParameters)
        {
        	if (currentDragParameters != null)
        	{
        		//Sort of cleans up if two drags happen at once, also makes sure only one dragger is used. Could also be if someone picks up a second card with another finger.
        		currentDragParameters.SourceDragger.DragEvent -= OnDrag;
        		currentDragParameters.SourceDragger.EndDragEvent -= OnEndDrag;
        	}
        	
            currentDragParameters = dragParameters;

			// The copy is created lazily, positioned from the first source's rect.
			if (cardDragContainer == null)
			{
				cardDragContainer = UICardDragContainer.Create (cardDragContainerParent, currentDragParameters.SourceRectTransform);
				cardDragContainerRectTransform = cardDragContainer.transform as RectTransform;
			}
			// Init runs on every drag so a reused copy takes the new source's rect and card.
			cardDragContainer.Init (currentDragParameters.SourceRectTransform, currentDragParameters.PlayerUnitVO);
			cardDragContainer.Alpha = dragCardAlpha;

            currentDragParameters.SourceDragger.DragEvent += OnDrag;
            currentDragParameters.SourceDragger.EndDragEvent += OnEndDrag;

            cardDragContainer.MovedEvent += OnDragCardMoved;

            if (CardDragBegunEvent != null)
            {
            	CardDragBegunEvent (dragParameters);
            }
        }

        /// <summary>
        /// Projects the pointer's screen position onto the parent's plane through the UI camera; if
        /// the projection fails, the copy stays where it was.
        /// </summary>
        void OnDrag (PointerEventData pointerEventData)
        {
            if (cardDragContainer == null)
            {
                return;
            }
            
            Vector3 worldPoint;
			bool success = RectTransformUtility.ScreenPointToWorldPointInRectangle (cardDragContainerParent, pointerEventData.position, UIContainer.Instance.UICamera, out worldPoint);
			if (success)
			{
				cardDragContainer.MoveTo (worldPoint, true, true);
			}
        }

        /// <summary>
        /// Detaches from the dragger first, so later pointer events from it are ignored even when
        /// there is no copy.
        /// </summary>
        void OnEndDrag (PointerEventData pointerEventData)
        {
        	currentDragParameters.SourceDragger.DragEvent -= OnDrag;
	        currentDragParameters.SourceDragger.EndDragEvent -= OnEndDrag;

            if (cardDragContainer == null)
            {
                return;
            }
            
            cardDragContainer.MovedEvent -= OnDragCardMoved;
            // The copy is hidden once it reaches wherever a listener or the slot sends it next.
            cardDragContainer.ReachedDestinationEvent += OnCardDragContainerReachedFinalDestination;


            // Listeners get the drop even when no slot is under the card, in which case DropSlot
            // is null. The slot itself is told only after them.
            DropParameters dropParameters = new DropParameters (currentDragParameters, cardDragContainer, currentDropHandler);
            if (CardDroppedEvent != null)
            {
            	CardDroppedEvent (dropParameters);
            }

            if (currentDropHandler != null)
            {
            	currentDropHandler.OnDrop (dropParameters);
            	// Cleared so the next drag starts with no slot marked as under the card.
            	currentDropHandler = null;
            }
        } 

        /// <summary>
        /// Called whenever the copy moves. It rebuilds the overlap set from world rects and updates
        /// which slot counts as under the card.
        /// </summary>
        void OnDragCardMoved (UICardDragContainer cardDragContainer)
        {
        	//Clear Overlap Map
        	overlapTestMap.Clear ();

        	//Get this card's world rect
        	Rect dragRect = cardDragContainerRectTransform.GetWorldRect ();

        	//Loop through all the registered drop handlers
			foreach (KeyValuePair<IUICardDropHandler, RectTransform> kvp in dropHandlerMap)
			{
				Rect dropRect = kvp.Value.GetWorldRect ();
				if (dragRect.Overlaps (dropRect))
				{
					//This drop card overlaps with the dragged card, so add it to the overlap test map
					overlapTestMap.Add (kvp.Key, dropRect);
				}
			}

			//Pick the drop handler that overlaps the dragged card the most
			IUICardDropHandler closestDropHandler = null;
			if (overlapTestMap.Count > 0)
			{
				//Do an overlap check with the drag card rect
				float currentOverlap = 0f;
				// Intersection area example: drag rect x 0..100, y 0..100 and slot rect x 60..160,
				// y 20..120 give width min(100,160)-max(0,60)=40 and height
				// min(100,120)-max(0,20)=80, so the overlap is 3200.
				foreach (IUICardDropHandler dropHandler in overlapTestMap.Keys)
				{
					Rect dropRect = overlapTestMap[dropHandler];
					float width = Mathf.Max (0f, Mathf.Min (dragRect.xMax, dropRect.xMax) - Mathf.Max (dragRect.xMin, dropRect.xMin));
					float height = Mathf.Max (0f, Mathf.Min (dragRect.yMax, dropRect.yMax) - Mathf.Max (dragRect.yMin, dropRect.yMin));
					float totalOverlap = width * height;
					// The strict comparison keeps the first slot enumerated among equal overlaps,
					// and an area of zero never wins.
					if (totalOverlap > currentOverlap)
					{
						currentOverlap = totalOverlap;
						closestDropHandler = dropHandler;
					}
				}
			}

			if (closestDropHandler != null)
			{
				// The leave for the old slot is raised before the enter for the new one. If the
				// best slot is unchanged, neither event is raised.
				if (currentDropHandler != null && currentDropHandler != closestDropHandler)
				{
					OverOutParameters overOutParameters2 = new OverOutParameters (currentDragParameters, cardDragContainer, currentDropHandler);
					if (CardExitSlotEvent != null)
					{
						CardExitSlotEvent (overOutParameters2);
					}
					currentDropHandler.OnOut (overOutParameters2);
				}

				if (currentDropHandler != closestDropHandler)
				{
					OverOutParameters overOutParameters = new OverOutParameters (currentDragParameters, cardDragContainer, closestDropHandler);
					if (CardOverSlotEvent != null)
					{
						CardOverSlotEvent (overOutParameters);
					}
					closestDropHandler.OnOver (overOutParameters);
				}
			}
			else if (currentDropHandler != null)
			{
				// No slot overlaps any more, so only the previous slot gets a leave.
				OverOutParameters overOutParameters = new OverOutParameters (currentDragParameters, cardDragContainer, currentDropHandler);
				if (CardExitSlotEvent != null)
				{
					CardExitSlotEvent (overOutParameters);
				}
				currentDropHandler.OnOut (overOutParameters);
			}

			currentDropHandler = closestDropHandler;
        }



        /// <summary>
        /// Unsubscribes so the hide happens once per drop; the copy object stays alive for the next
        /// BeginDrag.
        /// </summary>
        void OnCardDragContainerReachedFinalDestination (UICardDragContainer cardDragContainer)
        {
            cardDragContainer.ReachedDestinationEvent -= OnCardDragContainerReachedFinalDestination;
            cardDragContainer.gameObject.SetActive(false);
        }

		#region Card Node Stuff

		/// <summary>
		/// Slots are tracked through their RectTransform, so a handler has to be a MonoBehaviour on
		/// a RectTransform. Registering the same handler twice is ignored.
		/// </summary>
		public void RegisterDropHandler (IUICardDropHandler dropHandler)
        {
        	if (dropHandler as MonoBehaviour == null || (dropHandler as MonoBehaviour).transform as RectTransform == null)
        	{
        		Core.Logger.LogError (LOG_CATEGORY, "Drop handler must be a monobehaviour and have a rect transform");
        	}

        	if (dropHandlerMap.ContainsKey (dropHandler))
			{
				return;
			}

			dropHandlerMap.Add (dropHandler, (dropHandler as MonoBehaviour).transform as RectTransform);
        }

        public void UnregisterDropHandler (IUICardDropHandler dropHandler)
        {
            // Removing a handler that was never registered does nothing.
            if (!dropHandlerMap.ContainsKey (dropHandler))
			{
				return;
			}

			dropHandlerMap.Remove (dropHandler);
        }

        #endregion

        public RectTransform CardDragContainerParent
        {
        	get { return cardDragContainerParent; }
        }

        /// <summary>
        /// CardHeldEvent is private, so these methods and DispatchCardHeldEvent are the only way to
        /// reach it; the manager itself never raises it.
        /// </summary>
        public void RegisterCardHeldListener (CardHeldDelegate listener)
        {
        	CardHeldEvent += listener;
        }

        public void UnregisterCardHeldListener (CardHeldDelegate listener)
        {
        	CardHeldEvent -= listener;
        }

        public void DispatchCardHeldEvent (QuickViewPopup.UnitLocations whereFound, PlayerUnitVO playerUnitVO)
        {
        	if (CardHeldEvent != null)
        	{
        		CardHeldEvent (whereFound, playerUnitVO);
        	}
        }
	}
}
