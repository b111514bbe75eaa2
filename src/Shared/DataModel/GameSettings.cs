/*
 * Loads game settings from a JSON text asset into a static map of category to key to string value,
 * and serves typed reads with fallbacks. The JSON is an object whose keys are categories, each
 * holding an array of objects with "key" and "value" fields. DeserializeData must run before
 * reads. GetInt, GetFloat and GetBool go through GetString and parse its result.
 */
using Core;
using System;
using System.Collections.Generic;
using UnityEngine;


using Logger = Core.Logger;

namespace Poker.Shared.DataModel
{
	public static class GameSettings
	{
		private const string LOG_CATEGORY = "Game Settings";

		private static Dictionary<string, StringStringMap> settings = new Dictionary<string, StringStringMap>();

		public static void DeserializeData( UnityEngine.Object data )
		{
			// Clearing first means a failed load leaves no settings at all, rather than the
			// previous ones.
			Dispose();

			TextAsset asset = data as TextAsset;
			if ( asset == null )
			{
				Logger.LogError( LOG_CATEGORY, "Unable to locate Game Settings JSON" );
				return;
			}

			JSONObject jsonObject = new JSONObject( asset.text, -2, false, false );

			foreach ( String category in jsonObject.keys )
			{
				if ( !settings.ContainsKey( category ) )
				{
					// The category is registered before the array check, so a non-array category
					// exists with no keys and later reads warn about a missing key, not a missing
					// category.
					settings[ category ] = new StringStringMap();
				}
				if ( !jsonObject[ category ].IsArray )
				{
					Logger.LogError( LOG_CATEGORY, "Category: " + category + " is not an array." );
					continue;
				}
				foreach ( JSONObject keyValue in jsonObject[ category ].list )
				{
					if ( !keyValue.keys.Contains( "key" ) )
					{
						Logger.LogError( LOG_CATEGORY, "Entry does not contain a key" );
						continue;
					}

					string key = keyValue[ "key" ].str;
					// The first entry for a key wins; later duplicates are logged and dropped.
					if ( settings[ category ].ContainsKey( key ) )
					{
						Logger.LogError( LOG_CATEGORY, "Game Settings JSON contains more than one key of: " + key + " in the category: " + category );
						continue;
					}

					if ( !keyValue.keys.Contains( "value" ) )
					{
						Logger.LogError( LOG_CATEGORY, "Entry does not contain a value" );
						continue;
					}

					string value = keyValue[ "value" ].str;
					settings[ category ].Add( key, value );
					Logger.Log( LOG_CATEGORY, "Added setting: " + key + "=" + value + " in category: " + category );
				}
			}
		}

		public static string GetString( string category, string key, string defaultValue = "" )
		{
			if ( !settings.ContainsKey( category ) )
			{
				Logger.LogWarning(LOG_CATEGORY, "Attempting to get value for a non existent category: " + category );
				return defaultValue;
			}
			if ( !settings[ category ].ContainsKey( key ) )
			{
				Logger.LogWarning(LOG_CATEGORY, "Attempting to get value from category: " + category + " for a non existent key: " + key ); 
				return defaultValue;
			}
			return settings[ category ][ key ];
		}

		public static int GetInt( string category, string key, int defaultValue = 0 )
		{
			int value = defaultValue;
			// The default is passed as text so a missing key parses back to it; a present but
			// non-numeric value also yields the default.
			if( Int32.TryParse( GetString( category, key,  defaultValue.ToString() ), out value ) )
			{
				return value;
			}
			return defaultValue;
		}

		public static float GetFloat( string category, string key, float defaultValue = 0.0f )
		{
			float value = defaultValue;
			if( Single.TryParse( GetString( category, key, defaultValue.ToString() ), out value ) )
			{
				return value;
			}
			return defaultValue;
		}

		public static bool GetBool( string category, string key, bool defaultValue = false )
		{
			bool value = defaultValue;
			// Boolean.TryParse accepts true or false in any letter case; values such as 1 or yes
			// fall back to the default.
			if( Boolean.TryParse( GetString( category, key, defaultValue.ToString() ), out value ) )
			{
				return value;
			}
			return defaultValue;
		}

		public static void Dispose()
		{
			settings.Clear();
		}
	}
}
