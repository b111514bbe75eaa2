/*
 * Holds the current PvP event. Refresh fetches it from PvPAPI when none is held, when a refresh
 * has been scheduled, or when the held event is older than the configured limit. If the server
 * returns no event, the last completed event cached on disk is loaded instead. CompleteEvent
 * reports completion to the server, writes the completed event's JSON to that cache and schedules
 * the next refresh, which ties the two paths together.
 */
using Core;
using Poker.Client.API;
using Poker.Shared.DataModel;
using System;
using UnityEngine;
using System.IO;
using Poker.Shared.Managers;

namespace Poker.Client.Managers
{
    public static class PvPEventManager
    {
        public const string LOG_CATEGORY = "PvP Event Manager";

        /// <summary>
        /// Set by ScheduleRefresh and cleared when a refresh starts; while set, it keeps
        /// RefreshRequired true.
        /// </summary>
        static bool refreshScheduled = false;

        static PvPEvent pvpEvent = null;
        public static PvPEvent PvPEvent
        {
            get { return pvpEvent; }
        }

        public static string CachedCompletedEventPath
        {
            get { return Application.persistentDataPath + "/dalvero.pvp.previousEvent"; }
        }

        public static bool RefreshRequired
        {
            get
            {
                if( null == pvpEvent || refreshScheduled )
                {
                    return true;
                }

                float maxTimeBeforeRefreshInMinutes = GameSettings.GetFloat( "PvPSettings", "pvp_event_refresh_amt", 5f );
                // Example: with the default of 5 minutes, an event last refreshed 6 minutes ago
                // needs a refresh, while one refreshed 3 minutes ago does not.
                return( ( DateTime.Now - pvpEvent.LastRefreshed ).TotalMinutes > maxTimeBeforeRefreshInMinutes );
            }
        }

        public static void Refresh( Action<bool> callback, bool forceRefresh = false )
        {
            if( RefreshRequired || forceRefresh )
            {
                Logger.Log( LOG_CATEGORY, "Refreshing current PvP event" );
                // Cleared before the request, so a failed fetch does not reschedule; after that,
                // RefreshRequired depends only on the held event and its age.
                refreshScheduled = false;

                PvPAPI.Instance.GetPvPEvent(
                delegate( PvPEvent success )
                {
                    pvpEvent = success;

                    if( null == pvpEvent )
                    {
                        // A null result leaves pvpEvent null unless the cache file exists, in
                        // which case the cached completed event is held instead.
                        TryLoadCompletedEvent();
                    }

                    // Notifications are updated after every successful fetch, whether or not an
                    // event came back.
                    NotificationManager.UpdateActiveNotifications();

                    if( null != callback )
                    {
                        callback( true );
                    }
                }, 
                delegate( string failure )
                {
                    if( null != callback )
                    {
                        callback( false );
                    }
                });
            }
            else
            {
                callback( true );
            }
        }

        public static void CompleteEvent( Action<bool> callback )
        {
            PvPAPI.Instance.CompletePvPEvent(
            delegate( bool ret )
            {
                if( ret == true )
                {
                    // Caching runs before the refresh is scheduled because it reads the event
                    // still held; both happen only when the server reports success.
                    CacheCompletedEvent();
                    ScheduleRefresh();
                    callback( true );
                }
                else
                {
                    callback( false );
                }
            } );
        }

        static bool TryLoadCompletedEvent()
        {
            if( File.Exists( CachedCompletedEventPath ) )
            {
                pvpEvent = new PvPEvent( new JSONObject( File.ReadAllText( CachedCompletedEventPath ) ), true );
                return true;
            }

            return false;
        }

        static void CacheCompletedEvent()
        {
            // Only a held event marked Completed is written. Its source JSON string is stored so
            // TryLoadCompletedEvent can rebuild it, and each write overwrites the previous one.
            if( null == pvpEvent || !pvpEvent.Completed )
            {
                return;
            }

            File.WriteAllText( CachedCompletedEventPath, pvpEvent.SourceJsonString );
        }

        public static void ScheduleRefresh()
        {
            refreshScheduled = true;
    }
}
}
