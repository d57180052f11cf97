using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using app;
using app.create;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestScenes;
using NL = app.CharaCreateParams.NameLanguage;
using St = app.EnumCharacterCreateStateMachine;
using R = app.CharaCreatePartsRegion;
using Tab = app.CharaCreatePartsTabs;
using PS = app.PlayDataParam.PartsSaveFlags;
using CCS = app.create.CharaCreateScene;
using CP = app.CharaCreateParams;
using Prop = app.CharaCreatePartsProperty;

namespace Game.Tests
{
	// J30-J31: avatar data and the character-create scene, through the host's scene table (its Setup, its
	// CharacterCreate scene and the prefabs it registers); taps on the buttons the scene holds.
	public class CharaCreateTests : IDisposable
	{
		static readonly Assembly GAME = typeof(GameManager).Assembly;
		const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
		static readonly string SLOT_PATH = Sdm("BASE_PATH") + "/" + Util.StringToUInt32("CharaCreateDatas") + ".bin";
		const Tab HAIR = Tab.Hair;

		// The exceptions logged while a test runs, but the billing key's (not shipped).
		readonly List<string> exceptions_ = new List<string>();

		public CharaCreateTests()
		{
			Clean();
			Application.logMessageReceived += OnLog;
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			Engine.Reset();
			Clean();
		}

		void OnLog(string text, string trace, LogType type)
		{
			if(type == LogType.Exception && !text.Contains("GameStoreManager_Android.Init"))
			{
				exceptions_.Add(text);
			}
		}

		// J30: the set-up loads the part, name and preset tables; name ids encode and decode; the 120-byte
		// format round-trips; a slot is saved encrypted and loaded back.
		[Fact]
		public void AvatarDataLoadsEncodesAndKeepsSlots()
		{
			Boot();
			Assert.Equal(24, CP.GetPartsAdvanceParam(R.Hair).length);
			Assert.Equal(4, CP.GetPartsAdvanceParam(R.Hair).param[23].color_veriation_count);
			Assert.Equal(2, CP.HeadPartsMax);

			int word = Array.IndexOf(CP.GetWordsInfo(NL.Katakana).head_words, 'サ');
			uint id = CharaCreateUtil.GenerateCharaName(NL.Katakana, word, 0);
			Assert.Equal(NL.Katakana, CP.GetLanguageMask(id));
			Assert.Equal(word, CP.GetWordMask(id));
			Assert.Equal("サクラ", CharaCreateUtil.GetCharaName(id));
			Assert.Equal(id, CP.IndexToID(CP.IDToIndex(id)));
			Assert.Equal("サクラ", CharaCreateUtil.GetCharaNameForIndex(CP.IDToIndex(id)));

			var param = Sample();
			Assert.Equal(CharaCreatePartsParam.ToBytesSize(), param.ToBinary().Length);
			var back = new CharaCreatePartsParam();
			back.LoadStringBinary(param.ToStringBinary());
			Assert.True(back.Equal(param));
			Assert.Equal(param.head_type, back.head_type);
			Assert.Equal(param.name_index, back.name_index);

			Assert.Equal(8, (int)Ccdm("GetPresetDataNum"));
			Assert.All(Enumerable.Range(0, 8).Select(i => ((CharaCreateDataParam)Ccdm("GetPresetData", i)).Param), p =>
			{
				Assert.False(p.IsNull());
				Assert.NotEqual(CP.default_name, CharaCreateUtil.GetCharaNameForIndex(p.name_index));
			});

			Slot(0).Param = param;
			Assert.True((bool)Ccdm("Save"));
			Assert.DoesNotContain("MyDatas", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(SLOT_PATH)));
			Assert.Contains("MyDatas", Cryptography.Load(SLOT_PATH, Util.GetStrRand()));
			Slot(0).Param = new CharaCreatePartsParam();
			Assert.True((bool)Ccdm("Load"));
			Assert.True(Slot(0).Param.Equal(param));
		}

		// The format's edges: another version keeps the parts, a short part list is filled up, a bad name id
		// gives the default name, and a damaged or oversized slot file loads as the slots the player owns.
		[Fact]
		public void AvatarDataEdges()
		{
			Boot();
			var param = Sample();
			var other = new CharaCreatePartsParam();
			byte[] bytes = param.ToBinary();
			bytes[0] = 1;
			other.LoadBinary(bytes);
			Assert.Equal(-1, other.parts[0].parts_index);
			Assert.Equal(param.name_index, other.name_index);
			other.parts = other.parts.Take(3).ToArray();
			other.Expand();
			Assert.Equal((int)Tab.Max, other.parts.Length);
			Assert.NotNull(other.parts[13]);

			Assert.Equal(uint.MaxValue, CP.IDToIndex(CP.GenerateName(NL.Alphabet, 200, 0)));
			Assert.False(CP.FindName(NL.Alphabet, 0, 99));
			Assert.Equal(CP.default_name, CharaCreateUtil.GetCharaName(CP.GenerateName(NL.Hiragana, 0, 99)));
			Assert.Equal(CP.default_name, CharaCreateUtil.GetCharaNameForIndex(100000));

			File.WriteAllBytes(SLOT_PATH, new byte[] { 1, 2, 3 });
			Assert.True((bool)Ccdm("Load"));
			Assert.Equal(1, (int)Ccdm("GetMyDataNum"));
			Assert.True(Slot(0).Param.IsNull());

			var three = Enumerable.Range(0, 3).Select(i => new CharaCreateDataParam { Index = i, Param = Sample() }).ToList();
			Cryptography.Save(SLOT_PATH, Util.GetStrRand(), "{\"MyDatas\":" + LitJson.JsonMapper.ToJson(three) + "}");
			Assert.True((bool)Ccdm("Load"));
			Assert.Equal(1, (int)Ccdm("GetMyDataNum"));
			Assert.True(Slot(0).Param.Equal(param));
		}

		// J31: a body and a hair are equipped from their tabs' panels (the scene's tutorial closed by its button),
		// the hair is moved, scaled, turned and mirrored, and the Complete state keeps the character in its slot:
		// a new session edits it again; nothing throws.
		[Fact]
		public void CreateEditAndKeepInSlot()
		{
			OpenScene(tutorial_seen: false);
			var tutorial = CCS.UIMng.TutorialRoot;
			Assert.True(tutorial.gameObject.activeSelf);
			Tap(tutorial.GetComponentInChildren<Tutorial>().transform.Find("CloseButton"));
			Assert.False(tutorial.gameObject.activeSelf);
			Tap(Icons("Body").GetChild(1));
			Assert.Equal(0, CCS.Param.parts[0].parts_index);
			Assert.Equal(1, CCS.Param.head_type);
			Assert.Equal("head_0001", CCS.BaseBody.HeadParts.gameObject.name);
			EquipHair(3);
			Assert.StartsWith("Hair_0003", CCS.BaseBody.FindParts(HAIR).gameObject.name);
			Tap("CharaCreate/PartsSelectController/Default/AdjustButton");
			foreach(var button in new[] { "MoveRight", "MoveRight", "ScaleUp", "RotateLeft" })
			{
				Tap("CharaCreate/PartsSelectController/PartsController/" + button + "Button");
			}
			Tap("CharaCreate/UIMain/ReverseButton");
			var mesh = CCS.SelectedParts.transform.GetChild(0);
			Assert.Equal(Prop.MoveXRanks()[2], mesh.localPosition.x, 4);
			Assert.Equal(-1.1f, mesh.localScale.x, 4);
			Assert.Equal(10f, mesh.localEulerAngles.z, 3);

			Tap("CharaCreate/NextButton");
			Tap("NameInput/CompleteButton");
			var kept = CCS.Param.Clone();
			Assert.True(Slot(0).Param.Equal(kept));
			Tap("Complete/OKButton");
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect));

			OpenScene();
			Assert.True(CCS.Param.Equal(kept));
			Assert.Equal(1, CCS.Param.head_type);
			Assert.True(CCS.Param.parts[(int)HAIR].IsEnableFlag(CharaCreatePartsParam.PartsParam.UniqueFlags.REVERSE_SCALE));
			Tap("CharaCreate/Tabs/HairTab");
			Assert.True(Find("CharaCreate/UIMain/ColorViewer").GetChild(0).gameObject.activeSelf);
			Assert.Empty(exceptions_);
		}

		// Each move, scale and turn stops at the end of its ranks, reset clears them with the mirror, a tab
		// with no part takes no edit, tapping the worn hair takes it off, and no edit reaches the slot before
		// Complete, nor after leaving.
		[Fact]
		public void EditsStayWithinRanks()
		{
			OpenScene();
			Tap(Icons("Body").GetChild(2));
			EquipHair(8);
			var p = CCS.Param.parts[(int)HAIR];
			int x = Prop.MoveXRanks().Length - 1, y = Prop.MoveYRanks().Length - 1;
			int s = Prop.ScaleRanks().Length - 1, r = Prop.RotationRanks().Length - 1;
			Tap("CharaCreate/PartsSelectController/Default/AdjustButton");
			Action<string, int> press = (button, times) =>
			{
				for(int i = 0; i < times; ++i)
				{
					Tap("CharaCreate/PartsSelectController/PartsController/" + button + "Button");
				}
			};
			foreach(var button in new[] { "MoveRight", "MoveUp", "ScaleUp", "RotateLeft" })
			{
				press(button, 40);
			}
			Assert.Equal(new[] { x, y, s, r }, new int[] { p.x_index, p.y_index, p.scale_index, p.rotate_index });
			foreach(var button in new[] { "MoveLeft", "MoveDown", "ScaleDown", "RotateRight" })
			{
				press(button, 80);
			}
			Assert.Equal(new[] { -x, -y, -s, -r }, new int[] { p.x_index, p.y_index, p.scale_index, p.rotate_index });
			Assert.Equal(1f - Prop.ScaleRanks()[s].y, CCS.SelectedParts.transform.GetChild(0).localScale.y, 4);
			Tap("CharaCreate/UIMain/ReverseButton");
			press("Reset", 1);
			Assert.Equal(new[] { 0, 0, 0, 0, 0 }, new int[] { p.x_index, p.y_index, p.scale_index, p.rotate_index, p.unique_flags });

			Tap("CharaCreate/Tabs/EyeTab");
			press("MoveRight", 1);
			Assert.Equal(0, CCS.Param.parts[(int)Tab.Eye].x_index);

			Tap("CharaCreate/Tabs/HairTab");
			Tap(Icons("Hair").GetChild(5));
			Assert.Equal(-1, CCS.Param.parts[(int)HAIR].parts_index);
			Assert.True(CCS.BaseBody.FindParts(HAIR) == null);
			Assert.True(Slot(0).Param.IsNull());

			// leaving asks first, Yes only (the back key cancels), and keeps no edit
			var confirm = GameManager.GameCanvas_.ConfirmCommonUI;
			Tap("CharaCreate/ExitButton");
			Assert.True(confirm.Enable);
			Assert.Null(confirm.transform.Find("Button2"));
			PressBack();
			Assert.False(confirm.Enable);
			Tap("CharaCreate/ExitButton");
			Tap(confirm.transform.Find("Button"));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect));
			Assert.True(Slot(0).Param.IsNull());
		}

		// A part of every region goes on the body from its tab: it knows its region, hangs on its node (head or
		// body) and wears an owned colour.
		[Fact]
		public void EveryRegionIsEquipped()
		{
			OpenScene();
			Tap(Icons("Body").GetChild(0));
			for(var tab = Tab.Hair; tab < Tab.Max; ++tab)
			{
				var region = CharaCreatePartsParam.GetTabsToRegion(tab);
				int index = Enumerable.Range(0, 32).First(i => PlayData.IsPartsBuyFlagIgnoreColorVariation(PS.Buy, region, i));
				string name = tab.ToString().Replace("_", "");
				Tap("CharaCreate/Tabs/" + name + "Tab");
				Tap(Icons(name).GetChild(0));
				var part = CCS.BaseBody.FindParts(tab);
				Assert.Equal(region, part.SharedInfo.region);
				Assert.Equal(index, part.SharedInfo.parts_index);
				var node = region == R.Clothes ? CharaCreatePartsParentNodes.Body : CharaCreatePartsParentNodes.Head;
				Assert.Same(CCS.BaseBody.GetPartsParentNode(node), part.transform.parent.gameObject);
				Assert.True(PlayData.IsPartsFlag(PS.Buy, region, index, CCS.Param.parts[(int)tab].color_index));
			}
		}

		// An unowned colour opens the buy dialog, which a cancel closes and the next tap opens again: paid with
		// coins or diamonds it is unlocked and can be worn; without enough coins nothing happens, without enough
		// diamonds the diamond shop opens.
		[Theory]
		[InlineData(false, true)]
		[InlineData(false, false)]
		[InlineData(true, true)]
		[InlineData(true, false)]
		public void UnownedColourIsBought(bool diamond, bool can_pay)
		{
			OpenScene();
			var play = SetMoney(!diamond && can_pay ? 1000u : 100u, diamond && !can_pay ? 0u : 5u);
			Tap(Icons("Body").GetChild(0));
			EquipHair(3);
			var icons = CCS.UIMng.UIMain.CharaViewer;
			Tap(icons.GetChild(2));
			Assert.Equal((int)St.BuyColorConfirm, Active);
			Tap("BuyColorConfirm/Dialog/CancelButton");
			Assert.Equal((int)St.CharaCreate, Active);
			Tap(icons.GetChild(2));
			Assert.Equal((int)St.BuyColorConfirm, Active);
			Assert.Equal(0, CCS.Param.parts[(int)HAIR].color_index);

			var price_confirm = GameManager.GameCanvas_.ConfirmPriceUI;
			if(!diamond && !can_pay)
			{
				Assert.False(Find("BuyColorConfirm/Dialog/CoinButton").GetComponent<Button>().interactable);
				Engine.Run(Find("BuyColorConfirm/Dialog").GetComponent<SelectPricedUI>().ComputePriceCoin);
			}
			else
			{
				Tap("BuyColorConfirm/Dialog/" + (diamond ? "Diamond" : "Coin") + "Button");
			}
			Assert.Equal(can_pay, price_confirm.Enable);
			if(can_pay)
			{
				Tap(price_confirm.transform.Find("Button"));
				Engine.RunFrame();
				Assert.Equal(diamond ? 2u : 700u, diamond ? play.Diamond : play.Coin);
				Assert.Equal((int)St.BuyEvent, Active);
				Tap("BuyEvent/OKButton");
				Engine.RunFrame();
				Assert.Equal((int)St.CharaCreate, Active);
				Tap(icons.GetChild(2));
				Assert.Equal(2, CCS.Param.parts[(int)HAIR].color_index);
			}
			else
			{
				Engine.RunFrames(2);
				Assert.Equal((int)(diamond ? St.DiamondShop : St.BuyColorConfirm), Active);
				Assert.Equal(diamond ? 0u : 100u, diamond ? play.Diamond : play.Coin);
			}
			Assert.Equal(can_pay, play.IsPartsFlag(PS.Buy, R.Hair, 3, 2));
			Assert.Empty(exceptions_);
		}

		// A name is picked on the name screen: the Hiragana tab finds the same name, the Alphabet list (16
		// initials) then the Katakana one shows all its 38, a word and a name are chosen (the word's other name
		// cells hidden), OK writes the name and Complete keeps it.
		[Fact]
		public void NameIsPickedAndKept()
		{
			OpenScene();
			Tap(Icons("Body").GetChild(0));
			Tap("CharaCreate/NextButton");
			Tap("NameInput/NameSelectButton");
			Engine.RunFrames(2);
			var text = Find("NameSelect/Selected").GetComponent<Text>();
			Assert.Equal("Aoi", text.text);
			Func<string, Transform> cell = path => Find("NameSelect/" + path);
			Func<int> shown = () => Enumerable.Range(0, cell("Word/Content").childCount).Count(i => cell("Word/Content").GetChild(i).gameObject.activeSelf);
			Assert.Equal(16, shown());
			Tap(cell("Language/Content/Cell1"));
			Assert.Equal(38, shown());
			Tap(cell("Language/Content/Cell0"));
			Assert.Equal("あおい", text.text);
			int word = Array.IndexOf(CP.GetWordsInfo(NL.Hiragana).head_words, 'さ');
			Tap(cell("Word/Content/Cell" + word));
			Tap(cell("Name/Content/Cell0"));
			Assert.Equal("さくら", text.text);
			Assert.False(cell("Name/Content/Cell1").gameObject.activeSelf);
			Tap("NameSelect/OKButton");
			Assert.Equal((int)St.NameInput, Active);
			Assert.Equal("さくら", CharaCreateUtil.GetCharaNameForIndex(CCS.Param.name_index));

			Tap("NameInput/CompleteButton");
			Assert.Equal("さくら", CharaCreateUtil.GetCharaNameForIndex(Slot(0).Param.name_index));
		}

		// The shop lists a part on the timed list and the day's unowned parts; the timed one is bought with
		// coins: it is owned, saved and leaves the list; with too few diamonds the diamond shop opens instead.
		[Fact]
		public void PartIsBoughtInTheShop()
		{
			Boot();
			PlayData.SetPartsFlag(PS.OpenNotBuy, R.Eye, 4, 1);
			var play = SetMoney(1000, 0);
			OpenScene(false);
			Tap("CharaCreate/ShopButton");
			Engine.RunFrames(2);
			var daily = Field<CharaCreatePartsSharedInfo[]>(Find("PartsShop/DailyTab").GetComponent<UICharaCreatePartsShopTab>(), "shop_parts_");
			Assert.Equal(3, daily.Length);
			Assert.All(daily, d => Assert.True(play.IsPartsFlag(PS.Close, d.region, d.parts_index, d.color_index)));
			var items = Find("PartsShop/TimedTab/Items");
			Assert.Equal(1, items.childCount);
			Tap(items.GetChild(0));
			Assert.StartsWith("Eye_0004", CCS.ShopParts.gameObject.name);

			Tap("PartsShop/Buttons/BuyDiamondButton");
			Assert.Equal((int)St.DiamondShop, Active);
			Tap("DiamondShop/BackButton");
			Assert.Equal((int)St.PartsShop, Active);

			Tap("PartsShop/Buttons/BuyCoinButton");
			var price_confirm = GameManager.GameCanvas_.ConfirmPriceUI;
			Assert.True(price_confirm.Enable);
			Tap(price_confirm.transform.Find("Button"));
			Engine.RunFrame();
			Assert.Equal(700u, play.Coin);
			Assert.True(play.IsPartsFlag(PS.Buy, R.Eye, 4, 1));
			Assert.False(items.GetChild(0).gameObject.activeSelf);
			Assert.True(CCS.ShopParts == null);
			Assert.NotNull(CP.FindNewOpenParts(R.Eye, 4, 1));
			Assert.Equal((int)St.BuyEvent, Active);
			var saved = new object[] { null, false, true, false };
			Assert.True((bool)SdmCall("LoadPlayData", saved));
			Assert.True(((PlayDataParam)saved[0]).IsPartsFlag(PS.Buy, R.Eye, 4, 1));
			Assert.Empty(exceptions_);
		}

		// ---- the game's set-up and the scene's objects ----------------------------------------------

		static CharaCreatePartsParam Sample()
		{
			var p = new CharaCreatePartsParam { head_type = 1, name_index = 34 };
			p.parts[0].parts_index = 0;
			p.parts[0].color_index = 3;
			p.parts[1] = new CharaCreatePartsParam.PartsParam
			{
				parts_index = 12, unique_flags = 1, rotate_index = -7, x_index = 5, y_index = -19, scale_index = 4, color_index = 1
			};
			return p;
		}

		// CharaCreateDataManager and SaveDataManager are internal to the game.
		static object Ccdm(string method, params object[] args) => GAME.GetType("app.CharaCreateDataManager").GetMethod(method, ANY).Invoke(null, args);

		static CharaCreateDataParam Slot(int index) => (CharaCreateDataParam)Ccdm("GetMyData", index);

		static string Sdm(string field) => (string)GAME.GetType("app.SaveDataManager").GetField(field, ANY).GetValue(null);

		static object SdmCall(string method, params object[] args)
		{
			var type = GAME.GetType("app.SaveDataManager");
			var m = type.GetMethod(method, ANY);
			return m.Invoke(m.IsStatic ? null : type.GetProperty("instance_").GetValue(null), args);
		}

		// The player's coins and free diamonds, saved (the game re-reads diamonds from the save).
		static PlayDataParam SetMoney(uint coin, uint diamond)
		{
			var play = PlayData;
			play.Coin = coin;
			play.DiamondFree = diamond;
			play.DiamondPay = 0;
			SdmCall("Save", false, false);
			return play;
		}

		static int Active => CCS.StateMachine.StateMachine.ActiveTargetKey;

		// An object of the scene's screens (on its canvas).
		static Transform Find(string path) => CCS.UIMng.CanvasMain.Find(path);

		// A tap on a shown button the player can press, then a frame.
		static void Tap(Component c)
		{
			var button = c.GetComponent<Button>();
			Assert.True(button.isActiveAndEnabled && button.interactable, c.name);
			host.Scenes.Tap(button);
			Engine.RunFrame();
		}

		static void Tap(string path) => Tap(Find(path));

		// The icons of a part tab's panel.
		static Transform Icons(string tab) => Find("CharaCreate/PartsFrame/" + tab + "/Icons");

		// The files the set-up and these tests write: the save with its backup, stamps and logs, the slots,
		// the rescue data and the part icon cache.
		static void Clean()
		{
			DeleteSaves();
			if(Directory.Exists(CharaCreateUtil.ICON_CACHE_PATH))
			{
				Directory.Delete(CharaCreateUtil.ICON_CACHE_PATH, true);
			}
			Resources.ClearRegistered();
			CP.NewOpenParts.Clear();
		}

		// The game's set-up (the host's scene table).
		static void Boot()
		{
			host.Scenes.LoadSetup();
			Engine.RunFrames(2);
		}

		// Slot 0 opened for editing as the character select's edit button does (its tutorial seen unless asked).
		static void OpenScene(bool boot = true, bool tutorial_seen = true)
		{
			if(boot)
			{
				Boot();
			}
			if(tutorial_seen)
			{
				SdmCall("SetTutorialFlag", (int)Tutorials.CharaCreate);
			}
			GameManager.GameParam.SetEditCharaCreateIndex(0);
			Engine.Run(() => GameManager.ChangeScene(SceneTags.CharacterCreate));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.CharacterCreate));
			Engine.RunFrames(3);
			Assert.Equal((int)St.CharaCreate, Active);
		}

		// The hair tab opened and an owned hair tapped.
		static void EquipHair(int hair)
		{
			Tap("CharaCreate/Tabs/HairTab");
			int owned = Enumerable.Range(0, hair + 1).Count(i => PlayData.IsPartsBuyFlagIgnoreColorVariation(PS.Buy, R.Hair, i));
			Tap(Icons("Hair").GetChild(owned - 1));
			Assert.Equal(hair, CCS.Param.parts[(int)HAIR].parts_index);
			Assert.Equal(HAIR, CCS.SelectedTab);
			Assert.Equal(R.Hair, CCS.SelectedParts.SharedInfo.region);
		}
	}
}
