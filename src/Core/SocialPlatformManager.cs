/*
 * Signs the player in to the platform activated by DALVEROPlayGamesPlatform, caches their
 * achievements, and forwards achievement, leaderboard and UI requests to Social.Active. Init
 * activates the platform and starts authentication. OnSocialPlatformAuthenticated then loads
 * achievements into userAchievementMap, and InitializedEvent reports true only after that load, or
 * false when activation or sign-in fails. Every other public call does nothing or returns a
 * default until Initialized is true. The two Show methods are the exception: they reinitialize and
 * retry through Reinit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Core.Android;

namespace Core
{
    /// <summary>
    /// Manages the authentication and setup of the social platform with which Unity interacts.
    /// E.g., Initializing the Google Play Games platform in Android
    /// </summary>
    public static class SocialPlatformManager
    {
        private const string LOG_CATEGORY = "Social Platform Manager";

        
        /// <summary>
        /// Signals to listeners that the social platform has finished initializing and authenticating.
        /// If the bool parameter is true, then initialization was a success, otherwise something did not
        /// initialize properly.
        /// </summary>
        public static event Action<bool> InitializedEvent;

        /// <summary>
        /// Map of social platform achievements assigned to the current user. The keys are the
        /// Achievement IDs for the given platform.
        /// </summary>
        private static Dictionary<string, IAchievement> userAchievementMap = new Dictionary<string, IAchievement>();

        /// <summary>
        /// True if the authentication call has been made for the current social platform.
        /// </summary>
        private static bool initialized = false;

        /// <summary>
        /// True if the user has successfully authenticated.
        /// </summary>
        private static bool authenticated = false;


        /// <summary>
        /// Initializes the social platform and authenticates the user.
        /// </summary>
        /// <param name="reinit">Forces the Social platform manager to reinitialize itself even if it has already been initialized.</param>
        public static void Init(bool reinit = false)
        {
            // In the editor, Init returns without raising InitializedEvent, so its listeners,
            // including those added by Reinit, are not called.
            if (Application.isEditor) { return; }
            if (!reinit && initialized) { return; }

            // Clearing Social.Active first makes the null check below a test of whether Activate
            // installed a platform, rather than finding one left from an earlier run.
            Social.Active = null;

            DALVEROPlayGamesPlatform.Activate();

            if (Social.Active != null)
            {
                Logger.Log(LOG_CATEGORY, "Authenticating social platform.");

                // initialized is set before authentication starts, so a repeat Init without reinit
                // returns early even while sign-in is pending or after it failed; Initialized also
                // needs authenticated to be true.
                initialized = true;
                Social.localUser.Authenticate(OnSocialPlatformAuthenticated);
            }
            else
            {
                DispatchInitializedEvent(false);
            }
        }

        private static void OnSocialPlatformAuthenticated(bool result)
        {
            authenticated = result;

            Logger.Log(LOG_CATEGORY, "Social Platform authentication result: " + result);

            if (authenticated)
            {
                // Achievements are fetched only after a successful sign-in, and the success event
                // waits for them.
                Social.Active.LoadAchievements(OnAchievementsLoaded);
            }
            else
            {
                DispatchInitializedEvent(false);
            }
        }

        /// <summary>
        /// Handler for loading the achievements for the user in the given social platform.
        /// Populates the userAchievementMap for easy lookup.
        /// </summary>
        /// <param name="achievements">Array of achievements if any are available, null if no achievements for the given user.</param>
        private static void OnAchievementsLoaded(IAchievement[] achievements)
        {
            // A null array keeps the previous map; otherwise the map is rebuilt from scratch.
            // Either way the event then reports success.
            if (achievements != null)
            {
                userAchievementMap.Clear();

                foreach (var achievement in achievements)
                {
                    userAchievementMap.Add(achievement.id, achievement);
                }
            }
            
            DispatchInitializedEvent(true);
        }


		/// <summary>
		/// Checks the completion status of a given achievement id in the user achievement map.
		/// Assumes achievements exist in the map only if they have met some progress threshold,
		/// and not if they haven't been attempted at all.
		/// </summary>
		/// <returns><c>true</c>, if the achievement was completed, <c>false</c> otherwise.</returns>
		/// <param name="achievementId">Achievement identifier.</param>
		public static bool HasCompletedAchievement(string achievementId)
        {
            if(!Initialized)
            {
                return false;
            }

            IAchievement achievement = null;
            if (!userAchievementMap.TryGetValue(achievementId, out achievement))
            {
                return false;
            }

            return achievement.completed;
        }


        /// <summary>
        /// Gets the progress value of a given achievement id in the user achievement map.
        /// </summary>
        /// <returns>The achievement progress. If the achievement wasn't found, or the player isn't logged in, will 
        /// just return 0.</returns>
        /// <param name="achievementId">Achievement identifier.</param>
        public static float GetAchievementProgress(string achievementId)
        {
            if(!Initialized)
            {
                return 0f;
            }

            IAchievement achievement = null;
            if (!userAchievementMap.TryGetValue(achievementId, out achievement))
            {
                return 0f;
            }

            return (float)achievement.percentCompleted;
        }


        /// <summary>
        /// Reports progress to the current social platform achievement system, and handles the progress
        /// reported back from that system.
        /// </summary>
        /// <param name="achievementId">Achievement identifier.</param>
        /// <param name="newProgress">New progress.</param>
        public static void ReportAchievementProgress(string achievementId, float newProgress)
        {
            if (!Initialized) { return; }

            // Progress is only sent when it rises above the value cached at the last achievement
            // load. With 50 cached, 50 is skipped and 75 is reported; an unknown ID reads as 0, so
            // any positive value is sent. The cache is not updated here.
            if (newProgress <= GetAchievementProgress(achievementId)) { return; }

            Logger.Log(LOG_CATEGORY, "Reporting achievement progress.");

            Social.Active.ReportProgress(achievementId, newProgress, result =>
            {
                if (!result)
                {
                    Logger.Log(LOG_CATEGORY, "Reporting achievement progress failed.");
                }
                else
                {
                    Logger.Log(LOG_CATEGORY, "Reporting achievement progress succeeded.");
                }
            });
        }

        public static void ReportLeaderboardScore(string leaderboardId, long score)
        {
            // Scores are sent with no comparison to earlier scores; the callback only logs the
            // outcome.
            if (!Initialized) { return; }

            Logger.Log(LOG_CATEGORY, "Reporting leaderboard progress: " + leaderboardId);

            Social.Active.ReportScore(score, leaderboardId, result =>
            {
                if (!result)
                {
                    Logger.Log(LOG_CATEGORY, "Reporting leaderboard progress failed: " + leaderboardId);
                }
                else
                {
                    Logger.Log(LOG_CATEGORY, "Reporting leaderboard progress succeeded: " + leaderboardId);
                }
            });
        }

        public static void ShowAchievementsUI()
        {
            if (!Initialized)
            {
                // After a successful reinit this method runs again from the top, so both checks
                // are made anew; if the reinit fails, the request is dropped.
                Reinit(ShowAchievementsUI);
                return;
            }

            //Fixes a bug in Google Games SDK where the UI just does not load.
            //If authentication fails for some reason and IsSignedIn is false we reinit and show the UI again
            if (!DALVEROPlayGamesPlatform.Instance.IsSignedIn)
            {
                Reinit(ShowAchievementsUI);
                return;
            }

            Social.Active.ShowAchievementsUI();
        }
        
        public static void ShowLeaderboardUI()
        {
            if (!Initialized)
            {
                // Same retry scheme as ShowAchievementsUI: a successful reinit calls this method
                // again from the top.
                Reinit(ShowLeaderboardUI);
                return;
            }

            //Fixes a bug in Google Games SDK where the UI just does not load.
            //If authentication fails for some reason and IsSignedIn is false we reinit and show the UI again
            if (!DALVEROPlayGamesPlatform.Instance.IsSignedIn)
            {
                Reinit(ShowLeaderboardUI);
                return;
            }

            Social.Active.ShowLeaderboardUI();
        }

        /// <summary>
        /// Reinits the SocialPlatform and calls the success callback when completed
        /// </summary>
        private static void Reinit(System.Action successCallback)
        {
            // The handler is first declared as null so the lambda can refer to itself and
            // unsubscribe. It removes itself on the first InitializedEvent, whatever the outcome,
            // so each Reinit call runs its callback at most once.
            System.Action<bool> initComplete = null;
            initComplete = (initializationSucceeded) =>
            {
                InitializedEvent -= initComplete;
                if (initializationSucceeded)
                {
                    successCallback();
                }
            };

            InitializedEvent += initComplete;

            // Init(true) bypasses the initialized guard so that activation and sign-in run again.
            Init(true);
        }

        /// <summary>
        /// Property accessor for determining if the social platform initialized successfully and the player
        /// was successfully authenticated. Valid way to determine if we should continue with trying
        /// any social platform interactions.
        /// </summary>
        /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
        public static bool Initialized
        {
            get
            {
                // Both flags are needed: initialized is set before sign-in completes, and
                // authenticated is not reset by Init, so it keeps its last result while a reinit
                // is in progress.
                return authenticated && initialized;
            }
        }

        
        private static void DispatchInitializedEvent(bool initializationSucceeded)
        {
            // The null check covers the case of no subscribers, where raising the event would
            // throw.
            if (InitializedEvent != null)
            {
                InitializedEvent(initializationSucceeded);
            }
        }

    }
}
