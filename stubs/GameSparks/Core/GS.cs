/*
 * Stands in for the GameSparks SDK's GS: the connection to the game server. Here the server is the
 * in-process stand-in (GameServer.Server). The connection comes up on the first frame after GS is
 * first used (GameSparksAvailable then fires), a device authentication gives the session its
 * token, and every request is answered on the frame loop, as the SDK answers on Unity's main
 * thread.
 */
using System;
using GameServer;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
	public static class GS
	{
		private static string authToken;

		public static Action<bool> GameSparksAvailable;

		static GS()
		{
			GSFrameDispatcher.Post(Connect);
		}

		public static bool Available { get; private set; }

		public static bool Authenticated
		{
			get { return authToken != null; }
		}

		private static void Connect()
		{
			Available = true;
			if (GameSparksAvailable != null)
			{
				GameSparksAvailable(true);
			}
		}

		/// <summary>
		/// Hands the request to the server on the next frame and the reply to onReply. A reply to
		/// an authentication carries the session's token, kept for the requests after it.
		/// </summary>
		internal static void Send(JObject request, Action<JObject> onReply)
		{
			GSFrameDispatcher.Post(() =>
			{
				JObject reply = Server.Handle(request, authToken);
				if (reply["authToken"] != null)
				{
					authToken = (string)reply["authToken"];
				}
				onReply(reply);
			});
		}
	}
}
