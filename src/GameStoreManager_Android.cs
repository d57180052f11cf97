/*
 * Wraps the GoogleIAB plugin for Android purchases and passes its results on to GameStoreManager.
 * Init decrypts a bundled text asset into the key given to GoogleIAB.init and turns plugin logging
 * off. RefreshItems starts an inventory query. Its results arrive through
 * StoreEventListener_Android, which calls back into ConsumeOwnItem, onPurchaseSuccess and
 * onPurchaseFailed here. queryInventoryCount is the shared counter that listener reads to limit
 * retries.
 */
using UnityEngine;
using System.Collections.Generic;
namespace app
{
	/*
	 * GameStoreManager_Androidの管理です
	 * ・Request
	 * ・Response
	 */
	public class GameStoreManager_Android
	{
		/// <summary>
		/// Purchase-failure response code that is routed to GameStoreManager.onPurchaseCanceled
		/// instead of onPurchaseFailed.
		/// </summary>
		private const int PURCHASE_FAILD_RESPONSE_CANCELED = -1005;

        public static int queryInventoryCount {get;private set;}
		public static void Init()
        {
            var text = Resources.Load("Params/system/"+"@jEc@WPVHugcG5Wk") as TextAsset;
            var bytes = text.bytes;
            var key = Cryptography.DecryptForSavedBytes(bytes,Util.GetStrRand());

            GoogleIAB.init( key );
            GoogleIAB.enableLogging( false );
        }
        
		/*
		 * アイテムの情報を更新する
		 */
		public static void RefreshItems(string[] skus)
		{

			GoogleIAB.queryInventory( skus );

            // Counts every query, including retries from the listener's failure handler, which
            // stops retrying once this reaches 10.
            queryInventoryCount++;
		}

        
        public static void RefreshAssetItems(){
            RefreshItems(GameStoreAssets.GetCurrencyPackProductIds());
        }

        
        public static void PurchaseProduct( string sku )
        {
			GoogleIAB.purchaseProduct( sku );
        }
        public static void ConsumeProduct( string sku )
        {
			GoogleIAB.consumeProduct(sku);
        }

        public static void UnbindService(){
            GoogleIAB.unbindService();
        }
        public static void onPurchaseSuccess( GooglePurchase purchase )
        {
            Util.Log( "onPurchaseSuccess:request={0}"+ purchase.orderId );

            //get param
            Dictionary<string, string> request = new Dictionary<string, string>();
            request["orderId"] = purchase.orderId;
            request["originalJson"] = purchase.originalJson;
            request["signature"] = purchase.signature;
            // shop_id is the itemId of the currency pack registered for this product ID.
            var shop_id = GameStoreAssets.GetCurrencyPackFromProductId(purchase.productId).itemId;

            GameStoreManager.onPurchaseSuccess(purchase.productId,request, shop_id);
        }
        public static void ConsumeOwnItem( GooglePurchase purchase )
        {   
            //compare with pending receipt
            var receipts = GameStoreManager.BackupReceipt_Load();
            Util.Log("ConsumeOwnItem:receipts.count={0}" + receipts.Count);
            if(receipts.Count > 0){
                foreach( var receipt in receipts){
                    Util.Log("ConsumeOwnItem:receipt="+receipt);
                    var data = LitJson.JsonMapper.ToObject<Dictionary<string,string>>(receipt);

                    if(data["orderId"] == purchase.orderId){
                            return;     // its receipt waits in the queue already
                    }

                }
            }
                // Reached only when no stored receipt matches, so an owned but unrecorded purchase
                // is reported as a fresh success.
                onPurchaseSuccess(purchase);
                Util.Log( "ConsumeOwnItem:request={0}" + purchase.orderId );
        }

        public static void onPurchaseFailed( string error,int response )
        {

            Util.Log("onPurchaseFailed: " + error + ", code:" + response);
            if(response == PURCHASE_FAILD_RESPONSE_CANCELED){
                GameStoreManager.onPurchaseCanceled();
            }else{
                GameStoreManager.onPurchaseFailed(response);
            }
        }
    }
}
