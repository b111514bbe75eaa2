/*
 * A tap-through narrative popup that plays a list of animator states, each paired with a localized
 * line of text. Show turns on ESC handling, sets text to a mobile TextMesh Pro shader and plays
 * the first entry. Each call to the public OnTapped, or an ESC press, plays the next entry. After
 * the last entry the dialog disables its button, raises CompleteEvent and hides itself.
 */
namespace Poker.Client.UI.FTUE
{
    using Core;
    using UnityEngine;
    using System;
    using UnityEngine.UI;
    using Poker.Client.Audio;
    using TMPro;

    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(Animator))]
    public class FTUENarrativeDialog : Popup
    {
        private const string LOG_CATEGORY = "FTUE Narrative Dialog";

        public const string Path = "UI/FTUE/NarrativeDialogs/";

        private Animator cachedAnimator;
        /// <summary>
        /// Index of the next entry to play. PlayNext reads it before incrementing, and nothing
        /// shown resets it, so a later Show continues from the current index.
        /// </summary>
        private int currentAnimationIndex;
        private Button cachedButton;

        public Action CompleteEvent;
        public AnimationData[] Animations;
        public TextMeshProUGUI CopyLabel;

        [Serializable]
        public class AnimationData
        {
            public string AnimationName;
            public string StringId;
        }

        /// <summary>
        /// Shared by all dialogs and looked up only once. If Shader.Find fails, it stays null and
        /// is searched for again on the next Show.
        /// </summary>
        private static Shader textShader = null;
        private void Awake()
        {
            this.cachedAnimator = GetComponent<Animator>();
            this.cachedButton = GetComponent<Button>();
        }

        public override void Show()
        {
            base.Show();

            ESCKeyHandler.AddListener( this.OnTapped );

            // With an empty list the dialog logs an error and completes immediately.
            if ( this.Animations.Length == 0 )
            {
                Logger.LogError( LOG_CATEGORY, "There are no animations associated with the ftue narrative dialog." );
                this.Complete();
                return;
            }

            if ( textShader == null )
            {
                textShader = Shader.Find( "TMPro/Mobile/Distance Field" );
            }

            if ( textShader != null )
            {
                foreach ( TextMeshProUGUI text in this.transform.GetAllComponentsInChildren<TextMeshProUGUI>( ) )
                {
                    // The shader is set on the shared font material, so every text using that
                    // material changes, not only this dialog's.
                    if ( text.canvasRenderer != null )
                    {
                        text.fontSharedMaterial.shader = textShader;
                    }
                }
            }

            this.PlayNext ();
        }

        private void PlayNext()
        {
            // Reaching the end completes the dialog instead of playing. With two entries, Show
            // plays the first, the first tap plays the second, and the second tap completes.
            if ( this.currentAnimationIndex >= this.Animations.Length )
            {
                this.Complete();
                return;
            }

            // FillCopy must run before the increment, because it reads the same index.
            this.FillCopy ();
            this.cachedAnimator.Play( this.Animations[ this.currentAnimationIndex ].AnimationName, 0, 0f );
            this.currentAnimationIndex++;
        }

        private void FillCopy()
        {
            if ( this.CopyLabel == null )
            {
                Logger.LogWarning( LOG_CATEGORY, "The copy label is not set on the given ftue narrative" );
                return;
            }

            this.CopyLabel.text = Localization.Get( Animations[ currentAnimationIndex ].StringId );
        }

        /// <summary>
        /// Only logs. Playback advances on taps, not on the end of an animation.
        /// </summary>
        public void OnAnimationComplete()
        {
            Logger.Log( LOG_CATEGORY, "Animation complete" );
        }

        /// <summary>
        /// The click sound also plays on the tap that completes the dialog.
        /// </summary>
        public void OnTapped()
        {
            this.PlayNext();
            AudioManager.PlayAudio( "ID_BUTTON_GENERIC_CLICK", 0f );
        }

        private void Complete()
        {
            // Disabling the button first stops further taps from stepping past the end.
            this.cachedButton.interactable = false;

            ESCKeyHandler.RemoveListener( this.OnTapped );

            if ( this.CompleteEvent != null )
            {
                this.CompleteEvent();
            }
            
            // Hide the panel
            this.OnHideComplete();
        }
    }
}
