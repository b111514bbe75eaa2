/*
 * Wraps the in-game inbox and ally invitations as GameSparks LogEvent requests. Each public method
 * calls GameSparksManager.Verify first and reports failure without sending when it returns false.
 * GetMessages turns the server's list into Message objects, merges per-message read flags and
 * sorts them newest first. The other methods act on one Message by its Id, or on the whole inbox.
 * They report results as booleans, return-code strings or raw JSON.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.JSON;
using Poker.Client.GameSparks;
using Poker.Client.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Poker.Client.API.Impl 
{ 
    public class GameSparksMessageAPI : MessageAPI 
    {
        #region Constants

        public const string LOG_CATEGORY = "GameSparks Message API";

        #endregion Constants

        # region MessageAPI

        // GetMessages: GetMessages request
        public override void GetMessages ( Action< List < Message > > successCallback, Action< string > failureCallback )
        {
            Logger.Log ( LOG_CATEGORY, "Starting message get" );

            GameSparksManager.Verify(delegate(bool response) {
                if(!response) {
                    failureCallback("Failed to retrieve messages");
                    return;
                }

			    LogEventRequest getMessagesRequest = new LogEventRequest ( );
			    getMessagesRequest.SetEventKey ( "GetMessages" );
			    getMessagesRequest.Send ( ( LogEventResponse success ) => {
				    JSONObject result = new JSONObject ( success.JSONString );
				    List < Message > messages = new List < Message > ( );
				    // Each entry of scriptData/messages becomes a Message; entries whose type
				    // resolves to Unknown are dropped and never reach the caller.
				    foreach (JSONObject message in JSONUtils.Json(result, "scriptData/messages").list)
				    {
					    Message addMessage = new Message ( message );
					    if ( addMessage.Type != Message.MessageTypes.Unknown )
					    {
						    messages.Add ( addMessage );
					    }
				    }

				    // messageData maps message ids to per-message state; only the read flag is
				    // used, and a missing flag counts as unread.
				    JSONObject messageData = JSONUtils.Json(result, "scriptData/messageData");
				    if ( messageData != null )
				    {
					    foreach (var messageKey in messageData.keys)
					    {
						    JSONObject message = messageData [ messageKey ];
						    // Each key scans the whole list for a matching Id; keys with no
						    // matching message are ignored.
						    foreach (var listMessage in messages) 
						    {
							    if ( listMessage.Id != messageKey )
								    continue;

							    bool messageRead = JSONUtils.Boolean(message,"read", false);
							    listMessage.Read = messageRead;
						    }
					    }
				    }

				    // Sorts by Timestamp descending, newest first: timestamps 5, 9 and 7 come out
				    // as 9, 7, 5; equal timestamps compare as 0.
				    messages.Sort(delegate(Message a, Message b) {
					    return a.Timestamp > b.Timestamp ? -1 : (a.Timestamp == b.Timestamp ? 0 : 1);
				    });

				    Logger.Log(LOG_CATEGORY, "Successfully retrieved messages");

				    if(successCallback != null) {
					    successCallback(messages);
				    }
			    }, delegate (LogEventResponse failure) {
				    Logger.Log(LOG_CATEGORY, "Unsuccessfully retrieved messages");
				    if(failureCallback != null) {
					    failureCallback("Unsuccessfully retrieved messages");
				    }
			    } );
            } );
        }

        // SendAllyInvite: SendMessage event to the targeted player with a type of allyInvite
        public override void SendAllyInvite ( string targetPlayerProfileId, Action < bool > callback )
        {
            Logger.Log ( LOG_CATEGORY, "Beginning send of ally invite to " + targetPlayerProfileId);
            GameSparksManager.Verify(delegate(bool response) {
                if(!response) {
                    // false covers both a failed Verify and a failed send.
                    callback(false);
                    return;
                }

                Logger.Log ( LOG_CATEGORY, "Sending actual ally invite");
			    LogEventRequest sendAllyInviteRequest = new LogEventRequest ( );
			    // The invite is a generic SENDMESSAGE event marked by msgType allyInvite, with
			    // empty message data.
			    sendAllyInviteRequest.SetEventKey ( "SENDMESSAGE" );
			    sendAllyInviteRequest.SetEventAttribute ( "toUserProfileId", targetPlayerProfileId );
			    sendAllyInviteRequest.SetEventAttribute("msgType", "allyInvite");
                sendAllyInviteRequest.SetEventAttribute ( "msgData", String.Empty);
			    sendAllyInviteRequest.Send ( ( LogEventResponse success ) => {
				    Logger.Log ( LOG_CATEGORY, "Successfully sent ally invite to " +targetPlayerProfileId);
				    if (callback != null) {
					    callback ( true );
				    }
			    }, delegate( LogEventResponse failure ) {
                    Logger.Log ( LOG_CATEGORY, "Unsuccessfully sent ally invite to " +targetPlayerProfileId);
				    if (callback != null) {
					    callback ( false );
				    }
			    } );
            } );
        }

        // AcceptAllyInvite: ProcessMessage with a message of type ally invite, with a response of true
        public override void AcceptAllyInvite ( Message message, Action < string > callback )
        {
		    // Return codes are strings: "0" when Verify or the request fails, "1" when the server
		    // succeeds without a scriptData.retcode, otherwise the server's retcode, or an empty
		    // string if it cannot be read.
		    GameSparksManager.Verify(delegate(bool response) {
			    if(!response) {
				    callback("0");
				    return;
			    }

			    LogEventRequest processMessageRequest = new LogEventRequest ( );
			    processMessageRequest.SetEventKey ( "ProcessMessage" );
			    processMessageRequest.SetEventAttribute ( "msgId", message.Id );
                processMessageRequest.SetEventAttribute ( "respData", string.Empty);
			    processMessageRequest.Send ( ( LogEventResponse success ) => {
				    JSONObject result = new JSONObject ( success.JSONString );

				    string retcode = "1";
				    if ( result.HasField ( "scriptData" ) && result [ "scriptData" ].HasField ( "retcode" ) )
					    retcode = JSONUtils.String(result [ "scriptData" ], "retcode", string.Empty);
				    callback ( retcode );
			    }, delegate( LogEventResponse failure ) {
				    callback ( "0" );
			    } );
            } );
        }

        public override void ProcessMessage ( Message message, bool removeMessage, Action<JSONObject> success, Action<string> failure )
        {
            GameSparksManager.Verify(delegate(bool ret) {
                if(!ret) {
                    // A failed Verify gives a generic user-facing message; request failures pass
                    // on the server's Errors text instead.
                    failure("An error occured, please try again later");
                    return;
                }

                LogEventRequest processMessageRequest = new LogEventRequest ( );
                processMessageRequest.SetEventKey ( "ProcessMessage" );
                processMessageRequest.SetEventAttribute ( "msgId", message.Id );
                processMessageRequest.SetEventAttribute ( "respData", string.Empty);
                // bool.ToString gives "True" or "False", so it is lowercased to send "true" or
                // "false".
                processMessageRequest.SetEventAttribute ( "removeMessage", removeMessage.ToString().ToLower() );
                processMessageRequest.Send ( ( LogEventResponse successResponse ) => {
                    JSONObject result = new JSONObject ( successResponse.JSONString );

                    if(success != null) {
                        // The whole response JSON is handed back, leaving the caller to read
                        // scriptData.
                        success(result);
                    }
                }, delegate( LogEventResponse failureResponse ) {
                    if(failure != null) {
                        failure(failureResponse.Errors.ToString());
                    }
                } );
            } );
        }

        public override void DeleteMessage ( Message message, Action<bool> callback )
        {
            GameSparksManager.Verify(delegate(bool ret) {
                if(!ret) {
                    if(callback != null) {
                        callback(false);
                    }
                    return;
                }

                LogEventRequest deleteMessageEvent = new LogEventRequest();
                deleteMessageEvent.SetEventKey("deleteMessage");
                deleteMessageEvent.SetEventAttribute("msgId", message.Id);
                // true is reported on any success response; nothing in the reply is inspected.
                deleteMessageEvent.Send((LogEventResponse successResponse) => {
                    if(callback != null) {
                        callback(true);
                    }
                }, delegate(LogEventResponse failureResponse) {
                    if(callback != null) {
                        callback(false);
                    }
                });
            } );
        }

        /// <summary>
        /// Sends with no callback: success or failure is only written to the log, and a failed
        /// Verify returns silently.
        /// </summary>
        public override void DeleteAllMessages ( )
        {
            GameSparksManager.Verify ( delegate( bool ret ) {
				if ( ret == false ) {
					return;
				}

				LogEventRequest deleteAllMessagesEvent = new LogEventRequest();
				deleteAllMessagesEvent.SetEventKey("deleteAllMessages");
                deleteAllMessagesEvent.Send ( (LogEventResponse successResponse) => {
					Logger.Log ( "Deleted all messages." );
				}, delegate ( LogEventResponse failureResponse ) {
					Logger.Log ( "Failed to delete all messages." );
				} );
			} );
        }

        # endregion MessageAPI
    }
}
