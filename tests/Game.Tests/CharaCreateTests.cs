using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using app;
using app.create;
using UnityEngine;
using UnityEngine.SceneManagement;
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
	// J30-J31: avatar data and the character-create scene. The game's set-up (host's Setup) runs first; the
	// CharacterCreate scene, the part prefabs and the price dialog are built as the scene and prefab files
	// would hold them.
	public class CharaCreateTests : IDisposable
	{
		static readonly Assembly GAME = typeof(GameManager).Assembly;
		const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
		static readonly string SLOT_PATH = Sdm("BASE_PATH") + "/" + Util.StringToUInt32("CharaCreateDatas") + ".bin";
		const Tab HAIR = Tab.Hair;

		Transform prefabs_;
		CharaCreateUIPrefabs ui_;
		UICharaCreatePartsSelectPanel head_panel_, hair_panel_;
		UICharaCreateNameSelect name_select_;
		UICharaCreatePartsShopTab timed_tab_, daily_tab_;
		SelectPricedUI color_confirm_;
		ConfrimationUI price_confirm_;

		public CharaCreateTests() => Clean();

		public void Dispose()
		{
			Engine.Reset();
			Clean();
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
			Cryptography.Save(SLOT_PATH, Util.GetStrRand(), "{\"MyDatas\":" + LitJsonMapper.ToJson(three) + "}");
			Assert.True((bool)Ccdm("Load"));
			Assert.Equal(1, (int)Ccdm("GetMyDataNum"));
			Assert.True(Slot(0).Param.Equal(param));
		}

		// J31: a body and a hair are equipped from their panels, the hair is moved, scaled, turned and
		// mirrored, and the Complete state keeps the character in its slot: a new session edits it again.
		[Fact]
		public void CreateEditAndKeepInSlot()
		{
			OpenScene();
			Click(Icons(head_panel_).GetChild(1));
			Assert.Equal(0, CCS.Param.parts[0].parts_index);
			Assert.Equal(1, CCS.Param.head_type);
			Assert.Equal("head_0001", CCS.BaseBody.HeadParts.gameObject.name);
			EquipHair(3);
			Assert.StartsWith("Hair_0003", CCS.BaseBody.FindParts(HAIR).gameObject.name);
			var scene = CCS.instance_;
			scene.PartsRightMoveIndex();
			scene.PartsRightMoveIndex();
			scene.PartsUpScaleIndex();
			scene.PartsLeftRotationIndex();
			scene.PartsReverse();
			var mesh = CCS.SelectedParts.transform.GetChild(0);
			Assert.Equal(Prop.MoveXRanks()[2], mesh.localPosition.x, 4);
			Assert.Equal(-1.1f, mesh.localScale.x, 4);
			Assert.Equal(10f, mesh.localEulerAngles.z, 3);

			CCS.StateMachine.ChangeStateCompleteStack();
			Engine.RunFrames(2);
			var kept = CCS.Param.Clone();
			Assert.True(Slot(0).Param.Equal(kept));

			OpenScene();
			Assert.True(CCS.Param.Equal(kept));
			Assert.Equal(1, CCS.Param.head_type);
			Assert.True(CCS.Param.parts[(int)HAIR].IsEnableFlag(CharaCreatePartsParam.PartsParam.UniqueFlags.REVERSE_SCALE));
			Assert.NotNull(CCS.BaseBody.FindParts(HAIR));
		}

		// Each move, scale and turn stops at the end of its ranks, reset clears them with the mirror, a tab
		// with no part takes no edit, tapping the worn hair takes it off, and no edit reaches the slot before
		// Complete.
		[Fact]
		public void EditsStayWithinRanks()
		{
			OpenScene();
			Click(Icons(head_panel_).GetChild(2));
			EquipHair(8);
			var scene = CCS.instance_;
			var p = CCS.Param.parts[(int)HAIR];
			int x = Prop.MoveXRanks().Length - 1, y = Prop.MoveYRanks().Length - 1;
			int s = Prop.ScaleRanks().Length - 1, r = Prop.RotationRanks().Length - 1;
			for(int i = 0; i < 40; ++i)
			{
				scene.PartsRightMoveIndex(); scene.PartsUpMoveIndex(); scene.PartsUpScaleIndex(); scene.PartsLeftRotationIndex();
			}
			Assert.Equal(new[] { x, y, s, r }, new int[] { p.x_index, p.y_index, p.scale_index, p.rotate_index });
			for(int i = 0; i < 80; ++i)
			{
				scene.PartsLeftMoveIndex(); scene.PartsDownMoveIndex(); scene.PartsDownScaleIndex(); scene.PartsRightRotationIndex();
			}
			Assert.Equal(new[] { -x, -y, -s, -r }, new int[] { p.x_index, p.y_index, p.scale_index, p.rotate_index });
			Assert.Equal(1f - Prop.ScaleRanks()[s].y, CCS.SelectedParts.transform.GetChild(0).localScale.y, 4);
			scene.PartsReverse();
			scene.PartsResetIndex();
			Assert.Equal(new[] { 0, 0, 0, 0, 0 }, new int[] { p.x_index, p.y_index, p.scale_index, p.rotate_index, p.unique_flags });

			CCS.ChangeTab(Tab.Eye);
			scene.PartsRightMoveIndex();
			Assert.Equal(0, CCS.Param.parts[(int)Tab.Eye].x_index);

			CCS.ChangeTab(HAIR);
			Click(Icons(hair_panel_).GetChild(5));
			Assert.Equal(-1, CCS.Param.parts[(int)HAIR].parts_index);
			Assert.True(CCS.BaseBody.FindParts(HAIR) == null);
			Assert.True(Slot(0).Param.IsNull());
		}

		// A part of every region goes on the body: it knows its region, hangs on its node (head or body) and
		// wears an owned colour.
		[Fact]
		public void EveryRegionIsEquipped()
		{
			OpenScene();
			Click(Icons(head_panel_).GetChild(0));
			for(var tab = Tab.Hair; tab < Tab.Max; ++tab)
			{
				var region = CharaCreatePartsParam.GetTabsToRegion(tab);
				int index = Enumerable.Range(0, 32).First(i => PlayData.IsPartsBuyFlagIgnoreCozenmeNextion(PS.Buy, region, i));
				CCS.ChangeParts(tab, index, -1);
				var part = CCS.BaseBody.FindParts(tab);
				Assert.Equal(region, part.SharedInfo.region);
				Assert.Equal(index, part.SharedInfo.parts_index);
				var node = region == R.Clothes ? CharaCreatePartsParentNodes.Body : CharaCreatePartsParentNodes.Head;
				Assert.Same(CCS.BaseBody.GetPartsParentNode(node), part.transform.parent.gameObject);
				Assert.True(PlayData.IsPartsFlag(PS.Buy, region, index, CCS.Param.parts[(int)tab].color_index));
			}
		}

		// An unowned colour opens the buy dialog: paid with coins or diamonds it is unlocked and can be worn;
		// without enough coins nothing happens, without enough diamonds the diamond shop opens.
		[Theory]
		[InlineData(false, true)]
		[InlineData(false, false)]
		[InlineData(true, true)]
		[InlineData(true, false)]
		public void UnownedColourIsBought(bool diamond, bool can_pay)
		{
			OpenScene();
			var play = SetMoney(!diamond && can_pay ? 1000u : 100u, diamond && !can_pay ? 0u : 5u);
			Click(Icons(head_panel_).GetChild(0));
			EquipHair(3);
			var icons = CCS.UIMng.UIMain.CharaViewer;
			Click(icons.GetChild(2));
			Engine.RunFrames(2);
			Assert.Equal((int)St.BuyColorConfirm, Active);
			Assert.Equal(0, CCS.Param.parts[(int)HAIR].color_index);

			if(diamond) color_confirm_.ComputePriceDiamond(); else color_confirm_.ComputePriceCoin();
			Assert.Equal(can_pay, price_confirm_.Enable);
			if(can_pay)
			{
				price_confirm_.OnDecide();
				Engine.RunFrames(2);
				Assert.Equal(diamond ? 2u : 700u, diamond ? play.Diamond : play.Coin);
				Assert.Equal((int)St.BuyEvent, Active);
				CCS.StateMachine.ChangeStatePop2();
				Engine.RunFrames(2);
				Click(icons.GetChild(2));
				Assert.Equal(2, CCS.Param.parts[(int)HAIR].color_index);
			}
			else
			{
				Engine.RunFrames(2);
				Assert.Equal((int)(diamond ? St.DiamondShop : St.BuyColorConfirm), Active);
				Assert.Equal(diamond ? 0u : 100u, diamond ? play.Diamond : play.Coin);
			}
			Assert.Equal(can_pay, play.IsPartsFlag(PS.Buy, R.Hair, 3, 2));
		}

		// A name is picked on the name screen: the Hiragana tab finds the same name, a word and a name are
		// chosen (a button with no name there is ignored), OK writes the name and the Complete state keeps it.
		[Fact]
		public void NameIsPickedAndKept()
		{
			OpenScene();
			Click(Icons(head_panel_).GetChild(0));
			CCS.StateMachine.ChangeStateNameSelectStack();
			Engine.RunFrames(3);
			var text = name_select_.GetComponentsInChildren<Text>().First(t => t.gameObject.name == "Selected");
			Assert.Equal("Aoi", text.text);
			Click(Field<UICellItems>(name_select_, "language_tab_").Items[0]);
			Assert.Equal("あおい", text.text);
			int word = Array.IndexOf(CP.GetWordsInfo(NL.Hiragana).head_words, 'さ');
			Click(Field<UICellItems>(name_select_, "word_tab_").Items[word]);
			Click(Field<UICellItems>(name_select_, "name_tab_").Items[0]);
			Assert.Equal("さくら", text.text);
			Click(Field<UICellItems>(name_select_, "name_tab_").Items[1]);
			Assert.Equal("さくら", text.text);
			name_select_.OKButtonPressed();
			Engine.RunFrames(2);
			Assert.Equal((int)St.CharaCreate, Active);
			Assert.Equal("さくら", CharaCreateUtil.GetCharaNameForIndex(CCS.Param.name_index));

			CCS.StateMachine.ChangeStateCompleteOverWrite();
			Engine.RunFrames(2);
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
			CCS.StateMachine.ChangeStatePartsShopStack();
			Engine.RunFrames(3);
			var daily = Field<CharaCreatePartsSharedInfo[]>(daily_tab_, "shop_parts_");
			Assert.Equal(3, daily.Length);
			Assert.All(daily, d => Assert.True(play.IsPartsFlag(PS.Close, d.region, d.parts_index, d.color_index)));
			var items = Field<RectTransform>(timed_tab_, "items_parent_");
			Assert.Equal(1, items.childCount);
			Click(items.GetChild(0));
			Assert.StartsWith("Eye_0004", CCS.ShopParts.gameObject.name);
			var shop = CCS.UIMng.PartsShop;

			shop.PressBuySelectedItem_Diamond();
			Engine.RunFrames(2);
			Assert.Equal((int)St.DiamondShop, Active);
			CCS.StateMachine.ChangeStatePop();
			Engine.RunFrames(2);

			shop.PressBuySelectedItem_Coin();
			Assert.True(price_confirm_.Enable);
			price_confirm_.OnDecide();
			Engine.RunFrames(2);
			Assert.Equal(700u, play.Coin);
			Assert.True(play.IsPartsFlag(PS.Buy, R.Eye, 4, 1));
			Assert.False(items.GetChild(0).gameObject.activeSelf);
			Assert.True(CCS.ShopParts == null);
			Assert.NotNull(CP.FindNewOpenParts(R.Eye, 4, 1));
			Assert.Equal((int)St.BuyEvent, Active);
			var saved = new object[] { null, false, true, false };
			Assert.True((bool)SdmCall("LoadPlayData", saved));
			Assert.True(((PlayDataParam)saved[0]).IsPartsFlag(PS.Buy, R.Eye, 4, 1));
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

		// A press on a button the player can press.
		static void Click(Component c)
		{
			var button = c.GetComponent<Button>();
			Assert.True(button.interactable);
			button.onClick.Invoke();
		}

		static Transform Icons(UICharaCreatePartsSelectPanel panel) => Field<RectTransform>(panel, "parts_parent_node_");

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

		void Boot()
		{
			Engine.Reset();
			SceneManager.ClearScenes();
			Resources.ClearRegistered();
			BuildPrefabs();
			host.Scenes.Register();
			SceneManager.AddScene(SceneTags.CharacterCreate.ToString(), BuildScene);
			SceneManager.LoadScene("Setup");
			Engine.RunFrames(2);
			// the price dialog of the game's canvas
			var dialog = Go("ConfirmPriceUI", GameManager.GameCanvas_.transform, typeof(ConfrimationUI), typeof(PricedUI));
			host.Scenes.SetField(dialog.GetComponent<PricedUI>(), "price_number_", Add<NumberText>("Price", dialog.transform));
			price_confirm_ = GameManager.GameCanvas_.ConfirmPriceUI = dialog.GetComponent<ConfrimationUI>();
		}

		// Slot 0 opened for editing as the character select's edit button does (its tutorial seen).
		void OpenScene(bool boot = true)
		{
			if(boot)
			{
				Boot();
			}
			SdmCall("SetTutorialFlag", (int)Tutorials.CharaCreate);
			GameManager.GameParam.SetEditCharaCreateIndex(0);
			GameManager.ChangeScene(SceneTags.CharacterCreate);
			Assert.True(Engine.RunUntil(() => CCS.instance_ != null && CCS.Param != null, 30));
			Engine.RunFrames(3);
			Assert.Equal((int)St.CharaCreate, Active);
		}

		// The hair tab opened and an owned hair tapped.
		void EquipHair(int hair)
		{
			head_panel_.gameObject.SetActive(false);
			hair_panel_.gameObject.SetActive(true);
			Engine.RunFrame();
			int owned = Enumerable.Range(0, hair + 1).Count(i => PlayData.IsPartsBuyFlagIgnoreCozenmeNextion(PS.Buy, R.Hair, i));
			Click(Icons(hair_panel_).GetChild(owned - 1));
			Assert.Equal(hair, CCS.Param.parts[(int)HAIR].parts_index);
			Assert.Equal(HAIR, CCS.SelectedTab);
			Assert.Equal(R.Hair, CCS.SelectedParts.SharedInfo.region);
		}

		static GameObject Go(string name, Transform parent, params Type[] types)
		{
			var go = new GameObject(name, types);
			go.transform.SetParent(parent, false);
			return go;
		}

		static T Add<T>(string name, Transform parent, params Type[] types) where T : Component
		{
			return Go(name, parent, types.Concat(new[] { typeof(RectTransform), typeof(T) }).ToArray()).GetComponent<T>();
		}

		GameObject Prefab(string path, string name, params Type[] types)
		{
			var go = Go(name, prefabs_, types);
			Resources.Register(path, go);
			return go;
		}

		// The prefabs, kept under an inactive holder: every part (a mesh with a colour-lookup texture first,
		// its colours), the bodies with their part nodes and motions, the heads, the capture rig, the digits
		// of the price labels and the UI icons.
		void BuildPrefabs()
		{
			prefabs_ = new GameObject("Prefabs").transform;
			prefabs_.gameObject.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(prefabs_.gameObject);
			Prefab("char/create/common/char_create_head", "char_create_head");
			Prefab("char/create/common/char_create_head_hair_parts", "char_create_head_hair_parts");
			Prefab("char/create/common/body_base", "body_base", typeof(Animator));
			for(int region = 0; region < (int)R.Max; ++region)
			{
				var r = (R)region;
				bool body = r == R.Body, clothes = r == R.Clothes;
				for(int i = 0; i < (body ? 4 : clothes ? 1 : 32); ++i)
				{
					string name = r + "_" + i.ToString("D4");
					var part = Prefab("char/create/" + r + "/" + (body ? name + "/" : "") + name, name);
					var mesh = Go("mesh", part.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
					mesh.sharedMaterial = new Material { mainTexture = new Texture2D(2, 2) };
					var property = part.AddComponent<CharaCreateParts>().Property;
					property.parent_node_ = body || clothes ? CharaCreatePartsParentNodes.Body : CharaCreatePartsParentNodes.Head;
					property.enable_reverse_ = true;
					property.color_variation_ = Enumerable.Range(0, body || clothes ? 8 : 4)
						.Select(c => new Prop.CozenmeNextions { colors = new[] { new Color(c / 8f, 0.5f, 1f, 1f) } }).ToArray();
					if(body)
					{
						var origin = Go("origin", part.transform);
						Go("parts_body", Go("body", origin.transform).transform);
						Go("parts_head", Go("head", origin.transform).transform);
						Set(part.AddComponent<CharaCreatePartsBody>(), "origin_node_", origin, "body_type_", (CharaCreatePartsParam.BodyType)i);
						string anim = "body_" + i.ToString("D4");
						Resources.Register("char/create/body/" + anim + "/" + anim + "_characreate", new AnimatorControllerStandIn(anim)
							.AddState("Stand1", "Stand1Trigger").AddState("Move", "MoveTrigger").AddState("BonusResult", "BonusResultTrigger"));
					}
				}
			}
			for(int i = 0; i < 2; ++i)
			{
				var head = Prefab("char/create/common/head/head_" + i.ToString("D4"), "head", typeof(CharaCreatePartsHead));
				Go("mesh", head.transform, typeof(MeshRenderer));
			}
			var capture = Prefab("Enviroment/ModelCapturePreset", "Capture", typeof(ModelCaptureProoperty)).GetComponent<ModelCaptureProoperty>();
			capture.capture_camera_ = Go("camera", capture.transform, typeof(Camera)).GetComponent<Camera>();
			capture.model_parent_ = Go("model", capture.transform).transform;
			capture.bill_board_background_ = Go("bg", capture.transform, typeof(CameraBillboard)).GetComponent<CameraBillboard>();
			capture.bill_board_background_.Camera = capture.capture_camera_;

			var sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
			ui_ = ScriptableObject.CreateInstance<CharaCreateUIPrefabs>();
			ui_.PartsSelectIconBase = Add<Button>("Icon", prefabs_, typeof(Image)).gameObject;
			ui_.PartsSelectIconClose = Add<Image>("Close", prefabs_).gameObject;
			ui_.CharaViewerColorIcon = Add<Button>("Color", prefabs_, typeof(Image)).gameObject;
			ui_.NewIcon = Add<Image>("New", prefabs_).gameObject;
			ui_.PartsRegionSprites = Enumerable.Repeat(sprite, 14).ToArray();
			ui_.ColorViewerOpened = ui_.ColorViewerClosed = ui_.ModelMotionPlay = ui_.ModelMotionStop = sprite;
		}

		// The CharacterCreate scene: its state machine (a state a screen), then the scene controller with the
		// model view, the UI manager, the head and hair panels and the colour, name and shop screens.
		void BuildScene()
		{
			var machine_go = new GameObject("CharacterCreateStateMachine");
			var controller = new AnimatorControllerStandIn("CharacterCreateStateMachine").AddState("Entry", null);
			machine_go.AddComponent<Animator>().runtimeAnimatorController = controller;
			var machine = machine_go.AddComponent<UIStateMachine>();
			var ccsm = Set(machine_go.AddComponent<CharacterCreateStateMachineBase>(), "setup_state_", St.CharaCreate);
			machine.fake_dictionary_ = new List<UIStateMachine.ValuePair>();

			var root = new GameObject(SceneTags.CharacterCreate.ToString());
			root.AddComponent<app.Scene>().tag_ = SceneTags.CharacterCreate;
			var scene = root.AddComponent<CharaCreateScene>();
			var canvas = Go("Canvas", root.transform, typeof(RectTransform)).transform;
			var screens = new Dictionary<St, Transform>();
			foreach(St state in Enum.GetValues(typeof(St)).Cast<St>().Where(s => s != St.Max))
			{
				controller.AddState(state.ToString(), state + "Trigger", ScriptableObject.CreateInstance<UIState>());
				screens[state] = state == St.Setup ? null : Go(state.ToString(), canvas, typeof(RectTransform)).transform;
				screens[state]?.gameObject.SetActive(false);
				machine.fake_dictionary_.Add(new UIStateMachine.ValuePair((int)state, screens[state]?.gameObject));
			}

			var main = screens[St.CharaCreate];
			var ui_main = Set(Add<UICharaCreateMain>("UIMain", main), "cursor_image_", Add<Image>("Cursor", main).transform,
				"chara_viewer", Go("Viewer", main, typeof(RectTransform)).transform, "reverse_button_", Add<Button>("Reverse", main).transform);
			head_panel_ = Panel(main, R.Head, Tab.Body);
			hair_panel_ = Panel(main, R.Hair, HAIR);
			hair_panel_.gameObject.SetActive(false);

			var dialog = Go("Dialog", screens[St.BuyColorConfirm], typeof(RectTransform), typeof(ConfrimationUI)).transform;
			color_confirm_ = Set(dialog.gameObject.AddComponent<SelectPricedUI>(), "icon_", Add<Image>("Icon", dialog),
				"price_button_coin_", Add<Button>("Coin", dialog, typeof(Image)),
				"price_number_coin_", Add<NumberText>("CoinPrice", dialog), "price_number_diamond_", Add<NumberText>("DiamondPrice", dialog),
				"price_label_coin_", PriceLabelDef.PRICE_CHARA_CREATE_PARTS_COLOR_COM.ToString(),
				"price_label_diamond_", PriceLabelDef.PRICE_CHARA_CREATE_PARTS_COLOR_COM_DIA.ToString());
			var buy_event = screens[St.BuyEvent];
			var shop_go = screens[St.PartsShop];
			var shop = Set(shop_go.gameObject.AddComponent<UICharaCreatePartsShop>(), "parts_icon_", Add<Image>("Icon", shop_go),
				"vanish_text_", Add<Text>("Vanish", shop_go), "vanish_timer_text_", Add<Text>("Timer", shop_go),
				"price_diamond_text_", Add<NumberText>("Diamond", shop_go), "price_coin_text_", Add<NumberText>("Coin", shop_go),
				"shop_buttons_", Go("Buttons", shop_go, typeof(RectTransform)).transform, "buy_coin_button_", Add<Button>("BuyCoin", shop_go, typeof(Image)));
			timed_tab_ = ShopTab(shop_go, "TimedTab", Add<Text>("Rescue", shop_go).transform);
			daily_tab_ = ShopTab(shop_go, "DailyTab", null);

			var names = screens[St.NameSelect];
			name_select_ = Set(names.gameObject.AddComponent<UICharaCreateNameSelect>(),
				"language_tab_", Cells(names, "Language", 3), "word_tab_", Cells(names, "Word", 0),
				"name_tab_", Cells(names, "Name", 0), "selected_name_ui_", Add<Text>("Selected", names),
				"word_tab_scroll_", Add<Scrollbar>("WordScroll", names), "name_tab_scroll_", Add<Scrollbar>("NameScroll", names));

			var model = Set(Go("ModelView", root.transform, typeof(CharaCreateModelView)).GetComponent<CharaCreateModelView>(),
				"target_camera_", Go("Camera", root.transform, typeof(Camera)).GetComponent<Camera>());
			var manager = Set(Go("UIManager", root.transform, typeof(UIManager)).GetComponent<UIManager>(), "ui_main_", ui_main, "canvas_main_", canvas,
				"tutorial_root_", Go("Tutorial", canvas, typeof(RectTransform)).transform, "parts_shop_", shop, "buy_color_confirm_ui_", color_confirm_,
				"buy_event_ui_", Set(buy_event.gameObject.AddComponent<UICharaCreateBuyEvent>(), "base_image_", Add<Image>("Image", buy_event)),
				"change_motion_", Add<Image>("Motion", canvas));
			Set(scene, "state_machine_", ccsm, "main_state_machine_", ccsm, "model_view_", model, "ui_prefabs_", ui_, "ui_mng_", manager);
		}

		UICharaCreatePartsSelectPanel Panel(Transform parent, R region, Tab tab)
		{
			var panel = Add<UICharaCreatePartsSelectPanel>("Panel" + tab, parent);
			return Set(panel, "region_", region, "tab_", tab, "parts_parent_node_", Go("Icons", panel.transform, typeof(RectTransform)).transform);
		}

		// A shop tab: the timed list (with its rescue text) or the day's list.
		static UICharaCreatePartsShopTab ShopTab(Transform parent, string name, Transform rescue_text)
		{
			var tab = Add<UICharaCreatePartsShopTab>(name, parent);
			return Set(tab, "items_parent_", Go("Items", tab.transform, typeof(RectTransform)).transform,
				"item_soldout_", Add<Text>("SoldOut", tab.transform).transform, "rescue_text_", rescue_text);
		}

		// A row of cells cloned from a cell (a button with its label).
		static UICellItems Cells(Transform parent, string name, int count)
		{
			var go = Go(name, parent, typeof(RectTransform));
			var cell = Add<Button>("Cell", go.transform, typeof(Image));
			Add<Text>("Label", cell.transform);
			var cells = Set(go.AddComponent<UICellItems>(), "cell_prefab_", cell.transform,
				"content_", Go("Content", go.transform, typeof(RectTransform)).transform);
			cells.ITEM_COUNT = count;
			return cells;
		}
	}
}
