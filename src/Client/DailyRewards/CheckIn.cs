/*
 * One daily check-in of the player. Its time is the client's own wall-clock stamp, as the client
 * sends it with dailyRewardCheckIn, so a check-in matches a calendar day by its date alone.
 */
using System;

namespace Poker.Client.DailyRewards
{
	public class CheckIn
	{
		//--- Fields ---
		public readonly DateTime DateTime;

		//--- Constructors ---
		public CheckIn(DateTime dateTime)
		{
			DateTime = dateTime;
		}

		//--- Methods ---
		public bool Match(DateTime date)
		{
			return DateTime.Date == date.Date;
		}
	}
}
