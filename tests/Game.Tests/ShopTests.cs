using System;
using System.IO;
using System.Linq;
using System.Reflection;
using app;
using app.main;
using ChartboostSDK;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// J32-J34: the diamond shop and billing, ads, analytics, from the game's set-up ("Setup" of host/) and the
	// stage select. The billing key (a hidden resource of the purchase check) is absent: billing never starts.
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
				scene.OpenDiamondShop();
				Engine.RunFrames(3);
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

			scene.ShowRewardedVideo();
			Assert.Equal("MSG_UI_CONFRIM_AD_GET_COIN", Label(canvas.ConfirmAdUI));
			canvas.ConfirmAdUI.OnDecide();
			Assert.False(scene.IsSelectable);
			Assert.True(Engine.RunUntil(() => scene.IsSelectable, 10));
			Assert.Equal(100u + (uint)reward, Saved().Coin);
			Assert.Equal("MSG_UI_CONFRIM_AD_GET_COIN_AFTER", Label(canvas.ConfirmCommonUI));
			canvas.ConfirmCommonUI.OnDecide();

			Chartboost.StandInSetFill(life_location, true, false);
			scene.ShowRewardedVideoGetLife();
			Assert.Equal("MSG_UI_TXT_MOVIE_GET_HEART_CONFIRM", Label(canvas.ConfirmAdUI));
			canvas.ConfirmAdUI.OnDecide();
			Assert.True(Engine.RunUntil(() => PlayData.Life == 4, 10));
			Assert.InRange(TimeSpan.FromTicks(PlayData.LifeRestTick).TotalSeconds, 1590, 1600);
			Assert.Equal("MSG_UI_TXT_MOVIE_HEART_PLUS_AFTER", Label(canvas.ConfirmCommonUI));
			Assert.Equal(100u + (uint)reward, PlayData.Coin);
			canvas.ConfirmCommonUI.OnDecide();
			Engine.RunFrames(3);

			scene.ShowRewardedVideo();
			Assert.True(canvas.ConfirmNoButtonUI.Enable);
			Assert.Equal("MSG_UI_CONFRIM_FAILD_REWARD_VIDEO", Label(canvas.ConfirmNoButtonUI));
			canvas.ConfirmNoButtonUI.OnCancel();
			scene.ShowRewardedVideoGetLife();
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
			Assert.Equal(10u, MainStage.PlayData.Diamond);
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
			var life = Field<LifeShopUI>(scene, "life_shop_ui_");
			scene.OpenLifeShop();
			life.OnChargeLife();
			Field<ConfrimationUI>(scene, "confrimation_chara_diamond_buy_ui_").OnDecide();
			Engine.RunFrames(2);

			Assert.Equal(5, PlayData.Life);
			var hit = Assert.Single(tracker.Hits, h => h.Type == "event");
			Assert.Equal("ダイヤモンド変動", hit.Fields["ec"]);
			Assert.Equal("ライフ回復", hit.Fields["ea"]);
		}

		// ---- the game's set-up and the stage select ----

		const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Type SAVE = typeof(GameManager).Assembly.GetType("app.SaveDataManager");

		static string ReceiptBackupPath
		{
			get { return SaveDataManager_BasePath + "/" + Util.StringToUInt32("BackupReceipt") + ".bin"; }
		}

		static string SaveDataManager_BasePath
		{
			get { return (string)SAVE.GetField("BASE_PATH").GetValue(null); }
		}

		static PlayDataParam PlayData
		{
			get { return (PlayDataParam)SAVE.GetProperty("PlayData").GetValue(null); }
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

		// The play data as the save file holds it.
		static PlayDataParam Saved()
		{
			var args = new object[] { null, false, true, false };
			SAVE.GetMethod("LoadPlayData").Invoke(null, args);
			return (PlayDataParam)args[0];
		}

		static string Label(ConfrimationUI ui)
		{
			return Field<string>(ui.message_text_, "label_");
		}

		static void SaveGame()
		{
			SAVE.GetMethod("Save").Invoke(null, new object[] { false, true });
		}

		// Nothing running, no ad, no purchase, no server data, no save files (at the start and end of a test); the
		// per-run counts this file's jobs read as at a new start.
		static void Clean()
		{
			Engine.Reset();
			GoogleIAB.StandInReset();
			Chartboost.StandInReset();
			// A main game torn down by Engine.Reset throws in its OnDestroy (GameManager went first) before it
			// leaves the ad SDK's static events: those listeners are dropped, as a new process has none.
			foreach(var f in typeof(Chartboost).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
			{
				f.SetValue(null, null);
			}
			InterstitialAd.StandInReset();
			Parse.ParseServer.Reset();
			VersionChecker.SetEnable(true);
			typeof(GameStoreManager_Android).GetProperty("queryInventoryCount").SetValue(null, 0);
			((System.Collections.IDictionary)typeof(GeneralAds).GetField("params_", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
			var dir = SaveDataManager_BasePath;
			if(Directory.Exists(dir))
			{
				foreach(var file in Directory.GetFiles(dir))
				{
					File.Delete(file);
				}
			}
		}

		// The set-up, the title (story seen), the player's data prepared, then the stage select.
		static StageSelectScene Boot(Action<PlayDataParam> prepare = null)
		{
			host.Scenes.LoadSetup();
			SceneManager.AddScene(SceneTags.StageSelect.ToString(), BuildStageSelect);
			Assert.True(Engine.RunUntil(() => GameManager.instance_ != null && GameManager.NowScene != SceneTags.None, 60));
			var play = PlayData;
			play.Life = 5;
			play.Flag = (uint)(PlayDataParam.Flags.POLICY | PlayDataParam.Flags.STORY);
			if(prepare != null)
			{
				prepare(play);
			}
			SaveGame();
			Engine.Run(() => GameManager.ChangeScene(SceneTags.Title));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Title));
			Engine.Run(() => GameManager.ChangeScene(SceneTags.StageSelect));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect));
			Engine.RunFrames(5);
			return StageSelectScene.instance_;
		}

		static T Field<T>(object o, string name)
		{
			for(var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, ALL | BindingFlags.DeclaredOnly);
				if(f != null)
				{
					return (T)f.GetValue(o);
				}
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		static void Set(object o, string name, object v)
		{
			host.Scenes.SetField(o, name, v);
		}

		static GameObject Go(string name, Transform parent, params Type[] types)
		{
			var go = new GameObject(name);
			go.AddComponent<RectTransform>();
			go.transform.SetParent(parent, false);
			foreach(var t in types)
			{
				go.AddComponent(t);
			}
			return go;
		}

		// Each serialized reference of a script that is still empty: a child with that component (its own
		// references filled alike), or for a prefab one under the inactive prefab holder.
		static void Fill(Component c, Transform prefabs, int depth = 0)
		{
			for(var t = c.GetType(); t != null && t.Namespace == "app"; t = t.BaseType)
			{
				foreach(var f in t.GetFields(ALL | BindingFlags.DeclaredOnly))
				{
					var ft = f.FieldType;
					if(!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || !(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
						|| ft.IsAbstract || ft.Name.EndsWith("Scene") || (UnityEngine.Object)f.GetValue(c) != null)
					{
						continue;
					}
					var go = Go(f.Name, f.Name.ToLower().Contains("prefab") ? prefabs : c.transform);
					object v = go;
					if(ft != typeof(GameObject))
					{
						var comp = ft == typeof(Transform) || ft == typeof(RectTransform) ? go.transform : go.AddComponent(ft);
						if(typeof(Selectable).IsAssignableFrom(ft))
						{
							go.AddComponent<Animator>();
						}
						if(ft.Namespace == "app" && depth < 4)
						{
							Fill(comp, prefabs, depth + 1);
						}
						v = comp;
					}
					f.SetValue(c, v);
				}
			}
		}

		// The StageSelect scene's objects: the panels this file runs through built as the scene file holds them
		// (the stage map with its page and icon prefabs, the diamond shop with its pack node prefab, the shared
		// coin and diamond counters, the price dialog), every other reference a plain child.
		static void BuildStageSelect()
		{
			var root = new GameObject(SceneTags.StageSelect.ToString());
			root.AddComponent<app.Scene>().tag_ = SceneTags.StageSelect;
			var prefabs = Go("Prefabs", root.transform).transform;
			prefabs.gameObject.SetActive(false);
			var scene = root.AddComponent<StageSelectScene>();

			var coin = Go("Coin", root.transform, typeof(CoinUI)).GetComponent<CoinUI>();
			Go("Num", coin.transform, typeof(NumberText));
			var diamond = Go("Diamond", root.transform, typeof(DiamondUI)).GetComponent<DiamondUI>();
			Go("Num", diamond.transform, typeof(NumberText));
			Set(scene, "coin_ui_", coin);
			Set(scene, "diamond_ui_", diamond);
			foreach(var g in new[] { "login_bonus_guard_", "chara_select_guard_", "chara_create_guard_" })
			{
				var guard = Go(g, root.transform);
				guard.SetActive(false);
				Set(scene, g, guard);
			}

			Set(scene, "pause_background_", Go("PauseBG", root.transform, typeof(Image)).transform);

			var ui = Go("StageSelectUI", root.transform, typeof(StageSelectUI), typeof(Animator)).GetComponent<StageSelectUI>();
			var page = Go("IconPage", prefabs, typeof(StageIconPage));
			var icon = Go("Icon", prefabs, typeof(StageIcon), typeof(Button), typeof(Animator));
			Set(icon.GetComponent<StageIcon>(), "button_", icon.GetComponent<Button>());
			Set(page.GetComponent<StageIconPage>(), "IconPrefab", icon);
			Set(page.GetComponent<StageIconPage>(), "IconCenterNode", Go("Center", page.transform).transform);
			Set(ui, "icon_page_prefab_", page.transform);
			var user = Go("UserIcon", prefabs, typeof(FacebookIcon), typeof(Image), typeof(Animator));
			Go("Name", user.transform, typeof(Text));
			Set(ui, "user_icon_prefab_", user.GetComponent<FacebookIcon>());
			Set(ui, "arearanking_", Go("AreaRanking", ui.transform, typeof(UiBehaviour), typeof(Animator), typeof(FacebookIcon)).GetComponent<UiBehaviour>());
			Set(ui, "login_bonus_guard_", Field<GameObject>(scene, "login_bonus_guard_"));
			Set(ui, "chara_select_guard_", Field<GameObject>(scene, "chara_select_guard_"));
			Set(scene, "stage_select_ui_", ui);

			var shop = Go("DiamondShopUI", root.transform, typeof(DiamondShopUI)).GetComponent<DiamondShopUI>();
			var node = Go("ShopItemNode", prefabs, typeof(ShopItemNode));
			Fill(node.GetComponent<ShopItemNode>(), prefabs);
			Set(shop, "shop_list_node_prefab_", node.transform);
			Set(scene, "diamond_shop_ui_", shop);

			var life = Go("LifeShopUI", root.transform, typeof(LifeShopUI)).GetComponent<LifeShopUI>();
			Set(life, "diamond_ui_", diamond);
			Set(scene, "life_shop_ui_", life);
			var price_dialog = Go("PriceDialog", root.transform, typeof(ConfrimationUI), typeof(PricedUI));
			Set(scene, "confrimation_chara_diamond_buy_ui_", price_dialog.GetComponent<ConfrimationUI>());

			foreach(var c in root.GetComponentsInChildren<MonoBehaviour>(true))
			{
				Fill(c, prefabs);
			}
			Field<RectTransform>(scene, "unselectable_").gameObject.SetActive(false);
		}
	}
}
