/*
 * The build's environment settings, read once from the Resources text asset "Environment" (a JSON
 * object): which backend environment the client talks to, whether assets come from the local
 * bundles shipped in Resources or from the CDN, the client version, the local storage folder, the
 * CDN root of each environment, the GCM sender id and the Adjust key of each environment. The
 * device's identifiers are read from the device when first asked for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public class Environment
	{
		private const string LOG_CATEGORY = "Environment";
		private const string SETTINGS_RESOURCE = "Environment";

		public enum Environments
		{
			QA,
			Staging,
			Prod,
			Local,
			Dev
		}

		/// <summary>
		/// The Adjust app key and Adjust environment used for one of our environments.
		/// </summary>
		public class AdjustSetting
		{
			public readonly string AppKey;
			public readonly com.adjust.sdk.AdjustEnvironment Environment;

			public AdjustSetting(string appKey, com.adjust.sdk.AdjustEnvironment environment)
			{
				AppKey = appKey;
				Environment = environment;
			}
		}

		private static Environment instance;
		private static string googleAdvertisingId;

		private Environments currentEnvironment = Environments.Dev;
		private bool useLocalAssets = true;
		private string latestClientVersion = "1.0";
		private string localStoragePath;
		private string gcmSenderId = string.Empty;
		private Dictionary<Environments, string> cdnRoots = new Dictionary<Environments, string>();
		private Dictionary<Environments, AdjustSetting> adjustAppKeys = new Dictionary<Environments, AdjustSetting>();

		private Environment()
		{
			TextAsset settingsAsset = Resources.Load(SETTINGS_RESOURCE) as TextAsset;
			JSONObject settings = settingsAsset != null ? new JSONObject(settingsAsset.text) : null;

			if (settings == null || !settings.IsObject)
			{
				Logger.LogError(LOG_CATEGORY, "Unable to read the environment settings at Resources/" + SETTINGS_RESOURCE);
				settings = new JSONObject(JSONObject.Type.OBJECT);
			}

			currentEnvironment = JSONUtils.Enum(settings, "currentEnvironment", Environments.Dev);
			useLocalAssets = JSONUtils.Boolean(settings, "useLocalAssets", true);
			latestClientVersion = JSONUtils.String(settings, "clientVersion", latestClientVersion);
			gcmSenderId = JSONUtils.String(settings, "gcmSenderId", gcmSenderId);

			// The storage folder is relative to the persistent data folder, is made if missing and
			// always ends with a separator, so file names can be appended to it.
			localStoragePath = Application.persistentDataPath + "/" + JSONUtils.String(settings, "localStoragePath", string.Empty);

			if (!localStoragePath.EndsWith("/"))
			{
				localStoragePath += "/";
			}

			System.IO.Directory.CreateDirectory(localStoragePath);

			foreach (Environments environment in Enum.GetValues(typeof(Environments)))
			{
				string name = environment.ToString();
				cdnRoots[environment] = JSONUtils.String(settings, "cdnRoots/" + name, string.Empty);

				JSONObject adjust = JSONUtils.Json(settings, "adjust/" + name);

				if (adjust != null)
				{
					adjustAppKeys[environment] = new AdjustSetting(JSONUtils.String(adjust, "appKey", string.Empty),
						JSONUtils.Enum(adjust, "environment", com.adjust.sdk.AdjustEnvironment.Sandbox));
				}
			}
		}

		public static Environment Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Environment();
				}

				return instance;
			}
		}

		public Environments CurrentEnvironment
		{
			get
			{
				return currentEnvironment;
			}
		}

		public bool UseLocalAssets
		{
			get
			{
				return useLocalAssets;
			}
		}

		public string LatestClientVersion
		{
			get
			{
				return latestClientVersion;
			}
		}

		public string LocalStoragePath
		{
			get
			{
				return localStoragePath;
			}
		}

		public string GCMSenderId
		{
			get
			{
				return gcmSenderId;
			}
		}

		/// <summary>
		/// The CDN folder of the current environment, ending with a separator.
		/// </summary>
		public static string CDNRoot
		{
			get
			{
				return Instance.cdnRoots[Instance.currentEnvironment];
			}
		}

		public static Dictionary<Environments, AdjustSetting> AdjustAppKeys
		{
			get
			{
				return Instance.adjustAppKeys;
			}
		}

		public static string DeviceID
		{
			get
			{
				return SystemInfo.deviceUniqueIdentifier;
			}
		}

		public static string AndroidId
		{
			get
			{
				return SystemInfo.deviceUniqueIdentifier;
			}
		}

		/// <summary>
		/// Asked of Google Play services once; empty where the device gives none.
		/// </summary>
		public static string GoogleAdvertisingId
		{
			get
			{
				if (googleAdvertisingId == null)
				{
					googleAdvertisingId = string.Empty;

					try
					{
						using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
						using (AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient"))
						{
							AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
							AndroidJavaObject info = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", activity);

							if (info != null)
							{
								googleAdvertisingId = info.Call<string>("getId") ?? string.Empty;
							}
						}
					}
					catch (Exception e)
					{
						Logger.LogWarning(LOG_CATEGORY, "No advertising id: " + e.Message);
					}
				}

				return googleAdvertisingId;
			}
		}
	}
}
