/*
 * Popup that describes a triggered card skill and lets the player use it or cancel it. Init caches
 * the animator, the labels and the caret once, and it must run before Show. Show fills the name,
 * description and cooldown from the card's progressive skill, plays Enter, and moves the caret
 * sideways until it sits over the card. OnUse and OnCancel record the choice and start Exit.
 * HideComplete, reached after the exit animation, deactivates the panel and reports the recorded
 * choice and card through Closed.
 */
using System;
using Core;
using Poker.Client.GameStates.Battle;
using Poker.Client.UI;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates
{
    /// <summary>
    /// Displays info about a triggerd skill
    /// </summary>
    public class SkillTriggeredInfo : MonoBehaviour
    {
        /// <summary>
        /// Animation states enum
        /// </summary>
        public enum AnimationStates
        {
            /// <summary>
            /// Main container showing
            /// </summary>
            Enter,

            /// <summary>
            /// Main container hiding
            /// </summary>
            Exit,

            /// <summary>
            /// Container not shown
            /// </summary>
            Idle
        }

        /// <summary>
        /// Delegate for close event
        /// </summary>
        /// <param name="activateSkill">True if skill is activated, false otherwise</param>
        /// <param name="cardView">The associated card</param>
        public delegate void ClosedHandler( bool activateSkill, CardView cardView );

        /// <summary>
        /// Event fired when skill info is closed
        /// </summary>
        public event ClosedHandler Closed;

        /// <summary>
        /// The Enter animation name
        /// </summary>
        private const string ENTER_ANIMATION = "Enter";

        /// <summary>
        /// The Exit animation name
        /// </summary>
        private const string EXIT_ANIMATION = "Exit";

        /// <summary>
        /// The animator
        /// </summary>
        private Animator animator;

        /// <summary>
        /// The skill name text label
        /// </summary>
        private TextMeshProUGUI skillNameText;

        /// <summary>
        /// The skill description text label
        /// </summary>
        private TextMeshProUGUI skillDescriptionText;

        /// <summary>
        /// The skill cooldown text label
        /// </summary>
        private TextMeshProUGUI skillCooldownText;

        /// <summary>
        /// The skill info caret transform
        /// </summary>
        private Transform skillCaret;

        /// <summary>
        /// The associated card view
        /// </summary>
        private CardView cardView;

        /// <summary>
        /// True if skill should be activated, false otherwise
        /// </summary>
        private bool activated;

        /// <summary>
        /// The cached transform
        /// </summary>
        private Transform cachedTransform;

        /// <summary>
        /// Initializes component data
        /// </summary>
        public void Init()
        {
            // Each child is found once by path here; Show, Hide and HideComplete all use these
            // fields without checking them.
            cachedTransform = transform;
            animator = cachedTransform.GetComponent<Animator>();
            skillNameText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "Content/SkillStatsWidget/SkillName" );
            skillDescriptionText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "Content/SkillStatsWidget/Skills/SkillDescription" );
            skillCooldownText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "Content/SkillStatsWidget/Skills/SkillCooldown" );
            skillCaret = cachedTransform.FindChild( "Content/Caret" );
        }

        /// <summary>
        /// Shows the skill info panel with associated skill info
        /// </summary>
        /// <param name="cardView">The associated card view</param>
        public void Show( CardView cardView )
        {
            this.cardView = cardView;
            // The card must have a progressive skill model, because its Def supplies the
            // localization keys below.
            SkillDef skillDef = cardView.CardModel.ProgressiveSkillModel.Def;

            skillNameText.text = Localization.Get( skillDef.AnnounceTitle );            
            skillDescriptionText.text = Localization.Get( skillDef.AnnounceDescription );
            // The cooldown shown is the card's ProgressionMax, passed as the single argument of
            // the cooldown text.
            skillCooldownText.text = Localization.Get( "battle_ui_skill_cooldown", new StringList() { cardView.CardModel.ProgressionMax.ToString() } );

            gameObject.SetActive( true );
            animator.Play( Animator.StringToHash(ENTER_ANIMATION) );
            // Update(0) applies the Enter state at once, before the caret is moved.
            animator.Update(0);

            // calculate position
            RectTransform rectTransform = skillCaret.GetComponent<RectTransform>();
            // Only x is replaced further down, so the caret keeps its own height and depth and
            // lines up with the card only horizontally.
            Vector3 originalPos = rectTransform.position;
            // The card is placed by the battle camera and the caret by the UI camera. The card
            // position therefore goes from world to screen through the battle camera, then from
            // screen to a point on the caret's parent rectangle through the UI camera.
            Vector3 targetPos = cardView.transform.position;
            
            // get camera
            Camera camera = GameObject.Find( "BattleView/PokerView/Camera" ).GetComponent<Camera>();

            // convert world to screen
            Vector3 screenPos = camera.WorldToScreenPoint( targetPos );

            // convert screen to ui            
            Vector3 result = Vector3.zero;
            RectTransformUtility.ScreenPointToWorldPointInRectangle( skillCaret.transform.parent as RectTransform, screenPos, UIContainer.Instance.UICamera, out result );
            
            // build new position
            originalPos.x = result.x;

            // reassign position
            rectTransform.position = originalPos;
        }

        /// <summary>
        /// Hides the skill info panel
        /// </summary>
        public void Hide()
        {
            // This only starts the exit; the panel stays active and Closed is not raised until
            // HideComplete runs.
            animator.Play( Animator.StringToHash( EXIT_ANIMATION ) );
            animator.Update( 0 );
        }

        /// <summary>
        /// Called once the hide animation is complete
        /// </summary>
        public void HideComplete()
        {
            gameObject.SetActive( false );

            if ( Closed != null )
            {
                // activated holds the choice from whichever of OnUse or OnCancel ran last, and the
                // stored card is passed back so the handler knows which card the choice applies
                // to.
                Closed( activated, cardView );
            }
        }

        /// <summary>
        /// Called when the Cancel button is pressed
        /// </summary>
        public void OnCancel()
        {
            // Cancel and Use differ only in this flag, which HideComplete later passes to Closed.
            activated = false;

            Hide();
        }

        /// <summary>
        /// Called when the Use button is pressed
        /// </summary>
        public void OnUse()
        {
            activated = true;

            Hide();
        }
    }
}
