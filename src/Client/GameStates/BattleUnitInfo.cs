/*
 * Panel showing the details of one battle card: the unit card, name, star tier, class, attack,
 * progressive skill with a segmented meter, and either suit and face value or a joker mark. Init
 * must run once to cache every child by path, including seven stars and five meter ticks. Show
 * fills all fields for a card model and plays Enter when hidden, or Update when already open; it
 * also registers Hide with the escape key handler. Hide raises Hidden, removes the listener, plays
 * Exit and clears the current card. Update calls Hide when a touch ends anywhere except on the
 * Card layer.
 */
using System;
using System.Collections.Generic;
using Core;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates
{
    /// <summary>
    /// Battle view unit info
    /// </summary>
    public class BattleUnitInfo : MonoBehaviour
    {
        /// <summary>
        /// Animator states
        /// </summary>
        private enum AnimationStates
        {
            /// <summary>
            /// These member names must match the animator's state names, because PlayAnimation
            /// plays them by ToString().
            /// </summary>
            IdleOff,
            Enter,
            Update,
            Exit
        }

        /// <summary>
        /// Called when unit info panel is hidden
        /// </summary>
        public delegate void HiddenHandler();

        /// <summary>
        /// Event fired when hidden
        /// </summary>
        public event HiddenHandler Hidden;

        /// <summary>
        /// The animator component
        /// </summary>
        private Animator animator;

        /// <summary>
        /// The unit card component
        /// </summary>
        private UICard uiCard;

        /// <summary>
        /// The name object
        /// </summary>
        private TextMeshProUGUI nameLabel;

        /// <summary>
        /// The type label object
        /// </summary>
        private TextMeshProUGUI typeLabel;

        /// <summary>
        /// The attack label object
        /// </summary>
        private TextMeshProUGUI atkLabel;

        /// <summary>
        /// The skill label text
        /// </summary>
        private TextMeshProUGUI skillLabel;

        /// <summary>
        /// The skill name
        /// </summary>
        private TextMeshProUGUI skillName;

        /// <summary>
        /// The skill description label
        /// </summary>
        private TextMeshProUGUI skillDescLabel;

        /// <summary>
        /// The skill icon
        /// </summary>
        private Image skillIcon;

        /// <summary>
        /// The progressive skill container
        /// </summary>
        private GameObject progressiveSkillContainer;

        /// <summary>
        /// The skill meter fill object
        /// </summary>
        private Image skillMeterFill;

        /// <summary>
        /// The skill meter fill width
        /// </summary>
        private float skillMeterWidth;

        /// <summary>
        /// The suit image
        /// </summary>
        private Image suitImage;

        /// <summary>
        /// The face value label object
        /// </summary>
        private TextMeshProUGUI faceValueLabel;
        
        /// <summary>
        /// The Joker symbol
        /// </summary>
        private Image jokerImage;

        /// <summary>
        /// The list of star container objects
        /// </summary>
        private List<GameObject> starContainers = new List<GameObject>();

        /// <summary>
        /// The list of ON star object containers
        /// </summary>
        private List<GameObject> onStars = new List<GameObject>();

        /// <summary>
        /// The list of skill meter tick marks
        /// </summary>
        private List<RectTransform> skillMeterProgressTicks = new List<RectTransform>();

        /// <summary>
        /// True if unit info is active
        /// </summary>
        private bool currentlyActive = false;

        /// <summary>
        /// The current card model
        /// </summary>
        private CardModel currentCardModel;

        /// <summary>
        /// The cached transform
        /// </summary>
        private Transform cachedTransform;

        /// <summary>
        /// Gets the CardModel associated with the active card
        /// </summary>
        public CardModel CurrentCardModel
        {
            // Null while the panel is hidden, because Hide clears it.
            get { return currentCardModel; }
        }

        /// <summary>
        /// Gets if this component is currently active and showing
        /// </summary>
        public bool CurrentlyActive
        {
            get { return currentlyActive; }
        }

        /// <summary>
        /// Initializes data
        /// </summary>
        public void Init()
        {
            cachedTransform = transform;
            // The animator is on the Content child, not on this object.
            animator = GameObjectUtils.FindChildComponent<Animator>( cachedTransform, "Content" );

            RectTransform content =  GameObjectUtils.FindChildComponent<RectTransform>( cachedTransform, "Content/BattleStatsWidget" );
            
            uiCard = GameObjectUtils.FindChildComponent<UICard>( content, "UICard" );
            nameLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( content, "Name" );

            // init star containers
            for ( int i = 1; i <= 7; i++ )
            {
                // Stars are found as Star1 to Star7, so list index 0 holds Star1.
                starContainers.Add( content.FindChild( "StarsContainer/Star" + i.ToString() ).gameObject );
                onStars.Add( content.FindChild( "StarsContainer/Star" + i.ToString() + "/StarOn" ).gameObject );
            }

            typeLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( content, "Type" );

            // An empty argument is passed so only the caption text appears here; the number goes
            // into ATKValue.
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>( content, "BattleStats/ATKLabel" ).text = Localization.Get( "attack_label", new StringList() { string.Empty } );
            atkLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( content, "BattleStats/ATKValue" );

            GameObjectUtils.FindChildComponent<TextMeshProUGUI>( content, "Skills/SkillLabel" ).text = Localization.Get( "skill_label" );
            skillName = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( content, "Skills/SkillName" );
            skillDescLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( content, "Skills/SkillValue" );
            // Found from the root rather than from content, through the same BattleStatsWidget
            // path.
            skillIcon = GameObjectUtils.FindChildComponent<Image>( cachedTransform, "Content/BattleStatsWidget/CardSkill/SkillBacking/SkillIcon" );

            progressiveSkillContainer = content.FindChild( "CardSkill" ).gameObject;
            RectTransform progressiveSkillMeter = GameObjectUtils.FindChildComponent<RectTransform>( progressiveSkillContainer.transform, "Meter" );
            skillMeterFill = GameObjectUtils.FindChildComponent<Image>( progressiveSkillMeter, "Mask/FillContainer/Fill" );
            // The fill width is read once here, and InitSkillMeter divides this full meter length
            // into segments.
            skillMeterWidth = GameObjectUtils.FindChildComponent<RectTransform>( progressiveSkillMeter, "Mask/FillContainer/Fill" ).rect.width;
            // The five ticks mark the segment borders of a meter with up to six segments;
            // InitSkillMeter places or hides them for each card.
            for ( int i = 1; i <= 5; i++ )
            {
                // get skill green tick markers
                skillMeterProgressTicks.Add( GameObjectUtils.FindChildComponent<RectTransform>( progressiveSkillMeter, "Tick" + i.ToString() ) );
            }

            suitImage = GameObjectUtils.FindChildComponent<Image>( content, "SuitContainer/Suit" );
            faceValueLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( content, "SuitContainer/Value" );
            jokerImage = GameObjectUtils.FindChildComponent<Image>( content, "SuitContainer/Joker" );

            // The object is switched on here; after this, showing and hiding is done by the
            // Content animator, not by SetActive.
            if ( !gameObject.activeSelf )
            {
                gameObject.SetActive( true );
            }
        }

        /// <summary>
        /// Called when battle UI is cleaned up
        /// </summary>
        public void Dispose()
        {
            // The null check lets Dispose run more than once without disposing the card twice.
            if ( uiCard != null )
            {
                uiCard.Dispose();
                uiCard = null;
            }

            suitImage.sprite = null;
            // Removes the escape listener in case the panel is disposed while it is still showing.
            ESCKeyHandler.RemoveListener( Hide );
        }

        /// <summary>
        /// Shows the unit info
        /// </summary>
        /// <param name="cardModel">The card model associated</param>
        public void Show( CardModel cardModel )
        {
            // only show if not currently active or updating to another info piece
            if ( currentlyActive && currentCardModel == cardModel )
            {
                // Tapping the card already shown does nothing, so its animation is not restarted.
                return;
            }

            // set current info card
            currentCardModel = cardModel;

            PlayerUnitVO unit = cardModel.PlayerUnitBattleModel.PlayerUnitVO;

            // update card
            uiCard.Init( unit.PlayerUnitDef );

            // update labels
            nameLabel.text = Localization.Get( unit.UnitDef.DisplayNameId );

            // show correct number of stars
            int starCount = unit.PlayerUnitDef.Tier;
            for ( int i = 0; i < 7; ++i )
            {
                int starIndex = i + 1;
                // With Tier 3, Star1 to Star3 are active and Star4 to Star7 hidden; a tier of 7 or
                // more shows all seven.
                starContainers[i].SetActive( starIndex <= starCount );                
            }
            
            // The class enum name is lower-cased into the key, so a class X reads the key
            // unit_class_x.
            typeLabel.text = Localization.Get( "unit_class_" + unit.PlayerUnitDef.UnitClass.ToString().ToLower() );

            atkLabel.text = unit.AttackString;

            // populate skill info
            bool hasSkill = false;
            // A skill item and a non-empty skill id are both needed before the definition is
            // looked up.
            if ( unit.PlayerUnitDef.ProgressiveSkillItem != null && !String.IsNullOrEmpty( unit.PlayerUnitDef.ProgressiveSkillItem.SkillId ))
            {
                SkillDef skillDef = SkillManager.FindSkillDef( unit.PlayerUnitDef.ProgressiveSkillItem.SkillId );

                if ( skillDef != null )
                {
                    skillName.text = Localization.Get( skillDef.AnnounceTitle );
                    skillDescLabel.text = Localization.Get( skillDef.AnnounceDescription );
                    progressiveSkillContainer.SetActive( true );

                    // set meter fill
                    skillMeterFill.fillAmount = (float)cardModel.ProgressionCount / (float)cardModel.ProgressionMax;

                    // The fill set just above is ProgressionCount / ProgressionMax, so 2 of 4
                    // gives 0.5. InitSkillMeter reads currentCardModel, which is why it must be
                    // assigned earlier in Show.
                    InitSkillMeter();

                    // flag has skill if found, otherwise default to no skill
                    hasSkill = true;
                }
            }

            // A missing skill item, an empty id or an unknown definition all show the localized
            // none text and hide the meter.
            if ( !hasSkill )
            {
                skillName.text = Localization.Get( "none" );
                skillDescLabel.text = string.Empty;
                progressiveSkillContainer.SetActive( false );
            }

            // A joker shows only the joker image; the face label and suit image are disabled, not
            // cleared.
            if ( cardModel.FaceValue == FaceValues.Joker )
            {
                // JOKER - no suit, just a joker
                jokerImage.enabled = true;
                faceValueLabel.enabled = false;
                suitImage.enabled = false;
            }
            else
            {
                // show correct face and suit icons
                faceValueLabel.text = PokerManager.GetFaceValueString( cardModel.FaceValue );
                // The suit enum name completes the sprite path, so sprite names must match the
                // Suit values.
                suitImage.sprite = ResourceManager<Sprite>.LoadAndGet( "Card/Suits/Suit_" + cardModel.Suit.ToString() );

                jokerImage.enabled = false;
                faceValueLabel.enabled = true;
                suitImage.enabled = true;
            }

            // animate
            if ( currentlyActive )
            {
                // Moving straight from one card to another plays Update instead of entering again.
                PlayAnimation( AnimationStates.Update );
            }
            else
            {
                PlayAnimation( AnimationStates.Enter );
            }

            // update ACTIVE state
            currentlyActive = true;
            // Added on every Show, including switches between cards; Hide and Dispose remove it.
            ESCKeyHandler.AddListener( Hide );
        }
        
        /// <summary>
        /// Initializes the skill meter
        /// </summary>
        private void InitSkillMeter()
        {
            // divide the width by number of segments           
            float meterFillWidth = skillMeterWidth / currentCardModel.ProgressionMax;

            // Example with ProgressionMax 4 and a meter 200 wide: each segment is 50. Ticks 0 to 2
            // are placed at x = -50, 0 and 50, and ticks 3 and 4 are hidden.
            for ( int i = 0; i < 5; ++i )
            {
                // determine if tick markers should be shown
                if ( i < currentCardModel.ProgressionMax - 1 )
                {
                    // position marker along meter fill
                    Vector2 position = skillMeterProgressTicks[i].anchoredPosition;
                    // Subtracting half the meter width measures each position from the meter's
                    // middle rather than its left edge.
                    position.x = ( ( i + 1 ) * meterFillWidth ) - ( skillMeterWidth * 0.5f );

                    skillMeterProgressTicks[i].anchoredPosition = position;
                    skillMeterProgressTicks[i].gameObject.SetActive( true );
                }
                else
                {
                    // hide tick marker
                    skillMeterProgressTicks[i].gameObject.SetActive( false );
                }
            }


            // set custom skill icon
            if ( currentCardModel.HasProgressiveSkill )
            {
                // The icon is shown even if no sprite loads, in which case it keeps the sprite it
                // had before.
                skillIcon.gameObject.SetActive( true );

                string iconPath = SkillManager.FindSkillIconPath( currentCardModel.ProgressiveSkillModel.Def.SkillIcon );
                if ( !string.IsNullOrEmpty( iconPath ))
                {
                    // Loaded straight from Resources; an empty path or a missing sprite leaves the
                    // earlier sprite in place.
                    Sprite skillSprite = Resources.Load<Sprite>( iconPath );
                    if ( skillSprite != null )
                    {
                        skillIcon.sprite = skillSprite;
                    }
                }
            }
            else
            {
                skillIcon.gameObject.SetActive( false );
            }
        }

        /// <summary>
        /// Hides the unit info when a touch ends outside of a card
        /// </summary>
        private void Update()
        {
            if ( !currentlyActive )
            {
                return;
            }

            // A touch that ends on the Card layer is ignored here, so touching a card does not
            // close the panel.
            if ( TouchTracker.HasTouchPhaseOccurred( TouchPhase.Ended ) && !TouchTracker.HasTouchPhaseOccurredForLayer( TouchPhase.Ended, LayerMask.NameToLayer( "Card" )))
            {
                Hide();
            }           
        }

        /// <summary>
        /// Hides the unit info
        /// </summary>
        public void Hide()
        {
            // do nothing if currently not visible
            if ( !currentlyActive )
            {
                return;
            }

            if ( Hidden != null )
            {
                // Hidden is raised before any state changes, so handlers still see CurrentlyActive
                // as true and the old CurrentCardModel.
                Hidden();
            }

            ESCKeyHandler.RemoveListener( Hide );

            // play animation
            PlayAnimation( AnimationStates.Exit );
            
            // Clearing both lets the next Show of any card, even the same one, get past its early
            // return and play Enter.
            currentlyActive = false;
            currentCardModel = null;
        }

        /// <summary>
        /// Plays an animation
        /// </summary>
        /// <param name="animationState">The animation state to play</param>
        private void PlayAnimation( AnimationStates animationState )
        {
            // Plays on layer 0 from normalized time 0, so asking for the same state again restarts
            // it.
            animator.Play( animationState.ToString(), 0, 0 );
        }
    }
}
