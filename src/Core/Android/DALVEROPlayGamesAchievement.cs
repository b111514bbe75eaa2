/*
 * A Play Games achievement as the platform knows it from the plugin's metadata: standard or
 * incremental, and for an incremental one its steps done and steps needed. Reporting progress goes
 * through the active DALVEROPlayGamesPlatform.
 */
using System;
using UnityEngine.SocialPlatforms;

namespace Core.Android
{
	public class DALVEROPlayGamesAchievement : IAchievement
	{
		private const int TYPE_INCREMENTAL = 1;
		private const int STATE_UNLOCKED = 0;
		private const int STATE_HIDDEN = 2;

		public string id { get; set; }
		public double percentCompleted { get; set; }
		public string Name { get; private set; }
		public bool IsIncremental { get; private set; }
		public int CurrentSteps { get; private set; }
		public int TotalSteps { get; private set; }
		public bool completed { get; private set; }
		public bool hidden { get; private set; }
		public DateTime lastReportedDate { get; private set; }

		public DALVEROPlayGamesAchievement()
		{
			id = string.Empty;
			Name = string.Empty;
		}

		/// <summary>
		/// The achievement the metadata describes, or null when there is no metadata or it has no
		/// id.
		/// </summary>
		public static DALVEROPlayGamesAchievement FromGPGAchievementMetadata(Prime31.GPGAchievementMetadata metadata)
		{
			if (metadata == null || string.IsNullOrEmpty(metadata.achievementId))
			{
				return null;
			}

			DALVEROPlayGamesAchievement achievement = new DALVEROPlayGamesAchievement();
			achievement.id = metadata.achievementId;
			achievement.Name = metadata.name ?? string.Empty;
			achievement.IsIncremental = metadata.type == TYPE_INCREMENTAL;
			achievement.CurrentSteps = metadata.completedSteps;
			achievement.TotalSteps = metadata.numberOfSteps;
			achievement.completed = metadata.state == STATE_UNLOCKED;
			achievement.hidden = metadata.state == STATE_HIDDEN;

			if (achievement.completed)
			{
				achievement.percentCompleted = 100.0;
			}
			else if (achievement.IsIncremental && achievement.TotalSteps > 0)
			{
				achievement.percentCompleted = 100.0 * achievement.CurrentSteps / achievement.TotalSteps;
			}

			return achievement;
		}

		public void ReportProgress(Action<bool> callback)
		{
			lastReportedDate = DateTime.Now;
			DALVEROPlayGamesPlatform.Instance.ReportProgress(id, percentCompleted, callback);
		}
	}
}
