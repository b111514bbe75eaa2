/*
 * Per-action record of how many times the action was completed and when it last happened, kept as
 * a string.
 */
using Core.JSON;

namespace Poker.Shared.DataModel
{
	public sealed class TrackedAction
	{
		[SerializeJSON]
		public string LastCompletedTimestamp;
		[SerializeJSON]
		public int TimesCompleted;

		public TrackedAction()
		{
		}
	}
}
