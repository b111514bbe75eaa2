/*
 * Starts the Swrve component when the swrveTracking runtime feature is enabled. Init is skipped if
 * Swrve already reports itself initialized.
 */
using Poker.Client.Platform;

namespace Poker.Client.AsyncTasks
{
	public class InitializeSwrveAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public InitializeSwrveAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			if (Core.RuntimeManager.IsFeatureEnabled("swrveTracking"))
			{
				if (SwrveComponent.Instance.IsInitialized == false)
				{
					SwrveComponent.Instance.Init();
				}
			}
			Complete();
		}
	}
}
