// Stand-in for Prime31's Google in-app billing plug-in: a purchase the billing service holds for the user.
using System;

public class GooglePurchase
{
	public string packageName;
	public string orderId;
	public string productId;
	public string developerPayload;
	public string type;
	public long purchaseTime;
	public int purchaseState;
	public string purchaseToken;
	public string signature;
	public string originalJson;

	public override string ToString()
	{
		return string.Format("<GooglePurchase> packageName: {0}, orderId: {1}, productId: {2}, developerPayload: {3}, purchaseToken: {4}, purchaseState: {5}, signature: {6}, type: {7}, json: {8}",
			packageName, orderId, productId, developerPayload, purchaseToken, purchaseState, signature, type, originalJson);
	}
}
