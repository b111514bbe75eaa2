/*
 * Runs queued AsyncTasks, starting each once every task it depends on has completed, and reports
 * when the waiting queue has emptied. QueueTask wraps a task in a TaskItem, whose AddDependency
 * records which other tasks must finish first. Run starts every item with no remaining
 * dependencies. Each completion removes that task from the waiting items' dependency lists and
 * runs another pass. When no items are waiting or still running, the stored callback gets true and
 * TasksCompleted fires.
 */
using System.Collections.Generic;
using Poker.Client.AsyncTasks;
using Core;

namespace Poker.Client.Managers
{
	public static class AsyncTaskManager
	{
		public const string LOG_CATEGORY = "AsyncTaskManager";
	
		public delegate void TasksCompletedHandler();
		public static event TasksCompletedHandler TasksCompleted;
	
		private static List<TaskItem> taskItems = new List<TaskItem>();
		/// <summary>
		/// Tasks that have been started and have not yet completed.
		/// </summary>
		private static List<AsyncTask> activeTaskItems = new List<AsyncTask>();

		private static System.Action<bool> tasksCompleteCallback;

		/// <summary>
		/// Guards against re-entry when a task completes synchronously inside DoTask and its
		/// completion handler calls ProcessNextTasks.
		/// </summary>
		private static bool processingTasks = false;

		public static void ClearTasks()
		{
			Logger.Log(LOG_CATEGORY, "Clearing all tasks");

			// Only waiting items are dropped; started tasks keep running.
			taskItems.Clear();
		}
		
		public static TaskItem QueueTask(AsyncTask asyncTask)
		{
			Logger.Log(LOG_CATEGORY, "Queuing task " + asyncTask.GetType().Name);

			TaskItem taskItem = new TaskItem(asyncTask);
			
			taskItems.Add(taskItem);
			
			return taskItem;
		}
		
		public static TaskItem FindTaskItem(AsyncTask asyncTask)
		{
			foreach(TaskItem taskItem in taskItems)
			{
				// Only waiting items are searched; started ones have already been removed from
				// this list.
				if(taskItem.AsyncTask == asyncTask) return taskItem;
			}
			
			return null;
		}

		/// <summary>
		/// True while items wait; started tasks that are still running do not count.
		/// </summary>
		public static bool IsBusy								{ get { return taskItems.Count > 0; } }
		
		public static void Run(System.Action<bool> tasksCompleteCallback)
		{
			AsyncTaskManager.tasksCompleteCallback = tasksCompleteCallback;

			ProcessNextTasks();
		}

		public static void Run()
		{
			// Keeps any callback stored by an earlier Run(callback).
			ProcessNextTasks();
		}
		
		private static void ProcessNextTasks()
		{
			if(taskItems.Count == 0)
			{
				if(tasksCompleteCallback != null) tasksCompleteCallback(true);
				// Cleared after use so the callback fires once per Run.
				tasksCompleteCallback = null;
				
				if(TasksCompleted != null) TasksCompleted();
				return;
			}

			if(processingTasks) return;
			processingTasks = true;
			
			// Walks backwards because started items are removed from the list during the loop.
			for(int i = taskItems.Count - 1; i >= 0; i--)
			{
				TaskItem taskItem = taskItems[i];

				// can't process a task item if all dependencies aren't satisfied
				if(taskItem.Dependencies.Count > 0)
				{
					Logger.Log(LOG_CATEGORY, "Skipping task " + taskItem.AsyncTask.GetType().Name + " due to dependencies");
					continue;
				}

				Logger.Log(LOG_CATEGORY, "Processing task " + taskItem.AsyncTask.GetType().Name);

				taskItem.AsyncTask.Completed += OnTaskCompleted;

				taskItems.Remove(taskItem);
				activeTaskItems.Add(taskItem.AsyncTask);

				taskItem.AsyncTask.DoTask();
			}

			processingTasks = false;

			// If synchronous completions freed more items during the pass and nothing is still
			// running, another pass starts them.
			if(activeTaskItems.Count == 0 && taskItems.Count > 0)
			{
				ProcessNextTasks();
			}
		}

		private static void OnTaskCompleted(AsyncTask asyncTask)
		{
			asyncTask.Completed -= OnTaskCompleted;

			activeTaskItems.Remove(asyncTask);

			foreach(TaskItem taskItem in taskItems)
			{
				if(taskItem.Dependencies.Contains(asyncTask)) taskItem.Dependencies.Remove(asyncTask);
			}

			if(taskItems.Count == 0)
			{
				if(activeTaskItems.Count > 0) return;

				if(tasksCompleteCallback != null) tasksCompleteCallback(true);
				tasksCompleteCallback = null;

				if(TasksCompleted != null) TasksCompleted();
				return;
			}

			ProcessNextTasks();
		}

		public class TaskItem
		{
			public readonly AsyncTask AsyncTask;
			
			private List<AsyncTask> dependencies = new List<AsyncTask>();
			
			public TaskItem(AsyncTask asyncTask)
			{
				this.AsyncTask = asyncTask;
			}
			
			public void AddDependency(TaskItem taskItem)
			{
				// Duplicate dependencies are ignored.
				if(dependencies.Contains(taskItem.AsyncTask)) return;
				
				dependencies.Add(taskItem.AsyncTask);
			}

			public List<AsyncTask> Dependencies						{ get { return dependencies; } }
		}
	}
}
