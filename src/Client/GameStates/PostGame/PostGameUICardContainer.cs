/*
 * Wraps one card on the post-game table. Init binds a player unit to its UICard, shows or hides
 * the chip mastery bonus and picks its chip sprite. ChangeState drives the card's Animator through
 * a fixed reveal order. Listeners learn of taps through Clicked, and of finished entry or reveal
 * through Entered and Revealed; each passes this container.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Poker.Client.Audio;
using Poker.Client.UI;
using Poker.Shared.DataModel;


namespace Poker.Client.GameStates.PostGame
{
	public class PostGameUICardContainer : Core.DALVERONestedInputHandler
	{
        #region Fields, Properties, and Event Delegates
        //components
        private Animator animator;

        //data
		private PlayerUnitVO playerUnitVO;

        //children objects
        public UICard card;

        //gameobjects
        GameObject chipMasteryBonusGO;

        //data
        private bool useBlackChips;
		/// <summary>
		/// Starts as IdleOff, the enum's default value, and IdleOff is the only state from which
		/// Enter is accepted.
		/// </summary>
		private AnimationStates currentAnimationState;

        #endregion

        #region Public Interface

        //-------------------------------------------------------------
        public void Init( PlayerUnitVO playerUnitVO, bool chipMasteryReward )
		{
			this.playerUnitVO = playerUnitVO;
			dragEnabled = false;

			// init the responsive card controller
			
			card = Core.GameObjectUtils.FindChildComponent<UICard>( transform, "UICard" );
			card.Init( this.playerUnitVO.UnitDef );

			useBlackChips = PlayerModel.Instance.InitialChipDelta > 0;

			chipMasteryBonusGO = transform.FindChild( "ChipBonus" ).gameObject;
				// The bonus badge is visible only for cards flagged as chip mastery rewards.
				chipMasteryBonusGO.SetActive( chipMasteryReward );

			// A positive InitialChipDelta swaps the chip icon to the black sprite; otherwise the
			// sprite already set on the prefab is kept.
			if( useBlackChips )
			{
				chipMasteryBonusGO.transform.FindChild( "ChipMasteryIcon/Chip" ).GetComponent<Image>().sprite = Core.ResourceManager<Sprite>.LoadAndGet( "UI/Battle/ChipSprites/icon_chip_black" );
			}

			animator = GetComponent<Animator>();
		}

        //-------------------------------------------------------------
        public void EnableClick( bool enabled )
        {
            touchEnabled = enabled;
        }

        //-------------------------------------------------------------
        public void ChangeState( AnimationStates animationState )
        {
			//make sure this is a valid state change
			switch( animationState )
			{
				// Only these moves are played: IdleOff to Enter, Enter to TapMe, TapMe to
				// NewCardReveal or RevealNormal, and either reveal to IdleRevealed. Any other
				// request, including IdleOff, returns without touching the animator; for example,
				// RevealNormal while still in Enter is ignored.
				case AnimationStates.Enter:
					if( currentAnimationState != AnimationStates.IdleOff )
					{
						return;
					}
					break;
				case AnimationStates.IdleRevealed:
					if( ( currentAnimationState != AnimationStates.NewCardReveal ) && ( currentAnimationState != AnimationStates.RevealNormal ) )
					{
						return;
					}
					break;
				case AnimationStates.NewCardReveal:
				case AnimationStates.RevealNormal:
					if( currentAnimationState != AnimationStates.TapMe )
					{
						return;
					}
					break;
				case AnimationStates.TapMe:
					if( currentAnimationState != AnimationStates.Enter )
					{
						return;
					}
					break;
				default:
					return;
			}

			// The enum name is used as the Animator state name and played from its first frame on
			// layer 0. The state is recorded only after a legal move.
			animator.Play( animationState.ToString(), 0, 0.0f );
			currentAnimationState = animationState;
        }

        //-------------------------------------------------------------
		public void OnPlayEnterSound()
		{
			AudioManager.PlayAudio( "ID_CARDDROP_08" );
        }

		//-------------------------------------------------------------
		public void OnPlayStandardRevealSound()
		{
			AudioManager.PlayAudio( "ID_CARD_REVEAL_KNOWN" );
        }

		//-------------------------------------------------------------
		public void OnPlayNewRevealSound()
		{
			// The sound comes from the unit itself, so each new unit can have its own reveal
			// audio.
			AudioManager.PlayAudio( playerUnitVO.RevealAudioQueue );
        }

        //-------------------------------------------------------------
        private void OnEntered()
        {
            if( Entered != null )
            {
                Entered( this );
            }
        }

        //-------------------------------------------------------------
        protected override void TouchOccured()
        {
			// Base handling runs first, then listeners get this container.
			base.TouchOccured ();

            if( Clicked != null )
            {
                Clicked( this );
            }
        }

		//-------------------------------------------------------------
		private void OnNormalRevealComplete()
		{
			// Normal and new-card reveals both end in the same Revealed event, so listeners cannot
			// tell them apart from the event alone.
			if( Revealed != null )
			{
				Revealed( this );
			}
        }

		//-------------------------------------------------------------
		private void OnNewCardRevealComplete()
		{
			if( Revealed != null )
			{
				Revealed( this );
			}
        }

        //-------------------------------------------------------------
        public void Dispose()
        {
			if( card != null )
			{
				card.Dispose();
				card = null;
			}
		}

		//-------------------------------------------------------------
		public PlayerUnitVO PlayerUnitVO
		{
			get
			{
				return playerUnitVO;
			}
		}

		public enum AnimationStates
		{
			IdleOff,
			Enter,
			IdleRevealed,
            NewCardReveal,
            RevealNormal,
            TapMe
		}

        public event EventDelegate Clicked;
        public event EventDelegate Entered;
		public event EventDelegate Revealed;

        public delegate void EventDelegate( PostGameUICardContainer cardContainer );

        #endregion
    }
}
