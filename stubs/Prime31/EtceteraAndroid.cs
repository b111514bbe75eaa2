/*
 * Stand-in for Prime31 Etcetera's Android calls: the e-mail and SMS composers (available here)
 * and local notifications are recorded to the log; scheduled notifications are kept by request
 * code until cancelled (none is ever shown).
 */
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
	private static readonly Dictionary<int, string> scheduledNotifications = new Dictionary<int, string>();

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML, string attachmentFilePath = null)
	{
		Debug.Log("[Etcetera] e-mail composer to " + toAddress + ", subject \"" + subject + "\", body \"" + text + "\"" + (isHTML ? " (HTML)" : "") + (string.IsNullOrEmpty(attachmentFilePath) ? "" : ", attachment " + attachmentFilePath));
	}

	public static bool isSMSComposerAvailable()
	{
		return true;
	}

	public static void showSMSComposer(string message, string[] recipients = null)
	{
		Debug.Log("[Etcetera] SMS composer" + (recipients == null ? "" : " to " + string.Join(", ", recipients)) + ": \"" + message + "\"");
	}

	public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, int requestCode)
	{
		scheduledNotifications[requestCode] = title;
		Debug.Log("[Etcetera] notification " + requestCode + " in " + secondsFromNow + " s: \"" + title + "\" / \"" + subtitle + "\" / \"" + tickerText + "\" (" + extraData + ")");
		return requestCode;
	}

	public static void cancelNotification(int requestCode)
	{
		if (scheduledNotifications.Remove(requestCode))
		{
			Debug.Log("[Etcetera] notification " + requestCode + " cancelled");
		}
	}

	public static void cancelAllNotifications()
	{
		scheduledNotifications.Clear();
		Debug.Log("[Etcetera] all notifications cancelled");
	}
}
