using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using app;
using app.main;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestScenes;

namespace Game.Tests
{
	// Rescue (J28-J29): the rescue's timers and standby queue in stage select, and the demo after a
	// rescue stage. RescueManager, SaveDataManager and CharaCreateDataManager are internal: reached by name.
	public class RescueTests : IDisposable
	{
		const BindingFlags ALL = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
		static readonly Assembly game_ = typeof(GameManager).Assembly;
		static readonly string[] SAVE_FILES = { "94be7e5ba801cc42.bin", "10f42ac3d038a8a3.bin", "a0bd545a02b8f274.bin",
			"7b538dd5a4500f1f.bin", Util.StringToUInt32("RescueDatas") + ".bin", Util.StringToUInt32("CharaCreateDatas") + ".bin" };

		public RescueTests()
		{
			DeleteSaves();
		}

		public void Dispose()
		{
			if(NetworkManager.LoggedIn)
			{
				Engine.Run(() => NetworkManager.Logout());
			}
			Facebook.Unity.FacebookStandIn.Reset();
			Engine.Reset();
			DeleteSaves();
		}

		// ---- J28 ---------------------------------------------------------------------------------

		// J28: with the rescue open, the stage map fills the standby queue from the server, offers the
		// rescue on the player's stage and it appears (its map icon shows who waits); two hours with the
		// game closed count down its 24 hours (map icon, menu bar panel), 23 more end it, and the finish
		// dialog starts the wait.
		[Fact]
		public void RescueAppearsCountsDownAndFinishes()
		{
			StartGame();
			OpenRescue(8);
			var other = ServerChara("o1", 3).ParseId;
			var stage = BuildStageSelect();
			Assert.Contains(other, FillQueue().ConvertAll(c => c.ParseId));
			Assert.Equal(string.Format(TextManager.GetText("MSG_UI_RESCUE_START"), 9), Offer().message_text_.GetTextObjString());
			Decide(Offer());
			Assert.Equal(8, (int)Rescue("RescueStageIdx"));
			Assert.NotNull(Rescue("RescueCharaSprite"));
			var chara = (CharaCreateDataParam)Rescue("RescueCharaData");
			Tap("RescueIcon(Clone)/InfoButton");
			Assert.Equal(CharaCreateUtil.GetCharaNameForIndex(chara.Param.name_index), Field<Text>(stage.rescue_info_ui_, "chara_name_").text);

			PassOffline(TimeSpan.FromHours(2));
			stage = BuildStageSelect();
			var icon = Field<RescueIcon>(stage.stage_select_ui_, "rescue_icon_");
			Assert.Equal(21, Field<NumberText>(icon, "number_hour").Value);
			Assert.Equal(59, Field<NumberText>(icon, "number_min").Value);
			Assert.Same(Rescue("RescueCharaSprite"), icon.CachedImage.sprite);
			var panel = OpenMenuBarRescue(stage);
			Assert.True(Field<GameObject>(panel, "rescueing_menu_").activeSelf);
			Assert.StartsWith("21:59:", Field<Text>(panel, "rescueing_menu_time_").text);
			Assert.Equal(chara.ParseId, ((CharaCreateDataParam)Rescue("RescueCharaData")).ParseId);

			PassOffline(TimeSpan.FromHours(23));
			stage = BuildStageSelect();
			Assert.True(Engine.RunUntil(() => Offer().Enable, 10));
			Assert.Equal(TextManager.GetText("MSG_UI_RESCUE_FINISH"), Offer().message_text_.GetTextObjString());
			Decide(Offer());
			Assert.False((bool)Rescue("HasRescue"));
			Assert.Equal(-1, (int)Rescue("RescueStageIdx"));
			panel = OpenMenuBarRescue(stage);
			Assert.True(Field<GameObject>(panel, "rescue_wait_menu_").activeSelf);
			Assert.True(Field<Image>(panel, "rescue_wait_time_chk_off_").gameObject.activeSelf);
			Assert.False(Field<Image>(panel, "rescue_wait_time_chk_on_").gameObject.activeSelf);
			var force = Field<Button>(panel, "rescue_wait_force_apper_btn_");
			Assert.False(force.interactable);
			Assert.Equal(Color.gray, force.GetComponent<Image>().color);
		}

		// Past the rescue's stage with the rescue tutorial not yet seen, the map shows it and offers
		// nothing meanwhile; seen, its request brings the offer at once. A rescue is offered only while
		// stage select takes input, with no rescue present, and after the appear wait, which a request
		// skips.
		[Fact]
		public void RescueIsOfferedOnlyWhenOpenIdleAndAfterTheWait()
		{
			StartGame();
			((PlayDataParam)Get("app.SaveDataManager", "PlayData")).CurrentStageIdx = 8;
			Call(Get("app.SaveDataManager", "instance_"), "SetTutorialFlag", (int)Tutorials.CharaCreate);
			var stage = BuildStageSelect();
			Assert.True(Engine.RunUntil(() => stage.tutorial_ui_.Enable, 30));
			Engine.RunFrames(5);
			Assert.False(Offer().Enable);
			Assert.True((bool)Rescue("IsEmptyRescueCharaDataStandbyQueue"));
			foreach(var guard in new[] { Field<RectTransform>(stage, "unselectable_").gameObject, Field<GameObject>(stage, "login_bonus_guard_") })
			{
				guard.SetActive(true);
				Engine.RunFrames(5);
				Assert.True((bool)Rescue("IsEmptyRescueCharaDataStandbyQueue"));
				guard.SetActive(false);
			}
			Tap(stage.tutorial_ui_.GetComponentInChildren<Tutorial>(), "ui_close_button_");
			Assert.True((bool)Rescue("HasRescueRequest"));
			AppearRescue(stage);
			Assert.False((bool)Rescue("HasRescueRequest"));
			Engine.RunFrames(5);
			Assert.False(Offer().Enable);

			Rescue("FailureRescue");
			Assert.True((bool)Rescue("HasRestAppareTime"));
			Engine.RunFrames(5);
			Assert.False(Offer().Enable);
			Rescue("RequestAppearRescue");
			AppearRescue(stage);
			Assert.False((bool)Rescue("HasRescueRequest"));
		}

		// Up to stage index 9 the rescue waits on the player's stage; past it, on one of the next two
		// normal stages within the unlocked block of 50, else on a normal stage already played.
		[Theory]
		[InlineData(5, 5, 5)]
		[InlineData(40, 41, 42)]
		[InlineData(49, 1, 47)]
		public void RescueStageFollowsThePlayersStage(int current, int min, int max)
		{
			StartGame();
			OpenRescue(current);
			AppearRescue(BuildStageSelect());
			int idx = (int)Rescue("RescueStageIdx");
			Assert.InRange(idx, min, max);
			Assert.Equal(MainStageParam.RuleType.EnemyDestroy, GameManager.instance_.GetStageParamRule((uint)idx));
		}

		// The standby queue takes friends' characters first, up to 8; then others' while there is
		// room, and presets for the rest; never the player's own or an empty one. The rescue info
		// names a friend's character's owner.
		[Fact]
		public void StandbyQueueTakesFriendsOthersAndPresets()
		{
			StartGame();
			OpenRescue(8);
			LogIn();
			var friends = new List<string>();
			for(int i = 0; i < 9; ++i)
			{
				friends.Add(ServerChara("f1", (uint)i).ParseId);
			}
			ServerChara("o1", 20);
			var stage = BuildStageSelect();
			var queue = FillQueue();
			Assert.Equal(8, queue.Count);
			Assert.All(queue, c => Assert.Contains(c.ParseId, friends));
			AppearRescue(stage);
			Tap("RescueIcon(Clone)/InfoButton");
			Assert.True(Field<Text>(stage.rescue_info_ui_, "player_name_").gameObject.activeSelf);
			Assert.Equal("Friend One", Field<Text>(stage.rescue_info_ui_, "player_name_").text);

			StartGame();
			OpenRescue(8);
			LogIn();
			var manager = game_.GetType("app.CharaCreateDataManager");
			var mine = (CharaCreateDataParam)Call(manager, "GetMyData", 0);
			mine.Param.parts[0].parts_index = 1;
			Engine.Run(() => Call(manager, "SaveMyDatasForServer"));
			Assert.True(Engine.RunUntil(() => !string.IsNullOrEmpty(mine.ParseId), 60));
			var empty = ServerChara("o2", 3, -1).ParseId;
			var f1 = ServerChara("f1", 1).ParseId;
			var o1 = ServerChara("o1", 2).ParseId;
			BuildStageSelect();
			var ids = FillQueue(f1, o1).ConvertAll(c => c.ParseId);
			Assert.DoesNotContain(mine.ParseId, ids);
			Assert.DoesNotContain(empty, ids);
			Assert.Contains(null, ids);
		}

		// The rescue's stage (its icon, then play) sends its character into the main game, another stage
		// does not; a game killed while that stage was played counts as a failure on the next start (its
		// queue kept); clearing it ends it.
		[Fact]
		public void RescueFailsWhenTheGameIsKilledAndEndsOnClear()
		{
			StartGame();
			OpenRescue(8);
			AppearRescue(BuildStageSelect());
			var chara = (CharaCreateDataParam)Rescue("RescueCharaData");
			var queued = Queue().Count;
			Play(8);
			Assert.Same(chara, GameManager.GameParam.RescueCharaData);
			Call(Get("app.SaveDataManager", "instance_"), "StageStart", 8, GameParameter.PlayMode.Battle);

			StartGame(false);
			Assert.False((bool)Rescue("HasRescue"));
			Assert.True((bool)Rescue("HasRestAppareTime"));
			Assert.Equal(queued, Queue().Count);

			Rescue("RequestAppearRescue");
			AppearRescue(BuildStageSelect());
			Play(7);
			Assert.Null(GameManager.GameParam.RescueCharaData);
			chara = (CharaCreateDataParam)Rescue("RescueCharaData");
			var save = Get("app.SaveDataManager", "instance_");
			GameManager.GameParam.SetRescueCharaData(chara);
			Call(save, "StageStart", 8, GameParameter.PlayMode.Battle);
			Call(save, "StageClear", 8, 100, 1, 0, 0u, PlayerID.None, GameParameter.PlayMode.Battle, chara);
			Assert.False((bool)Rescue("HasRescue"));
			StartGame(false);
			Assert.False((bool)Rescue("HasRescue"));
			Assert.False((bool)Get(Rescue("RescueInfo"), "MainGamePlaying"));
		}

		// ---- J29 ---------------------------------------------------------------------------------

		// J29: the rescue's stage played from the map and won (its cage broken, the captive freed), the demo
		// plays (its start-up commands show both characters), then the photo screen: the photo calls the
		// device's screen capture, the frame shows the date and the names, finish gives the reward (a closed
		// part the rescued character wears) and the demo hands over to the result, which returns to the map.
		[Fact]
		public void RescueDemoTakesPhotoShowsFrameGivesRewardAndFinishes()
		{
			StartGame();
			OpenRescue(8);
			for(int i = 0; i < 8; ++i)
			{
				ServerChara("o1", 7, 1, CharaCreatePartsRegion.Hair, 5);
			}
			AppearRescue(BuildStageSelect());
			var demo = ClearRescueStage();
			Assert.True(Engine.RunUntil(() => demo.gameObject.activeSelf, 200));
			var player = demo.GetChild("PlayerChara").gameObject;
			var rescued = demo.GetChild("RescueChara").gameObject;
			Assert.False(player.activeSelf || rescued.activeSelf);
			Assert.True(Engine.RunUntil(() => player.activeSelf && rescued.activeSelf, 200));
			Assert.Equal(new Vector3(0, 1, -6), demo.GetChild("Camera").localPosition);
			var ui = PhotoScreen(demo);
			Assert.Equal((int)EnumMainGameStateMachine.Rescue, MainGameScene.UIStateMachine_.StateMachine.ActiveTargetKey);

			var before = AIRPlugins.LastCapturePath;
			Tap(ui, "PhotoButton");
			Assert.True(Engine.RunUntil(() => AIRPlugins.LastCapturePath != before, 20));
			Assert.True(File.Exists(AIRPlugins.LastCapturePath));
			Assert.True(Engine.RunUntil(() => Field<Button>(ui, "PhotoButton").gameObject.activeSelf, 600));
			Assert.Equal(1.0f, Time.timeScale);

			Tap(ui, "FrameButton");
			Assert.True(Field<GameObject>(ui, "PhotoFrame").activeSelf);
			Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Field<Text>(ui, "RescueDate").text);
			Assert.Equal(CharaCreateUtil.GetCharaNameForIndex(7), Field<Text>(ui, "RescueCharaName").text);
			Assert.False(Field<Text>(ui, "RescueCharaFriendName").gameObject.activeSelf);

			var play = (PlayDataParam)Get("app.SaveDataManager", "PlayData");
			Assert.False(play.IsPartsOpenFlag(CharaCreatePartsRegion.Hair, 5, 0));
			Tap(ui, "FinishButton", 3);
			var reward = ui.GetComponentInChildren<ConfrimationUI>();
			Assert.True(reward.Enable);
			Assert.Equal(TextManager.GetText("MSG_UI_RESCUE_REWARD_PARTS"), reward.message_text_.GetComponent<Text>().text);
			Assert.NotNull(reward.image_.sprite);
			Decide(reward);
			Assert.Equal(EnumMainGameStateMachine.ResultWin, MainStage.Outcome());
			Assert.True(MainGameScene.EndRescueScene);
			Assert.True(play.IsPartsOpenFlag(CharaCreatePartsRegion.Hair, 5, 0));
			Assert.False(ui.gameObject.activeSelf || demo.gameObject.activeSelf);
			Assert.False((bool)Rescue("HasRescue"));
			Tap("ResultWin/BackButton");
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect));
		}

		// With every part open there is no part to give: the reward is coins (the reward price). The
		// frame names a friend's character's owner.
		[Fact]
		public void RescueRewardFallsBackToCoinsAndTheFrameNamesTheFriend()
		{
			StartGame();
			OpenRescue(8);
			LogIn();
			for(int i = 0; i < 8; ++i)
			{
				ServerChara("f1", 7);
			}
			AppearRescue(BuildStageSelect());
			var ui = PhotoScreen(ClearRescueStage());
			Tap(ui, "FrameButton");
			Assert.True(Field<Text>(ui, "RescueCharaFriendName").gameObject.activeSelf);
			Assert.Equal("Friend One", Field<Text>(ui, "RescueCharaFriendName").text);

			var play = (PlayDataParam)Get("app.SaveDataManager", "PlayData");
			for(int region = 0; region < (int)CharaCreatePartsRegion.Max; ++region)
			{
				for(int i = 0; i < CharaCreateParams.GetPartsAdvanceParam((CharaCreatePartsRegion)region).param.Length; ++i)
				{
					play.SetPartsFlag(PlayDataParam.PartsSaveFlags.Open, (CharaCreatePartsRegion)region, i, 0);
				}
			}
			uint coins = play.Coin;
			Tap(ui, "FinishButton");
			Assert.True(Engine.RunUntil(() => MainGameScene.EndRescueScene, 30));
			Assert.Equal(coins + (uint)PriceManager.GetPriceInfo(PriceLabelDef.PRICE_RESCUE_REWARD_COIN).Value, play.Coin);
			Assert.False(ui.GetComponentInChildren<ConfrimationUI>(true).Enable);
		}

		// The demo's commands: a bad argument or an unknown command changes nothing; only "true"
		// shows; the camera's transform names are matched in any case. The turntable turns with a
		// drag only while the photo screen lets it, not while a photo is taken.
		[Fact]
		public void DemoCommandsAndTurntableFollowTheirRules()
		{
			StartGame();
			OpenRescue(8);
			AppearRescue(BuildStageSelect());
			var demo = ClearRescueStage();
			var ui = PhotoScreen(demo);
			var camera = demo.GetChild("Camera");
			var player = demo.GetChild("PlayerChara").gameObject;
			foreach(var bad in new[] { "SetActive:PlayerChara", "SetActive:Nobody:true", "Jump:PlayerChara", "UserCommand:Nothing", "SetCamera:Zoom:1,1,1", "StopSE:SE_CLAW1" })
			{
				demo.StateCommand(bad);
			}
			Assert.True(player.activeSelf);
			demo.StateCommand("SetActive:PlayerChara:yes");
			Assert.False(player.activeSelf);
			demo.StateCommand("SetCamera:rotation:0,90,0");
			demo.StateCommand("SetCamera:SCALE:2,2,2");
			demo.StateCommand("SetCamera:Position:1,2");
			Assert.Equal(90f, camera.localEulerAngles.y, 3);
			Assert.Equal(new Vector3(2, 2, 2), camera.localScale);
			Assert.Equal(Vector3.zero, camera.localPosition);

			var turntable = demo.GetChild("Rotate");
			Assert.True(Math.Abs(Drag(turntable)) > 1f);
			Tap(ui, "PhotoButton");
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal(0f, Drag(turntable), 2);
			Assert.True(Engine.RunUntil(() => Time.timeScale == 1.0f, 600));
			Assert.True(Math.Abs(Drag(turntable)) > 1f);
		}

		// ---- the game's set-up, the flows the tests start from, and what scenes and prefabs hold ----

		static void DeleteSaves()
		{
			var dir = (string)Get("app.SaveDataManager", "BASE_PATH");
			foreach(var name in SAVE_FILES)
			{
				if(Directory.Exists(dir))
				{
					File.Delete(Path.Combine(dir, name));
				}
			}
			if(Directory.Exists(CharaCreateUtil.DOWNLOAD_CHARA_ICON_CACHE_PATH))
			{
				Directory.Delete(CharaCreateUtil.DOWNLOAD_CHARA_ICON_CACHE_PATH, true);
			}
		}

		// Starts the game (the host's set-up), afresh or from the saves the last run left.
		static void StartGame(bool fresh = true)
		{
			Engine.Reset();
			if(fresh)
			{
				DeleteSaves();
				ParseServer.Reset();
			}
			// a new process starts with no queue refresh under way and no stage played
			Set(game_.GetType("app.RescueManager"), "RefreshingRescueCharaDataStandbyQueue", false);
			StageSelectScene.ResetLastPlayStage();
			host.Scenes.LoadSetup();
			Engine.RunFrames(3);
		}

		// The save reaches the stage and has seen the character-create and rescue tutorials (the latter opens
		// the rescue).
		static void OpenRescue(int stage_idx)
		{
			((PlayDataParam)Get("app.SaveDataManager", "PlayData")).CurrentStageIdx = (ushort)stage_idx;
			Call(Get("app.SaveDataManager", "instance_"), "SetTutorialFlag", (int)Tutorials.CharaCreate);
			Call(Get("app.SaveDataManager", "instance_"), "SetTutorialFlag", (int)Tutorials.Rescue);
		}

		// Time passes with the game closed: the rescue's clocks last ran that long ago (saved so);
		// then the game starts again from its saves.
		static void PassOffline(TimeSpan span)
		{
			var info = Rescue("RescueInfo");
			foreach(var clock in new[] { "TimerProcessedTick", "TimerProcessedForceTick" })
			{
				Set(info, clock, (long)Get(info, clock) - span.Ticks);
			}
			Rescue("Save");
			StartGame(false);
		}

		// A player's created character (a pig body, one part if given), as the server holds it.
		static CharaCreateDataParam ServerChara(string friend_id, uint name_index, int body = 1, CharaCreatePartsRegion region = CharaCreatePartsRegion.Hair, int part = -1)
		{
			var chara = new CharaCreateDataParam();
			chara.FriendId = friend_id;
			chara.Param.parts[0].parts_index = (short)body;
			chara.Param.parts[(int)region].parts_index = (short)part;
			chara.Param.name_index = name_index;
			var obj = chara.ToParseObject();
			Engine.Run(() => obj.SaveAsync().Wait());
			chara.ParseId = obj.ObjectId;
			return chara;
		}

		// The stage map has filled the queue from the server (it asks while the queue is empty) and offers
		// the rescue; the queue, which must hold `ids`.
		static List<CharaCreateDataParam> FillQueue(params string[] ids)
		{
			Assert.True(Engine.RunUntil(() => Offer().Enable, 600));
			var queue = Queue();
			Assert.All(ids, id => Assert.Contains(id, queue.ConvertAll(c => c.ParseId)));
			return queue;
		}

		static List<CharaCreateDataParam> Queue()
		{
			return new List<CharaCreateDataParam>((List<CharaCreateDataParam>)Rescue("RescueCharaDataStandbyQueue"));
		}

		// The stage select's dialog that offers and ends the rescue.
		static ConfrimationUI Offer()
		{
			return Field<ConfrimationUI>(StageSelectScene.instance_, "confrimation_nobtn_ui_");
		}

		// Stage select offers the rescue (filling the queue first when empty) and the player accepts.
		static void AppearRescue(StageSelectScene stage)
		{
			FillQueue();
			Decide(Offer());
			Assert.True((bool)Rescue("HasRescue"));
		}

		// The map's icon of a stage (by index, on the shown page), then stage info's play.
		static void Play(int stage_idx)
		{
			Tap(Field<StageIconPage>(StageSelectScene.instance_.stage_select_ui_, "icon_page_").StageIcons[stage_idx % 10], "button_");
			Tap("StageInfo/PlayButton");
			Assert.Equal(SceneTags.MainGame, GameManager.NextScene);
		}

		// Facebook login with one friend, through the game's login.
		static void LogIn()
		{
			Facebook.Unity.FacebookStandIn.Reset();
			Facebook.Unity.FacebookStandIn.AddFriend("f1", "Friend One");
			Engine.Run(() => NetworkManager.Login());
			Assert.True(Engine.RunUntil(() => NetworkManager.LoggedIn, 600));
		}

		// The rescue's stage played from the map (its icon, then play) and won: its waves cleared, the rescue
		// wave's cage broken with the captive freed; the demo that follows.
		static MainRescue ClearRescueStage()
		{
			Play((int)Rescue("RescueStageIdx"));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.MainGame));
			MainStage.Play();
			for(int i = 0; i < 10 && !MainGameScene.RescueSuccess; ++i)
			{
				MainStage.KillAll();
				Engine.RunFrames(30);
			}
			Assert.True(MainGameScene.RescueSuccess);
			return MainGameScene.MainEffect.Rescue;
		}

		// The demo plays until its photo screen shows.
		static RescueDemoUI PhotoScreen(MainRescue demo)
		{
			var ui = Field<RescueDemoUI>(demo, "rescue_demo_ui_");
			Assert.True(Engine.RunUntil(() => ui.gameObject.activeInHierarchy, 600));
			Engine.RunFrame();
			return ui;
		}

		// A mouse drag to the right; how far (degrees about the up axis) it turned the turntable once
		// its swing has died down.
		static float Drag(Transform turntable)
		{
			Engine.RunFrames(30);
			var before = turntable.eulerAngles.y;
			Input.SetMouse(new Vector3(100, 100, 0), true);
			Engine.RunFrame();
			Input.SetMouse(new Vector3(140, 100, 0), true);
			Engine.RunFrames(2);
			Input.SetMouse(new Vector3(140, 100, 0), false);
			Engine.RunFrames(30);
			return Mathf.Repeat(turntable.eulerAngles.y - before + 180f, 360f) - 180f;
		}

		// Stage select as the program opens it (the host's scene; its map polls the rescue each frame).
		static StageSelectScene BuildStageSelect()
		{
			Assert.True(host.Scenes.ChangeTo(SceneTags.StageSelect));
			return StageSelectScene.instance_;
		}

		// The menu bar's button: its rescue conditions panel.
		static RescueConditionsUI OpenMenuBarRescue(StageSelectScene scene)
		{
			Tap("MenuBarUI/MenuButton");
			return Field<RescueConditionsUI>(Field<MenuBarUI>(scene, "menubar_ui_"), "rescue_ui_");
		}

		// ---- members by name: the game's internal managers ----------------------------------------

		static object Rescue(string member)
		{
			return Get(game_.GetType("app.RescueManager"), member);
		}

		// A property, field or argument-less method of an object; of a type (or type name): a static one.
		static object Get(object target, string member)
		{
			var type = target as Type ?? (target is string ? game_.GetType((string)target) : target.GetType());
			target = target is Type || target is string ? null : target;
			var method = type.GetMethod(member, ALL, null, Type.EmptyTypes, null);
			var property = type.GetProperty(member, ALL);
			return method != null ? method.Invoke(target, null) : property != null ? property.GetValue(target) : type.GetField(member, ALL).GetValue(target);
		}

		static void Set(object target, string member, object value)
		{
			var type = target as Type ?? target.GetType();
			target = target is Type ? null : target;
			var property = type.GetProperty(member, ALL);
			if(property != null)
			{
				property.SetValue(target, value);
			}
			else
			{
				type.GetField(member, ALL).SetValue(target, value);
			}
		}

		static object Call(object target, string method, params object[] args)
		{
			var type = target as Type ?? target.GetType();
			return type.GetMethod(method, ALL).Invoke(target is Type ? null : target, args);
		}
	}
}
