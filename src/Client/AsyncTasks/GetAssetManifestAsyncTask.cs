using System;
using Core;
using GameSparks.Api.Requests;
using Poker.Client.API;
using Poker.Client.Managers;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using UnityEngine;

namespace Poker.Client.AsyncTasks
{
	public class GetAssetManifestAsyncTask : AsyncTask
	{
		//--- Constants ---
		public const string LOG_CATEGORY = "GetAssetManifestAsyncTask";

		//--- Constructors ---
		public GetAssetManifestAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			if(Core.Environment.Instance.UseLocalAssets)
			{
#if UNITY_ANDROID
				TextAsset asset = Resources.Load < TextAsset > ("Local/android/Manifest/asset-manifest-local");
#elif UNITY_IOS
				TextAsset asset = Resources.Load < TextAsset > ("Local/ios/Manifest/asset-manifest-local");
#elif UNITY_AMAZON
				TextAsset asset = Resources.Load < TextAsset > ("Local/amazon/Manifest/asset-manifest-local");
#else
                TextAsset asset = Resources.Load<TextAsset>("Local/web/Manifest/asset-manifest-local");
#endif
				if (asset == null)
				{
					Logger.LogError(LOG_CATEGORY, "No asset manifest available, please bundle locally");
					return;
				}
				AssetManager.Init(string.Empty, (bool callback) =>
				{
               	Complete();
				});
			}
			else
			{
				Logger.Log(LOG_CATEGORY, "Checking game version");
				
				if (GameVersionManager.CurrentVersion.AssetHash != AssetManager.Hash)
				{
					Logger.Log(LOG_CATEGORY, "Refreshing asset manifest");
					AssetManager.RefreshAssetManifest(GameVersionManager.CurrentVersion.AssetHash, OnAssetManagerRefreshed);
				}
				else
				{
					Complete();
				}
			}
		}



		private void OnAssetManagerRefreshed(bool result)
		{
			Logger.Log(LOG_CATEGORY, "Asset manager refreshed");
			Complete();
		}
	}
}
