/*
 * Completes immediately without doing any work, so a queued instance passes straight through.
 */
namespace Poker.Client.AsyncTasks
{
	public class RefreshBundlesAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public RefreshBundlesAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			Complete();
		}
	}
}
