/*
 * Keeps the player's data as one JSON line in a file under the environment's local storage path.
 * Loading deserializes that line into the PlayerModel. Any read or parse problem falls back to
 * building a new player from the bundled PlayerDefaults resource and writing it out straight away.
 * Saving serializes the current PlayerModel and overwrites the file. Separate small files in the
 * temporary cache hold tutorial event data and the last played server timestamp.
 */
using UnityEngine;
using Poker.Shared.DataModel;

using System;
using System.IO;

using Core;

namespace Poker.Client.API.Impl
{
	public class LocalStorage : StorageAPI
	{
		private const string LOG_CATEGORY = "Local Storage";

		public const string PLAYER_DATA_LOCAL_FILE = "player.json";
		
		public LocalStorage ()
		{
		}

		public override void LoadUserData(Action<JSONObject> successCallback)
		{
			// Initialize a new result
			StringStringMap result = new StringStringMap();

			// The file name is appended directly, so LocalStoragePath must already end with a
			// directory separator.
			string path = Core.Environment.Instance.LocalStoragePath + PLAYER_DATA_LOCAL_FILE;

			try
			{
				using (StreamReader file = new StreamReader(path))
				{
					// Only the first line is read; SaveUserData writes the serialized player with
					// a single WriteLine, so the whole record sits on that line.
					string readText = file.ReadLine();
	
					file.Close();
			
					// A false return from Deserialize is handled like a missing file: a fresh
					// default player replaces whatever was stored.
					if(!PlayerModel.Deserialize(new JSONObject(readText)))
					{
						CreatePlayerBlob(successCallback, null);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				// A missing file on first launch also lands here, so this is the normal path for a
				// new install.
				Core.Logger.LogWarning(LOG_CATEGORY, "Cannot find player file: " + ex.Message);
				CreatePlayerBlob(successCallback, null);
				return;
			}

			// After a good load, the callback receives a JSON object with result set to success.
			result.Add("result", "success");

			if (successCallback != null)
			{
				successCallback(new JSONObject(result));
			}
		}

		private void CreatePlayerBlob(Action<JSONObject> successCallback, Action<string> failureCallback)
		{
			StringStringMap result = new StringStringMap();
			try
			{
				UnityEngine.Object data = Resources.Load("Data/PlayerDefaults");
				TextAsset textAsset = data as TextAsset;
				if ( textAsset == null )
				{
					Core.Logger.LogError(LOG_CATEGORY, "Unable to locate PlayerDefaults JSON");
					if (failureCallback != null)
					{
						failureCallback("PlayerDefaults.json could not be loaded");
					}
					return;
				}
					

				JSONObject testPlayerData = new JSONObject(textAsset.text);
			
				if ( testPlayerData == null )
				{
					Core.Logger.LogError(LOG_CATEGORY, "PlayerDefaults JSON data is null");
					if (failureCallback != null)
					{
						failureCallback("PlayerDefaults.json is malformed");
					}
					return;
				}
				
				// Any player loaded earlier is discarded, and a new model is initialized from the
				// resource data.
				PlayerModel.Instance = new PlayerModel();
				
				PlayerModel.Instance.Initialize(new PlayerDefaultsDef (testPlayerData));

				// Writes the default player out at once, so the next LoadUserData finds a readable
				// file.
				SaveUserData(null, true);
			}
			catch (Exception ex)
			{
				Core.Logger.Log(LOG_CATEGORY, ex.Message);
				if (failureCallback != null)
				{
					failureCallback("An exception was thrown while creating the player data.");
				}
				
				return;
			}
			result.Add("result", "success");
			
			if (successCallback != null)
			{
				successCallback(new JSONObject(result));
			}
		}

		override public void SaveUserData(Action<JSONObject> successCallback, bool critical)
		{
			// Initialize the result

			StringStringMap result = new StringStringMap();

			string serializedPlayer = PlayerModel.Serialize();

			Core.Logger.LogWarning(LOG_CATEGORY,"Serialized player for save: " + serializedPlayer);

			string path = Core.Environment.Instance.LocalStoragePath + PLAYER_DATA_LOCAL_FILE;

			// A StreamWriter opened with only a path overwrites any existing file, so each save
			// replaces the previous one entirely.
			StreamWriter writer = new StreamWriter(path);  
			writer.WriteLine(serializedPlayer);  
			writer.Close();

			if (successCallback != null)
			{
				successCallback(new JSONObject(result));
			}
		}

		public override void SaveFTUEData(JSONObject ftueData, Action<JSONObject> successCallback, Action<string> failureCallback)
		{
			// Every call overwrites the same cache file, so only the latest tutorial event data is
			// kept.
			string path = (UnityEngine.Application.temporaryCachePath + "/ftue_events");
			StreamWriter writer = new StreamWriter(path);
			writer.WriteLine(ftueData.ToString());  
			writer.Close();
		}

		public override void DeleteUserData (Action<JSONObject> successCallback, Action<string> failureCallback)
		{
			string path = Core.Environment.Instance.LocalStoragePath + PLAYER_DATA_LOCAL_FILE;
			Core.Logger.Log("Deleting player data : " + path);
			// File.Delete does not throw when the file does not exist, so deleting with no saved
			// player still reports success.
			System.IO.File.Delete(path);

			if (successCallback != null)
			{
				successCallback(new JSONObject());
			}
		}

		public override void UpdateLastPlayedTimestamp()
		{
			var fileName = (UnityEngine.Application.temporaryCachePath + "/last_played_timestamp");
			StreamWriter writer = new StreamWriter(fileName);
			// Stores the current server timestamp as text and overwrites the previous value.
			writer.WriteLine(Poker.Shared.Managers.ServerTimestampManager.ServerTimestamp.ToString());  
			writer.Close();
		}
	}
}
