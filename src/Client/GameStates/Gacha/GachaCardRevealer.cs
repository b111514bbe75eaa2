/*
 * Manages the card slots of a pack-opening view. Init finds children named Card1 to CardN,
 * initializes each GachaCardContainer and subscribes to its events. Reset hands each slot a unit
 * or blanks the extras, and Enter and OnEntered stagger the entry animations and enable clicks.
 * During new-unit reveals it disables every slot and forwards the events outward. After each
 * normal reveal it checks whether all slots are revealed, and it forwards info requests only once
 * they are. Call order is Init, then Reset, then Enter; Dispose unsubscribes and drops the list.
 */
using Core;
using Poker.Shared.DataModel;
using System;
using UnityEngine;

namespace Poker.Client.GameStates.Gacha
{
	public class GachaCardRevealer : MonoBehaviour
	{
		//Public Properties
        public event GachaCardContainer.ShowUnitInfoDelegate RevealNewUnitEvent;
        public event GachaCardContainer.ShowUnitInfoDelegate ShowUnitInfoEvent;
        public event Action AllUnitsRevealedEvent;

		//Protected/Private Properties
        private Animator animator;
        /// <summary>
        /// These lists run in parallel: index i in cardContainers and cardContainerParentAnimators
        /// refers to the same CardN child.
        /// </summary>
        private System.Collections.Generic.List<GachaCardContainer> cardContainers = new System.Collections.Generic.List<GachaCardContainer>(); 
        private System.Collections.Generic.List<Animator> cardContainerParentAnimators = new System.Collections.Generic.List<Animator>(); 
        /// <summary>
        /// Filled by Init, but rebuilt from scratch on every RevealRandomUnit call.
        /// </summary>
        private System.Collections.Generic.List<int> unrevealeadCardIndices = new System.Collections.Generic.List<int>(); 
        

		//Setup
		public void Init(int cardCount)
        {
            animator = GetComponent<Animator>();

            for (int i = 0; i < cardCount; ++i)
            {
                // Children are named from one, so index 0 is "Card1/CardContainer".
                string parentObjectName = "Card" + (i + 1);
                GachaCardContainer cardContainer = GameObjectUtils.FindChildComponent<GachaCardContainer>(transform, parentObjectName + "/CardContainer");
                cardContainerParentAnimators.Add(GameObjectUtils.FindChildComponent<Animator>(transform, parentObjectName));
                cardContainer.Init();
                cardContainer.RevealNewUnitEvent += OnRevealNewUnit;
                cardContainer.RevealingNewUnitEvent += OnRevealingNewUnit;
                cardContainer.ShowUnitInfoEvent += OnShowUnitInfoEvent;
                cardContainer.RevealedEvent += OnUnitRevealed;
                cardContainers.Add(cardContainer);
                unrevealeadCardIndices.Add(i);

            }
        }



        public void Dispose()
        {
            if (cardContainers != null)
            {
                foreach (GachaCardContainer cardContainer in cardContainers)
                {
                    cardContainer.RevealNewUnitEvent -= OnRevealNewUnit;
                    cardContainer.RevealingNewUnitEvent -= OnRevealingNewUnit;
                    cardContainer.ShowUnitInfoEvent -= OnShowUnitInfoEvent;
                    cardContainer.RevealedEvent -= OnUnitRevealed;
                    cardContainer.Dispose();
                }
                cardContainers = null;
            }
            RevealNewUnitEvent = null;
            ShowUnitInfoEvent = null;
            AllUnitsRevealedEvent = null;
        }

        private void EnableCardClicks(bool enabled)
        {
            foreach (GachaCardContainer cardContainer in cardContainers)
            {
                cardContainer.EnableButton(enabled);
            }
        }

        private void OnRevealNewUnit(PlayerUnitVO playerUnitVO)
        {
            // A finished new-unit reveal leaves every slot disabled until ReturnedFromUnitInfo is
            // called.
            EnableCardClicks(false);
            if (RevealNewUnitEvent != null)
            {
                RevealNewUnitEvent(playerUnitVO);
            }

        }
        private void OnRevealingNewUnit()
        {
            // Disables every slot as soon as a new-unit reveal starts, so no other card can be
            // clicked while it plays.
            EnableCardClicks(false);
        }
   

        private void OnShowUnitInfoEvent(PlayerUnitVO playerUnitVO)
        {
            //Disabling this until all units are revealed...
            if (!AllUnitsRevealed)
            {
                // Info requests are dropped until every slot is revealed.
                return;
            }
            EnableCardClicks(true);

            if (ShowUnitInfoEvent != null)
            {
                ShowUnitInfoEvent(playerUnitVO);
            }
        }

        public void ReturnedFromUnitInfo()
        {
            // Re-enables every slot, including unrevealed ones, and re-runs the completion check.
            // This is needed because a new-unit reveal's completion never raises RevealedEvent.
            EnableCardClicks(true);

            TestCompletion();
        }


        public bool RevealRandomUnit()
        {
            //Make a list of cards still available to be revealed
            unrevealeadCardIndices.Clear();
            // The candidate list is rebuilt and then filtered. For example, with 5 slots, 0 and 2
            // revealed and 4 revealing, the list becomes [1, 3]. The int Random.Range excludes its
            // upper bound, so it picks position 0 or 1.
            for (int i = 0; i < cardContainers.Count; ++i)
            {
                unrevealeadCardIndices.Add(i);
            }
            unrevealeadCardIndices.RemoveAll(IsUnitRevealingOrRevealed);
            //None left? return false
            if (unrevealeadCardIndices.Count == 0)
            {
                return false;
            }
            //Pick a card
            int randomIndex = UnityEngine.Random.Range(0, unrevealeadCardIndices.Count);
            int cardContainerIndex = unrevealeadCardIndices[randomIndex];
            //Reveal it
            if (cardContainers[cardContainerIndex] == null)
            {
                return false;
            }
            // IsNewUnit is read before OnClicked, because OnClicked removes the id from the new
            // list; read afterwards, it would report false.
            bool isNewUnit = cardContainers[cardContainerIndex].IsNewUnit;
            cardContainers[cardContainerIndex].OnClicked();
            // Returns false both when nothing is left and when the revealed card was already
            // known, so false alone does not mean every card is revealed.
            return isNewUnit;
        }

        private bool IsUnitRevealingOrRevealed(int cardContainerIndex)
        {
            if (cardContainers[cardContainerIndex] == null)
            {
                // A null slot counts as revealed, so it is never picked.
                return true;
            }
            return cardContainers[cardContainerIndex].Revealing || cardContainers[cardContainerIndex].Revealed;
        }

        public void TestCompletion()
        {
            bool complete = true;
            foreach (GachaCardContainer cardContainer in cardContainers)
            {
                if (cardContainer.Revealed)
                {
                    // Revealed cards replay IdleRevealed on every check, for example after
                    // returning from the unit view.
                    cardContainer.PlayIdle();
                }
                else
                {
                    complete = false;
                }
            }
            //Notify if all cards are revealed
            if (complete && AllUnitsRevealedEvent != null)
            {
                // Raised on every call once all slots are revealed, so subscribers can receive it
                // more than once.
                AllUnitsRevealedEvent();
            }
        }

        public void UpdateUnits()
        {
            foreach (GachaCardContainer cardContainer in cardContainers)
            {
                //Show the new stars
                if (cardContainer.Revealed)
                {
                    cardContainer.PlayIdle();
                }
            }
        }

        private void OnUnitRevealed()
        {
            TestCompletion();
        }

		public void Reset(PlayerUnitVO.List units, StringList newPlayerUnitIds)
		{
            for (int i = 0; i < cardContainers.Count; ++i)
            {
                //Make unused slots blank
                if (i >= units.Count)
                {
                    // Slots beyond the unit count get a null unit and a null id list. For example,
                    // 3 units in 5 slots blanks slots 3 and 4.
                    cardContainers[i].Reset(null, null);
                }
                else
               {
                    cardContainers[i].Reset(units[i], newPlayerUnitIds);
                }
            }
		}

		public void Enter()
		{
			animator.Play("Enter", 0, 0f);
			//Staggare the cards (This is so if we are just coming back to this screen, the cards don't animate at the same time.
            for (int i = 0; i < cardContainers.Count; ++i)
            {
                // Parent animators start Idle at normalized times 0, 0.1, 0.2 and so on.
                cardContainerParentAnimators[i].Play("Idle", 0, i * 0.1f);
            }
		}

        public void OnEntered()
        {
            for (int i = 0; i < cardContainers.Count; ++i)
            {
                cardContainers[i].Entered(i);
            }
        }

		//Properties
        private bool AllUnitsRevealed
        {
            get
            {
            	// With no containers the loop never runs, so this reports true.
            	foreach (GachaCardContainer cardContainer in cardContainers)
            	{
				    if (!cardContainer.Revealed)
				    {
					    return false;
				    }
			    }
			    return true;
            }
        }

        public GameObject GetCardContainerFromPlayerUnitVO(PlayerUnitVO playerUnitVO)
        {
            for (int i = 0; i < cardContainers.Count; ++i)
            {
                GachaCardContainer cardContainer = cardContainers[i];
                // Matches the PlayerUnitVO given to Reset using ==, and returns null when no slot
                // holds it.
                if (cardContainer != null && cardContainer.PlayerUnitVO == playerUnitVO)
                {
                    return cardContainer.gameObject;
                }
            }
            return null;
        }
	}
}
