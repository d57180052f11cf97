/*
 * Sells diamond packs through the Android store layer and carries each purchase receipt through a
 * saved pipeline that can resume after a restart. BuyItem runs its checks, locks the UI and starts
 * a purchase. onPurchaseSuccess turns the result into a receipt holding market details, the
 * store's orderId, originalJson and signature, a save-data snapshot and Step "0"; it appends the
 * receipt to receipts_ and writes the whole list to an encrypted backup file. Update then works
 * only on the first receipt, one step at a time: server verification moves it to "10", granting
 * diamonds locally moves it to "20", server consumption moves it to "30", and the store consume
 * removes it. Each completed step is written back to the backup file before the next one starts,
 * while receipt_obj_ stays set during a step and the error fields make Update show a message
 * instead of continuing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;
using UnityEngine;
using UnityEngine.Events;

namespace app
{
    public class GameStoreManager : MonoBehaviour
    {
        /// <summary>
        /// Store listing for one product as the store reports it; onPurchaseSuccess copies these
        /// values into the receipt and parses price as a float.
        /// </summary>
        public class MarketItem
        {
            public string title { get; set; }
            public string price { get; set; }
            public string priceAndCurrency { get; set; }
            public string type { get; set; }
            public string description { get; set; }
            public string productId { get; set; }
            public string priceCurrencyCode { get; set; }
            public long priceAmountMicros { get; set; }
        }

        /// <summary>
        /// Values of a receipt's "Step" entry, in pipeline order; Update picks the next action from
        /// them.
        /// </summary>
        private const string VERIFY_STEP_VERIFY_RECEIPT = "0";
        private const string VERIFY_STEP_ADD_DIAMND = "10";
        private const string VERIFY_STEP_SAVED_DIAMOND = "20";
        private const string VERIFY_STEP_CONSUMED_DIAMOND = "30";

        /// <summary>
        /// Server result codes that get special handling in CallbackVerifyReceipt; any other code
        /// that differs from the order's expected code stops the pipeline with an error.
        /// </summary>
        private const int ERROR_ANDROID_GETPURCHASEINFO_PURCHASE_TOKEN_NOT_FOUND_FAILD = 1008;
        private const int ERROR_RECEIPT_EXIST_FAILD = 2000;

        /// <summary>
        /// Set once by Awake; the item and purchase calls return early until it is true.
        /// </summary>
        private static bool is_initialized = false;
        private static bool is_iab_start = false;

        /// <summary>
        /// Each entry is a receipt serialized as a JSON string-to-string dictionary. Index 0 is the
        /// only entry processed, and the list mirrors the backup file.
        /// </summary>
        private List<string> receipts_ = new List<string>();

        private Timer receipt_request_timer_ = new Timer(120.0f, 1f);
        /// <summary>
        /// Parsed copy of receipts_[0] for the step in flight. Update starts a step only while this
        /// is null, and the step's handler clears it when the step ends.
        /// </summary>
        private Dictionary<string, string> receipt_obj_ = null;
        /// <summary>
        /// Diamond label of the receipt being granted, taken from
        /// GameStoreAssets.CurrencypackPriceLabels and passed to the SaveDataManager diamond calls;
        /// it is reset to 0 after a grant.
        /// </summary>
        private uint save_label_ = 0;
        /// <summary>
        /// Counts canceled or faulted server calls in a row. A success resets it, and once it
        /// reaches 4 Update stops and shows a network error.
        /// </summary>
        private int receipt_request_faulted_count_ = 0;
        /// <summary>
        /// Set when the server answers with an unexpected code. Nothing in this class clears it, so
        /// from then on Update shows the verify error on every frame.
        /// </summary>
        private bool receipt_request_error_occurd_ = false;
        private string error_code_ = string.Empty;

        /// <summary>
        /// Set when adding diamonds fails; Update then shows the overflow notice and drops the
        /// receipt once the notice is closed.
        /// </summary>
        private bool diamond_add_error_occurd_ = false;

        private static List<MarketItem> market_item_list_ = null;
        public static List<MarketItem> MarketItemList
        {
            get
            {
                return market_item_list_;
            }
            // Rebuilds MarketItems keyed by productId, where a later item replaces an earlier one
            // with the same id. It then passes the first item's currency code, in lower case, to
            // GeneralAds, so the list must not be empty.
            set
            {
                market_item_list_ = value;
                MarketItems = new Dictionary<string, MarketItem>();
                foreach (var i in market_item_list_) {
                    MarketItems[i.productId] = i;
                }

                GeneralAds.SetCurrency(MarketItemList[0].priceCurrencyCode.ToLower());
            }
        }

        /// <summary>
        /// Lookup by product id used by onPurchaseSuccess, which throws if the purchased product is
        /// missing.
        /// </summary>
        public static Dictionary<string, MarketItem> MarketItems { get; private set; }

		public static GameStoreManager instance_ { get; private set; }

        void Awake()
        {
            // Only the first instance to wake sets up the store; any later instance returns here
            // and leaves the static state alone.
            if (instance_ != null) return;

            instance_ = this;
            MarketItems = new Dictionary<string, MarketItem>();

            GameStoreManager_Android.Init();
            // Loading the backup first lets receipts left unfinished by an earlier run resume in
            // Update.
            receipts_ = BackupReceipt_Load();

            is_initialized = true;

            Util.Log("GameStoreManager:Initialized.");
        }

        void Start()
        {
            GameStoreManager_Android.RefreshAssetItems();
        }

        public static void StartIABService()
        {
            is_iab_start = true;
        }

        public static void StopIABService()
        {
            if (is_iab_start == false)
            {
                return;
            }

            is_iab_start = false;

        }

        private static string GetItemId(GameStoreAssets.CurrencyKind currency)
        {
            if (!is_initialized)
            {
                return string.Empty;
            }

            return string.Empty;
        }

        public static int GetItemNum(string item_id)
        {
            if (!is_initialized)
            {
                return 0;
            }

            return 0;
        }

        // New Amount
        private static int GiveItem(string item_id, int amount)
        {
            if (!is_initialized)
            {
                return 0;
            }

            return 0;
        }

        // New Amount
        private static int TakeItem(string item_id, int amount)
        {
            if (!is_initialized)
            {
                return 0;
            }

            return 0;
        }

        private static void ResetItem(string item_id, int num)
        {
            if (!is_initialized)
            {
                return;
            }
        }

        /// <summary>
        /// Coroutine that starts a purchase. The callback reports only whether the store purchase
        /// was launched; the outcome arrives later through the onPurchase listeners. It returns
        /// without calling the callback when the manager is not initialized or when the storage
        /// check or the game-state check fails.
        /// </summary>
        public static IEnumerator BuyItem(string ItemId, UnityAction<bool> callback = null)
        {
            if (!is_initialized)
            {
                yield break;
            }

            if (!SaveDataManager.CheckStorageEmpty(true))
            {
                yield break;
            }

            if (!GameManager.CheckThrough())
            {
                yield break;
            }


            var ret = Network.NewVersionResult.None;

            // Waits for the version check. Only a NotNewVersion result with currency opened leads
            // to a purchase; every other result reports false.
            yield return VersionChecker.instance_.StartCoroutine(
                VersionChecker.CheckVersion(true, true, true, (s) =>
                {
                    ret = s;
                }));

            if (ret == Network.NewVersionResult.NotNewVersion)
            {
                if (Network.VersionInfo.CheckOpenCurrency())
                {
                    // Input is locked before the store opens and stays locked until a listener
                    // calls SetSelectable with enable set to true.
                    SetSelectable(false, false);
                    GameStoreManager_Android.PurchaseProduct(GameStoreAssets.GetCurrencyPackFromItemId(ItemId).productId);
                    if (callback != null) callback(true);
                }
                else
                {
                    if (callback != null) callback(false);
                }
            }
            else
            {
                if (callback != null) callback(false);
            }
        }

        //------------
        // Listener Eventhandlers
        //------------

        public static void onPurchaseSuccess(string product_id, Dictionary<string, string> extra, string item_id)
        {

            // Builds the receipt for a successful purchase from the MarketItems entry and the
            // store's extra data; later steps read orderId, originalJson and signature from the
            // receipt directly.
            var dic = new Dictionary<string, string>();

            var mi = MarketItems[product_id];

            dic["MarketPrice"] = mi.price.ToString();
            dic["MarketTitle"] = mi.title;
            dic["MarketDescription"] = mi.description;
            dic["MarketPriceAndCurrency"] = mi.priceAndCurrency.ToString();
            dic["MarketCurrencyCode"] = mi.priceCurrencyCode;
            dic["MarketPriceMicros"] = mi.priceAmountMicros.ToString();
            dic["ItemId"] = item_id;
            dic["ProductId"] = product_id;

            foreach (var i in new List<string>(new string[] { "orderId", "originalJson", "signature" }))
            {
                Util.Log(Application.platform.ToString() + ":" + i);
                if (extra.ContainsKey(i))
                {
                    Util.Log(Application.platform.ToString() + ":" + i + "=" + extra[i].ToString());
                    dic[i] = extra[i].ToString();
                }
            }

            // The Facebook purchase event is logged before SaveData and Step are added, so those
            // two entries are not part of its details.
            var price = float.Parse(mi.price);
            var currency = mi.priceCurrencyCode;
            var details = LitJson.JsonMapper.ToObject<Dictionary<string, object>>(LitJson.JsonMapper.ToJson(dic));
            FacebookManager.FBLogPurchase(
                price,
                currency,
                details);

            dic["SaveData"] = LitJson.JsonMapper.ToJson(SaveDataManager.PlayData);
            // Step "0" makes Update begin with server verification. Saving at once keeps the
            // receipt if the app stops before Update processes it, and input stays locked after
            // this handler.
            dic["Step"] = VERIFY_STEP_VERIFY_RECEIPT;
            instance_.receipts_.Add(LitJson.JsonMapper.ToJson(dic));
            BackupReceipt_Save(instance_.receipts_);

            // イベント閉じさせる
            if (StageSelectScene.instance_ != null)
            {
                StageSelectScene.instance_.CloseConfrimation();
            }
        }

        /// <summary>
        /// Unlocks input and shows the failed-purchase message; a canceled purchase unlocks input
        /// without the message.
        /// </summary>
        public static void onPurchaseFailed(int errorCode)
        {
            SetSelectable(true, true);
        }

        public static void onPurchaseCanceled()
        {
            SetSelectable(true, false);
        }

        /// <summary>
        /// The store consume for step "30" has succeeded, so the head receipt is removed and input
        /// is unlocked; on failure the receipt keeps its step.
        /// </summary>
        public static void onConsmeSuccess()
        {
            instance_.CallbackConsumeFinish();
            SetSelectable(true, false);
        }

        public static void onConsumeFailed()
        {
            SetSelectable(true, true);
        }

        /// <summary>
        /// Locks or unlocks whichever screen is open, preferring the stage select scene; the
        /// failure message is only shown there.
        /// </summary>
        private static void SetSelectable(bool enable, bool show_faild_msg)
        {
            if (enable)
            {
                if (StageSelectScene.instance_ != null)
                {
                    StageSelectScene.instance_.SetSelectable(true);
                    if (show_faild_msg)
                    {
                        StageSelectScene.instance_.OpenConfrimation("MSG_UI_CONFRIM_FAILD_PURCHASE");
                    }
                }
                else if (app.main.MainGameScene.instance != null)
                {
                    app.main.MainGameScene.EnableInputBlockPanel(false);
                }
            }
            else
            {
                if (StageSelectScene.instance_ != null)
                {
                    StageSelectScene.instance_.SetSelectable(false);
                }
                else if (app.main.MainGameScene.instance != null)
                {
                    app.main.MainGameScene.EnableInputBlockPanel(true);
                }
            }
        }

        private const string MSG_NOTICE_OVERFLOW_DIAMOND = "MSG_UI_CONFRIM_OVER_DIAMOND";

        private ConfrimationUI confrim_ui_ = null;

        /// <summary>
        /// Writes the whole list as one JSON array of receipt strings, encrypted with Cryptography.
        /// The file name comes from Util.StringToUInt32 and the key from Util.GetStrRand, and
        /// BackupReceipt_Load must build both the same way to read the file back.
        /// </summary>
        private static void BackupReceipt_Save(List<string> receipts)
        {
            string path = SaveDataManager.BASE_PATH + "/" + Util.StringToUInt32("BackupReceipt") + ".bin";
            var str = LitJson.JsonMapper.ToJson(receipts);
            Util.Log("Receipt Save=" + str);
            Util.Log("ReceiptCount=" + receipts.Count);
            Cryptography.Save(path, Util.GetStrRand(), str);
        }

        public static List<string> BackupReceipt_Load()
        {
            string path = SaveDataManager.BASE_PATH + "/" + Util.StringToUInt32("BackupReceipt") + ".bin";
            var str = Cryptography.Load(path, Util.GetStrRand());
            Util.Log("Receipt Load=" + str);
            // An empty result means there is no backup, which gives an empty list.
            if (str != string.Empty)
            {
                var ret = LitJson.JsonMapper.ToObject<List<string>>(str);
                Util.Log("ReceiptCount=" + ret.Count);
                return ret;
            }
            else
            {
                return new List<string>();
            }
        }

        //--------
        // 領収書の処理
        //--------
        void Update()
        {
            // The checks run in priority order and each one returns, so a pending overflow notice
            // or error blocks all receipt processing.
            if (diamond_add_error_occurd_)
            {
                // On the first frame this opens the shared confirmation with the overflow message
                // and forces the diamond shop closed. Later frames wait until the confirmation is
                // closed, then remove the head receipt and unlock input.
                if (confrim_ui_ != null)
                {
                    if (confrim_ui_.Enable == false)
                    {
                        CallbackConsumeFinish();
                        diamond_add_error_occurd_ = false;
                        confrim_ui_ = null;
                        SetSelectable(true, false);
                    }
                }
                else
                {
                    confrim_ui_ = GameManager.GameCanvas_.ConfirmCommonUI;
                    confrim_ui_.message_text_.SetLabel(MSG_NOTICE_OVERFLOW_DIAMOND);
                    confrim_ui_.button_text_.SetLabel("MSG_UI_BTN_CLOSE");
                    confrim_ui_.gameObject.SetActive(true);
                    GameManager.DiamondShopCloseForce = true;
                }
                return;
            }

            // More than 3 failed calls, for example the 4th fault in a row, stops processing and
            // shows the network error on each frame.
            if (receipt_request_faulted_count_ > 3)
            {
                GameManager.GameCanvas_.ShowErrorMsg(
                    "MSG_UI_NETWORK_ERROR", "MSG_UI_ERROR_BUTTON_SAVE", null);
                return;
            }

            if (receipt_request_error_occurd_)
            {
                GameManager.GameCanvas_.ShowErrorMsg(
                    "MSG_UI_RECEIPT_VERIFY_ERROR", "MSG_UI_ERROR_BUTTON_SAVE", error_code_);
                return;
            }

            if (!receipt_request_error_occurd_ &&
                GameManager.StartedGame && receipts_.Count > 0)
            {
                // A new step starts only after the previous one cleared receipt_obj_, so only one
                // request is in flight at a time.
                if (receipt_obj_ == null)
                {
                    NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.VerifyReceipt, true);

                    // Reloads from disk so the step read here matches what was last saved.
                    receipts_ = BackupReceipt_Load();

                    if (receipts_.Count > 0)
                    {
                        receipt_obj_ = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(receipts_[0]);
                        if (receipt_obj_["Step"] == VERIFY_STEP_VERIFY_RECEIPT)
                        {
                            SendVerifyReceipt();
                        }
                        else if (receipt_obj_["Step"] == VERIFY_STEP_ADD_DIAMND)
                        {
                            DoConsumeReceipt();
                        }
                        else if (receipt_obj_["Step"] == VERIFY_STEP_SAVED_DIAMOND)
                        {
                            SendConsumeReceipt();
                        }
                        else if (receipt_obj_["Step"] == VERIFY_STEP_CONSUMED_DIAMOND)
                        {
                            SendConsumeFinish();
                        }
                    }
                }
            }
            else
            {
                // Reached when the game has not started or no receipts remain, and hides the
                // verifying indicator.
                NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.VerifyReceipt, false);
            }
        }

        //-----------------------
        // Google Play Veryfy処理
        //-----------------------

        private void SendVerifyReceipt()
        {
            // Sends the head receipt's store data, market details and save snapshot to the
            // VerifyReceipt_Android cloud function; CallbackVerifyReceipt handles the answer.
            string original_json = receipt_obj_["originalJson"];
            string original_signature = receipt_obj_["signature"];

            var dict = new Dictionary<string, object> {
                { "originalJson", original_json },
                { "signature", original_signature },
                { "MarketPrice", receipt_obj_["MarketPrice"] },
                { "MarketTitle", receipt_obj_["MarketTitle"] },
                { "MarketPriceAndCurrency", receipt_obj_["MarketPriceAndCurrency"] },
                { "MarketCurrencyCode", receipt_obj_["MarketCurrencyCode"] },
                { "MarketPriceMicros", receipt_obj_["MarketPriceMicros"] },
                { "SaveData", receipt_obj_["SaveData"] },
            };

			NetworkManager.CallCloudCode(
				"VerifyReceipt_Android", dict, CallbackVerifyReceipt);
        }

        private void CallbackVerifyReceipt(bool success, System.Threading.Tasks.Task<object> ret)
        {
            Util.Log("Send VerifyReceipt Callback");

            // A canceled or faulted call leaves the Step unchanged. Once receipt_obj_ is cleared
            // below, Update retries the same step on the next frame.
            if (ret.IsCanceled || ret.IsFaulted)
            {
                Util.Log("Send VerifyReceipt Faild... Retry!!!");
                receipt_request_faulted_count_ += 1;
            }
            else
            {
                Util.Log("result:" + ret.Result);

                JsonData json_data = LitJson.JsonMapper.ToObject<JsonData>(ret.Result as string);

                var data = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(receipts_[0]);
                var org_order_id = data["orderId"];
                // The server confirms by answering with the code that Util.StringToCode derives
                // from the order id; any other code is either a failure or one of the two special
                // cases.
                var code = Util.StringToCode(org_order_id);
                Util.Log("CallbackVerifyReceipt:code=" + code + " response=" + (int)json_data["code"]);

                if ((int)json_data["code"] != code)
                {
                    // Code 2000 means the server already has this receipt, so the receipt is
                    // dropped without granting diamonds.
                    if ((int)json_data["code"] == ERROR_RECEIPT_EXIST_FAILD)
                    {
                        Util.Log("Send VerifyReceipt Already Exist!!!");
                        CallbackConsumeFinish();
                    }
                    else if ((int)json_data["code"] == ERROR_ANDROID_GETPURCHASEINFO_PURCHASE_TOKEN_NOT_FOUND_FAILD)
                    {
                        // Code 1008 makes the pipeline skip to step "30", so only the store
                        // consume remains.
                        Util.Log("Send VerifyReceipt ERROR_ANDROID_GETPURCHASEINFO_PURCHASE_TOKEN_NOT_FOUND_FAILD!!!");
                        data = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(receipts_[0]);
                        data["Step"] = VERIFY_STEP_CONSUMED_DIAMOND;
                        receipts_[0] = LitJson.JsonMapper.ToJson(data);
                        BackupReceipt_Save(receipts_);
                        receipt_obj_ = null;
                    }
                    else
                    {
                        // Returns before receipt_obj_ is cleared, and the error flag keeps Update
                        // from going any further.
                        error_code_ = "ErrorCode:" + (int)json_data["code"];
                        receipt_request_error_occurd_ = true;
                        return;
                    }
                }
                else
                {
                    Util.Log("Send VerifyReceipt Success!!!");

                    var old = BackupReceipt_Load();
                    if (old.Count > 0)
                    {
                        // Advances only if the disk's head receipt is the same string as the one
                        // in memory, so a changed list is never overwritten with a stale step.
                        if (old[0] == receipts_[0])
                        {
                            var new_data = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(receipts_[0]);
                            new_data["Step"] = VERIFY_STEP_ADD_DIAMND;
                            receipts_[0] = LitJson.JsonMapper.ToJson(new_data);
                            // The label lookup throws if the ItemId has no entry in
                            // GameStoreAssets.
                            save_label_ = GameStoreAssets.CurrencypackPriceLabels[new_data["ItemId"]];
                            Util.Log("Send VerifyReceipt Complete!!!");
                            BackupReceipt_Save(receipts_);
                        }
                        else
                        {
                            Util.Log("Warning: Send VerifyReceipt Defferent!!!");
                        }
                    }
                    receipt_request_faulted_count_ = 0;
                }
            }
            receipt_obj_ = null;
        }

        /// <summary>
        /// Grants the purchased diamonds locally, with no server call, and moves the receipt to
        /// step "20".
        /// </summary>
        private void DoConsumeReceipt()
        {
            var old = BackupReceipt_Load();
            if (old.Count > 0)
            {
                if (old[0] == receipts_[0])
                {
                    var data = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(receipts_[0]);
                    save_label_ = GameStoreAssets.CurrencypackPriceLabels[data["ItemId"]];
                    // A label of 0 is only logged and the step stays at "10", so Update runs this
                    // again on the next frame.
                    if (save_label_ != 0)
                    {
                        var org_order_id = data["orderId"];
                        var org_json_data = LitJson.JsonMapper.ToJson(data);

                        // If the save data already records this order id, no diamonds are added
                        // but the step still advances, so a grant saved before a crash is not
                        // repeated.
                        if (SaveDataManager.instance_.IsConsumedReceipt(org_order_id) == false)
                        {
                            var mtitle = receipt_obj_["MarketTitle"];
                            var mdesc = receipt_obj_["MarketDescription"];
                            var mprice = receipt_obj_["MarketPrice"];
                            var mcurrency = receipt_obj_["MarketCurrencyCode"];
                            // Converts micros to currency units; for example, 120000000 becomes
                            // 120.0.
                            var mprice_micros = double.Parse(receipt_obj_["MarketPriceMicros"]) / 1000000.0;
                            var mproduct_id = receipt_obj_["ProductId"];
                            var morg_json = receipt_obj_["originalJson"];
                            var msignature = receipt_obj_["signature"];

                            Util.Log("send chartboost iap:" + mtitle);
                            ChartboostManager.TrackIAP_GooglePlay(mtitle, mdesc, mprice,
                                       mcurrency, mproduct_id, morg_json, msignature);

                            Analytics.LogItem(org_order_id, mtitle, mproduct_id, "Diamond", mprice_micros, 1, mcurrency);
                            Analytics.LogTransaction(org_order_id, "DiamondShop", mprice_micros, 0, 0, mcurrency);
                            Analytics.LogEvent(Analytics.Categoly.Diamond, "ダイヤ購入：" + mtitle);
                            Analytics.Dispatch();

                            Util.Log("DoConsumeReceipt AddDiamond!!!");

                            diamond_add_error_occurd_ = false;

                            // Either failure returns without saving and with receipt_obj_ still
                            // set; Update's overflow branch then shows the notice and removes the
                            // receipt.
                            if (SaveDataManager.instance_.AddDiamondCheck(save_label_, true) == false)
                            {
                                Util.Log("DoConsumeReceipt AddDiamondCheck Faild...");
                                diamond_add_error_occurd_ = true;
                                return;
                            }

                            if (SaveDataManager.instance_.AddDiamond(save_label_, true, org_order_id, org_json_data) == false)
                            {
                                Util.Log("DoConsumeReceipt AddDiamond Faild...");
                                diamond_add_error_occurd_ = true;
                                return;
                            }
                        }
                        else
                        {
                            Util.Log("DoConsumeReceipt IsConsumedReceipt. Do not add diamond...");
                        }

                        if (diamond_add_error_occurd_ == false)
                        {
                            save_label_ = 0;
                            // Step "20" means the diamonds are granted, and the server consume
                            // comes next.
                            data["Step"] = VERIFY_STEP_SAVED_DIAMOND;
                            receipts_[0] = LitJson.JsonMapper.ToJson(data);
                        }
                        BackupReceipt_Save(receipts_);

                        Util.Log("DoConsumeReceipt Complete!!!");
                    }
                    else
                    {
                        Util.Log("DoConsumeReceipt Label Faild...");
                    }
                }
                else
                {
                    Util.Log("Warning: DoConsumeReceipt Defferent!!!");
                }
            }

            receipt_obj_ = null;
        }

        //-----------------------
        // 課金回数リセット処理
        //-----------------------

        private void SendConsumeReceipt()
        {
            // Sends the same payload as SendVerifyReceipt to ConsumeReceipt_Android;
            // CallbackConsumeReceipt handles the answer.
            string original_json = receipt_obj_["originalJson"];
            string original_signature = receipt_obj_["signature"];
            Util.Log(original_json);
            Util.Log(original_json.Replace(@"\", ""));

            var dict = new Dictionary<string, object> {
                { "originalJson", original_json },
                { "signature", original_signature },
                { "MarketPrice", receipt_obj_["MarketPrice"] },
                { "MarketTitle", receipt_obj_["MarketTitle"] },
                { "MarketPriceAndCurrency", receipt_obj_["MarketPriceAndCurrency"] },
                { "MarketCurrencyCode", receipt_obj_["MarketCurrencyCode"] },
                { "MarketPriceMicros", receipt_obj_["MarketPriceMicros"] },
                { "SaveData", receipt_obj_["SaveData"] },
            };

            Util.Log(dict["originalJson"]);
            Util.Log(dict["originalJson"] as string);

			NetworkManager.CallCloudCode(
				"ConsumeReceipt_Android", dict, CallbackConsumeReceipt);
        }

        /// <summary>
        /// Works like CallbackVerifyReceipt but has no special codes. Any answer other than the
        /// order's code sets the error flag, and a match moves the head receipt to step "30".
        /// </summary>
        private void CallbackConsumeReceipt(bool success, System.Threading.Tasks.Task<object> ret)
        {
            if (ret.IsCanceled || ret.IsFaulted)
            {
                Util.Log("Send ConsumeReceipt Faild... Retry!!!");
                receipt_request_faulted_count_ += 1;
            }
            else
            {
                Util.Log("result:" + ret.Result);

                JsonData json_data = LitJson.JsonMapper.ToObject<JsonData>(ret.Result as string);

                var data = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(receipts_[0]);
                var org_order_id = data["orderId"];
                var code = Util.StringToCode(org_order_id);
                Util.Log("CallbackVerifyReceipt:code=" + code + " response=" + (int)json_data["code"]);

                if ((int)json_data["code"] != code)
                {
                    error_code_ = "ErrorCode:" + (int)json_data["code"];
                    receipt_request_error_occurd_ = true;
                    return;
                }
                else
                {
                    Util.Log("Send ConsumeReceipt Success!!!");

                    var old = BackupReceipt_Load();
                    if (old.Count > 0)
                    {
                        if (old[0] == receipts_[0])
                        {
                            var new_data = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(receipts_[0]);
                            new_data["Step"] = VERIFY_STEP_CONSUMED_DIAMOND;
                            receipts_[0] = LitJson.JsonMapper.ToJson(new_data);
                            BackupReceipt_Save(receipts_);
                        }
                        else
                        {
                            Util.Log("Warning: Send ConsumeReceipt Defferent!!!");
                        }
                    }
                    receipt_request_faulted_count_ = 0;
                }
            }

            receipt_obj_ = null;
        }

        /// <summary>
        /// Asks the store to consume the product. receipt_obj_ stays set here, so Update starts
        /// nothing else until onConsmeSuccess reaches CallbackConsumeFinish.
        /// </summary>
        private void SendConsumeFinish()
        {
            string google_product_id = receipt_obj_["ProductId"];
            GameStoreManager_Android.ConsumeProduct(google_product_id);
        }

        /// <summary>
        /// Removes the head receipt when disk and memory agree; for example, three saved receipts
        /// leave the last two. It then resets the fault count and clears receipt_obj_ so Update
        /// moves on.
        /// </summary>
        private void CallbackConsumeFinish()
        {
            Util.Log("CallbackConsumeFinish!!!");

            var old = BackupReceipt_Load();
            if (old.Count > 0)
            {
                if (old[0] == receipts_[0])
                {
                    receipts_ = old.GetRange(1, receipts_.Count - 1);
                    BackupReceipt_Save(receipts_);
                }
                else
                {
                    Util.Log("Warning: CallbackConsumeFinish Defferent!!!");
                }
            }

            receipt_request_faulted_count_ = 0;
            receipt_obj_ = null;
        }

    }
}
