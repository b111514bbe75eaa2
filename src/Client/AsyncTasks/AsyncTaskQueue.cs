/*
 * Declares a queue type for AsyncTask instances and a nested Item type holding a readonly task
 * reference.
 */

namespace Poker.Client.AsyncTasks
{
	public class AsyncTaskQueue
	{
		//--- Classes ---
		public class Item
		{
			//--- Fields ---
			public readonly AsyncTask task;

			//--- Constructor ---
			public Item(AsyncTask task)
			{
			}
		}

		//--- Methods ---
		public void QueueTask(AsyncTask asyncTask)
		{
		}
	}
}
