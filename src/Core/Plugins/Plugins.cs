/*
 * Static entry points for sharing text on Android: clipboard copies go through
 * DALVEROAndroidPlugin, while SMS and e-mail open composers through EtceteraAndroid.
 */
namespace Core.Plugins
{
    public static class Plugins
    {
        
        public static void CopyToClipboard(string stringToCopy)
        {
            DALVEROAndroidPlugin.CopyToClipboard(stringToCopy);
        }
        
        #region SMS/EMAIL METHODS

        /// <summary>
        /// This method is an added safety precaution so that when Etcetera plugin is update, I dont have to change the Plugins.cs file
        /// </summary>
        /// <param name="body">Body.</param>
        /// <param name="recipients">Recipients.</param>
        public static void ShareToSMS(string body, string[] recipients = null)
        {
            // A null recipients array is passed straight through to the composer.
            EtceteraAndroid.showSMSComposer(body, recipients);
        }

        /// <summary>
        /// This method is an added safety precaution so that when Etcetera plugin is update, I dont have to change the Plugins.cs file
        /// </summary>
        /// <param name="subject">Subject.</param>
        /// <param name="body">Body.</param>
        /// <param name="toAddress">To address.</param>
        /// <param name="attachmentFilePath">Attachment file path.</param>
        /// <param name="isHTML">If set to <c>true</c> is html.</param>
        public static void ShareToEmail(string subject, string body, string toAddress = "", string attachmentFilePath = "", bool isHTML = false)
        {
            // The composer takes the address first, then subject, body, the HTML flag and the
            // attachment path, so the arguments are reordered here; an unset address or attachment
            // is passed as an empty string.
            EtceteraAndroid.showEmailComposer(toAddress, subject, body, isHTML, attachmentFilePath);
        }
        #endregion
    }
}
