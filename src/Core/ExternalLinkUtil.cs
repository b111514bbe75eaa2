/*
 * Opens links outside the game. A web link opens in the device's browser. A mobile app link (such
 * as the page in the Facebook app) opens the app if it is installed; if after timeout seconds the
 * game is still in front, no app took the link, and the web link opens instead.
 */
using System.Collections;
using UnityEngine;

namespace Core
{
	public static class ExternalLinkUtil
	{
		public static void OpenLinkInWebView(string url)
		{
			Application.OpenURL(url);
		}

		public static void OpenMobileAppLink(string appLink, string webLink, float timeout)
		{
			Application.OpenURL(appLink);
			MonoBehaviourProxy.Instance.StartCoroutine(OpenWebLinkIfStillInFront(webLink, timeout));
		}

		/// <summary>
		/// An app that took the link pauses the game, so far more real time passes than the
		/// timeout before this resumes; then the web link is not needed.
		/// </summary>
		private static IEnumerator OpenWebLinkIfStillInFront(string webLink, float timeout)
		{
			float start = Time.realtimeSinceStartup;
			yield return new WaitForSeconds(timeout);

			if (Time.realtimeSinceStartup - start < timeout * 2f)
			{
				Application.OpenURL(webLink);
			}
		}
	}
}
