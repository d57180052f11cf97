using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using app;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// Save data, lives, coins and diamonds (J9-J11) from the game's set-up ("Setup" of host/).
	public class SaveTests : IDisposable
	{
		public SaveTests()
		{
			Sdm.Clean();
		}

		public void Dispose()
		{
			Sdm.Clean();
		}

		// J9: the play data is written encrypted (through Cryptography) to the save file and its backup,
		// and the next start reads it back.
		[Fact]
		public void SaveAndLoadRoundTripThroughTheEncryptedFile()
		{
			Sdm.Boot();
			Sdm.PlayData.Coin = 1234;
			Sdm.PlayData.CurrentStageIdx = 42;
			Sdm.Call("SetStoryFlag", true);
			Assert.True(Sdm.Save());

			byte[] file = File.ReadAllBytes(Sdm.PathOf("SAVE_PATH"));
			Assert.Equal(file, File.ReadAllBytes(Sdm.PathOf("SAVE_BACKUP_PATH")));
			Assert.DoesNotContain("CurrentStageIdx", Encoding.Unicode.GetString(file));
			Assert.DoesNotContain("CurrentStageIdx", Encoding.UTF8.GetString(file));
			Assert.NotNull(Cryptography.LoadBytes(Sdm.PathOf("SAVE_PATH"), Util.GetStrRand()));

			Sdm.Restart();
			Assert.Equal(1234u, Sdm.PlayData.Coin);
			Assert.Equal(42, Sdm.PlayData.CurrentStageIdx);
			Assert.True((bool)Sdm.Call("GetStoryFlag"));
		}

		// J9: a main file cut short, or damaged so that only an inner layer fails, is read from the backup;
		// with both files unreadable the game starts from new data.
		[Fact]
		public void BrokenMainFileFallsBackToTheBackup()
		{
			Sdm.Boot();
			Sdm.PlayData.Coin = 777;
			Assert.True(Sdm.Save());
			string main = Sdm.PathOf("SAVE_PATH"), backup = Sdm.PathOf("SAVE_BACKUP_PATH");

			Engine.Reset();
			byte[] good = File.ReadAllBytes(main);
			File.WriteAllBytes(main, good.Take(good.Length - 10).ToArray());
			Sdm.Boot();
			Assert.Equal(777u, Sdm.PlayData.Coin);

			// A bit flipped 32 bytes from the end reaches the 4 key bytes of the middle layer; one 80 bytes
			// from the end passes the outer and middle layers and breaks the innermost one's last block.
			foreach(int from_end in new[] { 32, 80 })
			{
				Engine.Reset();
				byte[] flipped = (byte[])good.Clone();
				flipped[flipped.Length - from_end] ^= 0x01;
				File.WriteAllBytes(main, flipped);
				Sdm.Boot();
				Assert.Equal(777u, Sdm.PlayData.Coin);
			}

			Engine.Reset();
			File.WriteAllBytes(main, new byte[0]);
			File.WriteAllBytes(backup, new byte[0]);
			Sdm.Boot();
			Assert.Equal(new PlayDataParam().Coin, Sdm.PlayData.Coin);
		}

		// J9: free and paid diamonds are read again from the file before a save, so raising them in memory
		// saves nothing; when the file can't be read the save is refused and the file left as it was.
		[Fact]
		public void DiamondsAreRereadFromTheFileBeforeASave()
		{
			Sdm.Boot();
			Assert.True(Sdm.Save());
			Sdm.PlayData.DiamondFree = 500;
			Sdm.PlayData.DiamondPay = 300;
			Sdm.PlayData.Coin = 555;
			Assert.True(Sdm.Save());
			Assert.Equal(5u, Sdm.PlayData.DiamondFree);
			Assert.Equal(0u, Sdm.PlayData.DiamondPay);

			Sdm.Restart();
			Assert.Equal(5u, Sdm.PlayData.Diamond);
			Assert.Equal(555u, Sdm.PlayData.Coin);

			byte[] broken = { 1, 2, 3 };
			File.WriteAllBytes(Sdm.PathOf("SAVE_PATH"), broken);
			File.WriteAllBytes(Sdm.PathOf("SAVE_BACKUP_PATH"), broken);
			Assert.False(Sdm.Save());
			Assert.Equal(broken, File.ReadAllBytes(Sdm.PathOf("SAVE_PATH")));
		}

		// J9: a save whose identifiers are not this device's is refused with the save-data error (time stops,
		// scene changes are blocked); this device's id in its old form (adapter address before it) is accepted.
		[Fact]
		public void SaveFromAnotherDeviceIsRefusedWithTheSaveError()
		{
			Sdm.Boot();
			var dialog = GameManager.GameCanvas_.ConfirmErrorUI;
			Sdm.PlayData.UniqueId = AIRPlugins.GetOldUniqueID();
			Assert.True(Sdm.Save());
			Assert.True(Sdm.Save());
			Assert.False(dialog.Enable);

			Sdm.PlayData.UniqueId = "another-device";
			Assert.True(Sdm.Save());
			Assert.False(Sdm.Save());
			Assert.True(dialog.Enable);
			Assert.Equal(TextManager.GetText("MSG_UI_ERROR_SAVE"), dialog.message_text_.GetComponent<Text>().text);
			Assert.Equal(0f, Time.timeScale);
			GameManager.ChangeScene(SceneTags.Title);
			Assert.NotEqual(SceneTags.Title, GameManager.NextScene);
		}

		// J9: a save at the old path is moved to the new one when it is this device's; another device's old
		// save is not taken and the game starts from new data.
		[Fact]
		public void OldPathSaveIsMigrated()
		{
			Sdm.Boot();
			Sdm.PlayData.Coin = 4321;
			Assert.True(Sdm.Save());
			Engine.Reset();
			File.Move(Sdm.PathOf("SAVE_PATH"), Sdm.PathOf("OLD_SAVE_PATH"));
			File.Move(Sdm.PathOf("SAVE_BACKUP_PATH"), Sdm.PathOf("OLD_SAVE_BACKUP_PATH"));
			Sdm.Boot();
			Assert.Equal(4321u, Sdm.PlayData.Coin);
			Assert.True(File.Exists(Sdm.PathOf("SAVE_PATH")) && File.Exists(Sdm.PathOf("SAVE_BACKUP_PATH")));
			Assert.False(File.Exists(Sdm.PathOf("OLD_SAVE_PATH")) || File.Exists(Sdm.PathOf("OLD_SAVE_BACKUP_PATH")));

			Sdm.PlayData.UniqueId = "another-device";
			Assert.True(Sdm.Save());
			Engine.Reset();
			File.Move(Sdm.PathOf("SAVE_PATH"), Sdm.PathOf("OLD_SAVE_PATH"), true);
			File.Delete(Sdm.PathOf("SAVE_BACKUP_PATH"));
			Sdm.Boot();
			Assert.Equal(new PlayDataParam().Coin, Sdm.PlayData.Coin);
			Assert.Equal(AIRPlugins.GetUniqueID(), Sdm.PlayData.UniqueId);
			Assert.True(File.Exists(Sdm.PathOf("OLD_SAVE_PATH")));
		}

		// J10: StageStart uses a life; the frame loop's update (GameManager.Update) starts a 30-minute charge
		// and gives one life back for each 30 minutes that pass, until the lives are full. The code reads
		// DateTime.Now, so the time that passed is made by writing the stored check time back.
		[Fact]
		public void LifeComesBackEvery30MinutesUpToTheMax()
		{
			Sdm.Boot();
			for(int i = 0; i < 3; ++i)
			{
				Sdm.Call("StageStart", 1, GameParameter.PlayMode.Battle);
			}
			Assert.Equal(2, Sdm.PlayData.Life);

			Pass(TimeSpan.FromSeconds(2));
			AssertLifeRest(TimeSpan.FromMinutes(30));
			Pass(TimeSpan.FromMinutes(29));
			Assert.Equal(2, Sdm.PlayData.Life);
			AssertLifeRest(TimeSpan.FromMinutes(1));
			Pass(TimeSpan.FromMinutes(31) + TimeSpan.FromSeconds(5));
			Assert.Equal(4, Sdm.PlayData.Life);
			AssertLifeRest(TimeSpan.FromMinutes(30) - TimeSpan.FromSeconds(5));
			Pass(TimeSpan.FromHours(10));
			Assert.Equal(5, Sdm.PlayData.Life);
			Assert.Equal(0, Sdm.PlayData.LifeRestTick);
		}

		// J10: a clock moved back (a check time in the future) gives no life and keeps the charge; a
		// login-bonus shot costs no life; lives never go below 0.
		[Fact]
		public void LifeTimerIgnoresAClockMovedBackAndLoginShotsCostNoLife()
		{
			Sdm.Boot();
			Sdm.Call("StageStart", 1, GameParameter.PlayMode.Battle);
			Pass(TimeSpan.FromSeconds(2));
			Pass(TimeSpan.FromMinutes(-120));
			Assert.Equal(4, Sdm.PlayData.Life);
			AssertLifeRest(TimeSpan.FromMinutes(30));

			Sdm.Call("StageStart", 0, GameParameter.PlayMode.LoginShot);
			Assert.Equal(4, Sdm.PlayData.Life);
			for(int i = 0; i < 6; ++i)
			{
				Sdm.Call("StageStart", 1, GameParameter.PlayMode.Battle);
			}
			Assert.Equal(0, Sdm.PlayData.Life);
		}

		// J10: with no life left, play opens the life shop; its charge with too few diamonds opens the diamond
		// shop, and with enough asks for the price, and a yes fills the lives and takes the diamonds.
		[Fact]
		public void LifeShopRefillsForDiamondsOrOpensTheDiamondShop()
		{
			Sdm.Boot();
			for(int i = 0; i < 5; ++i)
			{
				Sdm.Call("StageStart", 1, GameParameter.PlayMode.Battle);
			}
			var scene = OpenStageSelect();
			var life_shop = Field<LifeShopUI>(scene, "life_shop_ui_");
			scene.ChangeSceneBattle();
			Assert.True(life_shop.Enable);

			life_shop.OnChargeLife();
			Assert.True(Field<DiamondShopUI>(scene, "diamond_shop_ui_").Enable);
			Assert.Equal(0, Sdm.PlayData.Life);

			Sdm.Call("AddDiamond", PriceLabelDef.PRICE_SHOP_DIAMOND_55, true, "order-1", "");
			Field<DiamondShopUI>(scene, "diamond_shop_ui_").Close();
			Engine.RunFrames(2);
			Assert.True(life_shop.Enable);
			life_shop.OnChargeLife();
			var dialog = Field<ConfrimationUI>(scene, "confrimation_chara_diamond_buy_ui_");
			Assert.True(dialog.Enable);
			Assert.Equal(10, dialog.GetComponent<PricedUI>().PriceInfo.Value);
			dialog.OnDecide();
			Engine.RunFrames(3);
			Assert.Equal(5, Sdm.PlayData.Life);
			Assert.Equal(50u, Sdm.PlayData.Diamond);
			Assert.Equal(5, Sdm.LoadFile().Life);
		}

		// The StageSelect scene as its file holds it for the life shop: StageSelectScene's objects, each
		// with the objects it refers to; the panels this job doesn't use wait under an inactive holder.
		static StageSelectScene OpenStageSelect()
		{
			SceneManager.AddScene(SceneTags.StageSelect.ToString(), () =>
			{
				var root = new GameObject(SceneTags.StageSelect.ToString());
				root.AddComponent<app.Scene>().tag_ = SceneTags.StageSelect;
				var scene = root.AddComponent<StageSelectScene>();
				var holder = new GameObject("Unused");
				holder.transform.SetParent(root.transform);
				holder.SetActive(false);
				var live = new[] { "life_shop_ui_", "diamond_shop_ui_", "confrimation_chara_diamond_buy_ui_", "diamond_ui_", "coin_ui_", "life_ui_" };
				Fill(scene, holder.transform, live, 0);
				foreach(var name in new[] { "login_bonus_guard_", "chara_select_guard_", "chara_create_guard_" })
				{
					Field<GameObject>(scene, name).SetActive(false);
				}
				Field<RectTransform>(scene, "unselectable_").gameObject.SetActive(false);
				Field<RectTransform>(scene, "pause_background_").gameObject.AddComponent<Image>();
				Field<ConfrimationUI>(scene, "confrimation_chara_diamond_buy_ui_").gameObject.AddComponent<PricedUI>();
				Fill(Field<ConfrimationUI>(scene, "confrimation_chara_diamond_buy_ui_").GetComponent<PricedUI>(), null, null, 1);
				host.Scenes.SetField(Field<LifeShopUI>(scene, "life_shop_ui_"), "diamond_ui_", scene.diamond_ui_);
			});
			Assert.True(Engine.RunUntil(() => GameManager.NowScene != SceneTags.None, 60));
			Engine.Run(() => GameManager.ChangeScene(SceneTags.StageSelect));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect));
			return StageSelectScene.instance_;
		}

		// Gives each empty serialized reference of the component a new object of its type (under `under`
		// unless its name is in `live`), and fills those of the game's own types one level further.
		static void Fill(Component c, Transform under, string[] live, int depth)
		{
			for(var t = c.GetType(); t != null && t.Namespace == "app"; t = t.BaseType)
			{
				foreach(var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var type = f.FieldType;
					if(!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || type.IsAbstract
						|| !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) || (UnityEngine.Object)f.GetValue(c) != null)
					{
						continue;
					}
					var go = new GameObject(f.Name);
					go.AddComponent<RectTransform>();
					go.transform.SetParent(under == null || (live != null && live.Contains(f.Name)) ? c.transform : under);
					object value = go;
					if(type != typeof(GameObject))
					{
						var comp = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
						if(typeof(Selectable).IsAssignableFrom(type))
						{
							go.AddComponent<Animator>();
						}
						if(type.Namespace == "app" && depth < 1)
						{
							Fill(comp, null, null, depth + 1);
						}
						value = comp;
					}
					f.SetValue(c, value);
				}
			}
		}

		static T Field<T>(object target, string name)
		{
			for(var type = target.GetType(); type != null; type = type.BaseType)
			{
				var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if(field != null)
				{
					return (T)field.GetValue(target);
				}
			}
			throw new MissingFieldException(target.GetType().Name, name);
		}

		// Moves the stored check time back by the span, then runs a frame (GameManager.Update ->
		// SaveDataManager.Update).
		static void Pass(TimeSpan span)
		{
			Sdm.PlayData.TimerProcessedTick = DateTime.Now.Ticks - span.Ticks;
			Engine.RunFrame();
		}

		static void AssertLifeRest(TimeSpan expected)
		{
			var rest = TimeSpan.FromTicks(Sdm.PlayData.LifeRestTick);
			Assert.InRange(rest, expected - TimeSpan.FromSeconds(2), expected + TimeSpan.FromSeconds(2));
		}

		// J11: coins go up to GameManager.CoinMax and down to 0; bought diamonds are kept as paid beside
		// the free ones, written to the diamond log with their receipt, and after a restart that receipt
		// is still known as consumed.
		[Fact]
		public void CoinsAndDiamondsAreAddedWithinTheirCaps()
		{
			Sdm.Boot();
			Assert.Equal(GameManager.CoinMax, (int)Sdm.Call("AddCoin", GameManager.CoinMax));
			Assert.Equal(GameManager.CoinMax, (int)Sdm.Call("GetCoin"));
			Assert.Equal(0, (int)Sdm.Call("AddCoin", -GameManager.CoinMax - 5));

			Assert.False((bool)Sdm.Call("IsConsumedReceipt", "order-1"));
			Assert.True((bool)Sdm.Call("AddDiamond", PriceLabelDef.PRICE_SHOP_DIAMOND_750, true, "order-1", "receipt-1"));
			Assert.Equal(5u, Sdm.PlayData.DiamondFree);
			Assert.Equal(750u, Sdm.PlayData.DiamondPay);
			Assert.Contains("order-1", Cryptography.Load(Sdm.PathOf("DIAMOND_LOG_PATH"), Util.GetStrRand()));

			Sdm.Restart();
			Assert.Equal(755, (int)Sdm.Call("GetDiamond"));
			Assert.True((bool)Sdm.Call("IsConsumedReceipt", "order-1"));
		}

		// J11: a diamond gain past GameManager.DiamondMax is refused whole (and not logged), spending takes
		// free diamonds before paid ones and is refused beyond the balance, a coin price adds no diamonds,
		// and an empty receipt counts as consumed.
		[Fact]
		public void DiamondChangesPastTheirLimitsAreRefused()
		{
			Sdm.Boot();
			Assert.False((bool)Sdm.Call("AddDiamondCheck", PriceLabelDef.PRICE_KEY, false));
			Assert.False((bool)Sdm.Call("AddDiamond", PriceLabelDef.PRICE_KEY, false, "", ""));
			Assert.Equal(5u, Sdm.PlayData.Diamond);

			Assert.True((bool)Sdm.Call("AddDiamond", PriceLabelDef.PRICE_SHOP_DIAMOND_750, true, "order-1", ""));
			Assert.False((bool)Sdm.Call("AddDiamond", PriceLabelDef.PRICE_SHOP_DIAMOND_750, true, "order-2", ""));
			Assert.Equal(755u, Sdm.PlayData.Diamond);
			Assert.False((bool)Sdm.Call("IsConsumedReceipt", "order-2"));

			Assert.True((bool)Sdm.Call("AddDiamond", PriceLabelDef.PRICE_CONTINUE, false, "", ""));
			Assert.Equal(0u, Sdm.PlayData.DiamondFree);
			Assert.Equal(745u, Sdm.PlayData.DiamondPay);

			Assert.False((bool)Sdm.Call("AddDiamond", PriceLabelDef.PRICE_REWARD_AD_MOVIE, false, "", ""));
			Assert.Equal(745u, Sdm.PlayData.Diamond);
			Assert.True((bool)Sdm.Call("IsConsumedReceipt", ""));
		}
	}

	// The game's set-up for the save tests, and SaveDataManager, which is internal to the game: reached by
	// reflection, as host/ reaches CharaCreateDataManager.
	static class Sdm
	{
		const BindingFlags ALL = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
		static readonly Type type_ = typeof(GameManager).Assembly.GetType("app.SaveDataManager");

		// Nothing left running and no save files (at the start and the end of each test).
		public static void Clean()
		{
			Engine.Reset();
			AIRPlugins.StandInSetModified(false);
			DeleteFiles();
		}

		// The game's set-up: GameManager.Awake creates the save data (and loads the file), Start the prices.
		public static void Boot()
		{
			host.Scenes.LoadSetup();
			Engine.RunFrame();
			Assert.NotNull(Instance);
		}

		// The game ends (GameManager.OnDestroy saves) and starts again from the files.
		public static void Restart()
		{
			Engine.Reset();
			Boot();
		}

		// The play data as the save file holds it now.
		public static PlayDataParam LoadFile()
		{
			var args = new object[] { null, false, true, false };
			Call("LoadPlayData", args);
			return (PlayDataParam)args[0];
		}

		public static bool Save()
		{
			return (bool)Call("Save", false, false);
		}

		public static object Instance
		{
			get { return type_.GetProperty("instance_").GetValue(null); }
		}

		public static PlayDataParam PlayData
		{
			get { return (PlayDataParam)type_.GetProperty("PlayData").GetValue(null); }
		}

		public static string PathOf(string field)
		{
			return (string)type_.GetField(field, ALL).GetValue(null);
		}

		// A method of SaveDataManager (static or of the instance) by its name and arguments.
		public static object Call(string name, params object[] args)
		{
			var method = type_.GetMethods(ALL).Single(m => m.Name == name && Fits(m.GetParameters(), args));
			try
			{
				return method.Invoke(method.IsStatic ? null : Instance, args);
			}
			catch(TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		static bool Fits(ParameterInfo[] parameters, object[] args)
		{
			if(parameters.Length != args.Length)
			{
				return false;
			}
			for(int i = 0; i < args.Length; ++i)
			{
				var type = parameters[i].ParameterType;
				type = type.IsByRef ? type.GetElementType() : type;
				if(args[i] != null && !type.IsInstanceOfType(args[i]))
				{
					return false;
				}
			}
			return true;
		}

		// The files SaveDataManager writes (and the request times its Reset writes beside them).
		public static void DeleteFiles()
		{
			var names = new[] { "SAVE_PATH", "SAVE_BACKUP_PATH", "OLD_SAVE_PATH", "OLD_SAVE_BACKUP_PATH", "TIMESTAMP_SAVE_PATH", "DIAMOND_LOG_PATH", "DUMMY_PATH" };
			foreach(var path in names.Select(PathOf).Append(PathOf("BASE_PATH") + "/" + Util.StringToUInt32("NetwrokRequestedTime") + ".bin"))
			{
				if(File.Exists(path))
				{
					File.Delete(path);
				}
			}
		}
	}
}
