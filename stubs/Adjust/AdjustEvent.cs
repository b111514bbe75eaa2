/*
 * Stand-in for the Adjust SDK's AdjustEvent: an event token with the revenue set on it.
 */
namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		private readonly string eventToken;
		private double revenue;
		private string currency;

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}

		public void setRevenue(double amount, string currency)
		{
			revenue = amount;
			this.currency = currency;
		}

		public override string ToString()
		{
			return eventToken + (currency != null ? " revenue " + revenue + " " + currency : "");
		}
	}
}
