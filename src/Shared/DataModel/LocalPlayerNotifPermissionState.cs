/*
 * Holds the push-notification permission progress and device token for the local player. The state
 * is stored as a string so that it serializes to JSON, and the State property converts between
 * that string and the States enum. Deserialize gives null for null input; otherwise it fills a
 * fresh instance from the JSON.
 */
using Core;
using Core.JSON;
using System;

namespace Poker.Shared.DataModel
{
    public class LocalPlayerNotifPermissionState
    {
        public enum States
        {
            NotStarted,
            Requested,
            Rejected,
            PendingAuthorization,
            Authorized
        }

        /// <summary>
        /// Starts as "NotStarted"; only the State property should turn it into an enum value.
        /// </summary>
        [SerializeJSON]
        private string state = States.NotStarted.ToString();

        [SerializeJSON]
        public string DeviceToken = String.Empty;

        // Constructors:
        public LocalPlayerNotifPermissionState()
        {

        }

        // Methods:
        public static LocalPlayerNotifPermissionState Deserialize(JSONObject jsonObject)
        {
            if (jsonObject == null)
            {
                return null;
            }

            LocalPlayerNotifPermissionState newState = new LocalPlayerNotifPermissionState();
            JSONSerializer.Deserialize(jsonObject, newState);

            return newState;
        }

        public string Serialize()
        {
            return JSONSerializer.Serialize(this);
        }

        // Properties:
        public States State
        {
            get
            {
                // NotStarted is passed as the fallback value for the conversion from the stored
                // string.
                return EnumUtils.StringToEnum(state, States.NotStarted);
            }

            set
            {
                state = value.ToString();
            }
        }
    }
}
