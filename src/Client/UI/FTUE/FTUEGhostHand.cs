/*
 * Shows an animated pointing hand over the overlay UI. It either taps at a point or slides
 * repeatedly from one point to another. The static methods create a single instance on first use
 * from a Resources prefab, parent it to the overlay and forward to private methods. A drag loops
 * because each iTween move names BeginDrag as its completion callback, which jumps back to the
 * start and moves again until Hide stops the tweens and deactivates the object.
 */
namespace Poker.Client.UI.FTUE
{
    using UnityEngine;
    using Core;
    using Poker.Client.GameStates.Overlay;

    public class FTUEGhostHand : MonoBehaviour
    {
        private static FTUEGhostHand instance;

        private RectTransform cachedRectTransform;
        private Animator animator;
        private Vector3 dragStartPosition;
        private Vector3 dragEndPosition;

        /// <summary>
        /// Expects the prefab to have an Animator on the child at Content/GhostHand. ShowDrag and
        /// ShowTap use it without a null check.
        /// </summary>
        private void Awake()
        {
            cachedRectTransform = this.transform as RectTransform;
            this.animator = GameObjectUtils.FindChildComponent<Animator>( cachedRectTransform, "Content/GhostHand" );
        }

        private void ShowDragInternal( Vector3 startPosition, Vector3 endPosition )
        {
            // Only a hidden hand is activated and has its tweens stopped here. A visible hand
            // skips that step.
            if ( !gameObject.activeSelf )
            {
                this.PrepareToShow( startPosition );
            }

            this.animator.Play( "Idle", 0, 0f );
            this.dragStartPosition = startPosition;
            this.dragEndPosition = endPosition;
            this.BeginDrag ();
        }



        /// <summary>
        /// Also runs as iTween's oncomplete message, so after each pass the hand snaps back to
        /// dragStartPosition and starts over. With speed 200 the duration follows distance, so a
        /// 400-unit drag takes about 2 seconds.
        /// </summary>
        private void BeginDrag()
        {
            this.cachedRectTransform.position = this.dragStartPosition;
            
            iTween.MoveTo( this.gameObject, iTween.Hash(
                "speed", 200,
                "oncomplete", "BeginDrag",
                "position", this.dragEndPosition
            ));
        }

        private void ShowTapInternal( Vector3 position )
        {
            this.PrepareToShow( position );
            this.animator.Play( "Tap", 0, 0f );
        }

        private void PrepareToShow( Vector3 startPosition )
        {
            this.gameObject.SetActive( true );
            iTween.Stop( this.gameObject );
            this.cachedRectTransform.position = startPosition;
        }

        private void HideInternal()
        {
            iTween.Stop( gameObject );
            this.gameObject.SetActive( false );
        }

        #region Static Api

        public static void ShowDrag( Vector3 startPosition, Vector3 endPosition )
        {
            ValidateInstance ();
            instance.ShowDragInternal( startPosition, endPosition );
        }

        /// <summary>
        /// Changes only the stored start point, which takes effect when the current pass finishes
        /// and BeginDrag restarts from it. Does nothing before the hand has been created.
        /// </summary>
        public static void UpdateDragStart( Vector3 startPosition )
        {
            if ( instance == null )
            {
                return;
            }

            instance.dragStartPosition = startPosition;
        }

        public static void ShowTap( Vector3 position )
        {
            ValidateInstance();
            instance.ShowTapInternal( position );
        }

        /// <summary>
        /// Creates the hand once and reuses it afterwards. Parenting with worldPositionStays false
        /// makes it take the overlay's layout instead of keeping its prefab world transform.
        /// </summary>
        private static void ValidateInstance()
        {
            if ( instance == null )
            {
                instance = (ObjectManager.Instantiate( Resources.Load( "UI/FTUE/FTUEGhostHand" ) as GameObject )).GetComponent<FTUEGhostHand>();
                instance.transform.SetParent( OverlayUI.Instance.transform, false );
            }
        }

        /// <summary>
        /// Does nothing if the hand was never created.
        /// </summary>
        public static void Hide()
        {
            if ( instance == null )
            {
                return;
            }

            instance.HideInternal();
        }

        #endregion
    }
}
