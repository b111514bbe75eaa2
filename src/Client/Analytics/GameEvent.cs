/*
 * Holds a named gameplay event and its key/value payload for GameEventTracker to send. The string
 * constants are the event names callers pass in, and names are stored exactly as given, so a
 * GACHA_ID segment stays unless the caller replaced it. IsLANVANIATaxonomy sorts events by name. A
 * name containing one of four dotted prefixes counts as non-LANVANIA, and any other non-empty name
 * counts as LANVANIA. GameEventTracker.Flush only hands the LANVANIA events to gs.GS, while Swrve
 * receives both kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using GameSparks;

namespace Poker.Client.Analytics
{
    public class GameEvent
    {
        public const string ID_FTUE_RECRUIT_SINGLE = "ftue.recruit.single";
        
        public const string ID_RECRUIT_TYPE = "gameplay.recruit";
        public const string ID_GAMEPLAY_RECRUIT_STANDARD_ENTER = "gameplay.recruit.standard.GACHA_ID.enter";
        public const string ID_GAMEPLAY_RECRUIT_STANDARD_SINGLE = "gameplay.recruit.standard.GACHA_ID.single";
        public const string ID_GAMEPLAY_RECRUIT_STANDARD_TEN = "gameplay.recruit.standard.GACHA_ID.ten";
        public const string ID_GAMEPLAY_RECRUIT_STANDARD_SINGLE_REROLL = "gameplay.recruit.standard.GACHA_ID.singlereroll";
        public const string ID_GAMEPLAY_RECRUIT_STANDARD_TEN_REROLL = "gameplay.recruit.standard.GACHA_ID.tenreroll";
        public const string ID_GAMEPLAY_RECRUIT_BOX_ENTER = "gameplay.recruit.box.GACHA_ID.enter";
        public const string ID_GAMEPLAY_RECRUIT_BOX_ROLL = "gameplay.recruit.box.GACHA_ID.roll";
        public const string ID_GAMEPLAY_RECRUIT_BOX_RESET = "gameplay.recruit.box.GACHA_ID.reset";
        /// <summary>
        /// Contains none of the dotted prefixes, so IsLANVANIATaxonomy is true for it, as it is for
        /// ROUND_START and SESSION_DATA.
        /// </summary>
        public const string ID_GAMEPLAY_MISSION_END = "ROUND_END";
        public const string ID_GAMEPLAY_MISSION_FIRST_WIN = "gameplay.mission.firstwin";
        public const string ID_GAMEPLAY_MISSION_FIRST_ATTEMPT_WIN = "gameplay.mission.firstattemptwin";
        public const string ID_GAMEPLAY_MISSION_FIRST_ATTEMPT_LOSS = "gameplay.mission.firstattemptloss";
        public const string ID_GAMEPLAY_MISSION_CHIP_BALANCE = "gameplay.mission.chipBalance";
        public const string ID_GAMEPLAY_MISSION_START = "ROUND_START";
        public const string ID_GAMEPLAY_MISSION_CLOSECALL = "gameplay.mission.closecall";
        public const string ID_BANNED_ENTERED_UI = "banned.gamestart";
        public const string ID_BANNED_TAPPED_HELP = "banned.tappedhelp";
        public const string ID_GAMEPLAY_INVITE_TEXT = "gameplay.invite.text";
        public const string ID_GAMEPLAY_INVITE_EMAIL = "gameplay.invite.email";
        public const string ID_GAMEPLAY_INVITE_LINK = "gameplay.invite.link";
        public const string ID_GAMEPLAY_INVITE = "gameplay.invite.enter";
        public const string ID_FEEEBACK_EMAIL_ACCEPTED = "gameplay.feedbackConfirm.yes";
        public const string ID_FEEEBACK_EMAIL_REJECTED = "gameplay.feedbackConfirm.no";  
        public const string ID_PLAYERLEVEL = "gameplay.playerlevel";
        public const string ID_CHECKIN = "gameplay.checkin";
        public const string ID_MOTDACTION = "gameplay.motdaction";
        public const string ID_LANDINGUI = "gameplay.landingui";
        public const string ID_NAVBAR = "gameplay.navbar";
        public const string ID_MANAGE = "gameplay.manage";
        public const string ID_STORE = "gameplay.store";
        public const string ID_SOCIAL = "gameplay.social";
        public const string ID_MORE = "gameplay.more";
        public const string ID_GAMEPLAY_BET = "gameplay.bet";
        public const string ID_GAMEPLAY_BOOST = "gameplay.boost";
        public const string ID_GAMEPLAY_TARGETING = "gameplay.targeting";
        public const string ID_GAMEPLAY_HANDSTRENGTH = "gameplay.handstrength";
        public const string ID_GAMEPLAY_MISSIONDURATION = "gameplay.mission.duration";
        public const string ID_GAMEPLAY_DECK_VS_MISSION_AFFINITY = "gameplay.deckVmissionaffinty";
        public const string ID_ECONOMY_STARTER_PACK_PURCHASED = "economy.starterpack.purchased";
        public const string ID_CAMPAIGN_CLAIMED = "campaign.claimed";
        public const string ID_SESSION_DATA = "SESSION_DATA";

        /// <summary>
        /// Readonly, so an event's name, and with it its taxonomy, is fixed once the event is
        /// constructed.
        /// </summary>
        public readonly string EventName;

        /// <summary>
        /// Created with the event, so a new event has an empty payload rather than a null one.
        /// Values are objects, which Flush later turns into strings for Swrve.
        /// </summary>
        private Dictionary<string, object> eventPayload = new Dictionary<string, object>();

        public GameEvent(string eventName)
        {
            EventName = eventName;
        }

        /// <summary>
        /// Shortcut for an event with exactly one payload entry; the name is not checked for null,
        /// and Dictionary.Add throws on a null key.
        /// </summary>
        public GameEvent(string eventName, string payloadName, string payloadValue)
        {
            EventName = eventName;
            AddPayload(payloadName, payloadValue);
        }

        /// <summary>
        /// Overwrites an existing key instead of throwing, so the last value added for a key wins.
        /// </summary>
        public void AddPayload(string payloadName, object payloadValue)
        {
            if(eventPayload == null)
            {
                eventPayload = new Dictionary<string, object>();
            }

            if(eventPayload.ContainsKey(payloadName))
            {
                eventPayload[payloadName] = payloadValue;
            }
            else
            {
                eventPayload.Add(payloadName, payloadValue);
            }
        }

        /// <summary>
        /// Returns the live dictionary, so a caller's changes after the event was queued are what
        /// Flush sends.
        /// </summary>
        public Dictionary<string, object> EventPayload
        {
            get { return eventPayload; }
        }

        public bool IsLANVANIATaxonomy
        {
            get
            {
                // A null or empty name is treated as non-LANVANIA, so Flush never passes it to
                // gs.GS.
                if (string.IsNullOrEmpty(EventName))
                {
                    return false;
                }

                // Matching uses Contains on the lower-cased name, not a prefix test.
                // "gameplay.bet" and "Gameplay.Bet" are both non-LANVANIA, "ROUND_END" is
                // LANVANIA, and "x.economy.y" is non-LANVANIA as well.
                string[] nonLANVANIATaxonomies = { "gameplay.", "ftue.", "economy.", "campaign."};
                foreach(string taxonomy in nonLANVANIATaxonomies)
                {
                    if(EventName.ToLower().Contains(taxonomy))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

    }
}
