/*
 * Keeps platform settings on a single named scene object and manages a per-device tracking id
 * stored in PlayerPrefs. The Instance getter finds or creates that object by name, UpdatePlatform
 * sets the platform fields, and GetLocalDeviceTrackingId returns the stored id or creates and
 * stores a new one. IsInstall only tests whether that key exists, so it reads true until the first
 * id is created, and again after a clear or reset.
 */
namespace Poker.Client.Platform
{
    using UnityEngine;
    using System;

    public class PlatformComponent : MonoBehaviour
    {

        public const string GAMEOBJECT_ID = "DalveroPlatform";

        public const string PLAYER_PREFS_LOCAL_DEVICE_TRACKING_ID = "dalvero.pokerheroes.localdevicetrackingid";

        public string PlatformId = null;
        public bool LocalDeviceTracking = false;
        public string LocalTracker = "unknown";


        /// <summary>
        /// Searches by name on every access and creates the object with this component when none is
        /// found. If an object with that name exists without the component, GetComponent returns
        /// null.
        /// </summary>
        public static PlatformComponent Instance
        {
            get
            {
                GameObject go = GameObject.Find( GAMEOBJECT_ID );
                if ( go == null )
                {
                    go = new GameObject();
                    go.name = GAMEOBJECT_ID;
                    go.AddComponent<PlatformComponent>();
                }

                return go.GetComponent<PlatformComponent>();
            }
        }

        public void UpdatePlatform( string platformId, bool localDeviceTracking, string localTracker )
        {
            this.PlatformId = platformId;
            this.LocalDeviceTracking = localDeviceTracking;
            this.LocalTracker = localTracker;
        }

        public void ClearLocalDeviceTrackingId()
        {
            if ( !PlayerPrefs.HasKey( PLAYER_PREFS_LOCAL_DEVICE_TRACKING_ID ) )
            {
                return;
            }

            PlayerPrefs.DeleteKey( PLAYER_PREFS_LOCAL_DEVICE_TRACKING_ID );
            Debug.Log( "Cleared local device tracking id" );
        }

        /// <summary>
        /// Stable across calls once stored. A new id is "devid-" followed by a GUID string.
        /// </summary>
        public string GetLocalDeviceTrackingId()
        {
            if ( PlayerPrefs.HasKey( PLAYER_PREFS_LOCAL_DEVICE_TRACKING_ID ) )
            {

                return PlayerPrefs.GetString( PLAYER_PREFS_LOCAL_DEVICE_TRACKING_ID );
            }

            string newId = "devid-" + Guid.NewGuid().ToString();
            PlayerPrefs.SetString( PLAYER_PREFS_LOCAL_DEVICE_TRACKING_ID, newId );
            return newId;
        }

        /// <summary>
        /// Performs the same deletion as ClearLocalDeviceTrackingId, without logging.
        /// </summary>
        public void ResetLocalDeviceTrackingId()
        {
            if ( !PlayerPrefs.HasKey( PLAYER_PREFS_LOCAL_DEVICE_TRACKING_ID ) )
            {
                return;
            }

            PlayerPrefs.DeleteKey( PLAYER_PREFS_LOCAL_DEVICE_TRACKING_ID );
        }

        /// <summary>
        /// Must be read before the first GetLocalDeviceTrackingId call, because that call stores
        /// the key and turns this false.
        /// </summary>
        public bool IsInstall
        {
            get
            {
                return !PlayerPrefs.HasKey( PLAYER_PREFS_LOCAL_DEVICE_TRACKING_ID );
            }
        }
    }
}
