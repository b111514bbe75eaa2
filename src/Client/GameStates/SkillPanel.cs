/*
 * Panel that slides in when a skill can be started and raises Attack when its attack button is
 * pressed. Show(true) activates the object before it plays Enter, because the Animator on an
 * inactive object cannot play. Show(false) only plays Exit and leaves deactivation to
 * OnExitComplete at the end of the fade.
 */
using System;
using Core;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates
{
    /// <summary>
    /// Skill panel shown when a skill can be initiated
    /// </summary>
    public class SkillPanel : MonoBehaviour
    {
        /// <summary>
        /// Delegate for Attack button click
        /// </summary>
        public delegate void AttackHandler();

        /// <summary>
        /// Event fired when attack button is clicked
        /// </summary>
        public event AttackHandler Attack;

        /// <summary>
        /// First frame
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Shows the skill panel
        /// </summary>
        /// <param name="show">Show or hide</param>
        public void Show( bool show )
        {
            if ( show )
            {
                gameObject.SetActive( show );
                Animator animator = GetComponent<Animator>();
                animator.Play( Animator.StringToHash( "Enter" ), 0 );
                // Update(0) applies the first pose of the new state at once, so the panel is not
                // drawn for a frame in its old pose.
                animator.Update( 0.0f );
            }
            else
            {
                Animator animator = GetComponent<Animator>();
                // The object stays active here so the Exit animation can run to its end.
                animator.Play( Animator.StringToHash( "Exit" ), 0 );
                animator.Update( 0.0f );
            }
        }

        /// <summary>
        /// Called after the fade out animation has completed
        /// </summary>
        public void OnExitComplete()
        {
            gameObject.SetActive( false );
        }

        /// <summary>
        /// Enables or disables the attack button
        /// </summary>
        /// <param name="enable"></param>
        public void EnableAttackButton( bool enable )
        {
            // The button is looked up by path on every call rather than cached.
            GameObjectUtils.FindChildComponent<Button>( transform, "AttackButtonContainer/Button" ).interactable = enable;
        }

        /// <summary>
        /// Called when the attack button is clicked
        /// </summary>
        public void OnClickAttack()
        {
            // Nothing happens when no handler is subscribed.
            if ( Attack != null )
            {
                Attack();
            }
        }
    }
}
