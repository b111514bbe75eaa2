/*
 * The game-server stand-in: what the game's GameSparks backend (its event scripts and player
 * store) does for the client, done plainly in process. The SDK stand-in (GameSparks.Core.GS)
 * hands it each request as JSON and gets the reply as JSON. It signs devices in, loads the
 * player's save for each request, runs the script for the event key (the *Events classes), stamps
 * serverTime and writes the save back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameServer
{
	public static class Server
	{
		/// <summary>
		/// Where the players' saves are kept; by default a folder in the run folder.
		/// </summary>
		public static string SaveFolder;

		private static readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
		private static readonly Dictionary<string, Func<PlayerSave, JObject, JObject>> events = new Dictionary<string, Func<PlayerSave, JObject, JObject>>();

		static Server()
		{
			AccountEvents.Register(events);
			UnitEvents.Register(events);
			BattleEvents.Register(events);
			GachaEvents.Register(events);
			PvPEvents.Register(events);
			SocialEvents.Register(events);
			LiveOpsEvents.Register(events);
		}

		/// <summary>
		/// Unix seconds: the server clock sent as serverTime and kept in the save's timestamps.
		/// </summary>
		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		public static JObject Handle(JObject request, string authToken)
		{
			string requestClass = (string)request["@class"];
			JObject reply = new JObject { ["@class"] = requestClass.Replace("Request", "Response") };
			string folder = SaveFolder ?? Path.Combine(Application.persistentDataPath, "gameserver");

			if (requestClass == ".DeviceAuthenticationRequest")
			{
				string deviceId = (string)request["deviceId"];
				PlayerSave signedIn = PlayerSave.Load(folder, deviceId);
				string token = "token-" + deviceId;
				sessions[token] = deviceId;
				reply["authToken"] = token;
				reply["userId"] = signedIn.Id;
				reply["displayName"] = signedIn.Name;
				reply["newPlayer"] = signedIn.IsNew;
				signedIn.Save();
				return reply;
			}

			string device;
			if (authToken == null || !sessions.TryGetValue(authToken, out device))
			{
				reply["error"] = new JObject { ["authentication"] = "NOTAUTHORIZED" };
				return reply;
			}

			PlayerSave player = PlayerSave.Load(folder, device);
			try
			{
				JObject scriptData = Run(requestClass, player, request);
				scriptData["serverTime"] = Now();
				reply["scriptData"] = scriptData;
				player.Save();
			}
			catch (ScriptError error)
			{
				reply["error"] = error.Errors;
			}
			catch (Exception exception)
			{
				// A script that fails answers as GameSparks does: an error the client cannot
				// handle, which it retries.
				Debug.LogError("Game server: " + request["eventKey"] + " failed: " + exception);
				reply["error"] = new JObject { ["script"] = exception.Message };
			}
			return reply;
		}

		private static JObject Run(string requestClass, PlayerSave player, JObject request)
		{
			switch (requestClass)
			{
				case ".ChangeUserDetailsRequest":
					player.Name = (string)request["displayName"];
					return new JObject();
				case ".PushRegistrationRequest":
					player.Root["pushRegistrations"] = new JArray(new JObject { ["pushId"] = request["pushId"] });
					return new JObject();
			}

			string eventKey = (string)request["eventKey"];
			Func<PlayerSave, JObject, JObject> script;
			if (eventKey == null || !events.TryGetValue(eventKey, out script))
			{
				throw new ScriptError(new JObject { ["eventKey"] = "INVALID" });
			}
			return script(player, request) ?? new JObject();
		}
	}
}
