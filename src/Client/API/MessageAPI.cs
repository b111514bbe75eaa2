/*
 * Declares the backend contract for the player's inbox: fetching messages, sending and accepting
 * ally invites, and processing or deleting messages. Callers reach it through the static Instance,
 * which is built eagerly as the GameSparks implementation when the class is first used. Results
 * arrive only through the callbacks passed to each method, and the string constants are result
 * codes those callbacks may carry.
 */
using Poker.Client.Messages;
using System;
using System.Collections.Generic;

namespace Poker.Client.API
{
    public abstract class MessageAPI
    {
        /// <summary>
        /// Codes are strings, so compare them with string equality against these constants; other
        /// APIs reuse the same digits with other meanings.
        /// </summary>
        public const String SUCCESS = "1";
        public const String GENERAL_ERROR = "0";

        public const String ALLY_LIMIT_REACHED = "100";	 // The user has reached the ally limit
        public const String ALLY_FRIEND_LIMIT_REACHED = "101";	// The user the player is trying to invite has reached their friend limit
        public const String ALLY_ALREADY_FRIEND = "102";	// The user the player is trying to invite is already a friend
        public const String ALLY_IS_SELF = "103";	// The user the player is trying to invite is the player

        public enum MessageTypes
        {
            AllyInvite,
            Message
        }

        /// <summary>
        /// Public and writable, so any code can replace the shared implementation, and every caller
        /// then uses the new one.
        /// </summary>
        public static MessageAPI Instance = new Client.API.Impl.GameSparksMessageAPI();

        protected MessageAPI()
        {
        }

        public abstract void GetMessages(Action<List<Message>> successCallback, Action<String> failureCallback);

        public abstract void SendAllyInvite(string targetPlayerProfileId, Action<bool> callback);

        public abstract void AcceptAllyInvite(Message message, Action<String> callback);

        public abstract void ProcessMessage(Message message, bool removeMessage, Action<JSONObject> success, Action<String> failure);

        public abstract void DeleteMessage(Message message, Action<bool> callback);

        public abstract void DeleteAllMessages();
    }
}
