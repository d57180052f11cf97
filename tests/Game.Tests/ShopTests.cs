using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using app;
using app.main;
using ChartboostSDK;
using Facebook.Unity;
using GoogleMobileAds.Api;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestScenes;

namespace Game.Tests
{
	// J32-J34: the diamond shop and billing, ads, analytics, from the game's set-up ("Setup" of host/) and the
	// stage select. The billing key (a hidden resource of the purchase check) is absent: billing never starts; the
	// tests behind the check give the billing service's answers themselves (the stand-in's test-only calls).
	public class ShopTests : IDisposable
	{
		public ShopTests()
		{
			Clean();
		}

		public void Dispose()
		{
			Clean();
		}

		// ---- J32 diamond shop ----

		// J32: without the billing key the billing service is never set up: the inventory query fails and is
		// retried up to 10 times, so no pack and no store currency arrive. Though the server opens the shop for
		// every currency, the currency check keeps it closed (its closed message, no pack listed); nothing is
		// bought and no receipt is kept.
		[Fact]
		public void DiamondShopStaysClosedWithoutBillingKey()
		{
			int failed = 0;
			Action<string> count = e => failed += e == "Billing service is not set up" ? 1 : 0;
			GoogleIABManager.queryInventoryFailedEvent += count;
			try
			{
				ServerVersion();
				var scene = Boot(p => p.DiamondFree = 3);
				Assert.Equal(10, failed);
				Assert.Equal(10, GameStoreManager_Android.queryInventoryCount);
				Assert.Null(GameStoreManager.MarketItemList);
				Assert.Equal(new[] { "*" }, Network.VersionInfo.OpenDiamondCurrency);
				Assert.False(Network.VersionInfo.CheckOpenCurrency());

				var shop = Field<DiamondShopUI>(scene, "diamond_shop_ui_");
				Tap("DiamondUI/PlusButton");
				Engine.RunFrames(2);
				Assert.True(shop.Enable);
				Assert.True(Field<RectTransform>(shop, "closed_message_").gameObject.activeSelf);
				Assert.False(Field<RectTransform>(shop, "base_window_").gameObject.activeSelf);
				Assert.Equal(0, Field<RectTransform>(shop, "shop_list_node_parent_").childCount);

				Assert.Empty(GoogleIAB.StandInOwned);
				Assert.Equal(3u, Saved().Diamond);
				Assert.False(File.Exists(ReceiptBackupPath));
			}
			finally
			{
				GoogleIABManager.queryInventoryFailedEvent -= count;
			}
		}

		// ---- J33 ads ----

		// J33: the title's version check reads the server's ad settings (one network with no disabled list, the
		// continue offer's rate with no URL list) to its end. The network is chosen from them and the store
		// currency, which only the billing inventory gives (absent here): with none chosen, five counted plays
		// show no interstitial on the map, though both networks have one loaded.
		[Fact]
		public void NoAdNetworkWithoutStoreCurrency()
		{
			InterstitialAd.StandInSetFill("ca-app-pub-0000000000000000/0000000000", true);
			Chartboost.StandInSetFill(CBLocation.MainMenu, false, true);
			ServerVersion();
			Boot(p => p.Flag |= (uint)PlayDataParam.Flags.OPEN_DIAMOND_SHOP);
			Assert.False(PlayData.IsFlag(PlayDataParam.Flags.OPEN_DIAMOND_SHOP));
			Assert.Equal(1f, GameManager.GameParam.GetExtAdRate());
			Assert.True(GoogleAdsManager.IsInterstatialLoaded(AdsDefine.Location.MainMenu));

			for(int i = 0; i < AdsDefine.AD_GAMEPLAY_NUM; ++i)
			{
				GeneralAds.AddAdGamePlayCount(1);
			}
			Assert.False(GeneralAds.CheckInitialize());
			Assert.False(GeneralAds.ShowAdGamePlay(AdsDefine.Location.MainMenu));
			Engine.RunFrames(3);
			Assert.True(GoogleAdsManager.IsInterstatialLoaded(AdsDefine.Location.MainMenu));
			Assert.False(ChartboostManager.ActiveInterstitial);
			Assert.False(Chartboost.isAnyViewVisible());
		}

		// J33: rewarded videos in the stage select. With an ad loaded (the network had one when the title and
		// the stage map cached it), the coin video, once agreed to, blocks input while it plays, pays the coin
		// reward and saves it; the life video cuts 5 minutes off the life timer (100 s left: a life back, the
		// rest carried into the next 30 minutes) and pays no coins. Used up with no new ad, each shows the "no
		// video" message.
		[Fact]
		public void RewardedVideosPayCoinsAndLifeOnlyWithAnAdLoaded()
		{
			var life_location = ChartboostManager.GetCBLocation(AdsDefine.Location.ResultRewordLife);
			Chartboost.StandInSetFill(ChartboostManager.GetCBLocation(AdsDefine.Location.MainMenu), true, true);
			Chartboost.StandInSetFill(life_location, true, true);
			var scene = Boot(p =>
			{
				p.Coin = 100;
				p.Life = 3;
				p.LifeRestTick = TimeSpan.FromSeconds(100).Ticks;
			});
			var canvas = GameManager.GameCanvas_;
			int reward = PriceManager.GetPriceInfo(PriceLabelDef.PRICE_REWARD_AD_MOVIE).Value;
			Assert.True(reward > 0);

			Tap("AdvertisementUI/PlayButton");
			Assert.Equal("MSG_UI_CONFRIM_AD_GET_COIN", Label(canvas.ConfirmAdUI));
			Decide(canvas.ConfirmAdUI, 0);
			Assert.False(scene.IsSelectable);
			Assert.True(Engine.RunUntil(() => scene.IsSelectable, 10));
			Assert.Equal(100u + (uint)reward, Saved().Coin);
			Assert.Equal("MSG_UI_CONFRIM_AD_GET_COIN_AFTER", Label(canvas.ConfirmCommonUI));
			Decide(canvas.ConfirmCommonUI);

			// the network has no more videos
			Chartboost.StandInSetFill(ChartboostManager.GetCBLocation(AdsDefine.Location.MainMenu), true, false);
			Chartboost.StandInSetFill(life_location, true, false);
			Tap("LifeUI/PlusButton");
			Tap("LifeShopUI/VideoButton");
			Assert.Equal("MSG_UI_TXT_MOVIE_GET_HEART_CONFIRM", Label(canvas.ConfirmAdUI));
			Decide(canvas.ConfirmAdUI);
			Assert.True(Engine.RunUntil(() => PlayData.Life == 4, 10));
			Assert.InRange(TimeSpan.FromTicks(PlayData.LifeRestTick).TotalSeconds, 1590, 1600);
			Assert.Equal("MSG_UI_TXT_MOVIE_HEART_PLUS_AFTER", Label(canvas.ConfirmCommonUI));
			Assert.Equal(100u + (uint)reward, PlayData.Coin);
			Decide(canvas.ConfirmCommonUI);

			Tap("LifeShopUI/VideoButton");
			Assert.True(canvas.ConfirmNoButtonUI.Enable);
			Assert.Equal("MSG_UI_CONFRIM_FAILD_REWARD_VIDEO", Label(canvas.ConfirmNoButtonUI));
			Decide(canvas.ConfirmNoButtonUI);
			Tap("LifeShopUI/CloseButton");
			Engine.RunFrames(2);
			Tap("AdvertisementUI/PlayButton");
			Assert.True(canvas.ConfirmNoButtonUI.Enable);
			Assert.False(canvas.ConfirmAdUI.Enable);
			Assert.True(scene.IsSelectable);
		}

		// J33: a lost stage's continue for a video (the server's ad rate shows the offer when a video is loaded):
		// agreed to, the video blocks input while it plays and, once watched and closed, the play goes on with
		// one life and the puck back, for no diamonds. With no video loaded the offer is not shown.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ContinueVideoContinuesTheLostStage(bool ad_loaded)
		{
			Chartboost.StandInSetFill(ChartboostManager.GetCBLocation(AdsDefine.Location.RewordContinue), true, ad_loaded);
			ServerVersion();
			var stage = MainStage.CreateWithWave();
			Engine.Run(() => GameManager.ChangeScene(SceneTags.Title));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Title));
			Engine.RunFrames(5);
			Assert.Equal(1f, GameManager.GameParam.GetExtAdRate());
			MainStage.SetDiamonds(10);
			stage.Load();
			var cont = MainGameScene.UIMng.ContinueUI.GetComponent<UIContinue>();
			var movie = Field<Button>(cont, "button_movie_");
			movie.gameObject.SetActive(false);
			MainStage.Play();
			MainStage.Carry(new Vector3(0, 0, -3));
			Assert.Equal(EnumMainGameStateMachine.Continue, MainStage.Outcome());
			Assert.Equal(ad_loaded, movie.gameObject.activeSelf);
			if(!ad_loaded)
			{
				return;
			}

			cont.PressAdContinue();
			GameManager.GameCanvas_.ConfirmCommonUI.OnDecide();
			Assert.True(MainGameScene.UIMng.InputBlockPanel.activeSelf);
			Assert.True(Engine.RunUntil(() => MainGameScene.NowState == MainGameScene.GameState.Play, 10));
			Assert.False(MainGameScene.UIMng.InputBlockPanel.activeSelf);
			Assert.Equal(1, MainGameScene.Life);
			Assert.Equal(0, MainGameScene.ContinueCount);
			Assert.Equal(10u, PlayData.Diamond);
			Assert.True(MainGameScene.CharaMng.GetPlayerPuck().entity_.IsState(MainEntity.State.Return));
		}

		// ---- J34 analytics ----

		// J34: a diamond spend (lives refilled in the life shop) reaches the analytics tracker as an event of
		// the diamond category.
		[Fact]
		public void DiamondSpendReachesAnalyticsTracker()
		{
			var scene = Boot(p =>
			{
				p.Life = 0;
				p.DiamondFree = 50;
			});
			var tracker = GameManager.instance_.GetComponent<GoogleAnalyticsV3>();
			Tap("LifeUI/PlusButton");
			Tap("LifeShopUI/ChargeButton");
			Decide(Field<ConfrimationUI>(scene, "confrimation_chara_diamond_buy_ui_"));

			Assert.Equal(5, PlayData.Life);
			var hit = Assert.Single(tracker.Hits, h => h.Type == "event");
			Assert.Equal("ダイヤモンド変動", hit.Fields["ec"]);
			Assert.Equal("ライフ回復", hit.Fields["ea"]);
		}

		// ---- behind the billing check: the billing service's answers, fired by the test ----

		// J32/J33: the store's inventory answer gives the diamond shop its packs, listed with the store's prices
		// and the bonuses, and the store currency, which picks the ad network from the server's settings (yen:
		// Chartboost, of higher priority; dollars: Google's, open to every currency); after 5 plays the stage
		// map shows that network's interstitial. A row's buy button asks; billing was never set up (no key), so the
		// purchase stops before it reaches billing and the network error shows.
		[Theory]
		[InlineData("JPY", "¥120 ¥600 ¥1200 ¥3000 ¥6000", true)]
		[InlineData("USD", "$0.99 $4.99 $9.99 $24.99 $49.99", false)]
		public void StoreInventoryListsPacksAndPicksAdNetwork(string currency, string prices, bool chartboost)
		{
			InterstitialAd.StandInSetFill("ca-app-pub-0000000000000000/0000000000", true);
			Chartboost.StandInSetFill(CBLocation.MainMenu, false, true);
			ServerVersion();
			var scene = Boot(p => StorePacks(currency));
			var shop = Field<DiamondShopUI>(scene, "diamond_shop_ui_");
			Tap("DiamondUI/PlusButton", 3);
			Assert.True(Field<RectTransform>(shop, "base_window_").gameObject.activeSelf);
			var rows = Field<RectTransform>(shop, "shop_list_node_parent_").GetComponentsInChildren<ShopItemNode>(true);
			Assert.Equal(GameStoreAssets.CurrencypackDiamonds.Select(p => p.itemId), rows.Select(r => r.item_id_));
			Assert.Equal(prices, string.Join(" ", rows.Select(r => r.price_.text)));
			Assert.Equal(new[] { 0, 5, 20, 80, 250 }, rows.Select(r => r.bonus_number_.gameObject.activeSelf ? r.bonus_number_.Value : 0));
			// a row's buy button (kept by its copy): confirmed, the purchase stops at the unset billing with the network error
			Tap(rows[0], "button_buy_");
			Decide(Field<ConfrimationUI>(scene, "confrimation_2btn_ui_"));
			var error = Field<ConfrimationUI>(scene, "confrimation_nobtn_ui_");
			Assert.True(Engine.RunUntil(() => error.Enable, 60));
			Assert.Equal("MSG_UI_NETWORK_CONNECT_ERROR", Label(error));
			Assert.False((bool)typeof(GameStoreManager).GetField("is_initialized", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
			Decide(error);

			for(int i = 0; i < AdsDefine.AD_GAMEPLAY_NUM; ++i)
			{
				SaveDataManager.instance_.StageStart(1, GameParameter.PlayMode.Normal);
			}
			Engine.Run(() => GameManager.ChangeScene(SceneTags.StageSelect));
			Assert.True(Engine.RunUntil(() => Chartboost.isAnyViewVisible() || !GoogleAdsManager.IsInterstatialLoaded(AdsDefine.Location.MainMenu), 60));
			Assert.Equal(chartboost, Chartboost.isAnyViewVisible());
			Assert.Equal(chartboost, GoogleAdsManager.IsInterstatialLoaded(AdsDefine.Location.MainMenu));
			Assert.True(Engine.RunUntil(() => !ChartboostManager.ActiveInterstitial && !Chartboost.isAnyViewVisible(), 10));
		}

		// J32/J34: the store's purchase answer queues the receipt and backs it up to its file; the receipt queue
		// verifies it on the server, adds the paid diamonds, logs the purchase to the analytics tracker (item,
		// transaction) and to Facebook, consumes it on the server and at the store (the unset service answers a
		// failure, which the listener takes as done) and drops it. A second answer for the same order goes
		// through the queue again and adds nothing.
		[Fact]
		public void PurchaseIsVerifiedCreditedOnceAndLogged()
		{
			var calls = ReceiptServer();
			ServerVersion();
			Boot(p =>
			{
				p.Flag |= (uint)PlayDataParam.Flags.FB_AUTO_LOGIN;
				StorePacks("JPY");
			});
			Assert.True(Engine.RunUntil(() => FB.IsLoggedIn && !NetworkManager.Logining, 600));
			var pack = GameStoreAssets.CurrencypackDiamond10;
			var purchase = GoogleIAB.StandInPaid(pack.productId);
			GoogleIAB.StandInAnswerPurchase(purchase);
			Engine.RunFrame();
			var receipt = JsonMapper.ToObject(Assert.Single(GameStoreManager.BackupReceipt_Load()));
			Assert.Equal(purchase.orderId, (string)receipt["orderId"]);
			Assert.Equal("0", (string)receipt["Step"]);
			Settle();

			Assert.Equal(10u, Saved().DiamondPay);
			Assert.Equal(new[] { "VerifyReceipt_Android", "ConsumeReceipt_Android" }.Select(f => f + " " + purchase.orderId), calls);
			var hits = GameManager.instance_.GetComponent<GoogleAnalyticsV3>().Hits;
			var item = Assert.Single(hits, h => h.Type == "item").Fields;
			Assert.Equal(new[] { purchase.orderId, pack.productId, "120", "JPY" }, new[] { item["ti"], item["ic"], item["ip"], item["cu"] });
			var transaction = Assert.Single(hits, h => h.Type == "transaction").Fields;
			Assert.Equal(new[] { purchase.orderId, "120", "JPY" }, new[] { transaction["ti"], transaction["tr"], transaction["cu"] });
			var logged = Assert.Single(FacebookStandIn.Purchases);
			Assert.Equal(120f, logged.Amount);
			Assert.Equal(purchase.orderId, logged.Parameters["orderId"]);

			GoogleIAB.StandInAnswerPurchase(purchase);
			Settle();
			Assert.Equal(4, calls.Count);
			Assert.Equal(10u, Saved().DiamondPay);
			Assert.Single(hits, h => h.Type == "item");
		}

		// J32: a purchase paid for whose answer never came is listed unconsumed in the store's inventory answer
		// (ConsumeOwnItem) and credited through the receipt queue, also while another purchase's receipt waits
		// (that one, listed too, is not queued twice).
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void UnconsumedPurchaseInInventoryIsCredited(bool another_waits)
		{
			var calls = ReceiptServer();
			Boot(p => StorePacks("JPY"));
			if(another_waits)
			{
				GoogleIAB.StandInAnswerPurchase(GoogleIAB.StandInPaid(GameStoreAssets.CurrencypackDiamond10.productId));
			}
			GoogleIAB.StandInPaid(GameStoreAssets.CurrencypackDiamond100.productId);
			StorePacks("JPY");
			Settle();
			Assert.Equal(another_waits ? 130u : 120u, Saved().DiamondPay);
			Assert.Equal(another_waits ? 4 : 2, calls.Count);
		}

		// ---- the game's set-up and the stage select ----

		static string ReceiptBackupPath
		{
			get { return SaveDataManager.BASE_PATH + "/" + Util.StringToUInt32("BackupReceipt") + ".bin"; }
		}

		// The server's version record (read by the title's version check): this version, the diamond shop open
		// for every currency, the ad networks' settings and the continue offer's ad rate.
		static void ServerVersion()
		{
			var version = new Parse.ParseObject(Network.VERSION_CLASS_NAME);
			version["platform"] = Network.VERSION_PLATFORM;
			version["version"] = "1.4.2";
			version["location"] = "jp";
			version["OpenDiamondShop"] = true;
			version["OpenDiamondCurrency"] = "*";
			version["CloseDiamondCurrency"] = "";
			version["Ads"] = "{\"GoogleAds\":{\"priority\":1,\"enable_currency\":[\"*\"]},"
				+ "\"ChartBoost\":{\"priority\":2,\"enable_currency\":[\"jpy\"],\"disable_currency\":[]}}";
			version["ExtParam"] = "{\"Ads\":{\"show_rate\":1}}";
			Assert.True(version.SaveAsync().Wait(1000));
		}

		static string Label(ConfrimationUI ui)
		{
			return Field<string>(ui.message_text_, "label_");
		}

		// The store's inventory answer on the next frame: the diamond packs with their prices in this currency
		// (the game's yen prices, or dollars), and the purchases not yet consumed.
		static void StorePacks(string currency)
		{
			foreach(var pack in GameStoreAssets.CurrencypackDiamonds)
			{
				double price = currency == "JPY" ? pack.price : pack.price / 120 - 0.01;
				string text = (currency == "JPY" ? "¥" : "$") + price.ToString(CultureInfo.InvariantCulture);
				GoogleIAB.StandInSetSkuDetails(pack.productId, "Diamond x" + pack.num, "", text, (long)Math.Round(price * 1000000), currency);
			}
			GoogleIAB.StandInAnswerInventory(GameStoreAssets.GetCurrencyPackProductIds());
		}

		// The server's receipt functions (as the server answers them: the order's code); each call is recorded
		// with the order.
		static List<string> ReceiptServer()
		{
			var calls = new List<string>();
			foreach(var name in new[] { "VerifyReceipt_Android", "ConsumeReceipt_Android" })
			{
				Parse.ParseCloud.RegisterFunction(name, args =>
				{
					var order = (string)JsonMapper.ToObject((string)args["originalJson"])["orderId"];
					calls.Add(name + " " + order);
					return "{\"code\":" + Util.StringToCode(order) + "}";
				});
			}
			return calls;
		}

		// Runs the receipt queue until no receipt is left.
		static void Settle()
		{
			Engine.RunFrame();
			Assert.True(Engine.RunUntil(() => GameStoreManager.BackupReceipt_Load().Count == 0, 60));
		}

		// Nothing running, no ad, no purchase, no server data, no save files (at the start and end of a test); the
		// per-run counts this file's jobs read as at a new start.
		static void Clean()
		{
			Engine.Reset();
			NewProcess();
			GoogleIAB.StandInReset();
			Chartboost.StandInReset();
			InterstitialAd.StandInReset();
			Parse.ParseServer.Reset();
			typeof(GameStoreManager_Android).GetProperty("queryInventoryCount").SetValue(null, 0);
			((System.Collections.IDictionary)typeof(GeneralAds).GetField("params_", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
			// The store's answers of the tests behind the check: no store currency, ad network or pack list.
			Action<Type, string, object> reset = (t, f, v) => t.GetField(f, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, v);
			reset(typeof(GeneralAds), "initialized_", false);
			reset(typeof(GeneralAds), "currency_", string.Empty);
			reset(typeof(GeneralAds), "active_ad_", GeneralAds.ImportAds.Max);
			reset(typeof(GeneralAds), "ad_gamepaly_count_", 0);
			reset(typeof(GameStoreManager), "market_item_list_", null);
			FacebookStandIn.Reset();
			DeleteSaves();
		}

		// The set-up, the title (story seen, policy accepted), the player's data prepared, then the title's start
		// to the stage select.
		static StageSelectScene Boot(Action<PlayDataParam> prepare = null)
		{
			Assert.True(host.Scenes.BootTo(SceneTags.Title, () =>
			{
				var play = PlayData;
				play.Life = 5;
				play.Flag = (uint)(PlayDataParam.Flags.POLICY | PlayDataParam.Flags.STORY);
				if(prepare != null)
				{
					prepare(play);
				}
				SaveGame();
			}));
			Tap("StartButton");
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect));
			Engine.RunFrames(5);
			return StageSelectScene.instance_;
		}
	}
}
