/*
 * Loads achievement definitions into an id-keyed map and reports their progress to the phone's
 * social platform through SocialPlatformManager. Init must run first: it rebuilds the map from
 * either a JSON text asset or a ready manifest, then starts the platform. A progress call looks up
 * the definition and takes its Android platform id. It reports at once when the platform is ready;
 * otherwise it queues the entry and hooks InitializedEvent, whose handler flushes the queue.
 * Mission-set and recruit helpers turn game events or saved player state into
 * MarkAchievementComplete calls, which always report 100 percent.
 */
using System;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Shared.Managers
{
    public static class AchievementManager
    {
        public const string LOG_CATEGORY = "Achievement Manager";

        public const string ACH_ID_RECRUIT_PREMIUM                  = "recruit_premium";
        public const string ACH_ID_RECRUIT_SOCIAL                   = "recruit_social";
        public const string ACH_ID_RECRUIT_PVP                      = "recruit_pvp";
        public const string ACH_ID_MANAGE_DECK                      = "manage_deck";
        public const string ACH_ID_MANAGE_FORTRESS                  = "manage_fortress";
        public const string ACH_ID_WIN_PVP                          = "win_pvp";
        public const string ACH_ID_DIE_PVE                          = "die_pve";
        public const string ACH_ID_DIE_PVP                          = "die_pvp";
        public const string ACH_ID_PURCHASE_GEMS                    = "purchase_gems";
        public const string ACH_ID_REFILL_ENERGY_PVE                = "refill_energy_pve";
        public const string ACH_ID_REFILL_ENERGY_PVP                = "refill_energy_pvp";
        public const string ACH_ID_DESPERATE_BUY                    = "desperate_buy";
        public const string ACH_ID_FIVE_STRAIGHTS_ONE_MISSION       = "five_straights_one_mission";
        public const string ACH_ID_WIN_NO_FACE                      = "win_with_no_facecards";
        public const string ACH_ID_FIVE_KINGS                       = "five_kings_one_hand";
        public const string ACH_ID_FIVE_ACES                        = "five_aces_one_hand";
        public const string ACH_ID_WIN_ALL_MEDICS                   = "win_only_medics";

        private static AchievementManifest achievementManifest = null;
        /// <summary>
        /// Keyed by AchievementDef.Id. The first definition with a given id wins; later duplicates
        /// are logged and dropped.
        /// </summary>
        private static Dictionary<string, AchievementDef> achievementMap = new Dictionary<string, AchievementDef>();

        public static void Init(UnityEngine.Object data)
        {
            // Clears any earlier map, so calling Init again reloads rather than merges. The
            // pending queue is kept.
            Dispose();

            TimerUtils.Mark("Loading Achievements");
            // A TextAsset is parsed as one JSON document and wrapped in a manifest created at
            // runtime; any other object is used as an AchievementManifest directly.
            UnityEngine.TextAsset textdata = data as UnityEngine.TextAsset;
            if (textdata != null)
            {
                JSONObject json = new JSONObject(textdata.text);
                achievementManifest = UnityEngine.ScriptableObject.CreateInstance<AchievementManifest>();
                achievementManifest.Init(new List<JSONObject> { json });
            }
            else
            {
                achievementManifest = data as AchievementManifest;
            }

            foreach (AchievementDef ach in achievementManifest.AchievementDefs)
            {
                if (achievementMap.ContainsKey(ach.Id))
                {
                    Core.Logger.LogError(LOG_CATEGORY, "Key already exists in achievement map: " + ach.Id);
                }
                else
                {

                    Core.Logger.Log(LOG_CATEGORY, "Loaded achievement: " + ach.ToString());
                    achievementMap.Add(ach.Id, ach);
                }
            }
            TimerUtils.Record("");

            // Start initialization
            SocialPlatformManager.Init(false);
        }

        public static AchievementDef GetAchievementDef(string achievementId)
        {
            // Unknown ids give null, not an exception, and every caller here treats null as
            // nothing to do.
            AchievementDef ach;
            if (achievementMap.TryGetValue(achievementId, out ach))
            {
                return ach;
            }

            return null;
        }

        public static void MarkAchievementComplete(string achievementId)
        {
            // Completion is progress of 100, passed unchanged through to
            // ReportAchievementProgress.
            SetAchievementProgress(achievementId, 100f);
        }

        public static void SetAchievementProgress(string achievementId, float progress)
        {
            AchievementDef ach = GetAchievementDef(achievementId);
            if (ach == null)
            {
                return;
            }

            string androidAchievementId = null;
            Core.Logger.Log(LOG_CATEGORY, "Setting Android achievement progress for: " + achievementId + " at " + progress.ToString() + " percent.");
            androidAchievementId = ach.AndroidId;
            

            // Achievements with no Android id are skipped entirely: neither reported nor queued.
            if (!String.IsNullOrEmpty(androidAchievementId))
            {
                if (SocialPlatformManager.Initialized)
                {
                    Core.Logger.Log(LOG_CATEGORY, "Social Platform Manager initialized. Setting Progress.");
                    SocialPlatformManager.ReportAchievementProgress(androidAchievementId, progress);
                }
                else
                {
                    Core.Logger.Log(LOG_CATEGORY, "Social Platform Manager not initialized. Waiting to Setting Progress.");
                    // Queues the game-side id, not the platform id, so the handler resolves the
                    // definition again later. Removing the handler before adding it keeps exactly
                    // one subscription however many achievements wait.
                    pendingAchievements.Add(new AchievementStatusInfo(achievementId, progress));
                    SocialPlatformManager.InitializedEvent -= OnSocialPlatformManagerInitialized;
                    SocialPlatformManager.InitializedEvent += OnSocialPlatformManagerInitialized;
                }
            }
        }

        private static void OnSocialPlatformManagerInitialized(bool initialized)
        {
            // Unsubscribes first, so each hook fires at most once. If the platform failed or is
            // still not ready, the queue is kept, and the next queued progress call subscribes
            // again.
            SocialPlatformManager.InitializedEvent -= OnSocialPlatformManagerInitialized;

            // If not initialized...
            if (!(initialized && SocialPlatformManager.Initialized) )
            {
                return;
            }

            Core.Logger.Log(LOG_CATEGORY, "Social Platform Manager is now initialized (callback). Setting progress.");

            // Set all pending achievements complete/progress
            foreach (AchievementStatusInfo statInfo in pendingAchievements)
            {
                string achievementPlatformId = null;
                // Entries are sent in queue order, and repeated entries for one id are all sent.
                // Entries whose definition is gone, for example after Init loaded another
                // manifest, are only warned about and then dropped when the queue is cleared.
                AchievementDef achDef = GetAchievementDef(statInfo.AchievementId);
                if (achDef == null)
                {
                    Core.Logger.LogWarning(LOG_CATEGORY, "Could not find Acheivement Def from status info with id: " + statInfo.AchievementId);
                }
                else
                {
                    achievementPlatformId = achDef.AndroidId;
                    if (achievementPlatformId == null)
                    {
                        Core.Logger.LogWarning(LOG_CATEGORY, "Could not find achievementPlatformId from status info with id: " +
                            statInfo.AchievementId);
                    }
                    else
                    {
                        SocialPlatformManager.ReportAchievementProgress(achievementPlatformId, statInfo.AchievementProgress);
                    }
                }
            }

            // Clear out the pending achievements
            pendingAchievements.Clear();

        }

        /// <summary>
        /// Marks only the first MissionComplete definition whose AchievementData equals the
        /// mission-set id. If several match, dictionary iteration order decides which one.
        /// </summary>
        public static void MarkMissionSetAchievementComplete(string missionSetId)
        {
            // Locate mission id
            foreach (AchievementDef mission in achievementMap.Values)
            {
                if (mission.AchievementType != AchievementDef.AchievementTypes.MissionComplete)
                {
                    continue;
                }

                if (mission.AchievementData == missionSetId)
                {
                    MarkAchievementComplete(mission.Id);
                    return;
                }
            }
        }

        public static void UpdateRetroactiveAchievements()
        {
            // Mission Complete Ones
            UpdateMissionCompletionAchievements();
        }

        /// <summary>
        /// Marks every MissionComplete definition whose mission set the saved player model already
        /// shows complete, so sets finished earlier still get reported. Each run reports 100 again
        /// for all of them.
        /// </summary>
        public static void UpdateMissionCompletionAchievements()
        {
            // Locate mission id
            foreach (AchievementDef mission in achievementMap.Values)
            {
                if (mission.AchievementType != AchievementDef.AchievementTypes.MissionComplete)
                {
                    continue;
                }

                if (PlayerModel.Instance.IsMissionSetComplete(mission.AchievementData))
                {
                    MarkAchievementComplete(mission.Id);
                }
            }
        }

        public static void MarkRecruitAchievementComplete(GachaDef.GachaTypes gachaType)
        {
            // Gacha types with no case here fall through and report nothing.
            switch (gachaType)
            {
                case GachaDef.GachaTypes.Premium:
                    MarkAchievementComplete(ACH_ID_RECRUIT_PREMIUM);
                    break;

                case GachaDef.GachaTypes.Social:
                    MarkAchievementComplete(ACH_ID_RECRUIT_SOCIAL);
                    break;

                case GachaDef.GachaTypes.PvP:
                    MarkAchievementComplete(ACH_ID_RECRUIT_PVP);
                    break;
            }
        }

        /// <summary>
        /// pendingAchievements and any InitializedEvent subscription are left in place.
        /// </summary>
        public static void Dispose()
        {
            achievementMap.Clear();
            achievementManifest = null;
        }

        /// <summary>
        /// Filled only while the platform is not initialized, and emptied after a successful flush.
        /// The class is static, so all callers share it.
        /// </summary>
        private static List<AchievementStatusInfo> pendingAchievements = new List<AchievementStatusInfo>();
        private class AchievementStatusInfo
        {
            public string AchievementId;
            public float AchievementProgress;

            public AchievementStatusInfo(string achievementId, float achievementProgress)
            {
                this.AchievementId = achievementId;
                this.AchievementProgress = achievementProgress;
            }
        }
    }
}
