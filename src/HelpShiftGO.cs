/*
 * Adds notification counts, received as strings, to the alert count stored under "settings_help"
 * in AlertCountManager. Both handlers do the same thing: a null or empty string is ignored, text
 * that fails to parse adds 0, and "3" on top of a stored 2 gives 5.
 */
using UnityEngine;
using Poker.Shared.Managers;
using Poker.Shared;

public class HelpShiftGO : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	
	// This should be triggered at a specific intervals based on Helpshift configuration.
	public void didReceiveNotificationCount(string countStr) {
        if (!string.IsNullOrEmpty(countStr))
        {
            int count = 0;
            int.TryParse(countStr, out count);
            AlertCountManager.SetAlertCount("settings_help", (AlertCountManager.GetAlertCount("settings_help") + count));
        }
	}


	public void didReceiveInAppNotificationCount(string countStr) {
        if (!string.IsNullOrEmpty(countStr))
        {
            int count = 0;
            int.TryParse(countStr, out count);
            AlertCountManager.SetAlertCount("settings_help", (AlertCountManager.GetAlertCount("settings_help") + count));
        }
	}
}
