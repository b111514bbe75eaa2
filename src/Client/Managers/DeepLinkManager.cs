/*
 * Maps deep-link categories to in-game screens. FollowLink with a Categories value switches to the
 * matching GameStateController or overlay call, passing the optional data string to the screens
 * that take one. The string overload resolves text to a category through TryGetCategory, first by
 * EnumUtils parsing and then by a case-insensitive scan of ValidCategoryList. When nothing
 * matches, it silently does nothing.
 */
using Core;
using Poker.Client.API;
using Poker.Client.AsyncTasks;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.Social;
using Poker.Client.GameStates.Store;
using Poker.Client.UI;
using Poker.Client.Utility;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System;
using System.Collections.Generic;

namespace Poker.Client.Managers
{
    public static class DeepLinkManager
    {
        /// <summary>
        /// Several members lead to the same screen. UnitManagement and UntiManagement_Selector both
        /// open the selector, Sell, Upgrade and Promote all open ViewAll, and MissionSelect behaves
        /// like MissionSelect_Normal. Unknown is the parse fallback and has no case in FollowLink.
        /// </summary>
        public enum Categories
        {
            Store,
            GemStore,
            InventoryStore,
            Recruit,
            Invite,
            Inbox,
            Inbox_Normal,
            Inbox_PvP,
            Invade,
            UnitManagement,
            UntiManagement_Selector,
            UnitManagement_Deck,
            UnitManagement_Fortress,
            UnitManagement_Sell,
            UnitManagement_Upgrade,
            UnitManagement_Promote,
            MissionSelect,
            MissionSelect_Normal,
            MissionSelect_SpecialOps,
            MissionSelect_SpecialEvent,
            FAQ,
            FAQ_INVENTORY_CAPACITY,
            Unknown,
            FeedbackEmail,
            FeedbackOptionDialog
        }

        /// <summary>
        /// Filled lazily by ValidCategoryList and then kept for the rest of the session.
        /// </summary>
        static List<Categories> validCategoryList;

        public static void FollowLink( Categories category, string data = null )
        {
            // A value with no case here, Unknown included, falls through and does nothing.
            switch( category )
            {
                case Categories.Store:
                    GameStateController.Instance.ShowStore();
                    break;

                case Categories.GemStore:
                    GameStateController.Instance.ShowGemStore();
                    break;

                case Categories.InventoryStore:
                    // The expand-arsenal popup is pushed on the overlay's popup stack, so it
                    // appears over the current screen rather than replacing it.
                    GameStateController.Instance.Overlay.PopupStateMachine.PushState( new ExpandArsenalPopupState( GameStateController.Instance.Overlay, null ) );
                    break;

                case Categories.Recruit:
                    // data is forwarded unchanged and may be null when the link carried none.
                    GameStateController.Instance.ShowRecruit( data );
                    break;

                case Categories.Invite:
                    GameStateController.Instance.ShowSocial();
                    break;

                case Categories.Inbox:
                    GameStateController.Instance.ShowInbox( InboxUI.Filters.Default );
                    break;

                case Categories.Inbox_Normal:
                    GameStateController.Instance.ShowInbox( InboxUI.Filters.Messages );
                    break;

                case Categories.Inbox_PvP:
                    GameStateController.Instance.ShowInbox( InboxUI.Filters.PvPActivity );
                    break;

                case Categories.Invade:
                    GameStateController.Instance.EnterPvPPregame();
                    break;

                case Categories.UnitManagement:
                    GameStateController.Instance.ShowUnitManagement( Client.GameStates.UnitManagement.UnitManagementUI.States.Selector );
                    break;

                case Categories.UntiManagement_Selector:
                    GameStateController.Instance.ShowUnitManagement( Client.GameStates.UnitManagement.UnitManagementUI.States.Selector );
                    break;

                case Categories.UnitManagement_Deck:
                    GameStateController.Instance.ShowUnitManagement( Client.GameStates.UnitManagement.UnitManagementUI.States.EditDeck );
                    break;

                case Categories.UnitManagement_Fortress:
                    GameStateController.Instance.ShowUnitManagement( Client.GameStates.UnitManagement.UnitManagementUI.States.EditFortress );
                    break;

                case Categories.UnitManagement_Sell:
                    GameStateController.Instance.ShowUnitManagement( Client.GameStates.UnitManagement.UnitManagementUI.States.ViewAll );
                    break;

                case Categories.UnitManagement_Upgrade:
                    GameStateController.Instance.ShowUnitManagement( Client.GameStates.UnitManagement.UnitManagementUI.States.ViewAll );
                    break;

                case Categories.UnitManagement_Promote:
                    GameStateController.Instance.ShowUnitManagement( Client.GameStates.UnitManagement.UnitManagementUI.States.ViewAll );
                    break;

                case Categories.MissionSelect:
                    // The link data goes to the mission select screen together with the set type.
                    GameStateController.Instance.ShowMissionSelect( MissionSetDef.MissionSetTypes.Normal, data );
                    break;

                case Categories.MissionSelect_Normal:
                    GameStateController.Instance.ShowMissionSelect( MissionSetDef.MissionSetTypes.Normal, data );
                    break;

                case Categories.MissionSelect_SpecialOps:
                    GameStateController.Instance.ShowMissionSelect( MissionSetDef.MissionSetTypes.SpecialOps, data );
                    break;

                case Categories.MissionSelect_SpecialEvent:
                    GameStateController.Instance.ShowMissionSelect( MissionSetDef.MissionSetTypes.SpecialEvent, data );
                    break;

                case Categories.FAQ:
                    // The FAQ link passes its own data to the settings screen, while
                    // FAQ_INVENTORY_CAPACITY always passes the fixed value "12" and ignores any
                    // link data.
                    GameStateController.Instance.ShowSettings( true, data );
                    break;

                case Categories.FAQ_INVENTORY_CAPACITY:
                    GameStateController.Instance.ShowSettings( true, "12" );
                    break;

                case Categories.FeedbackEmail:
                    // Produces a body such as "Poker Heroes Feedback (id: …, env: …, bundle: …,
                    // build: …)". The build part is added only once release info has been loaded,
                    // so before the first version check it is left out.
                    string emailBody = "Poker Heroes Feedback (id: " + PlayerProfileManager.CurrentPlayer.Id.ToString();
                    emailBody += ", env: " + Core.Environment.Instance.CurrentEnvironment.ToString();
                    emailBody += ", bundle: " + Core.Environment.Instance.LatestClientVersion.ToString();

                    if( GameVersionManager.CurrentVersion != null )
                    {
                        emailBody += ", build: " + GameVersionManager.CurrentVersion.BuildVersion;
                    }

                    emailBody += ")";

                    Core.Plugins.Plugins.ShareToEmail( emailBody, string.Empty, "feedback@studio.example", string.Empty );
                    break;

                case Categories.FeedbackOptionDialog:
                    // Unlike FeedbackEmail, this opens the confirmation popup on the overlay
                    // instead of composing mail directly.
                    OverlayUI.Instance.PopupStateMachine.PushState( new EmailUsConfimationPopupState( OverlayUI.Instance, null ) );
                    break;
            }
        }

        public static void FollowLink( string category, string data = null )
        {
            // The success flag from TryFollowLink is dropped, so the caller gets no sign that an
            // unrecognised string was ignored.
            TryFollowLink( category, data );
        }

        /// <summary>
        /// Returns false and does nothing when the string matches no category; otherwise it follows
        /// the link and returns true.
        /// </summary>
        static bool TryFollowLink( string categoryString, string data = null )
        {
            Categories category = TryGetCategory( categoryString );

            if( category == Categories.Unknown )
            {
                return false;
            }

            FollowLink( category, data );
            return true;
        }

        static Categories TryGetCategory( string categoryString )
        {
            // EnumUtils parsing is tried first, with Unknown as the fallback. Only when that gives
            // Unknown is the string lowercased and compared with each valid category's lowercased
            // name, so "inbox_pvp" or "INBOX_PVP" still resolves to Inbox_PvP.
            Categories category = EnumUtils.StringToEnum<Categories>( categoryString, Categories.Unknown );

            if( category == Categories.Unknown )
            {
                categoryString = categoryString.ToLower();

                foreach( Categories validCategory in ValidCategoryList )
                {
                    if( validCategory.ToString().ToLower() == categoryString )
                    {
                        category = validCategory;
                        break;
                    }
                }
            }

            return category;
        }

        public static List<Categories> ValidCategoryList
        {
            get
            {
                if( validCategoryList == null )
                {
                    // Built once from EnumUtils.GetValues, given a list holding Unknown, and then
                    // reused by every lookup.
                    validCategoryList = EnumUtils.GetValues( new List<Categories>() { Categories.Unknown } );
                }

                return validCategoryList;
            }
        }
    }
}
