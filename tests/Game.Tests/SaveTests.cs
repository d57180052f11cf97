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
using static Game.Tests.TestScenes;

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
			PlayData.Coin = 1234;
			PlayData.CurrentStageIdx = 42;
			Sdm.Call("SetStoryFlag", true);
			Assert.True(Sdm.Save());

			byte[] file = File.ReadAllBytes(Sdm.PathOf("SAVE_PATH"));
			Assert.Equal(file, File.ReadAllBytes(Sdm.PathOf("SAVE_BACKUP_PATH")));
			Assert.DoesNotContain("CurrentStageIdx", Encoding.Unicode.GetString(file));
			Assert.DoesNotContain("CurrentStageIdx", Encoding.UTF8.GetString(file));
			Assert.NotNull(Cryptography.LoadBytes(Sdm.PathOf("SAVE_PATH"), Util.GetStrRand()));

			Sdm.Restart();
			Assert.Equal(1234u, PlayData.Coin);
			Assert.Equal(42, PlayData.CurrentStageIdx);
			Assert.True((bool)Sdm.Call("GetStoryFlag"));
		}

		// J9: a main file cut short, or damaged so that only an inner layer fails, is read from the backup;
		// with both files unreadable the game starts from new data.
		[Fact]
		public void BrokenMainFileFallsBackToTheBackup()
		{
			Sdm.Boot();
			PlayData.Coin = 777;
			Assert.True(Sdm.Save());
			string main = Sdm.PathOf("SAVE_PATH"), backup = Sdm.PathOf("SAVE_BACKUP_PATH");

			Engine.Reset();
			byte[] good = File.ReadAllBytes(main);
			File.WriteAllBytes(main, good.Take(good.Length - 10).ToArray());
			Sdm.Boot();
			Assert.Equal(777u, PlayData.Coin);

			// A bit flipped 32 bytes from the end reaches the 4 key bytes of the middle layer; one 80 bytes
			// from the end passes the outer and middle layers and breaks the innermost one's last block.
			foreach(int from_end in new[] { 32, 80 })
			{
				Engine.Reset();
				byte[] flipped = (byte[])good.Clone();
				flipped[flipped.Length - from_end] ^= 0x01;
				File.WriteAllBytes(main, flipped);
				Sdm.Boot();
				Assert.Equal(777u, PlayData.Coin);
			}

			Engine.Reset();
			File.WriteAllBytes(main, new byte[0]);
			File.WriteAllBytes(backup, new byte[0]);
			Sdm.Boot();
			Assert.Equal(new PlayDataParam().Coin, PlayData.Coin);
		}

		// J9: free and paid diamonds are read again from the file before a save, so raising them in memory
		// saves nothing; when the file can't be read the save is refused and the file left as it was.
		[Fact]
		public void DiamondsAreRereadFromTheFileBeforeASave()
		{
			Sdm.Boot();
			Assert.True(Sdm.Save());
			PlayData.DiamondFree = 500;
			PlayData.DiamondPay = 300;
			PlayData.Coin = 555;
			Assert.True(Sdm.Save());
			Assert.Equal(5u, PlayData.DiamondFree);
			Assert.Equal(0u, PlayData.DiamondPay);

			Sdm.Restart();
			Assert.Equal(5u, PlayData.Diamond);
			Assert.Equal(555u, PlayData.Coin);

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
			PlayData.UniqueId = AIRPlugins.GetOldUniqueID();
			Assert.True(Sdm.Save());
			Assert.True(Sdm.Save());
			Assert.False(dialog.Enable);

			PlayData.UniqueId = "another-device";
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
			PlayData.Coin = 4321;
			Assert.True(Sdm.Save());
			Engine.Reset();
			File.Move(Sdm.PathOf("SAVE_PATH"), Sdm.PathOf("OLD_SAVE_PATH"));
			File.Move(Sdm.PathOf("SAVE_BACKUP_PATH"), Sdm.PathOf("OLD_SAVE_BACKUP_PATH"));
			Sdm.Boot();
			Assert.Equal(4321u, PlayData.Coin);
			Assert.True(File.Exists(Sdm.PathOf("SAVE_PATH")) && File.Exists(Sdm.PathOf("SAVE_BACKUP_PATH")));
			Assert.False(File.Exists(Sdm.PathOf("OLD_SAVE_PATH")) || File.Exists(Sdm.PathOf("OLD_SAVE_BACKUP_PATH")));

			PlayData.UniqueId = "another-device";
			Assert.True(Sdm.Save());
			Engine.Reset();
			File.Move(Sdm.PathOf("SAVE_PATH"), Sdm.PathOf("OLD_SAVE_PATH"), true);
			File.Delete(Sdm.PathOf("SAVE_BACKUP_PATH"));
			Sdm.Boot();
			Assert.Equal(new PlayDataParam().Coin, PlayData.Coin);
			Assert.Equal(AIRPlugins.GetUniqueID(), PlayData.UniqueId);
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
			Assert.Equal(2, PlayData.Life);

			Pass(TimeSpan.FromSeconds(2));
			AssertLifeRest(TimeSpan.FromMinutes(30));
			Pass(TimeSpan.FromMinutes(29));
			Assert.Equal(2, PlayData.Life);
			AssertLifeRest(TimeSpan.FromMinutes(1));
			Pass(TimeSpan.FromMinutes(31) + TimeSpan.FromSeconds(5));
			Assert.Equal(4, PlayData.Life);
			AssertLifeRest(TimeSpan.FromMinutes(30) - TimeSpan.FromSeconds(5));
			Pass(TimeSpan.FromHours(10));
			Assert.Equal(5, PlayData.Life);
			Assert.Equal(0, PlayData.LifeRestTick);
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
			Assert.Equal(4, PlayData.Life);
			AssertLifeRest(TimeSpan.FromMinutes(30));

			Sdm.Call("StageStart", 0, GameParameter.PlayMode.LoginShot);
			Assert.Equal(4, PlayData.Life);
			for(int i = 0; i < 6; ++i)
			{
				Sdm.Call("StageStart", 1, GameParameter.PlayMode.Battle);
			}
			Assert.Equal(0, PlayData.Life);
		}

		// J10: with no life left, play opens the life shop; its charge with too few diamonds opens the diamond
		// shop, and with enough asks for the price, and a yes fills the lives and takes the diamonds.
		[Fact]
		public void LifeShopRefillsForDiamondsOrOpensTheDiamondShop()
		{
			var scene = StageSelect(p => p.Life = 0);
			var life_shop = Field<LifeShopUI>(scene, "life_shop_ui_");
			Tap(Field<StageIconPage>(scene.stage_select_ui_, "icon_page_").StageIcons[0], "button_");
			Tap("StageInfo/PlayButton");
			Assert.True(life_shop.Enable);

			Tap("LifeShopUI/ChargeButton");
			Assert.True(Field<DiamondShopUI>(scene, "diamond_shop_ui_").Enable);
			Assert.Equal(0, PlayData.Life);

			Sdm.Call("AddDiamond", PriceLabelDef.PRICE_SHOP_DIAMOND_55, true, "order-1", "");
			Tap("DiamondShopUI/CloseButton");
			Engine.RunFrames(2);
			Assert.True(life_shop.Enable);
			Tap("LifeShopUI/ChargeButton");
			var dialog = Field<ConfrimationUI>(scene, "confrimation_chara_diamond_buy_ui_");
			Assert.Equal(10, dialog.GetComponent<PricedUI>().PriceInfo.Value);
			Decide(dialog);
			Assert.Equal(5, PlayData.Life);
			Assert.Equal(50u, PlayData.Diamond);
			Assert.Equal(5, Saved().Life);
		}

		// Moves the stored check time back by the span, then runs a frame (GameManager.Update ->
		// SaveDataManager.Update).
		static void Pass(TimeSpan span)
		{
			PlayData.TimerProcessedTick = DateTime.Now.Ticks - span.Ticks;
			Engine.RunFrame();
		}

		static void AssertLifeRest(TimeSpan expected)
		{
			var rest = TimeSpan.FromTicks(PlayData.LifeRestTick);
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
			Assert.Equal(5u, PlayData.DiamondFree);
			Assert.Equal(750u, PlayData.DiamondPay);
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
			Assert.Equal(5u, PlayData.Diamond);

			Assert.True((bool)Sdm.Call("AddDiamond", PriceLabelDef.PRICE_SHOP_DIAMOND_750, true, "order-1", ""));
			Assert.False((bool)Sdm.Call("AddDiamond", PriceLabelDef.PRICE_SHOP_DIAMOND_750, true, "order-2", ""));
			Assert.Equal(755u, PlayData.Diamond);
			Assert.False((bool)Sdm.Call("IsConsumedReceipt", "order-2"));

			Assert.True((bool)Sdm.Call("AddDiamond", PriceLabelDef.PRICE_CONTINUE, false, "", ""));
			Assert.Equal(0u, PlayData.DiamondFree);
			Assert.Equal(745u, PlayData.DiamondPay);

			Assert.False((bool)Sdm.Call("AddDiamond", PriceLabelDef.PRICE_REWARD_AD_MOVIE, false, "", ""));
			Assert.Equal(745u, PlayData.Diamond);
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
			DeleteSaves();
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

		public static bool Save()
		{
			return (bool)Call("Save", false, false);
		}

		public static object Instance
		{
			get { return type_.GetProperty("instance_").GetValue(null); }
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
	}
}
