/*
 * Flyout listing the player's active status effects. It is built as a Selectable so it can track
 * whether the pointer is over it. Init caches the scroll content, moves the flyout under the
 * overlay root, and starts it hidden. Show collects the active player skills that have both a buff
 * type and an icon, rebuilds one entry per skill from a prefab and activates the flyout. It does
 * nothing if the flyout is already showing or if no skill qualifies. Each frame, a touch that ends
 * while the pointer is not over the flyout hides it; Dispose removes all entries.
 */
using System;
using System.Collections.Generic;
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Poker.Client.GameStates
{
    /// <summary>
    /// Status flyout menu
    /// </summary>
    public class StatusFlyout : Selectable
    {
        /// <summary>
        /// The content scroll rect
        /// </summary>
        private RectTransform scrollContent;

        /// <summary>
        /// True if selected, false otherwise
        /// </summary>
        private bool selected;

        /// <summary>
        /// Cached transform
        /// </summary>
        private Transform cachedTransform;

        /// <summary>
        /// Called once to initialize data
        /// </summary>
        public void Init()
        {
            cachedTransform = transform;
            scrollContent = GameObjectUtils.FindChildComponent<RectTransform>( cachedTransform, "Content/ScrollView/Content" );

            // need to reparent to overlay so it displays in HUD layer
            cachedTransform.SetParent( OverlayUI.Instance.transform, true );

            // Starting hidden also resets selected.
            Hide();
        }

        /// <summary>
        /// Cleans out entries
        /// </summary>
        public void Dispose()
        {
            DestroyEntries();
        }

        /// <summary>
        /// Shows the flyout with skills
        /// </summary>
        public void Show()
        {
            // An early return while visible means repeated calls never rebuild the list.
            if ( gameObject.activeSelf )
            {
                return;
            }

            List<SkillModel> activeSkills = GetActiveSkills();

            // With nothing to list, the flyout stays hidden rather than opening empty.
            if ( activeSkills.Count == 0 )
            {
                return;
            }

            InitEntries( activeSkills );

            gameObject.SetActive( true );

            // Reset so that a touch ending outside the flyout on a later frame closes it.
            this.selected = false;
        }

        /// <summary>
        /// Hide the flyout
        /// </summary>
        public void Hide()
        {
            if ( gameObject.activeSelf )
            {
                gameObject.SetActive( false );
            }

            this.selected = false;
        }

        /// <summary>
        /// Called every Update
        /// </summary>
        private void Update()
        {
            // selected is true only while the pointer is over the flyout, so touches that end on
            // it leave it open.
            if ( !selected && TouchTracker.HasTouchPhaseOccurred( TouchPhase.Ended ))
            {
                Hide();
            }
        }

        /// <summary>
        /// Called when pointer enters
        /// </summary>
        /// <param name="eventData">The pointer data</param>
        public override void OnPointerEnter( PointerEventData eventData )
        {
            base.OnPointerDown( eventData );

            // Marks the pointer as inside, which Update reads to keep the flyout open.
            selected = true;
        }

        /// <summary>
        /// Called when pointer exits
        /// </summary>
        /// <param name="eventData">The pointer data</param>
        public override void OnPointerExit( PointerEventData eventData )
        {
            base.OnPointerUp( eventData );

            // Once the pointer leaves, the next touch that ends will close the flyout.
            selected = false;
        }

        /// <summary>
        /// Removes all child status flyout entries
        /// </summary>
        private void DestroyEntries()
        {
            // Child 0 is taken on every pass because each detached child leaves the list, which
            // shrinks until it is empty.
            while ( scrollContent.childCount > 0 )
            {
                Transform currentChild = scrollContent.GetChild( 0 );
                StatusFlyoutEntry flyoutEntry = currentChild.GetComponent<StatusFlyoutEntry>();                

                if ( flyoutEntry != null )
                {
                    // The entry releases its icon sprite before its object is destroyed.
                    flyoutEntry.Dispose();
                }

                // Detaching lowers childCount at once; Destroy alone takes effect only at the end
                // of the frame, so without this the loop would keep seeing the same child.
                currentChild.SetParent( null );
                GameObject.Destroy( currentChild.gameObject );
            }
        }

        /// <summary>
        /// Initialized the status flyout entries
        /// </summary>
        /// <param name="activeSkills">List of active skills</param>
        private void InitEntries( List<SkillModel> activeSkills )
        {
            // Entries from an earlier Show are cleared first, so the list never holds duplicates.
            DestroyEntries();

            GameObject statusEntryPrefab = Resources.Load( "UI/Battle/StatusFlyoutMenu/StatusItem" ) as GameObject;

            foreach ( SkillModel skillModel in activeSkills )
            {
                StatusFlyoutEntry flyoutEntry = ObjectManager.Instantiate( statusEntryPrefab ).GetComponent<StatusFlyoutEntry>();
                flyoutEntry.Init( skillModel );
                // Passing false keeps the prefab's local layout under the scroll content.
                flyoutEntry.transform.SetParent( scrollContent, false );
            }
        }

        /// <summary>
        /// Returns a list of active skills
        /// </summary>
        /// <returns>Returns a list skill models that are active</returns>
        private List<SkillModel> GetActiveSkills()
        {
            List<SkillModel> activeSkills = SkillManager.GetActiveSkills( SkillEffect.TargetType.Player );
            List<SkillModel> usableSkills = new List<SkillModel>();

            foreach ( SkillModel currentSkill in activeSkills )
            {
                // Skills without a buff type or an icon are left out, because an entry uses the
                // buff type for its name color and the icon name for its image.
                if ( !String.IsNullOrEmpty( currentSkill.Def.BuffType ) && !String.IsNullOrEmpty( currentSkill.Def.SkillIcon ))
                {
                    usableSkills.Add( currentSkill );
                }
            }

            return usableSkills;
        }
    }
}
