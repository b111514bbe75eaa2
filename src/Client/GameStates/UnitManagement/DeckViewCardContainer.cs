/*
 * Runs one card slot of a deck that is being edited. The slot looks up its unit in the shared
 * company edit model by company index and face value, shows or hides the card and its stat labels,
 * and plays the slot's animator states. Init must run first, because every unit lookup goes
 * through the model it stores; UpdateView then brings card, highlight and editing state into line.
 * While deck editing is enabled, the slot registers with the drag manager as a drop target and
 * follows sort changes. ShowComparison and HideComparison show chevrons for how another unit would
 * change the sorted stat.
 */
using Poker.Client.UI;
using Poker.Shared.DataModel;
using System;
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Client.Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Core;
using System.Collections.Generic;

namespace Poker.Client.GameStates.UnitManagement
{
    public class DeckViewCardContainer : DALVERONestedInputHandler, IUICardDropHandler
    {
        /// <summary>
        /// Each member name is also an animator state name. PlayAnimation adds an _Ace suffix for
        /// the ace slot on every state except IdleDefault.
        /// </summary>
        enum AnimationStates
        {
            IdleEdit,
            IdleDefault,
            EnterEdit,
            ExitEdit,
            IdleEdit_ChevronsUp,
            IdleEdit_ChevronsDown
        }
        Animator                            stateAnimator;
        /// <summary>
        /// Starting at IdleDefault means the first request PlayAnimation accepts is EnterEdit. An
        /// IdleEdit request made before it is dropped.
        /// </summary>
        AnimationStates                     currentAnimation                                    = AnimationStates.IdleDefault;
        UICard                              card;
        FaceValues                          faceValue;
        int                                 companyIndex;
        PlayerCompanyEditVO                 playerCompanyEditVO;
        PlayerUnitVO                        playerUnitVO;
        GameObject                          highlightGO;
        TextMeshProUGUI                     statLabel;
        TextMeshProUGUI                     pinnedStatLabel;
        GameObject                          statContainerGO;
        Image                               noIcon;
        UICardDragManager                   dragManager;
        PromotionHighlightHandler           highlightHandler;
        Transform                           cachedTransform;

        /// <summary>
        /// Static, so the hover sound throttle is shared by every slot, not kept per slot.
        /// </summary>
        static float lastOverSoundTime = float.MinValue;

        /// <summary>
        /// Child objects are looked up by fixed hierarchy paths, so renaming them in the prefab
        /// breaks these lookups. The highlight and the over-cost icon both start hidden.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            cachedTransform = this.transform;
            card = cachedTransform.FindChildComponent<UICard>("UICard");
            stateAnimator = this.GetComponent<Animator>();

            highlightGO = cachedTransform.FindChild("Highlight").gameObject;
            highlightGO.SetActive(false);

            statLabel                                       = cachedTransform.FindChildComponent<TextMeshProUGUI>("Stats/SortedStat/Value");
            pinnedStatLabel                                 = cachedTransform.FindChildComponent<TextMeshProUGUI>("Stats/PinnedStat/Value");
            noIcon                                          = cachedTransform.FindChildComponent<Image>("NoIcon");
            noIcon.enabled                                  = false;
            highlightHandler                                = cachedTransform.FindChildComponent<PromotionHighlightHandler>("PromotionHighlights");
        }

        /// <summary>
        /// Unregisters from dragging and sort events before releasing the card. After this, card is
        /// null and any call that touches it will fail.
        /// </summary>
        public void Dispose()
        {
            if (dragManager != null)
                dragManager.UnregisterDropHandler(this);

            RemoveSortListener();

            if (card != null)
            {
                card.Dispose();
                card = null;
            }
        }


        /// <summary>
        /// Stores what PlayerUnitVO needs for its lookup and then builds the view at once. Every
        /// other public call depends on this having run.
        /// </summary>
        public void Init(FaceValues faceValue, PlayerCompanyEditVO playerCompanyEditVO, int companyIndex, UICardDragManager dragManager)
        {
            this.faceValue = faceValue;
            this.playerCompanyEditVO = playerCompanyEditVO;
            this.companyIndex = companyIndex;
            this.dragManager = dragManager;

            UpdateView();
        }

        /// <summary>
        /// The card is only re-initialised for a filled slot; an empty slot just hides it.
        /// UpdateEditingState(true) then chooses the animated stat state and the drag and drop
        /// registration.
        /// </summary>
        public void UpdateView()
        {
            UpdateStats();
            if (!PlayerUnitVO.IsEmpty)
                card.Init(PlayerUnitVO.PlayerUnitDef);
            ShowCard(!PlayerUnitVO.IsEmpty);
            ShowHighlight(false);
            UpdateEditingState(true);
        }

        /// <summary>
        /// Loads the unit now in this slot into the card and plays its appear effect. UpdateView
        /// runs only when that effect completes.
        /// </summary>
        public void PlaySwapEffect()
        {
            card.Init(PlayerUnitVO.PlayerUnitDef);
            ShowHighlight(false);
            card.PlayAppearEffect(UpdateView);
        }

        /// <summary>
        /// The first label shows the stat of the current sort type, so it is refreshed whenever the
        /// sort changes. The pinned label always shows cost. Each label is prefix text in its own
        /// colour tag, followed by the value in a white tag.
        /// </summary>
        void UpdateStats()
        {
            statLabel.text = "<#a0edff>" + PlayerCompanyEditVO.GetSortTypePrefix(playerCompanyEditVO.SortData.SortType) +
                "<#FFFFFF>" + PlayerCompanyEditVO.GetPlayerUnitValueString(this.PlayerUnitVO, playerCompanyEditVO.SortData);
            pinnedStatLabel.text = "<#ffee9b>" + PlayerCompanyEditVO.GetSortTypePrefix(UnitSortData.SortTypes.Cost) +
                "<#FFFFFF>" + PlayerUnitVO.CostString;
        }
        void OnDrawGizmos()
        {
            RectTransformUtils.DrawCorners(this.transform as RectTransform, Color.blue, 1);
        }
        /// <summary>
        /// Acts only when the visibility actually changes, so repeated calls cost nothing and play
        /// no sound.
        /// </summary>
        public void ShowHighlight(bool show)
        {

            if (highlightGO.activeSelf != show)
            {
                highlightGO.SetActive(show);
                // The sound plays only if more than 0.05 s of fixed time have passed since any
                // slot last played it. For example, a drag that crosses three slots within 0.03 s
                // gives one sound, not three.
                if (show && Time.fixedTime - lastOverSoundTime > 0.05f)
                {
                    AudioManager.PlayAudio("ID_PREGAME_BACK_CLICK");
                    lastOverSoundTime = Time.fixedTime;
                }
            }
        }

        /// <summary>
        /// The promotion highlights follow the card: they get the slot's unit when the card is
        /// shown and null when it is hidden.
        /// </summary>
        public void ShowCard(bool show)
        {
            if (show != card.gameObject.activeSelf)
                card.gameObject.SetActive(show);
            if (show)
            {
                if (highlightHandler != null)
                    highlightHandler.Init(PlayerUnitVO);
            }
            else
            {
                if (highlightHandler != null)
                    highlightHandler.Init(null);
            }
        }

        /// <summary>
        /// The stats are shown only for a filled slot. Anything else asks for ExitEdit, which
        /// PlayAnimation accepts only from IdleEdit. With animate false, the IdleEdit request is
        /// accepted only after EnterEdit or a chevron state, so from IdleDefault it is dropped.
        /// </summary>
        public void ShowStats(bool show, bool animate)
        {
            
            if(show && !PlayerUnitVO.IsEmpty)
            {
                UpdateStats();
                if (animate)
                {
                    PlayAnimation(AnimationStates.EnterEdit);
                }
                else
                {
                    PlayAnimation(AnimationStates.IdleEdit);
                }
            }
            else
            {
                PlayAnimation(AnimationStates.ExitEdit);
            }
        }

        public void UpdateEditingState(bool animate)
        {
            // Only a filled slot can be dragged out. An empty slot can still be a drop target
            // while editing.
            dragEnabled                                     = playerCompanyEditVO.DeckEditingEnabled && !PlayerUnitVO.IsEmpty;
            ShowStats(playerCompanyEditVO.DeckEditingEnabled && !PlayerUnitVO.IsEmpty, animate);
            // subscribe to companyediting

            if (playerCompanyEditVO.DeckEditingEnabled)
            {
                if (dragManager != null)
                    dragManager.RegisterDropHandler(this);
                AddSortListener();
            }
            else
            {
                if (dragManager != null)
                    dragManager.UnregisterDropHandler(this);
                RemoveSortListener();
            }
        }

        /// <summary>
        /// Removing first keeps at most one UpdateStats subscription, however many times editing is
        /// turned on.
        /// </summary>
        public void AddSortListener()
        {
            RemoveSortListener();

            if (playerCompanyEditVO != null)
                playerCompanyEditVO.SortData.SortChangedEvent += UpdateStats;
        }

        public void RemoveSortListener()
        {
            if (playerCompanyEditVO != null)
                playerCompanyEditVO.SortData.SortChangedEvent -= UpdateStats;
        }

        /// <summary>
        /// Works like the single-flag version, but the caller can separately block dragging out and
        /// dropping in. The stat display still depends only on editing being on and the slot being
        /// filled.
        /// </summary>
        public void UpdateEditingState(bool allowDrag, bool allowDrop, bool animateState)
        {
            dragEnabled                                     = playerCompanyEditVO.DeckEditingEnabled && !PlayerUnitVO.IsEmpty && allowDrag;
            ShowStats(playerCompanyEditVO.DeckEditingEnabled && !PlayerUnitVO.IsEmpty, animateState);
            // subscribe to companyediting

            if (playerCompanyEditVO.DeckEditingEnabled && allowDrop)
            {
                if (dragManager != null)
                    dragManager.RegisterDropHandler(this);
                AddSortListener();
            }
            else
            {
                if (dragManager != null)
                    dragManager.UnregisterDropHandler(this);
                RemoveSortListener();
            }
        }

        /// <summary>
        /// The unit is not cached. It is read from the model on every access, so it reflects swaps
        /// at once and needs Init to have set the model.
        /// </summary>
        public PlayerUnitVO PlayerUnitVO
        {
            get { return playerCompanyEditVO.GetCompany(companyIndex).GetUnit(faceValue); }
        }

        public List<PlayerUnitVO> PlayerUnitVOList
        {
            get { return playerCompanyEditVO.GetCompany(companyIndex).GetUnitsInDeck(false); }
        }

        public FaceValues FaceValue
        {
            get { return faceValue; }
        }

        public bool HasUnit
        {
            get { return !PlayerUnitVO.IsEmpty; }
        }

        public UICard Card
        {
            get { return card; }
        }

        /// <summary>
        /// The cost-limit check runs before the empty-slot check. So even an empty slot shows the
        /// over-cost icon and then skips the chevrons.
        /// </summary>
        public void ShowComparison(PlayerUnitVO otherPlayerUnitVO)
        {
            bool needsUp                                    = false,
                 needsDown                                  = false;
            if(playerCompanyEditVO.WillPutDeckOverCost(faceValue, otherPlayerUnitVO.Id))
            {
                noIcon.enabled                              = true;
                return;
            }
            if (!HasUnit)
                return;
            switch (playerCompanyEditVO.SortData.SortType)
            {
                case UnitSortData.SortTypes.Attack:
                    needsUp                                 = PlayerUnitVO.AttackInt < otherPlayerUnitVO.AttackInt;
                    needsDown                               = PlayerUnitVO.AttackInt > otherPlayerUnitVO.AttackInt;
                    break;
                // For cost the direction is reversed: a cheaper incoming unit counts as up. For
                // example, current cost 5 and other cost 3 gives needsUp. For the other stats a
                // higher incoming value counts as up, for example current attack 10 and other 12.
                case UnitSortData.SortTypes.Cost:
                    needsUp                                 = PlayerUnitVO.PlayerUnitDef.Cost > otherPlayerUnitVO.PlayerUnitDef.Cost;
                    needsDown                               = PlayerUnitVO.PlayerUnitDef.Cost < otherPlayerUnitVO.PlayerUnitDef.Cost;
                    break;
                case UnitSortData.SortTypes.Defense:
                    needsUp                                 = PlayerUnitVO.DefenseInt < otherPlayerUnitVO.DefenseInt;
                    needsDown                               = PlayerUnitVO.DefenseInt > otherPlayerUnitVO.DefenseInt;
                    break;
                case UnitSortData.SortTypes.HP:
                    needsUp                                 = PlayerUnitVO.HPInt < otherPlayerUnitVO.HPInt;
                    needsDown                               = PlayerUnitVO.HPInt > otherPlayerUnitVO.HPInt;
                    break;
                case UnitSortData.SortTypes.Recovery:
                    needsUp                                 = PlayerUnitVO.RecoveryInt < otherPlayerUnitVO.RecoveryInt;
                    needsDown                               = PlayerUnitVO.RecoveryInt > otherPlayerUnitVO.RecoveryInt;
                    break;
                case UnitSortData.SortTypes.Level:
                    needsUp                                 = PlayerUnitVO.Level < otherPlayerUnitVO.Level;
                    needsDown                               = PlayerUnitVO.Level > otherPlayerUnitVO.Level;
                    break;
            }
            // Chevrons are only accepted from IdleEdit. A sort type not listed above leaves both
            // flags false, and nothing plays.
            if (needsUp)
            {
                PlayAnimation(AnimationStates.IdleEdit_ChevronsUp);
            }
            else if (needsDown)
                PlayAnimation(AnimationStates.IdleEdit_ChevronsDown);
        }

        /// <summary>
        /// This returns to IdleEdit only from a chevron state or EnterEdit. The over-cost icon is
        /// cleared in any case.
        /// </summary>
        public void HideComparison()
        {
            PlayAnimation(AnimationStates.IdleEdit);
            noIcon.enabled                                  = false;
        }

        /// <summary>
        /// Acts as a small state machine. IdleEdit follows EnterEdit or a chevron state;
        /// IdleDefault follows ExitEdit; EnterEdit follows IdleDefault or ExitEdit; ExitEdit and
        /// the chevrons follow IdleEdit. Any other request is silently ignored, and
        /// currentAnimation keeps its value.
        /// </summary>
        void PlayAnimation(AnimationStates animationState)
        {
            // only play new animation if current animation is okay to be replaced
            switch (animationState)
            {
                case AnimationStates.IdleEdit:
                    if ((currentAnimation != AnimationStates.EnterEdit) && 
                        currentAnimation != AnimationStates.IdleEdit_ChevronsUp && 
                        currentAnimation != AnimationStates.IdleEdit_ChevronsDown)
                        return;
                    break;
                case AnimationStates.IdleDefault:
                    if (currentAnimation != AnimationStates.ExitEdit)
                        return;
                    break;
                case AnimationStates.EnterEdit:
                    if ((currentAnimation != AnimationStates.IdleDefault) && (currentAnimation != AnimationStates.ExitEdit))
                        return;
                    break;
                case AnimationStates.ExitEdit:
                    if (currentAnimation != AnimationStates.IdleEdit)
                        return;
                    break;
                case AnimationStates.IdleEdit_ChevronsUp:
                case AnimationStates.IdleEdit_ChevronsDown:
                    if (currentAnimation != AnimationStates.IdleEdit)
                        return;
                    break;
            }

            // The state is recorded before the animator is told. This state then decides which
            // later requests are allowed.
            currentAnimation = animationState;
            string animationStateString = currentAnimation.ToString();
            if (faceValue == FaceValues.Ace)
                if (
                        (currentAnimation == AnimationStates.IdleEdit) || 
                        (currentAnimation == AnimationStates.EnterEdit) || 
                        (currentAnimation == AnimationStates.ExitEdit) || 
                        (currentAnimation == AnimationStates.IdleEdit_ChevronsDown) || 
                        (currentAnimation == AnimationStates.IdleEdit_ChevronsUp)
                    )
                    animationStateString += "_Ace";
            // The state is played by name hash on layer 0 from normalised time 0, so an accepted
            // request always restarts the clip.
            stateAnimator.Play(Animator.StringToHash(animationStateString), 0, 0f);
        }

        /// <summary>
        /// This is the only way out of EnterEdit. Until it is called, ExitEdit and the chevron
        /// requests are all dropped.
        /// </summary>
        public void OnEditEnterComplete()
        {
            PlayAnimation(AnimationStates.IdleEdit);
        }

        public void OnDefaultEnterComplete()
        {
            PlayAnimation(AnimationStates.IdleDefault);
        }

        /// <summary>
        /// The drag carries this slot, its unit, the deck-view source id and OnCardReturnedHome.
        /// The slot then hides itself, so only the dragged copy is visible.
        /// </summary>
        protected override void BeginDrag(PointerEventData eventData)
        {
            if (dragManager == null)
                return;
            dragManager.BeginDrag(eventData, new UICardDragManager.DragParameters(this, PlayerUnitVO, "SourceIdentifier_DeckView", OnCardReturnedHome));
            // Hide hover state while dragging
            ShowHighlight(false);
            ShowStats(false, true);
            ShowCard(false);
        }

        /// <summary>
        /// Called by the drag manager when the dragged card comes back. It undoes the hiding done
        /// in BeginDrag.
        /// </summary>
        void OnCardReturnedHome(UICardDragManager.DropParameters dropParameters)
        {
            ShowCard(true);
            ShowStats(true, true);
        }

        protected override void PointerDown(PointerEventData eventData)
        {
            base.PointerDown(eventData);
            // Highlights only a filled slot.
            ShowHighlight(true && HasUnit);
        }

        protected override void PointerUp(PointerEventData eventData)
        {
            base.PointerUp(eventData);
            ShowHighlight(false);
        }

        /// <summary>
        /// Hides highlight and stats, then rebuilds the slot with UpdateView once the card's
        /// disappear effect finishes.
        /// </summary>
        public void PlayDisappearEffect(Action completeCallback)
        {
            ShowHighlight(false);
            ShowStats(false, true);
            card.PlayDisappearEffect(
                delegate()
                {
                    UpdateView();
                    if (completeCallback != null)
                        completeCallback();
                });
        }

        public void OnDrop(UICardDragManager.DropParameters dropParameters)
        {
        }

        /// <summary>
        /// Called while a dragged card hovers over this registered drop target.
        /// </summary>
        public void OnOver(UICardDragManager.OverOutParameters overOutParameters)
        {
            ShowHighlight(true);
        }

        public void OnOut(UICardDragManager.OverOutParameters overOutParameters)
        {
            ShowHighlight(false);
        }

        /// <summary>
        /// A touch on a filled slot reports its unit to the drag manager as held, with the
        /// active-deck location.
        /// </summary>
        protected override void TouchOccured()
        {
            base.TouchOccured();
            if (HasUnit)
            {
                dragManager.DispatchCardHeldEvent(QuickViewPopup.UnitLocations.ACTIVE_DECK, PlayerUnitVO);
            }
        }
    }
}
