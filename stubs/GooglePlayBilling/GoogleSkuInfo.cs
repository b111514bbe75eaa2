/*
 * Stands in for the product description the Google Play billing service returns for a product
 * id: the id and the price as the store shows it to the player.
 */
public class GoogleSkuInfo
{
	public GoogleSkuInfo(string productId, string price)
	{
		this.productId = productId;
		this.price = price;
	}

	public string productId { get; private set; }

	public string price { get; private set; }
}
