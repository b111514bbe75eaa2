/*
 * Shows a count badge. Init finds a child named Value and stores an alert key, and UpdateView
 * reads that key's count from AlertCountManager, writes it into the label and shows the badge only
 * when the count is above zero. Init must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using TMPro;
using Poker.Shared.Managers;

namespace Poker.Client.UI
{
    public class AlertNotif : MonoBehaviour 
    {

    
        private Text valueLabel;
        private TextMeshProUGUI valueUGUILabel;
    
        private string key = string.Empty;

        public void Init( string key )
        {
            this.valueLabel = GameObjectUtils.FindChildComponent<Text> ( this.transform, "Value" );
            this.valueUGUILabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI> ( this.transform, "Value" );
            this.key = key;
        }

        /// <summary>
        /// Without a prior Init the key is empty, and the badge is hidden.
        /// </summary>
        public void UpdateView ()
        {
            if ( string.IsNullOrEmpty( key ) )
            {
                this.Enable( false );
                return;
            }

            this.UpdateView ( AlertCountManager.GetAlertCount ( key ) );
        }

        public void UpdateView ( int count )
        {
            // Counts above 99 are capped, so 150 shows the localized "value_plus" text filled with
            // "99". Zero or negative counts still write their number, but the badge is then
            // hidden.
            string value = count > 99 ? Localization.Get ( "value_plus", new StringList { "99" } ) : count.ToString ();

            // A legacy Text label takes precedence. The TextMesh Pro label is written only when no
            // Text was found.
            if ( this.valueLabel != null )
            {   
                valueLabel.text = value;
            }
            else if ( this.valueUGUILabel != null )
            {
                valueUGUILabel.text = value;
            }


            this.Enable ( count > 0 );
        }

        public void Enable ( bool enable )
        {
            if ( this.gameObject.activeSelf != enable )
            {
                this.gameObject.SetActive ( enable );
            }
        }
    }
}
