/*
 * Applies the UI settings of the game settings once they are loaded: the frame rate the screens
 * run at (UI/target_frame_rate; without it the rate the game started with is kept).
 */
using Core;
using Poker.Shared.DataModel;
using UnityEngine;

namespace Poker.Client.UI
{
	public static class UISettingsManager
	{
		public const string LOG_CATEGORY = "UI Settings Manager";

		public static void Init()
		{
			Application.targetFrameRate = GameSettings.GetInt("UI", "target_frame_rate", Application.targetFrameRate);

			Core.Logger.Log(LOG_CATEGORY, "Target frame rate " + Application.targetFrameRate);
		}
	}
}
