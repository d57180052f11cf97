/*
 * Bridges GoogleIABManager's static billing events to the game's store code while this component
 * is enabled. Inventory results rebuild GameStoreManager.MarketItemList and pass every still-owned
 * purchase to GameStoreManager_Android.ConsumeOwnItem. Purchase results go to onPurchaseSuccess or
 * onPurchaseFailed, and consume results go to GameStoreManager.onConsmeSuccess. Billing-support
 * and awaiting-verification events are only logged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace app
{
    public class StoreEventListener_Android : MonoBehaviour
    {
        /// <summary>
        /// Subscribes to the static plugin events. OnDisable removes the same handlers, so a
        /// disabled or destroyed listener stops receiving callbacks and re-enabling does not
        /// subscribe twice.
        /// </summary>
        void OnEnable()
        {
            // Listen to all events
            GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
            Util.Log("StoreEventListener_Android:Enabled.");
        }


        void OnDisable()
        {
            // Remove all event handlers
            GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
            Util.Log("StoreEventListener_Android:Disabled.");
        }

        /// <summary>
        /// Billing support results are only logged; no store state changes here.
        /// </summary>
        void billingSupportedEvent()
        {
            Prime31.Utils.logObject( "billingSupportedEvent" );
        }


        void billingNotSupportedEvent( string error )
        {
            Prime31.Utils.logObject("billingNotSupportedEvent: " + error );
        }


        void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
        {
            Prime31.Utils.logObject( string.Format( "queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count ) );
            Prime31.Utils.logObject( purchases );
            Prime31.Utils.logObject( skus );
            

            // The list is rebuilt from scratch and replaces MarketItemList, so items missing from
            // this query disappear. VersionInfo.CheckOpenCurrency reads its first entry's currency
            // code.
            List<GameStoreManager.MarketItem> market_itemList = new List<GameStoreManager.MarketItem>();
            foreach (GoogleSkuInfo skuInfo in skus )
            {
                Prime31.Utils.logObject( skuInfo.ToString());

                var marketItem = new GameStoreManager.MarketItem ();

                marketItem.title = skuInfo.title;
                // Micros are divided by one million as a float, e.g. 990000 micros gives 0.99 and
                // 1200000000 gives 1200, then formatted with ToString.
                marketItem.price = (skuInfo.priceAmountMicros / 1000000.0f).ToString();
                marketItem.priceAndCurrency = skuInfo.price;
                marketItem.type = skuInfo.type;
                marketItem.description = skuInfo.description;
                marketItem.productId = skuInfo.productId;
                marketItem.priceCurrencyCode = skuInfo.priceCurrencyCode;
                marketItem.priceAmountMicros = skuInfo.priceAmountMicros;

                market_itemList.Add( marketItem );
            }
            
            GameStoreManager.MarketItemList = market_itemList;

            //消費できていなかったアイテムを消費する
            foreach( GooglePurchase purchase in purchases )
            {
                Prime31.Utils.logObject( string.Format( "queryInventorySucceededEvent. purchase.productId: {0}", purchase.productId ) );

                // Each purchase still owned on the account goes to ConsumeOwnItem, which skips any
                // whose orderId already sits in the backup receipts.
                GameStoreManager_Android.ConsumeOwnItem(purchase);
            }
        }


        void queryInventoryFailedEvent( string error )
        {
            Prime31.Utils.logObject("queryInventoryFailedEvent: " + error);
            // Retries the currency-pack query only while fewer than 10 queries have been issued in
            // total. The count includes the first query, so after the tenth failure no more are
            // sent.
            if(GameStoreManager_Android.queryInventoryCount < 10){
                GameStoreManager_Android.RefreshAssetItems();
			}
        }


        void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
        {
            // Only logged; purchases reach the game through purchaseSucceededEvent.
            Prime31.Utils.logObject("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature );
        }


        void purchaseSucceededEvent( GooglePurchase purchase )
        {
            Prime31.Utils.logObject( "purchaseSucceededEvent: " + purchase );

            GameStoreManager_Android.onPurchaseSuccess(purchase);
        }


        void purchaseFailedEvent( string error, int response )
        {
            Prime31.Utils.logObject("purchaseFailedEvent: " + error + ", response: " + response );
            // Passes the plugin's response code on; -1005 is handled as a cancellation there.
            GameStoreManager_Android.onPurchaseFailed(error,response);
        }


        void consumePurchaseSucceededEvent( GooglePurchase purchase )
        {
            Prime31.Utils.logObject( "consumePurchaseSucceededEvent: " + purchase );
            GameStoreManager.onConsmeSuccess();
        }

        void consumePurchaseFailedEvent(string error){
            Prime31.Utils.logObject("consumePurchaseFailedEvent: " + error);

            // A failed consume reports to GameStoreManager through the same onConsmeSuccess call
            // as a successful one.
            GameStoreManager.onConsmeSuccess();
        }

    }
}
