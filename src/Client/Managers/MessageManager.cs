/*
 * Caches the player's inbox messages. It refetches from MessageAPI only when the cache is older
 * than the "messages_refresh_interval" setting or when a refresh is forced, and Messages and
 * UnreadMessageCount read the cached list.
 */
using Poker.Client.API;
using Poker.Client.Messages;
using Poker.Shared.DataModel;
using System;
using System.Collections.Generic;

namespace Poker.Client.Managers
{
    public static class MessageManager
    {
        static List<Message> messages = new List<Message>();
        /// <summary>
        /// FromFileTime(0) lies far in the past, so the first call always fetches.
        /// </summary>
        static DateTime lastUpdateTime = DateTime.FromFileTime(0);

        public static List<Message> Messages
        {
            get { return messages; }
        }

        public static int UnreadMessageCount
        {
            get
            {
                int unreadCount = 0;

                // Counted by a full scan on every read.
                foreach( var message in messages )
                {
                    if( !message.Read )
                    {
                        unreadCount++;
                    }
                }

                return unreadCount;
            }
        }

        public static void RefreshMessages( Action<bool> callback, bool forceRefresh = false )
        {
            // Example: with the default of 60 seconds and a last update at 12:00:00, a call at
            // 12:00:30 returns true from the cache, while a call at 12:01:00 fetches.
            bool hasExpired = lastUpdateTime.AddSeconds( 
                GameSettings.GetInt( "Server", "messages_refresh_interval", 60 ) ) <= DateTime.Now;

            if( !forceRefresh && !hasExpired )
            {
                callback( true );
                return;
            }

            MessageAPI.Instance.GetMessages( delegate( List<Message> successMessages )
            {
                // The list is replaced rather than merged, so a reference taken from Messages
                // earlier still points at the old list.
                messages = successMessages;
                lastUpdateTime = DateTime.Now;

                if( null != callback )
                {
                    callback( true );
                }
            }, 
            delegate( string failure )
            {
                // On failure the old list and timestamp stay, so the next call tries the fetch
                // again.
                if( null != callback )
                {
                    callback( false );
                }
            });
        }
    }
}
