/*
 * Base for startup tasks. A subclass does its work in DoTask and calls Complete when done, which
 * raises Completed with the task itself. With no subscribers, Complete does nothing.
 */

namespace Poker.Client.AsyncTasks
{
	public abstract class AsyncTask
	{
		//--- Enums ---
		public enum RunOptions
		{
			Once,
			OncePerSession,
			Always
		}

		//--- Delegates ---
		public delegate void CompletedHandler(AsyncTask asyncTask);

		//--- Events ---
		public event CompletedHandler Completed;

		public abstract void DoTask();

		protected void Complete()
		{
			if (Completed != null)
			{
				Completed.Invoke(this);
			}
		}
	}
}
