/*
 * Stand-in for Prime31 Play Game Services' achievement metadata: what an achievement is (standard
 * or incremental) and how far it has come. The plugin here never has any.
 */
namespace Prime31
{
	public class GPGAchievementMetadata
	{
		public string achievementId;
		public string name;
		/// <summary>0 standard, 1 incremental.</summary>
		public int type;
		/// <summary>0 unlocked, 1 revealed, 2 hidden.</summary>
		public int state;
		public int completedSteps;
		public int numberOfSteps;
	}
}
