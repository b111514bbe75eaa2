/*
 * Stands in for a purchase record of the Google Play billing service: the product bought, the
 * store's order id and the token that consumes the purchase.
 */
public class GooglePurchase
{
	public GooglePurchase(string productId, string orderId, string purchaseToken)
	{
		this.productId = productId;
		this.orderId = orderId;
		this.purchaseToken = purchaseToken;
	}

	public string productId { get; private set; }

	public string orderId { get; private set; }

	public string purchaseToken { get; private set; }
}
