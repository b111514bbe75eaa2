/*
 * The analytics services events can go to; All sends an event to every active one, Unknown marks
 * a name the data gives that is none of them.
 */
namespace Poker.Client.Analytics
{
	public enum Providers
	{
		Unknown,
		All,
		AWS,
		SWRVE,
		Adjust,
		GameAnalytics
	}
}
