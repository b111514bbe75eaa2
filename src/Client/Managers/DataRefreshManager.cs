/*
 * Runs the periodic data refresh. It first asks GameVersionManager to re-check the release info
 * without waiting on data, then queues a dependency graph of async tasks and runs it, and finally
 * fires every callback gathered since the run began. A caller arriving while a run is in flight
 * only adds its callback, so overlapping requests share one run. inProgress and completeEvent are
 * the shared state, and OnTasksCompleted resets both.
 */
using Poker.Client.AsyncTasks;
using Poker.Client.GameSparks;
using Poker.Client.Platform;
using System;

namespace Poker.Client.Managers
{
    public static class DataRefreshManager
    {
        /// <summary>
        /// Set from the start of the version check until the task queue finishes; while it is set,
        /// later calls only enlist their callback.
        /// </summary>
        static bool inProgress = false;
        static event Action completeEvent;

        public static void RefreshData( Action completeCallback )
        {
            if( completeCallback != null )
            {
                // Added before the in-progress check, so a second caller is still notified when
                // the run already under way completes.
                completeEvent += completeCallback;
            }

            if( inProgress )
            {
                return;
            }

            inProgress = true;

            GameVersionManager.RefreshVersion( delegate( bool result )
            {
                // Clearing drops anything queued earlier, so only this graph runs. Allied
                // commanders and targeted notifications have no dependency and may start at once;
                // Swrve setup and the campaign tasks wait on the runtime refresh.
                AsyncTaskManager.ClearTasks();
                AsyncTaskManager.QueueTask( new GetAlliedCommandersAsyncTask() );
                AsyncTaskManager.QueueTask( new RefreshTargetedNotificationsAsyncTask() );
                AsyncTaskManager.TaskItem refreshRuntime = AsyncTaskManager.QueueTask( new RefreshRuntimeAsyncTask() );
                
                AsyncTaskManager.TaskItem initSwrve = AsyncTaskManager.QueueTask( new InitializeSwrveAsyncTask() );
                initSwrve.AddDependency( refreshRuntime );
                
                // On a tracked fresh install the chain is runtime → register install → refresh
                // campaigns → get campaign; otherwise the campaign chain hangs straight off the
                // runtime refresh.
                if( PlatformComponent.Instance.LocalDeviceTracking && PlatformComponent.Instance.IsInstall )
                {
                    AsyncTaskManager.TaskItem registerInstall = AsyncTaskManager.QueueTask( new RegisterInstallAsyncTask() );
                    registerInstall.AddDependency( refreshRuntime );
                    
                    AsyncTaskManager.TaskItem campaignRefreshTask = AsyncTaskManager.QueueTask( new RefreshCampaignsAsyncTask() );
                    campaignRefreshTask.AddDependency( registerInstall );

                    AsyncTaskManager.TaskItem campaignGetTask = AsyncTaskManager.QueueTask( new GetCampaignAsyncTask() );
                    campaignGetTask.AddDependency( campaignRefreshTask );
                }
                else
                {
                    AsyncTaskManager.TaskItem campaignRefreshTask = AsyncTaskManager.QueueTask( new RefreshCampaignsAsyncTask() );
                    campaignRefreshTask.AddDependency( refreshRuntime );
                    
                    AsyncTaskManager.TaskItem campaignGetTask = AsyncTaskManager.QueueTask( new GetCampaignAsyncTask() );
                    campaignGetTask.AddDependency( campaignRefreshTask );
                }         
                
                // Subscribed before Run so the completion is not missed; the handler removes
                // itself afterwards.
                AsyncTaskManager.TasksCompleted += OnTasksCompleted;
                AsyncTaskManager.Run();
            }, false);
        }

        static void OnTasksCompleted()
        {
            AsyncTaskManager.TasksCompleted -= OnTasksCompleted;
            inProgress = false;

            if( null != completeEvent )
            {
                // The event is copied and cleared before it is invoked, so a callback that calls
                // RefreshData again joins a new run instead of being fired by this one.
                Action action = completeEvent;
                completeEvent = null;
                action();
            }
        }
    }
}
