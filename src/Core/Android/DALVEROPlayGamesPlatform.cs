/*
 * Connects Unity's social API to the Prime31 Play Game Services plugin. A single instance, made on
 * first use, is installed as Social.Active. Sign-in, achievement reports and score reports are
 * each sent to the plugin and finish when the matching GPGManager event fires. Each request
 * subscribes a pair of success and failure handlers just before calling the plugin; the handlers
 * remove the pair when they finish, or for increments and scores once no other such request is
 * pending. Achievement
 * metadata is parsed into achievementDict after sign-in, and ReportProgress relies on it to tell
 * incremental achievements from standard ones, while caller callbacks wait in dictionaries keyed
 * by achievement or leaderboard id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using UnityEngine.SocialPlatforms;

namespace Core.Android
{
    public class DALVEROPlayGamesPlatform : ISocialPlatform
    {
        public const string LOG_CATEGORY = "DALVERO Play Games Platform";
        
        /// <summary>
        /// Created on the first read of localUser and kept for the life of this object.
        /// </summary>
        private DALVEROPlayGamesLocalUser mLocalUser;
        /// <summary>
        /// Set only by the authentication event handlers and reset to false at the start of every
        /// Authenticate call, so it reads false while a sign-in is pending.
        /// </summary>
        private bool mIsAuthenticated;
        /// <summary>
        /// Callback of the sign-in in progress; a new Authenticate call replaces it, so only the
        /// latest caller hears the result.
        /// </summary>
        private Action<bool> mAuthCallback;
        
		private static DALVEROPlayGamesPlatform sInstance = null;

        /// <summary>
        /// Pending ReportProgress callbacks keyed by achievement id, created on first use; after an
        /// entry fires it is set to null rather than removed.
        /// </summary>
        private Dictionary<string, Action<bool>> mReportProgressCallbackDict;
        /// <summary>
        /// Pending ReportScore callbacks keyed by leaderboard id, handled the same way as the
        /// progress callbacks.
        /// </summary>
        private Dictionary<string, Action<bool>> mReportScoreCallbackDict;
        /// <summary>
        /// Achievements built from the service metadata, keyed by id; null until metadata has been
        /// parsed once, and rebuilt from scratch on every parse that finds metadata.
        /// </summary>
        private Dictionary<string, DALVEROPlayGamesAchievement> achievementDict;
        private Dictionary<string, int> mPendingTargetSteps = new Dictionary<string, int>();
        private Dictionary<string, int> mReachedTargetSteps = new Dictionary<string, int>();
        private int mPendingIncrementCount;
        private int mPendingScoreCount;


		/// <summary>
		/// Creates the instance on first access, so callers get the same object whether or not
		/// Activate has run.
		/// </summary>
		public static DALVEROPlayGamesPlatform Instance
		{
			get
			{
				if (sInstance == null)
				{
					Logger.Log(LOG_CATEGORY, "Instance was not initialized, creating a new one now.");		
					sInstance = new DALVEROPlayGamesPlatform();
				}
				return sInstance;
			}
		}
				
		
		public DALVEROPlayGamesPlatform ()
        {

		}		

		/// <summary>
		/// Installs the shared instance as Social.Active so calls made through Unity's Social class
		/// reach this class, then returns it.
		/// </summary>
		public static DALVEROPlayGamesPlatform Activate()
		{
			Logger.Log(LOG_CATEGORY, "Activating DALVEROPlayGamesPlatform.");		
			
			Social.Active = Instance;		
			
			Logger.Log(LOG_CATEGORY, "DALVEROPlayGamesPlatform activated: " + Social.Active);		
			
			return Instance;
		}

		/// <summary>
		/// The local user is built with a reference back to this platform.
		/// </summary>
		public ILocalUser localUser
        {
			get
			{
				if(mLocalUser == null)
				{
					mLocalUser = new DALVEROPlayGamesLocalUser(this);
				}

				return mLocalUser;
			}
        }

        /// <summary>
        /// Reads the name from the plugin's local player info on every call; returns an empty
        /// string before sign-in.
        /// </summary>
        public string GetUserDisplayName()
        {
            if (!IsAuthenticated())
            {
                Logger.LogError(LOG_CATEGORY, "GetUserDisplayName can only be called after authentication.");
                return string.Empty;
            }
            return Prime31.PlayGameServices.getLocalPlayerInfo().name;
        }

        /// <summary>
        /// Before sign-in this returns the string "0" rather than null or empty, so callers
        /// comparing ids must treat "0" as no signed-in user.
        /// </summary>
        public string GetUserId()
        {
            if (!IsAuthenticated())
            {
                Logger.LogError(LOG_CATEGORY, "GetUserId() can only be called after authentication.");
                return "0";
            }
            return Prime31.PlayGameServices.getLocalPlayerInfo().playerId;
        }

        /// <summary>
        /// Returns null before sign-in, unlike the two methods above.
        /// </summary>
        public string GetUserImageUrl()
        {
            if (!IsAuthenticated())
            {
                Logger.LogError(LOG_CATEGORY, "GetUserImageUrl can only be called after authentication.");
                return null;
            }
            return Prime31.PlayGameServices.getLocalPlayerInfo().avatarUrl;
        }

        public void Authenticate(Action<bool> callback)
        {
            Authenticate(callback, false);
        }

        //this will always call the given callback, reporting if the login was successful or not
        public void Authenticate(Action<bool> callback, bool silent)
        {
            // Cleared first so IsAuthenticated stays false until one of the event handlers sets
            // it. The handlers added here are removed by whichever of them runs, so the
            // subscription covers a single attempt. Silent mode asks the plugin to sign in without
            // its UI; otherwise the plugin's interactive flow runs.
            mIsAuthenticated = false;

            if(mAuthCallback != null)
            {
                mAuthCallback = null;
            }
            mAuthCallback = callback;

            Prime31.GPGManager.authenticationSucceededEvent += OnAuthenticationSucceeded;
            Prime31.GPGManager.authenticationFailedEvent += OnAuthenticationFailed;

            if(silent)
            {
                Prime31.PlayGameServices.attemptSilentAuthentication();
            }
            else
            {
                Prime31.PlayGameServices.authenticate();
            }
        }

        /// <summary>
        /// ISocialPlatform overload; the user argument is ignored and the interactive flow is used.
        /// </summary>
        public void Authenticate(ILocalUser unused, Action<bool> callback)
        {
            Authenticate(callback, false);
        }

        /// <summary>
        /// If metadata is already available, sign-in is reported as successful at once. If it is
        /// still empty, the callback waits for the metadata reload event, and the handlers for that
        /// event are attached only in this case.
        /// </summary>
        public void OnAuthenticationSucceeded(string param)
        {
            Logger.Log(LOG_CATEGORY, "authenticationSucceededEvent: " + param);
            Prime31.GPGManager.authenticationSucceededEvent -= OnAuthenticationSucceeded;
            Prime31.GPGManager.authenticationFailedEvent -= OnAuthenticationFailed;
            mIsAuthenticated = true;
            //load achievements meta data
            if(!ParseAchievementMetadata())
            {
			    Prime31.GPGManager.reloadDataForKeySucceededEvent += OnReloadDataForKeySucceeded_AchievementMetadata;
			    Prime31.GPGManager.reloadDataForKeyFailedEvent += OnReloadDataForKeyFailed_AchievementMetadata;
            }
            else
            {
                CallAndClearAuthCallback(true);
            }
        }

        /// <summary>
        /// Clears the flag and reports false to the waiting caller.
        /// </summary>
        public void OnAuthenticationFailed(string error)
        {
            Logger.Log(LOG_CATEGORY, "authenticationFailedEvent: " + error);
            Prime31.GPGManager.authenticationSucceededEvent -= OnAuthenticationSucceeded;
            Prime31.GPGManager.authenticationFailedEvent -= OnAuthenticationFailed;
            mIsAuthenticated = false;
            CallAndClearAuthCallback(false);
        }

        /// <summary>
        /// The callback is taken out of the field before it is called, so a callback that starts a
        /// new Authenticate keeps its newly stored callback. Logs and returns when no callback is
        /// waiting.
        /// </summary>
        public void CallAndClearAuthCallback(bool result)
        {
            if(mAuthCallback == null)
            {
                Logger.LogError(LOG_CATEGORY, "CallAndClearAuthCallback: auth callback is null");
				return;
            }
            Action<bool> thisCallback = mAuthCallback;
            mAuthCallback = null;
            thisCallback(result);
        }

        /// <summary>
        /// Reflects only this class's own event handling; IsSignedIn asks the plugin for its live
        /// state.
        /// </summary>
        public bool IsAuthenticated()
        {
            return mIsAuthenticated;
        }

		/// <summary>
		/// Reload events for other keys are ignored and leave both handlers attached. For the
		/// achievement metadata key the handlers are removed, metadata is parsed again and sign-in
		/// is reported as successful even if the parse found nothing; in that case achievementDict
		/// keeps its earlier value.
		/// </summary>
		public void OnReloadDataForKeySucceeded_AchievementMetadata(string param)
		{
            Logger.Log(LOG_CATEGORY, "reloadDataForKeySucceededEvent: " + param);

            if(param == "GPGModelAllAchievementMetadataKey")
            {
			    Prime31.GPGManager.reloadDataForKeySucceededEvent -= OnReloadDataForKeySucceeded_AchievementMetadata;
			    Prime31.GPGManager.reloadDataForKeyFailedEvent -= OnReloadDataForKeyFailed_AchievementMetadata;

			    bool parsedAchievements = ParseAchievementMetadata();
                Logger.Log(LOG_CATEGORY, "Parsed Achievements: " + parsedAchievements);

                CallAndClearAuthCallback(true);
            }
		}
        
		/// <summary>
		/// Reports false to the sign-in caller, while mIsAuthenticated, already set to true by the
		/// success handler, stays true.
		/// </summary>
		public void OnReloadDataForKeyFailed_AchievementMetadata(string error)
		{
            Logger.Log(LOG_CATEGORY, "reloadDataForKeyFailedEvent: " + error);
			Prime31.GPGManager.reloadDataForKeySucceededEvent -= OnReloadDataForKeySucceeded_AchievementMetadata;
			Prime31.GPGManager.reloadDataForKeyFailedEvent -= OnReloadDataForKeyFailed_AchievementMetadata;
            CallAndClearAuthCallback(false);
		}

        /// <summary>
        /// Returns false without touching achievementDict when the plugin has no metadata.
        /// Otherwise it builds a new dictionary: entries the achievement class cannot build are
        /// skipped, and for a repeated id the first entry is kept and later ones are logged and
        /// dropped. Returns true even if every entry was skipped.
        /// </summary>
        public bool ParseAchievementMetadata()
        {
            List<Prime31.GPGAchievementMetadata> metadataList = Prime31.PlayGameServices.getAllAchievementMetadata();
            Logger.Log(LOG_CATEGORY, "ParseAchievementMetadata: item count: " + metadataList.Count);
            if(metadataList.Count == 0)
            {
                return false;
            }

            achievementDict = new Dictionary<string, DALVEROPlayGamesAchievement>();
            foreach(Prime31.GPGAchievementMetadata data in metadataList)
            {
                DALVEROPlayGamesAchievement achievement = DALVEROPlayGamesAchievement.FromGPGAchievementMetadata(data);
                if(achievement==null)
                {
                    Logger.LogWarning(LOG_CATEGORY, "Achievement could not be created, skipping!");
                    continue;
                }
                Logger.Log(LOG_CATEGORY, "Found Achievement: " + achievement.id + " " + achievement.Name);
                if(achievementDict.ContainsKey(achievement.id))
                {
                    Logger.LogError(LOG_CATEGORY, "Dictionary already contains achievement : " + achievement.id + " " + achievement.Name);
                    continue;
                }
                achievementDict.Add(achievement.id, achievement);
            }
            return true;
        }

        /// <summary>
        /// Returns null before any metadata was parsed or when the id is unknown.
        /// </summary>
        public DALVEROPlayGamesAchievement GetAchievement(string achievementId)
        {
            if (achievementDict == null)
            {
                return null;
            }
            DALVEROPlayGamesAchievement foundAchievement;
            achievementDict.TryGetValue(achievementId, out foundAchievement);
            return foundAchievement;
        }

		/// <summary>
		/// Returns a new empty achievement that is not added to achievementDict.
		/// </summary>
		public IAchievement CreateAchievement()
		{
            return new DALVEROPlayGamesAchievement();
		}
		
		public ILeaderboard CreateLeaderboard()
		{
            Logger.LogWarning(LOG_CATEGORY, "PlayGamesPlatform.CreateLeaderboard not implemented. Returning null.");
            return null;
		}

        /// <summary>
        /// Always reports that the board is not loading.
        /// </summary>
        public bool GetLoading(ILeaderboard board)
        {
            return false;
        }
		
		/// <summary>
		/// Always answers with an empty array, so code waiting on the callback still continues.
		/// </summary>
		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
            Logger.LogWarning(LOG_CATEGORY, "PlayGamesPlatform.LoadAchievementDescriptions is not implemented.");
            if (callback != null)
            {
                callback(new IAchievementDescription[0]);
            }
		}

        /// <summary>
        /// Hands back the achievements parsed at sign-in, in the dictionary's enumeration order,
        /// without asking the service again. An empty array comes back when nothing was parsed;
        /// with a null callback nothing is built.
        /// </summary>
        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            Logger.Log(LOG_CATEGORY, "LoadAchievements");
            if (achievementDict == null || achievementDict.Keys.Count == 0)
            {
                Logger.LogWarning(LOG_CATEGORY, "LoadAchievements: There were no achievements to load! Make sure to Authenticate before calling LoadAcheivements");
				if(callback != null)
				{
					callback(new IAchievement[0]);
				}
                return;
            }
            if(callback != null)
            {
                List<IAchievement> achievements = new List<IAchievement>();
                foreach (string key in achievementDict.Keys)
                {
                    achievements.Add(achievementDict[key]);
                    Logger.Log(LOG_CATEGORY, "Loaded Achievement: " + key + " " + achievements[achievements.Count - 1]);
                }
                callback(achievements.ToArray());
            }
        }
		
		/// <summary>
		/// The callback, if given, receives false at once; the LoadScores and LoadUsers methods
		/// below answer the same way with false or an empty array.
		/// </summary>
		public void LoadFriends(ILocalUser user, Action<bool> callback)
		{
            Logger.LogWarning(LOG_CATEGORY, "PlayGamesPlatform.LoadFriends not implemented.");
            if (callback != null)
            {
                callback(false);
            }
		}
		
		
		public void LoadScores(ILeaderboard board, Action<bool> callback)
		{
            Logger.LogWarning(LOG_CATEGORY, "PlayGamesPlatform.LoadScores not implemented.");
            if (callback != null)
            {
                callback(false);
            }
		}	


		public void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
            Logger.LogWarning(LOG_CATEGORY, "PlayGamesPlatform.LoadScores not implemented.");
            if (callback != null)
            {
                callback(new IScore[0]);
            }
		}	

		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
            Logger.LogWarning(LOG_CATEGORY, "PlayGamesPlatform.LoadUsers is not implemented.");
            if (callback != null)
            {
                callback(new IUserProfile[0]);
            }
		}

        /// <summary>
        /// Progress is a percentage from 0 to 100, and its meaning depends on the achievement kind
        /// stored in achievementDict. Any value below 0.000001, negatives included, means reveal.
        /// For an incremental achievement the percentage becomes a step target, and only a positive
        /// difference from the known steps is sent. For a standard achievement only 100 or more
        /// unlocks. On paths that send no request the stored callback is never called.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if(!IsAuthenticated())
            {
                Logger.LogError(LOG_CATEGORY, "ReportProgress can only be called after authentication.");
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }
            // Stored under the id so the plugin's event, which carries the id, can find it; a
            // second report for the same id before the first completes replaces the earlier
            // callback.
            SetReportProgressCallback(achievementID, callback);
            Logger.Log(LOG_CATEGORY, "ReportProgress, " + achievementID + ", " + progress);
            if(progress < 0.000001)
            {
                Logger.Log(LOG_CATEGORY, "Progress 0.00 interpreted as request to reveal.");
			    Prime31.GPGManager.revealAchievementSucceededEvent -= OnRevealAchievementSucceededEvent;
			    Prime31.GPGManager.revealAchievementFailedEvent -= OnRevealAchievementFailedEvent;
			    Prime31.GPGManager.revealAchievementSucceededEvent += OnRevealAchievementSucceededEvent;
			    Prime31.GPGManager.revealAchievementFailedEvent += OnRevealAchievementFailedEvent;
                Prime31.PlayGameServices.revealAchievement(achievementID);
                return;
            }

            bool incremental = false;
            int currentSteps = 0;
            int totalSteps = 0;
            // An id missing from the parsed metadata, or metadata that was never parsed, is
            // treated as a standard achievement with zero steps.
            DALVEROPlayGamesAchievement achievement = GetAchievement(achievementID);
            if(achievement == null)
            {
                Logger.LogWarning(LOG_CATEGORY, "Unable to locate achievement " + achievementID);
                Logger.LogWarning(LOG_CATEGORY, "As a quick fix, assuming it's standard.");
                incremental = false;
            }
            else
            {
                incremental = achievement.IsIncremental;
                currentSteps = achievement.CurrentSteps;
                int reachedSteps;
                if (mReachedTargetSteps.TryGetValue(achievementID, out reachedSteps) && reachedSteps > currentSteps)
                {
                    currentSteps = reachedSteps;
                }
                totalSteps = achievement.TotalSteps;
                Logger.Log(LOG_CATEGORY, "Achievement is " + (incremental? "INCREMENTAL":"STANDARD"));
                if(incremental)
                {
                    Logger.Log(LOG_CATEGORY, "Current steps: " + currentSteps + "/" + totalSteps);
                }
            }
            if (incremental)
            {
                Logger.Log(LOG_CATEGORY, "Progress " + progress + " interpreted as incremental target (approximate).");
                if(progress >= 0 && progress <= 1)
                {
                    Logger.LogWarning(LOG_CATEGORY, "Progress " + progress + " is less than or equal to 1. You might be trying to use values in the range of [0,1], while values are expected to be within the range [0,100]. If you are using the latter, you can safely ignore this message.");
                }

                // Example: totalSteps 20, currentSteps 5 and progress 50 give a target of 0.5 * 20
                // = 10 and an increment of 5. The cast truncates, so progress 33 gives 6.6 and
                // then 6. Progress 20 gives a target of 4, a negative increment, and nothing is
                // sent.
                int targetSteps = (int)((progress / 100.0) * totalSteps);
                int stepsToIncrement = (int)(targetSteps - currentSteps);
                Logger.Log(LOG_CATEGORY, "Target steps: " + targetSteps + ", cur steps:" + currentSteps);
                Logger.Log(LOG_CATEGORY, "Steps to increment: " + stepsToIncrement);
                if(stepsToIncrement > 0)
                {
                    mPendingTargetSteps[achievementID] = targetSteps;
                    Prime31.GPGManager.incrementAchievementSucceededEvent -= OnIncrementAchievementSucceededEvent;
                    Prime31.GPGManager.incrementAchievementFailedEvent -= OnIncrementAchievementFailedEvent;
                    Prime31.GPGManager.incrementAchievementSucceededEvent += OnIncrementAchievementSucceededEvent;
                    Prime31.GPGManager.incrementAchievementFailedEvent += OnIncrementAchievementFailedEvent;
                    mPendingIncrementCount++;
                    Prime31.PlayGameServices.incrementAchievement(achievementID, stepsToIncrement);
                }
            }
            else
            {
                if (progress >= 100)
                {
                    Logger.Log(LOG_CATEGORY, "Progress " + progress + " interpreted as UNLOCK.");
                    Prime31.GPGManager.unlockAchievementSucceededEvent -= OnUnlockAchievementSucceededEvent;
                    Prime31.GPGManager.unlockAchievementFailedEvent -= OnUnlockAchievementFailedEvent;
                    Prime31.GPGManager.unlockAchievementSucceededEvent += OnUnlockAchievementSucceededEvent;
                    Prime31.GPGManager.unlockAchievementFailedEvent += OnUnlockAchievementFailedEvent;
                    Prime31.PlayGameServices.unlockAchievement(achievementID, true);
                }
                else
                {
                    Logger.Log(LOG_CATEGORY, "Progress " + progress + " not enough to unlock non-incremental achievement.");
                }
            }
        }


        /// <summary>
        /// The reveal, increment and unlock handlers are each subscribed once; the increment pair
        /// detaches once none is pending. Each completes the stored callback for the achievement
        /// id the event carries.
        /// </summary>
        public void OnRevealAchievementSucceededEvent(string achievementId)
        {
            Logger.Log(LOG_CATEGORY, "revealAchievementSucceededEvent: " + achievementId);
            CallAndClearReportProgressCallback(achievementId, true);
        }
        public void OnRevealAchievementFailedEvent(string achievementId, string error)
        {
            Logger.Log(LOG_CATEGORY, "revealAchievementFailedEvent: " + achievementId + " error: " + error);
            CallAndClearReportProgressCallback(achievementId, false);
        }
        
        public void OnIncrementAchievementSucceededEvent(string achievementId, bool newlyUnlocked)
        {
            Logger.Log(LOG_CATEGORY, "incrementAchievementSucceededEvent: " + achievementId + " newlyUnlocked: " + newlyUnlocked);
            int reachedTarget;
            if (mPendingTargetSteps.TryGetValue(achievementId, out reachedTarget))
            {
                mReachedTargetSteps[achievementId] = reachedTarget;
                mPendingTargetSteps.Remove(achievementId);
            }
            mPendingIncrementCount--;
            if (mPendingIncrementCount <= 0)
            {
                mPendingIncrementCount = 0;
                Prime31.GPGManager.incrementAchievementSucceededEvent -= OnIncrementAchievementSucceededEvent;
                Prime31.GPGManager.incrementAchievementFailedEvent -= OnIncrementAchievementFailedEvent;
            }
            CallAndClearReportProgressCallback(achievementId, true);
        }
        public void OnIncrementAchievementFailedEvent(string achievementId, string error)
        {
            Logger.Log(LOG_CATEGORY, "incrementAchievementFailedEvent: " + achievementId + " error: " + error);
            mPendingIncrementCount--;
            if (mPendingIncrementCount <= 0)
            {
                mPendingIncrementCount = 0;
                Prime31.GPGManager.incrementAchievementSucceededEvent -= OnIncrementAchievementSucceededEvent;
                Prime31.GPGManager.incrementAchievementFailedEvent -= OnIncrementAchievementFailedEvent;
            }
            CallAndClearReportProgressCallback(achievementId, false);
        }

        public void OnUnlockAchievementSucceededEvent(string achievementId, bool newlyUnlocked)
        {
            Logger.Log(LOG_CATEGORY, "unlockAchievementSucceededEvent: " + achievementId + " newlyUnlocked: " + newlyUnlocked);
            CallAndClearReportProgressCallback(achievementId, true);
        }
        public void OnUnlockAchievementFailedEvent(string achievementId, string error)
        {
            Logger.Log(LOG_CATEGORY, "unlockAchievementFailedEvent: " + achievementId + " error: " + error);
            CallAndClearReportProgressCallback(achievementId, false);
        }

        /// <summary>
        /// Creates the dictionary on first use and overwrites any existing entry for the id.
        /// </summary>
        public void SetReportProgressCallback(string achievementId, Action<bool> callback)
        {
            if(mReportProgressCallbackDict == null)
            {
                mReportProgressCallbackDict = new Dictionary<string, Action<bool>>();
            }
            if(mReportProgressCallbackDict.ContainsKey(achievementId))
            {
                mReportProgressCallbackDict[achievementId] = null;
                mReportProgressCallbackDict[achievementId] = callback;
            }
            else
            {
                mReportProgressCallbackDict.Add(achievementId, callback);
            }
        }

        /// <summary>
        /// Reads the callback and nulls the entry before calling it, so the callback can start a
        /// new report for the same id. A missing dictionary or key is logged and ignored, and a
        /// null entry does nothing.
        /// </summary>
        public void CallAndClearReportProgressCallback(string achievementId, bool result)
        {
            if (mReportProgressCallbackDict == null)
            {
                Logger.LogError(LOG_CATEGORY, "CallAndClearReportProgressCallback: mReportProgressCallbackDict is null.");
                return;
            }

            if (!mReportProgressCallbackDict.ContainsKey(achievementId))
            {
                Logger.LogError(LOG_CATEGORY, "CallAndClearReportProgressCallback: can't find callback in dict for achievement: " + achievementId);
                return;
            }
            Action<bool> thisCallback = mReportProgressCallbackDict[achievementId];
            mReportProgressCallbackDict[achievementId] = null;
            if (thisCallback != null)
            {
                thisCallback(result);
            }
        }

        /// <summary>
        /// Sends the score to the leaderboard with the given id; the callback runs once the
        /// plugin's submit event arrives, or at once with false before sign-in.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
		{
            if(!IsAuthenticated())
            {
                Logger.LogError(LOG_CATEGORY, "ReportScore can only be called after authentication.");
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            // Keyed by leaderboard id, which the submit events pass back.
            SetReportScoreCallback(board, callback);
            Logger.Log(LOG_CATEGORY, "ReportScore: score=" + score + ", board=" + board);

            Prime31.GPGManager.submitScoreSucceededEvent -= OnSubmitScoreSucceededEvent;
            Prime31.GPGManager.submitScoreFailedEvent -= OnSubmitScoreFailedEvent;
            Prime31.GPGManager.submitScoreSucceededEvent += OnSubmitScoreSucceededEvent;
            Prime31.GPGManager.submitScoreFailedEvent += OnSubmitScoreFailedEvent;
            mPendingScoreCount++;
            Prime31.PlayGameServices.submitScore(board, score, string.Empty);
		}

        /// <summary>
        /// The result dictionary from the plugin is not read.
        /// </summary>
        public void OnSubmitScoreSucceededEvent(string leaderboardId, Dictionary<string, object> dict)
        {
            Logger.Log(LOG_CATEGORY, "submitScoreSucceededEvent: " + leaderboardId);
            mPendingScoreCount--;
            if (mPendingScoreCount <= 0)
            {
                mPendingScoreCount = 0;
                Prime31.GPGManager.submitScoreSucceededEvent -= OnSubmitScoreSucceededEvent;
                Prime31.GPGManager.submitScoreFailedEvent -= OnSubmitScoreFailedEvent;
            }
            CallAndClearReportScoreCallback(leaderboardId, true);
        }
        public void OnSubmitScoreFailedEvent(string leaderboardId, string error)
        {
            Logger.Log(LOG_CATEGORY, "submitScoreFailedEvent: leaderboardId: " + leaderboardId + " error: " + error);
            mPendingScoreCount--;
            if (mPendingScoreCount <= 0)
            {
                mPendingScoreCount = 0;
                Prime31.GPGManager.submitScoreSucceededEvent -= OnSubmitScoreSucceededEvent;
                Prime31.GPGManager.submitScoreFailedEvent -= OnSubmitScoreFailedEvent;
            }
            CallAndClearReportScoreCallback(leaderboardId, false);
        }


        public void SetReportScoreCallback(string leaderboardId, Action<bool> callback)
        {
            if (mReportScoreCallbackDict == null)
            {
                mReportScoreCallbackDict = new Dictionary<string, Action<bool>>();
            }
            if (mReportScoreCallbackDict.ContainsKey(leaderboardId))
            {
                mReportScoreCallbackDict[leaderboardId] = null;
                mReportScoreCallbackDict[leaderboardId] = callback;
            }
            else
            {
                mReportScoreCallbackDict.Add(leaderboardId, callback);
            }
        }

        /// <summary>
        /// Works like CallAndClearReportProgressCallback, but for leaderboard ids.
        /// </summary>
        public void CallAndClearReportScoreCallback(string leaderboardId, bool result)
        {
            if (mReportScoreCallbackDict == null)
            {
                Logger.LogError(LOG_CATEGORY, "CallAndClearReportScoreCallback: mReportScoreCallbackDict is null.");
                return;
            }

            if (!mReportScoreCallbackDict.ContainsKey(leaderboardId))
            {
                Logger.LogError(LOG_CATEGORY, "CallAndClearReportScoreCallback: can't find callback in dict for leaderboard: " + leaderboardId);
                return;
            }
            Action<bool> thisCallback = mReportScoreCallbackDict[leaderboardId];
            mReportScoreCallbackDict[leaderboardId] = null;
            if (thisCallback != null)
            {
                thisCallback(result);
            }
        }

		/// <summary>
		/// Asks the plugin directly, so it can differ from IsAuthenticated, which changes only when
		/// this class's sign-in handlers run.
		/// </summary>
		public bool IsSignedIn
		{ get { return Prime31.PlayGameServices.isSignedIn(); }}



		/// <summary>
		/// Like the leaderboard methods below, this only logs an error when called before sign-in.
		/// </summary>
		public void ShowAchievementsUI()
		{
            if (!IsAuthenticated())
            {
                Logger.LogError(LOG_CATEGORY, "ShowAchievementsUI can only be called after authentication.");
                return;
            }
            Logger.Log(LOG_CATEGORY, "ShowAchievementsUI");
            Prime31.PlayGameServices.showAchievements();
		}
		
		
		public void ShowLeaderboardUI()
		{
            if (!IsAuthenticated())
            {
                Logger.LogError(LOG_CATEGORY, "ShowLeaderboardUI can only be called after authentication.");
                return;
            }
            Prime31.PlayGameServices.showLeaderboards();
		}
		
        /// <summary>
        /// Opens one leaderboard by id, where ShowLeaderboardUI opens the list of all leaderboards.
        /// </summary>
        public void ShowLeaderBoardUI(string leaderBoardId)
        {
            if (!IsAuthenticated())
            {
                Logger.LogError(LOG_CATEGORY, "ShowLeaderboardUI can only be called after authentication.");
                return;
            }
            Prime31.PlayGameServices.showLeaderboard(leaderBoardId);
        }
    }
}
