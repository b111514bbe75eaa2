/*
 * UI for the loading state. It shows localized loading text and a build info label built from the
 * current environment and the latest client version.
 */
using UnityEngine;
using Core;
using TMPro;

namespace Poker.Client.GameStates.Loading
{
	public class LoadingUI : BaseGameStateUI<LoadingState>
	{
		#region Init

		public override void Init()
		{
			base.Init();

			// Set the loading text
			TextMeshProUGUI loadingText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "LoadingWidget/LoadingText");
			// When Localization is not yet initialized, the text already in the prefab is left as
			// it is.
			if (loadingText != null)
			{
				if (Localization.Initialized)
				{
					loadingText.text = Localization.Get("loading_dot_dot_dot");
				}
			}

			InitBuildInfo ();
		}

		/// <summary>
		/// Outside Prod the label reads the environment name, then ": ", then the version. In Prod
		/// it shows the version alone.
		/// </summary>
		private void InitBuildInfo()
		{
			string buildInfo = string.Empty;
			if (Core.Environment.Instance.CurrentEnvironment != Core.Environment.Environments.Prod)
			{
				buildInfo += Core.Environment.Instance.CurrentEnvironment.ToString() + ": ";
			}

			buildInfo += Core.Environment.Instance.LatestClientVersion.ToString();

			TextMeshProUGUI txtFldBuildInfo = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "BuildInfo");
			txtFldBuildInfo.text = buildInfo;
		}

		#endregion
	}
}
