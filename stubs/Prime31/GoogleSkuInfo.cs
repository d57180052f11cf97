// Stand-in for Prime31's Google in-app billing plug-in: the store's details of one product.
public class GoogleSkuInfo
{
	public string title;
	public string price;
	public string type;
	public string description;
	public string productId;
	public string priceCurrencyCode;
	public long priceAmountMicros;

	public override string ToString()
	{
		return string.Format("<GoogleSkuInfo> title: {0}, price: {1}, type: {2}, description: {3}, productId: {4}, priceCurrencyCode: {5}, priceAmountMicros: {6}",
			title, price, type, description, productId, priceCurrencyCode, priceAmountMicros);
	}
}
