/*
 * A paged help popup. Initialize finds the help menu definition for a location, shows a loading
 * widget, sets the title and clones one page dot per panel. After the popup has tweened in, it
 * preloads the panels' assets, and OnPanelsLoaded instantiates each panel into the scroll view
 * content, centres the first one and hides the loader. The centring component then reports each
 * newly centred page, and that page's sibling index picks which dot is lit. Closing marks the
 * popup closed and calls its owner back. Dispose unhooks the ESC key and the centring event,
 * destroys the panels and unloads their assets.
 */
namespace Poker.Client.UI.FTUE
{
    using Core;
    using Poker.Client.FTUE;
    using Poker.Shared.DataModel;
    using System;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class FTUEHelpMenuPopup : AnimatedPopup
    {

        public static readonly string UniqueID = "UI/FTUE/FTUEPageScroller";
        private Action closeClickedCallback;
        private FTUEHelpMenuDef.Locations helpMenuLocation;
        private FTUEHelpMenuDef helpMenuDef;
        private GameObject dotInstance;
        private DALVEROScrollRect scrollRect;
        private int currentIndex;
        private DALVEROCenterOnChild centerer;
        private List<UnityEngine.UI.Image> activeDots = new List<UnityEngine.UI.Image>();
        private GameObject loadingWidget;
        private AssetManager.AssetLoadProxy assetLoadProxy;
        /// <summary>
        /// Set by OnCloseClicked so that a load finishing after the close does not build any
        /// panels.
        /// </summary>
        private bool closed;
        /// <summary>
        /// Reset on each Initialize and set only once all panels are built. Exposed through Loaded.
        /// </summary>
        private bool loaded;

        /// <summary>
        /// Must run before Show. OnTweenedIn and OnPanelsLoaded rely on the definition, scroll
        /// rect, centerer and loading widget found here.
        /// </summary>
        public Popup Initialize( FTUEHelpMenuDef.Locations helpMenuLocation, Action closeClickedCallback )
        {
            this.Initialize();

            this.loaded = false;

            this.helpMenuLocation = helpMenuLocation;
            this.helpMenuDef = FTUEManager.FindHelpMenuDef( helpMenuLocation );
            this.closeClickedCallback = closeClickedCallback;
            this.loadingWidget = this.cachedTransform.FindChild( "Content/LoadingWidget" ).gameObject;
            this.loadingWidget.SetActive( true );

            GameObjectUtils.FindChildComponent<TextMeshProUGUI>( this.cachedTransform, "Content/TitleBar/Title/TitleText" ).text = Localization.Get( this.helpMenuDef.TitleStringId );



            Transform dotContainer = this.cachedTransform.FindChild( "Content/PageDots" );
            this.dotInstance = this.cachedTransform.FindChild( "Content/PageDots/Dot" ).gameObject;

            // create the pips for the ui
            this.activeDots.Add( GameObjectUtils.FindChildComponent<UnityEngine.UI.Image>( this.dotInstance.transform, "On" ) );
            // The template dot counts as the first page. A menu with 4 panels therefore makes 3
            // clones, for 4 dots in all, and with zero or one panel no clone is made.
            for ( int i = 1; i < this.helpMenuDef.Panels.Length; ++i )
            {
                GameObject newDot = ObjectManager.Instantiate<GameObject>( this.dotInstance );
                newDot.transform.SetParent( dotContainer, false );
                this.activeDots.Add( GameObjectUtils.FindChildComponent<UnityEngine.UI.Image>( newDot.transform, "On" ) );
            }

            this.scrollRect = GameObjectUtils.FindChildComponent<DALVEROScrollRect>( this.cachedTransform, "Content/ScrollView" );
            this.centerer = GameObjectUtils.FindChildComponent<DALVEROCenterOnChild>( this.cachedTransform, "Content/ScrollView" );

            // Runs after the scroll rect lookup, because DestroyContent reads that rect's content.
            this.InitScroller();

            return this;
        }

        public override void Show()
        {

            base.Show();

        }

        /// <summary>
        /// Leaves currentIndex unchanged, so the dots light the last centred page, or page 0 on a
        /// new instance.
        /// </summary>
        private void InitScroller()
        {
            // dump the contents because we can't deteremine what (if anything) has changed between visits
            this.DestroyContent();

            // initialize pips
            this.UpdateDots();
        }

        /// <summary>
        /// Loading starts only after the show tween ends. If the definition lists no asset keys, no
        /// load is started and OnPanelsLoaded is not called from here.
        /// </summary>
        public override void OnTweenedIn()
        {
            StringList panelAssetKeys = this.helpMenuDef.PanelAssetKeys;
            if ( panelAssetKeys.Count > 0 )
            {
                this.assetLoadProxy = AssetManager.PreloadAssets( panelAssetKeys, this.OnPanelsLoaded, true ); 
            }

            // This listener is removed again in OnCloseClicked and in Dispose.
            ESCKeyHandler.AddListener( this.OnCloseClicked );

            base.OnTweenedIn();
        }

        private void OnPanelsLoaded( AssetManager.AssetLoadProxy assetLoadProxy )
        {
            if ( this.closed )
            {
                return;
            }
            foreach ( FTUEHelpMenuPanelDef panelDef in this.helpMenuDef.Panels )
            {

                GameObject panelObject = AssetManager.Instantiate<GameObject>( panelDef.AssetKey );
                TextMeshProUGUI[] components = panelObject.GetAllComponentsInChildren<TextMeshProUGUI>();
                foreach ( TextMeshProUGUI c in components )
                {
                    // Looks up the text's shader again by name through Shader.Find and assigns the
                    // result to the shared material, which changes it for every text using that
                    // material.
                    if ( ( c.fontSharedMaterial != null ) && ( c.fontSharedMaterial.shader != null ) )
                    {
                        c.fontSharedMaterial.shader = Shader.Find( c.fontSharedMaterial.shader.name );
                    }
                }

                // worldPositionStays false keeps each panel's layout relative to the content.
                // Panels are added in definition order into emptied content, so a panel's sibling
                // index equals its page number.
                panelObject.transform.SetParent( this.scrollRect.content, false );
                if ( !panelObject.activeSelf )
                {
                    panelObject.SetActive( true );
                }
            }

            // The page handler is attached after centring on page 0, so this first centring does
            // not go through OnCenterItemChanged, and the dots keep the state set by InitScroller.
            this.centerer.CenterOn( 0, true, false );
            this.centerer.CenterItemChanged += this.OnCenterItemChanged;
            this.loadingWidget.SetActive( false );
            this.loaded = true;
        }

        private void OnCenterItemChanged( RectTransform rectTransform )
        {
            // The centred panel's place among the content's children is used as the page index.
            // The third panel has sibling index 2, so it lights the third dot.
            this.currentIndex = rectTransform.GetSiblingIndex();
            this.UpdateDots();
        }

        /// <summary>
        /// Exactly one dot is on when currentIndex is in range. An index past the last dot turns
        /// all dots off.
        /// </summary>
        private void UpdateDots()
        {
            for ( int i = 0; i < this.activeDots.Count; ++i )
            {
                this.activeDots[ i ].enabled = ( i == this.currentIndex );
            }
        }


        /// <summary>
        /// Does not hide the popup itself. The callback decides what happens next.
        /// </summary>
        public void OnCloseClicked()
        {
            this.closed = true;

            if ( this.closeClickedCallback != null )
            {
                this.closeClickedCallback();
            }

            ESCKeyHandler.RemoveListener( this.OnCloseClicked );
        }

        /// <summary>
        /// Unhooks input and page events, then destroys the built panels before their assets are
        /// unloaded, and calls the base disposal last.
        /// </summary>
        public override void Dispose()
        {
            ESCKeyHandler.RemoveListener( this.OnCloseClicked );

            if ( centerer != null )
            {
                centerer.CenterItemChanged -= this.OnCenterItemChanged;
                this.centerer = null;
            }

            DestroyContent();

            if ( this.assetLoadProxy != null )
            {
                AssetManager.UnloadAssets( this.assetLoadProxy.LoadHandle );
                this.assetLoadProxy = null;
            }

            base.Dispose();
        }


        /// <summary>
        /// Each child is detached before Destroy, because Destroy takes effect only at the end of
        /// the frame. Without detaching, childCount would never drop and the loop would not end.
        /// </summary>
        private void DestroyContent()
        {
            RectTransform contentTransform = this.scrollRect.content;

            while ( contentTransform.childCount > 0 )
            {
                Transform child = contentTransform.GetChild( 0 );
                child.SetParent( null );
                GameObject.Destroy( child.gameObject );
            }
        }

        public bool Loaded
        {
            get
            {
                return this.loaded;
            }
        }

        /// <summary>
        /// The same key the popup state passes to CreatePopup.
        /// </summary>
        public override string GetUniqueID()
        {
            return UniqueID;
        }
    }
}
