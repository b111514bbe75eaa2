/*
 * Loading screen for the data refresh state: it sets a localized refreshing message and a build
 * info label.
 */
using Core;
using TMPro;
using Poker.Client;
using UnityEngine;

namespace Poker.Client.GameStates.DataRefresh
{
	public class DataRefreshUI : BaseGameStateUI<DataRefreshState>
	{
		public DataRefreshUI()
		{
		}

		public override void Init()
		{
			base.Init();

			TextMeshProUGUI textComp = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "LoadingWidget/LoadingText");

			// When localization is not yet initialized or the text is missing, the prefab's own
			// text stays.
			if (textComp != null && Localization.Initialized)
			{
				textComp.text = Localization.Get("data_refreshing_dot_dot_dot");
			}

			InitBuildInfo();
		}

		void InitBuildInfo()
		{
			string debugInfo = string.Empty;
			// Outside Prod the environment name comes before the version, as in "Name: version";
			// Prod shows the version alone.
			if (Core.Environment.Instance.CurrentEnvironment != Core.Environment.Environments.Prod)
			{   // if in a non-prod env, display it
				debugInfo += Core.Environment.Instance.CurrentEnvironment.ToString() + ": ";
			}
			debugInfo += Core.Environment.Instance.LatestClientVersion.ToString();
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "BuildInfo").text = debugInfo;
		}		
	}		
}
