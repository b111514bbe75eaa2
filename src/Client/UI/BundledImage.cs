/*
 * Loads a sprite by asset key through AssetManager and shows it in an Image, hiding the Image and
 * showing an optional spinner while the load runs. Awake starts a load if both the Image and a key
 * are already set, and the public LoadImage starts one later. OnLoaded assigns the sprite, hides
 * the spinner unless told not to, and invokes ImageLoadedCallback. OnDestroy clears the sprite and
 * unloads the assets held by the stored load proxy.
 */
namespace Poker.Client.UI
{
    using Core;
    using UnityEngine;
    using System;
    using UnityEngine.UI;

    public class BundledImage : MonoBehaviour
    {
        public Image Image;
        public GameObject LoadingSpinner;
        /// <summary>
        /// Set on each call to the public LoadImage. When false, the spinner stays up until
        /// HideLoadingSpinner is called.
        /// </summary>
        private bool hideLoadingSpinnerOnImageLoaded = true;
        public string AssetKey = string.Empty;

        private AssetManager.AssetLoadProxy loadProxy;

        public Action ImageLoadedCallback;

        private void Awake()
        {
            if ( this.Image == null || string.IsNullOrEmpty( this.AssetKey ) )
            {
                return;
            }

            this.LoadImage ();
        }

        private void OnLoaded( AssetManager.AssetLoadProxy loadProxy )
        {
            // If the Image is gone when the load finishes, the loaded assets are released
            // immediately instead of being shown.
            if ( this.Image == null )
            {
                AssetManager.UnloadAssets ( loadProxy.LoadHandle );
                return;
            }

            // The key is read when the load completes, so a LoadImage call with another key made
            // before this load finished decides which sprite is fetched.
            this.Image.sprite = AssetManager.GetObject ( this.AssetKey ) as Sprite;
            this.Image.enabled = true;

            if ( this.LoadingSpinner != null && this.LoadingSpinner.activeSelf && this.hideLoadingSpinnerOnImageLoaded )
            {
                this.LoadingSpinner.SetActive( false );
            }

            if ( this.ImageLoadedCallback != null )
            {
                this.ImageLoadedCallback ();
            }
        }

        public void LoadImage( string assetKey, bool hideLoadingSpinnerOnImageLoaded = true )
        {
            // A null or empty key is ignored, and the current image and spinner state stay
            // unchanged.
            if ( string.IsNullOrEmpty( assetKey ) )
            {
                return;
            }

            this.hideLoadingSpinnerOnImageLoaded = hideLoadingSpinnerOnImageLoaded;
            this.AssetKey = assetKey;
            this.LoadImage ();
        }

        private void LoadImage()
        {
            // Requires Image to be set, because it is dereferenced here without a check.
            this.Image.enabled = false;

            if ( this.LoadingSpinner != null && !this.LoadingSpinner.activeSelf )
            {
                this.LoadingSpinner.SetActive( true );
            }

            // The returned proxy is stored so that OnDestroy can unload the assets of this load.
            AssetManager.AssetLoadProxy previousLoadProxy = this.loadProxy;
            this.loadProxy = AssetManager.PreloadAssets ( new StringList { this.AssetKey }, this.OnLoaded, true );

            // The assets of the load this one replaces are no longer shown, so they are released.
            if ( previousLoadProxy != null )
            {
                AssetManager.UnloadAssets ( previousLoadProxy.LoadHandle );
            }
        }

        public void HideLoadingSpinner()
        {
            if ( this.LoadingSpinner != null && this.LoadingSpinner.activeSelf )
            {
                this.LoadingSpinner.SetActive( false );
            }
        }

        public void OnDestroy()
        {
            if ( this.Image != null )
            {
                this.Image.sprite = null;
            }

            if ( this.loadProxy != null )
            {
                AssetManager.UnloadAssets ( this.loadProxy.LoadHandle );
                this.loadProxy = null;
            }
        }
    }
}
