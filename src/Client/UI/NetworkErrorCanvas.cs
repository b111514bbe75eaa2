/*
 * Shows a blocking network error overlay in one of two modes, chosen by whether a retry callback
 * is passed to Show. With a callback, the text asks the player to check the connection and the
 * button reads Retry; clicking it runs the callback once and removes the overlay. Without one, the
 * text asks for a restart and the button reads Close; clicking it quits the application. Show
 * loads the "UI/NetworkErrorCanvas" prefab from Resources only when no overlay exists, and the
 * static instance field is what Show and Hide share.
 */
using UnityEngine;
using System;
using Core;
using TMPro;


namespace Poker.Client.UI
{
	public class NetworkErrorCanvas : MonoBehaviour
	{
		private static NetworkErrorCanvas instance;
		/// <summary>
		/// Null means Close mode. It is cleared before it is invoked, so one overlay runs it at
		/// most once.
		/// </summary>
		private Action retryCallback;

		public void Init(Action retryCallback)
		{
			if (retryCallback != null)
			{
				//retryCallback parameter was passed as not null, so we show a retry panel	
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.transform, "InfoWidget/Text").text = "You are experiencing internet connectivity issues. Please ensure that you have a good connection.";
				// The same button child serves both modes; only its label and OnClickRetry's
				// branch differ.
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.transform, "InfoWidget/Button/Text").text = "Retry";
				this.retryCallback = retryCallback;
			}
			else
			{
				//Close button
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.transform, "InfoWidget/Text").text = "An error has occured. Please restart the app.";
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.transform, "InfoWidget/Button/Text").text = "Close";

			}

            //Fill in the app and build version IDs
            InitBuildInfo();
        }


        private void InitBuildInfo()
        {
            string EnvironmentDescr = "";
            if (Core.Environment.Instance.CurrentEnvironment != Core.Environment.Environments.Prod)
                EnvironmentDescr += Core.Environment.Instance.CurrentEnvironment.ToString() + ": ";

            //now we add the client version
            EnvironmentDescr += Core.Environment.Instance.LatestClientVersion.ToString();

            TextMeshProUGUI teBuildInfo = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.transform, "BuildInfo");
            teBuildInfo.text = EnvironmentDescr;
        }


        public void OnClickRetry()
		{
			if (retryCallback != null)
			{
				// The callback is copied and the field cleared before the call, so a second click
				// cannot run it again.
				Action cb = retryCallback;
				retryCallback = null;
				// Hide runs before the callback, so a Show from the callback opens a new overlay.
				Hide();
				cb();
			}
			else
			{
				// Close mode: there is no callback to retry, so the app is closed.
				Application.Quit();
			}
		}

		public static void Show(Action retryCallback)
		{

			// A second Show while an overlay is visible is ignored, including the retry callback
			// passed with it.
			if (instance != null)
			{
				return;

			}

			instance = ObjectManager.Instantiate(Resources.Load("UI/NetworkErrorCanvas") as GameObject).GetComponent<NetworkErrorCanvas>();
			instance.Init(retryCallback);

		}



		private static void Hide()
		{
			if (instance == null)
			{
				return;
			}

			MonoBehaviour.Destroy(instance.gameObject);
			instance = null;
		}
	}
}
