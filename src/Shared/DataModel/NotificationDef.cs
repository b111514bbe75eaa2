/*
 * Defines one notification type read from JSON: its display priority, active flag, string IDs for
 * title and body, Android-only extras, and whether it is remote or local. Deserialize fills the
 * attributed fields and then reads the remote/local kind separately. Sort orders definitions by
 * DisplayPriority.
 */
using System;
using Core;
using Core.JSON;

namespace Poker.Shared.DataModel
{
	public sealed class NotificationDef
	{
        public enum NotifTypes
        {
            Remote,
            Local
        }

        private const string LOG_CATEGORY = "Notification Def";

        [SerializeJSON("typeid")]
        public readonly string TypeId;
		
		/// <summary>
		/// Has no JSON attribute, so the serializer leaves it alone and Deserialize sets it from
		/// the "notiftype" key.
		/// </summary>
		private NotifTypes notifType;

        [SerializeJSON("displaypriority")]
        public readonly int DisplayPriority;

        [SerializeJSON("active")]
        public readonly bool Active;

        // iOS and android
        [SerializeJSON("titlestringid")] 
        public readonly string TitleStringId;

        [SerializeJSON("bodystringid")] 
        public readonly string BodyStringId;

        // only android
        [SerializeJSON("androidbodystringid")]
        public readonly string AndroidBodyStringId;

        [SerializeJSON("androidtitlestringid")]
        public readonly string AndroidTitleStringId;

        [SerializeJSON("androidtickerstringid")]
        public readonly string AndroidTickerStringId;

        [SerializeJSON("androidrequestcode")]
        public readonly int AndroidRequestCode;

        [SerializeJSON("androidextradata")]
        public readonly string AndroidExtraData;

        public NotificationDef()
        {

        }

        /// <summary>
        /// Returns null after logging if the serializer throws; a missing notiftype key falls back
        /// to Local.
        /// </summary>
        public static NotificationDef Deserialize(JSONObject json)
        {
            try
            {
                NotificationDef ret = new NotificationDef();
                JSONSerializer.Deserialize(json, ret);

                ret.notifType = JSONUtils.Enum<NotifTypes>(json, "notiftype", NotifTypes.Local);

                return ret;
            }
            catch(Exception ex)
            {
                Logger.LogError(LOG_CATEGORY, ex.Message);
            }

            return null;
        }

        public NotifTypes NotifType { get { return notifType; } }

        /// <summary>
        /// Ascending by DisplayPriority, so priority 1 comes before 4; equal priorities return 0.
        /// </summary>
        public static int Sort(NotificationDef a, NotificationDef b)
        {
            if (a.DisplayPriority < b.DisplayPriority)
                return -1;
            return a.DisplayPriority > b.DisplayPriority ? 1 : 0;
        }

        public override string ToString()
        {
            // Prints only the type ID, kind, priority and request code; the string IDs are left
            // out.
            string ret = "[NotificationDef]";
            ret += "\nType Id: " + TypeId;
            ret += "\nNotif Type: " + notifType;
            ret += "\nDisplay Priority: " + DisplayPriority;
            ret += "\nAndroid Request Code: " + AndroidRequestCode.ToString();
            return ret;
        }
	}
}
