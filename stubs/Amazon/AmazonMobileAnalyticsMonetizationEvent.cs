/*
 * Stand-in for Amazon Mobile Analytics' purchase (monetization) event: the purchase's fields,
 * recorded as attributes and metrics of a purchase event as they are set.
 */
namespace Amazon.MobileAnalyticsManager.Event
{
	public class AmazonMobileAnalyticsMonetizationEvent : AmazonMobileAnalyticsEvent
	{
		public AmazonMobileAnalyticsMonetizationEvent() : base("_monetization.purchase")
		{
		}

		public string Currency { set { AddAttribute("currency", value); } }

		public double ItemPrice { set { AddMetric("item_price", value); } }

		public string ItemPriceFormatted { set { AddAttribute("item_price_formatted", value); } }

		public string ProductId { set { AddAttribute("product_id", value); } }

		public double Quantity { set { AddMetric("quantity", value); } }

		public string Store { set { AddAttribute("store", value); } }

		public string TransactionId { set { AddAttribute("transaction_id", value); } }
	}
}
