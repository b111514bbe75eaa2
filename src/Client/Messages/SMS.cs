/*
 * Opens the device's SMS composer with a prefilled body, after first counting the send on the
 * player model.
 */
using Core;
using System;
using UnityEngine;
using Poker.Shared.DataModel;

namespace Poker.Client.Messages
{
    public static class SMS
	{
        public const string LOG_CATEGORY = "SMS";

        public static bool CanSendSMS
        {
            get { return true; }
        }

        public static void SendSMS( string body )
        {
            PlayerModel.Instance.TrackUserAttribute( PlayerModel.AttributeCounters.SMSSent );

            // The composer opens after a 0.1-second delay, and the native composer is used
            // whenever it reports itself available.
            DelayedCallController.DelayCall( 0.1f, () =>
            {
                if( EtceteraAndroid.isSMSComposerAvailable() )
                {
                    EtceteraAndroid.showSMSComposer( body );
                    Logger.Log( LOG_CATEGORY, "Sending SMS " + body );
                }
                else
                {
                    // The fallback opens an sms: URI with the body escaped, so "hi there" becomes
                    // "sms:?body=hi%20there".
                    string bodyParameter = "body=" + Uri.EscapeDataString( body );
                    string smsUrl = "sms:?";
                    smsUrl += bodyParameter;
                    Application.OpenURL( smsUrl );
                    Logger.Log( LOG_CATEGORY, "Sending SMS " + smsUrl );
                }
            } );
        }
	}
}
