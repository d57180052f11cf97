// Stand-in for Prime31's Google in-app billing plug-in: the billing service answers unpaid (a purchase fails) unless a test pays for it; answers come on a later frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public static class GoogleIAB
{
	// The billing service's response codes.
	const int RESULT_ERROR = 6;
	const int RESULT_ITEM_ALREADY_OWNED = 7;
	const int RESULT_ITEM_NOT_OWNED = 8;
	const int IABHELPER_SETUP_ERROR = -1008;

	static readonly Dictionary<string, GoogleSkuInfo> details_ = new Dictionary<string, GoogleSkuInfo>();
	static readonly Dictionary<string, GooglePurchase> owned_ = new Dictionary<string, GooglePurchase>();		// bought, not yet consumed
	static readonly HashSet<string> paid_ = new HashSet<string>();
	static readonly System.Random random_ = new System.Random();
	static bool bound_;

	// ---- stand-in calls (not in the SDK) ------------------------------------------

	// The store's details for a product (otherwise a product has its id as title and no price).
	public static void StandInSetSkuDetails(string sku, string title, string description, string price, long priceAmountMicros, string currencyCode)
	{
		details_[sku] = new GoogleSkuInfo
		{
			productId = sku, title = title, description = description, type = "inapp",
			price = price, priceAmountMicros = priceAmountMicros, priceCurrencyCode = currencyCode,
		};
	}

	// The user pays for the next purchase of this product: only this makes a purchase succeed.
	public static void StandInApprovePurchase(string sku)
	{
		paid_.Add(sku);
	}

	// ---- the service's answers, fired by a test (not in the SDK) --------------------
	// Without the billing key the game never sets the service up; these are the answers the service gives
	// once set up, and only a test's own call gives them (on the next frame, as the service does).

	// The user paid for this product at the store: a purchase held until consumed (its answer not yet given).
	public static GooglePurchase StandInPaid(string sku)
	{
		var purchase = NewPurchase(sku);
		owned_[sku] = purchase;
		return purchase;
	}

	// The purchase answer (purchaseSucceeded) for a paid purchase.
	public static void StandInAnswerPurchase(GooglePurchase purchase)
	{
		Later(() => GoogleIABManager.PurchaseSucceeded(purchase));
	}

	// The inventory answer (queryInventorySucceeded): these products with the store's details, and the
	// purchases not yet consumed.
	public static void StandInAnswerInventory(params string[] skus)
	{
		Later(() => GoogleIABManager.QueryInventorySucceeded(owned_.Values.ToList(), skus.Select(Details).ToList()));
	}

	// The products bought and not yet consumed.
	public static IEnumerable<GooglePurchase> StandInOwned
	{
		get { return owned_.Values.ToList(); }
	}

	public static void StandInReset()
	{
		details_.Clear();
		owned_.Clear();
		paid_.Clear();
		bound_ = false;
	}

	// ---- plug-in calls --------------------------------------------------------------

	public static void init(string publicKey)
	{
		Later(() =>
		{
			bound_ = true;
			GoogleIABManager.BillingSupported();
		});
	}

	public static void enableLogging(bool shouldEnable)
	{
	}

	public static void unbindService()
	{
		Later(() => bound_ = false);
	}

	// Lists the products asked for, with the purchases not yet consumed.
	public static void queryInventory(string[] skus)
	{
		var asked = skus == null ? new List<string>() : skus.ToList();
		Later(() =>
		{
			if(!bound_)
			{
				GoogleIABManager.QueryInventoryFailed("Billing service is not set up");
				return;
			}
			var infos = asked.Select(Details).ToList();
			GoogleIABManager.QueryInventorySucceeded(owned_.Values.ToList(), infos);
		});
	}

	public static void purchaseProduct(string sku)
	{
		Later(() =>
		{
			if(!bound_)
			{
				GoogleIABManager.PurchaseFailed("Billing service is not set up", IABHELPER_SETUP_ERROR);
				return;
			}
			if(owned_.ContainsKey(sku))
			{
				GoogleIABManager.PurchaseFailed("Unable to buy item (response: 7:Item Already Owned)", RESULT_ITEM_ALREADY_OWNED);
				return;
			}
			if(!paid_.Remove(sku))
			{
				GoogleIABManager.PurchaseFailed("Unable to buy item (response: 6:Error)", RESULT_ERROR);
				return;
			}
			var purchase = NewPurchase(sku);
			owned_[sku] = purchase;
			GoogleIABManager.PurchaseSucceeded(purchase);
		});
	}

	public static void consumeProduct(string sku)
	{
		Later(() =>
		{
			GooglePurchase purchase;
			if(!bound_)
			{
				GoogleIABManager.ConsumeFailed("Billing service is not set up");
				return;
			}
			if(!owned_.TryGetValue(sku, out purchase))
			{
				GoogleIABManager.ConsumeFailed("Unable to consume item (response: 8:Item not owned)");
				return;
			}
			owned_.Remove(sku);
			GoogleIABManager.ConsumeSucceeded(purchase);
		});
	}

	// ---- the service --------------------------------------------------------------

	static GoogleSkuInfo Details(string sku)
	{
		GoogleSkuInfo info;
		if(details_.TryGetValue(sku, out info))
		{
			return info;
		}
		return new GoogleSkuInfo
		{
			productId = sku, title = sku, description = string.Empty, type = "inapp",
			price = string.Empty, priceAmountMicros = 0, priceCurrencyCode = LocalCurrency(),
		};
	}

	// The currency of this machine's region (none for the invariant region).
	static string LocalCurrency()
	{
		var region = RegionInfo.CurrentRegion;
		return region.TwoLetterISORegionName == "IV" ? string.Empty : region.ISOCurrencySymbol;
	}

	static GooglePurchase NewPurchase(string sku)
	{
		var purchase = new GooglePurchase();
		purchase.productId = sku;
		purchase.type = "inapp";
		purchase.purchaseState = 0;
		purchase.purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		purchase.developerPayload = string.Empty;
		lock(random_)
		{
			purchase.orderId = string.Format("GPA.{0:D4}-{1:D4}-{2:D4}-{3:D5}", random_.Next(10000), random_.Next(10000), random_.Next(10000), random_.Next(100000));
		}
		purchase.purchaseToken = Guid.NewGuid().ToString("N");
		purchase.originalJson = JsonSerializer.Serialize(new Dictionary<string, object>
		{
			{ "orderId", purchase.orderId },
			{ "productId", purchase.productId },
			{ "purchaseTime", purchase.purchaseTime },
			{ "purchaseState", purchase.purchaseState },
			{ "developerPayload", purchase.developerPayload },
			{ "purchaseToken", purchase.purchaseToken },
		});
		// No key here to sign with: the signature is empty and a verifying server refuses it.
		purchase.signature = string.Empty;
		return purchase;
	}

	static void Later(Action action)
	{
		Engine.Later(action);
	}
}
