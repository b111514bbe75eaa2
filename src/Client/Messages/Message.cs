/*
 * Models one inbox message parsed from server JSON, with defaults for missing fields. From the
 * parsed fields it also derives the sender name to show and a localized call-to-action label by
 * type. It reads values from the nested data object: the PvP reward rank, the attacker's name and
 * a list of replacement strings. The Read flag is set locally.
 */
using Core;
using Poker.Client.AsyncTasks;

namespace Poker.Client.Messages
{
    public class Message
	{
        public enum MessageTypes
        {
            allyInvite,
            friendInvite,
            pvpEventReward,
            pvpDefenseReward,
            genericInfoMessage,
            genericRewardMessage,
            /// <summary>
            /// Fallback used when the "type" value matches no member.
            /// </summary>
            Unknown
        }

        public readonly string Id;
        public readonly MessageTypes Type;
        public readonly string FromPlayerProfileId;
        public readonly string PlayerName;
        public readonly string FromId;

        string fromName;

        public readonly JSONObject Data;
        public readonly long Timestamp;

        bool read;

        public Message(JSONObject messageJson)
        {
            Id = JSONUtils.String( messageJson, "id", string.Empty );
            // Missing keys fall back to an empty string, Unknown or a timestamp of 0. Data is
            // taken as it stands and can be null.
            Type = JSONUtils.Enum<MessageTypes>( messageJson, "type", MessageTypes.Unknown );
            FromId = JSONUtils.String( messageJson, "fromId", string.Empty );
            fromName = JSONUtils.String( messageJson, "fromName", string.Empty );
            Data = messageJson["data"];
            Timestamp = JSONUtils.Long( messageJson, "ts", (long)0 );
        }

        public string FromName
        {
            get
            {
                // Numeric sender ids below zero are system senders, and -1 is shown under the
                // localized "sys_sender_poker_heroes" name. Any other value returns the name from
                // the JSON, including a non-numeric id, which leaves senderId at 0.
                int senderId;
                bool isValidId = int.TryParse( FromId, out senderId );

                if( senderId < 0 )
                {
                    switch( senderId )
                    {
                        case -1: return Localization.Get( "sys_sender_poker_heroes" );
                    }
                }

                return fromName;
            }
        }

        public string CTAText
        {
            get
            {
                // Only ally invites and the two PvP reward types have their own label; every other
                // type, friend invites and Unknown included, gets the generic open text.
                switch( Type )
                {
                    case MessageTypes.allyInvite: return Localization.Get( "msg_cta_invite" );
                    case MessageTypes.pvpDefenseReward: return Localization.Get( "msg_cta_claim_pvp_defense_reward" );
                    case MessageTypes.pvpEventReward: return Localization.Get( "msg_cta_claim_pvp_event_reward" );
                    default: return Localization.Get( "msg_open" );
                }
            }
        }

        public int PvPEventRank
        {
            // Reads the nested path reward/rank inside Data, giving 0 when it is absent.
            get { return JSONUtils.Integer( Data, "reward/rank", 0 ); }
        }
        public string PvPDefenseOpponentName
        {
            get { return JSONUtils.String( Data, "reward/attackerProfile/name", "Unknown" ); }
        }

        public bool Read
        {
            get { return read; }
            set { read = value; }
        }

        public StringList StringReplacements
        {
            get
            {
                // Returns null, not an empty list, when there is no data or no "strRepl" entry;
                // otherwise the strings are copied in array order.
                if( null == Data || null == Data["strRepl"] )
                {
                    return null;
                }

                StringList stringList = new StringList();
                
                foreach( JSONObject strReplJson in Data["strRepl"].list )
                {
                    stringList.Add( strReplJson.str );
                }

                return stringList;
            }
        }
    }
}
