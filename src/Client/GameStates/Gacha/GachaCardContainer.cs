/*
 * One card slot in the pack-opening view. Reset binds a PlayerUnitVO and the list of new unit ids,
 * or blanks the slot for null. Entered plays a staggered idle and enables clicks. The first click
 * reveals the card with either the new-card animation, particles and reveal audio, or the normal
 * reveal. OnSimpleRevealComplete or OnFirstTimeRevealComplete, called from outside when the reveal
 * ends, set the revealed flag. Events tell the parent when a new-unit reveal starts or finishes,
 * when a normal reveal finishes and when a revealed card is clicked.
 */
using Core;
using Poker.Client.Audio;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates.Gacha
{
	public class GachaCardContainer : MonoBehaviour
	{
		//Public Properties
        public event Action RevealingNewUnitEvent;
        public event ShowUnitInfoDelegate RevealNewUnitEvent;
        public event ShowUnitInfoDelegate ShowUnitInfoEvent;
        public event Action RevealedEvent;

		//Protected/Private Properties
        private Button button;
        private UICard card;
        private Animator animator;
        private PlayerUnitVO playerUnitVO;
        /// <summary>
        /// revealing is true from the click until a reveal-complete call, and revealed is true
        /// after it. GachaCardRevealer reads both to skip these cards when picking one at random.
        /// </summary>
        private bool revealing;
        private bool revealed;
        /// <summary>
        /// MarkAsViewed edits this list in place. GachaCardRevealer.Reset passes the same list to
        /// every slot, so a unit id counts as new only on the first slot that reveals it.
        /// </summary>
        private StringList newPlayerUnitIds;
        private ParticleSystem newCardRevealParticles;

		//Setup
		public void Init()
		{
            card = GameObjectUtils.FindChildComponent<UICard>(transform, "UICard");
            button = GetComponent<Button>();
            EnableButton(false);
            animator = GetComponent<Animator>();
            newCardRevealParticles = GameObjectUtils.FindChildComponent<ParticleSystem>(transform, "Particles/FX_NewCardReveal");
		}

        public void Dispose()
        {
            if (card != null)
            {
                card.Dispose();
                card = null;
            }
            RevealNewUnitEvent = null;
            ShowUnitInfoEvent = null;
            RevealedEvent = null;
        }

		public void Reset(PlayerUnitVO playerUnitVO, StringList newPlayerUnitIds)
		{
            this.playerUnitVO = playerUnitVO;
            revealed = false;
            revealing = false;
            this.newPlayerUnitIds = newPlayerUnitIds;
            //Handle an empty slot
            if (playerUnitVO == null)
            {
                // An empty slot disables the card's parts instead of initializing it with a unit
                // definition.
                card.EnableAll(false);
            }
            else
            {
                card.EnableAll(true);
                card.Init(playerUnitVO.PlayerUnitDef);
            }
		}

		public void Entered(int index)
		{
            // The start time is 0.1 × index of the normalized idle animation. Slot 0 starts at 0
            // and slot 3 at 0.3, so cards do not move in unison.
            PlayAnimation("Idle", 0.1f * index);
            EnableButton(true);
		}

        public void OnClicked()
        {
            // The button is off while the reveal plays. Only the normal reveal's completion turns
            // it back on here; the new-card path leaves that to the revealer.
            EnableButton(false);
            if (!revealed)
            {
                if (IsNewUnit)
                {
                    OnFirstTimeRevealStarted();
                    // Marked right after the IsNewUnit check, so this id stops counting as new for
                    // any slot sharing the list.
                    MarkAsViewed();
                    PlayAnimation("NewCardReveal");
                    newCardRevealParticles.Play();
                }
                else
                {
                    PlayAnimation("RevealNormal");
                    AudioManager.PlayAudio("ID_CARD_REVEAL_KNOWN");
                }
                revealing = true;
            }
            else
            {
                //Send it out for viewing
                if (ShowUnitInfoEvent != null)
                {
                    ShowUnitInfoEvent(playerUnitVO);
                }
            }
        }

        public bool IsNewUnit
        {
            get
            {
                // IndexOf returns -1 when the id is absent, so the unit is new only if its
                // definition id is still in the list.
                return newPlayerUnitIds.IndexOf(playerUnitVO.PlayerUnitDef.Id) != -1;
            }
        }

        private void MarkAsViewed()
        {
            newPlayerUnitIds.Remove(playerUnitVO.PlayerUnitDef.Id);
        }

        public void OnSimpleRevealComplete()
        {
            revealed = true;
            revealing = false;
            PlayIdle();
            // Re-enabled only on the normal path. After a new-card reveal, the parent keeps all
            // clicks off until the unit view returns.
            EnableButton(true);
            if (RevealedEvent != null)
            {
                RevealedEvent();
            }
        }

        public void OnFirstTimeRevealComplete()    
        {
            revealed = true;
            revealing = false;
            //Send it out for viewing
            if (RevealNewUnitEvent != null)
            {
                RevealNewUnitEvent(playerUnitVO);
            }
        }

        public void OnFirstTimeRevealStarted()    
        {
            if (RevealingNewUnitEvent != null)
            {
                RevealingNewUnitEvent();
            }
            AudioManager.PlayAudio(playerUnitVO.RevealAudioQueue);
        }

        public void PlayIdle()    
        {
            PlayAnimation("IdleRevealed");
        }

        private void PlayAnimation(string animationName)
        {
            animator.Play(animationName, 0, 0f);
        }

        private void PlayAnimation(string animationName, float time)
        {
            animator.Play(animationName, 0, time);
        }

        public void EnableButton(bool enabled)
        {
            button.interactable = enabled;
        }

		//Properties
        public bool Revealed
        {
            get
            {
                return revealed;
            }
        }

        public bool Revealing
        {
            get
            {
                return revealing;
            }
        }

        public PlayerUnitVO PlayerUnitVO
        {
            get
            {
                return playerUnitVO;
            }
        }

        //Delegates
        public delegate void ShowUnitInfoDelegate(PlayerUnitVO playerUnitVO);
	}
}
