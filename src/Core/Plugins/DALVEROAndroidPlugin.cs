/*
 * Bridges to a Java singleton for clipboard access; on any other platform, every call returns
 * without doing anything.
 */
using UnityEngine;

namespace Core.Plugins
{
    public class DALVEROAndroidPlugin
    {
        private const string AndroidJavaClassPath = "com.dalvero.android.DALVEROAndroidPlugin";
        private static AndroidJavaObject _plugin;

        static DALVEROAndroidPlugin()
        {
            // only init the plugin if we are on Android.
            if (Application.platform != RuntimePlatform.Android)
                return;

            // The class handle is disposed at once, while the instance returned by getInstance is
            // kept for later calls.
            using (var pluginClass = new AndroidJavaClass(AndroidJavaClassPath))
            {
                _plugin = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
            }
        }

        public static void CopyToClipboard(string stringToCopy)
        {
            // only call the plugin if we are on Android.
            if (Application.platform != RuntimePlatform.Android)
                return;

            // The Java method is looked up by name at run time, so this string must match the
            // method name on the Java side.
            _plugin.Call("copyToClipboard", stringToCopy);
        }
    }
}
