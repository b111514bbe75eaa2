/*
 * Highlights a screen point during first-time guidance. A single tip object is created on first
 * use from a Resources prefab and parented to the overlay. Each Show moves it to the point, sizes
 * its touch area as a square and shows at most one of four side bubbles with localized text. Awake
 * maps each side except None to its bubble under Content/TipWidget, found by appending the side's
 * name, as in TipWidgetLeft. A shown bubble is shifted sideways to stay inside the overlay. Show
 * can also start the ghost hand tapping at the same point, and Hide stops that hand only if the
 * last Show asked for it.
 */
namespace Poker.Client.UI.FTUE
{
    using UnityEngine;
    using Core;
    using System.Collections.Generic;
    using Poker.Client.GameStates.Overlay;
    using TMPro;
    using UnityEngine.UI;

    public class FTUETip : MonoBehaviour
    {
        private static FTUETip instance = null;

        private RectTransform cachedRectTransform;
        private RectTransform touchWidget;
        private Dictionary<Sides, TipWidget> tipWidgetMap = new Dictionary<Sides, TipWidget>();

        /// <summary>
        /// Static and overwritten by every Show, so Hide acts on the most recent request only. A
        /// hand started elsewhere is left running when this is false.
        /// </summary>
        private static bool showedHandTap;

        public enum Sides
        {
            Top,
            Left,
            Right,
            Bottom,
            /// <summary>
            /// None is left out of the widget map, so passing it shows no bubble.
            /// </summary>
            None
        }

        private class TipWidget
        {
            public Sides Side;
            public RectTransform RectTransform;
            public TextMeshProUGUI TipLabel;

            public TipWidget( Sides side, RectTransform rectTransform )
            {
                this.Side = side;
                this.RectTransform = rectTransform;
                // Each bubble needs a child named Text that holds its label.
                this.TipLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( this.RectTransform, "Text" );
            }
        }

        private void Awake()
        {
            this.cachedRectTransform = this.transform as RectTransform;
            this.touchWidget = GameObjectUtils.FindChildComponent<RectTransform>( this.cachedRectTransform, "Content/TouchWidget" );

            List<Sides> exclusions = new List<Sides>()
            {
                Sides.None
            };

            // Enum value names build the child paths, so renaming a side requires renaming its
            // widget in the prefab.
            foreach ( Sides side in EnumUtils.GetValues<Sides>( exclusions ) )
            {
                RectTransform rectTransform = GameObjectUtils.FindChildComponent<RectTransform>( cachedRectTransform, "Content/TipWidget/TipWidget" + side );
                this.tipWidgetMap.Add( side, new TipWidget( side, rectTransform ) );
            }
        }

        private void ShowInternal( Vector3 position, int size, Sides tipSide, string tipStringId )
        {
            if ( !gameObject.activeSelf )
            {
                gameObject.SetActive( true );
            }

            this.cachedRectTransform.position = position;
            // size is used for both width and height, so 120 gives a 120 by 120 touch area.
            this.touchWidget.sizeDelta = new Vector2( size, size );

            // A null or empty string id hides every bubble, whatever side is passed.
            bool wantToShowTip = !string.IsNullOrEmpty( tipStringId );

            // Every other side's bubble is deactivated, so only the requested one stays visible.
            foreach ( Sides side in this.tipWidgetMap.Keys )
            {
                if ( wantToShowTip && side == tipSide )
                {
                    TipWidget tipWidget = tipWidgetMap[ side ];
                    tipWidget.TipLabel.text = Localization.Get( tipStringId );

                    if ( !tipWidget.RectTransform.gameObject.activeSelf )
                    {
                        tipWidget.RectTransform.gameObject.SetActive( true );
                    }

                    this.ClampTipSidesToWindow ( tipWidget );
                }
                else if ( this.tipWidgetMap[ side ].RectTransform.gameObject.activeSelf )
                {
                    this.tipWidgetMap[ side ].RectTransform.gameObject.SetActive( false );
                }
            }
        }

        /// <summary>
        /// Compares the x values of the bottom-left corner (index 0) and top-right corner (index 2)
        /// with the overlay's. Only horizontal overflow is corrected: a bubble whose left edge sits
        /// 30 units left of the overlay's is moved 30 units right. The overflow is measured after the
        /// bubble's anchored position is reset to zero, then added to it.
        /// </summary>
        private void ClampTipSidesToWindow( TipWidget tipWidget )
        {
            Vector3[] windowCorners = new Vector3[ 4 ];
            ( OverlayUI.Instance.transform as RectTransform ).GetWorldCorners( windowCorners );

            tipWidget.RectTransform.anchoredPosition = Vector2.zero;
            Vector3[] tipSideCorners = new Vector3[ 4 ];
            tipWidget.RectTransform.GetWorldCorners( tipSideCorners );

            Vector2 delta = Vector2.zero;
            if ( tipSideCorners[ 0 ].x < windowCorners[ 0 ].x )
            {
                delta.x = windowCorners[ 0 ].x - tipSideCorners[ 0 ].x;
            }
            else if ( tipSideCorners[ 2 ].x > windowCorners[ 2 ].x )
            {
                delta.x = windowCorners[ 2 ].x - tipSideCorners[ 2 ].x;
            }

            tipWidget.RectTransform.position = tipWidget.RectTransform.position + new Vector3 ( delta.x, 0, 0 );
        }

        private void HideInternal()
        {
            this.gameObject.SetActive( false );
        }

        #region Static Api

        /// <summary>
        /// position is a world position and is also used for the ghost hand when showHandTap is
        /// true.
        /// </summary>
        public static void Show( Vector3 position, int size, Sides tipSide, string tipStringId, bool showHandTap )
        {
            if ( instance == null )
            {
                instance = ( ObjectManager.Instantiate( Resources.Load( "UI/FTUE/FTUETip" ) as GameObject ) ).GetComponent<FTUETip>();
                instance.transform.SetParent( OverlayUI.Instance.transform, false );
            }

            instance.ShowInternal( position, size, tipSide, tipStringId );
            showedHandTap = showHandTap;

            if ( showHandTap )
            {
                FTUEGhostHand.ShowTap ( position );
            }
        }

        /// <summary>
        /// Does nothing if no tip has been shown yet.
        /// </summary>
        public static void Hide()
        {
            if ( instance == null )
            {
                return;
            }

            instance.HideInternal();

            if ( showedHandTap )
            {
                FTUEGhostHand.Hide();
            }
        }

        #endregion
    }
}
