/*
 * Lazily creates one shared settings instance on first access, and local notifications always
 * report as active.
 */
namespace Poker.Shared.DataModel
{
	public class PlayerNotificationSettings
	{
		static PlayerNotificationSettings instance;

		public static PlayerNotificationSettings Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PlayerNotificationSettings();
				}
				return instance;
			}
		}

        public bool LocalNotifsActive { get { return true; } }
    }
}
