using UnityEngine;

namespace Poker.Client.Init
{
	public static class Android
	{
		public static int getSDKInt()
		{
			int sdkVersion;
			try
			{
				using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
				{
					sdkVersion = version.GetStatic<int>("SDK_INT");
				}
			}
			catch(System.Exception)
			{
				sdkVersion = 0;
			}

			return sdkVersion;
		}

		public static void Init()
		{
			#if UNITY_ANDROID && !UNITY_EDITOR
			
				#pragma warning disable 618
				// Android 4.4 (API level 19) includes a feature called immersive mode that allows users to view apps in true full-screen. 
				try{
					
					int android_api_level = getSDKInt();
					Debug.Log("Android API Level : " + android_api_level);

					if(android_api_level >= 19)
					{
						using (var playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
						{
							using (var playerActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
							{
								using (var windowObject = playerActivity.Call<AndroidJavaObject>("getWindow"))
								{
									using (var decorObject = windowObject.Call<AndroidJavaObject>("getDecorView"))
									{
										// 4102 = SYSTEM_UI_FLAG_IMMERSIVE_STICKY | SYSTEM_UI_FLAG_FULLSCREEN | SYSTEM_UI_FLAG_HIDE_NAVIGATION
										decorObject.Call("setSystemUiVisibility", 4102);
									}
								}
							}
						}
					}
					
				}catch(System.Exception){
				}

			#endif
		}
	}
}
