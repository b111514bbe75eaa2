/*
 * Stand-in for the Adjust SDK's log levels (the game sets Info).
 */
namespace com.adjust.sdk
{
	public enum AdjustLogLevel
	{
		Info
	}
}
