/*
 * The audio ids the upgrade screen plays, named as they are in the audio data.
 */
namespace Poker.Client.Upgrade
{
	public static class AudioId
	{
		public const string ID_CARDDROP_08 = "ID_CARDDROP_08";
		public const string ID_UNIT_LEVEL_MAX = "ID_UNIT_LEVEL_MAX";
		public const string ID_UNIT_LEVEL_UP = "ID_UNIT_LEVEL_UP";
	}
}
