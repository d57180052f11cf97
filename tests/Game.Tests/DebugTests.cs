using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using app;
using app.debug;
using app.main;
using Parse;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using PS = app.PlayDataParam.PartsSaveFlags;

namespace Game.Tests
{
	// J41: the debug menu (its scene file holds a panel a scene tag) over the game's set-up, and the asset
	// upload tool over the server stand-in.
	public class DebugTests : IDisposable
	{
		readonly List<string> log_ = new List<string>();
		readonly string root_ = Path.Combine(Path.GetTempPath(), "debug-upload-" + Guid.NewGuid().ToString("N"));
		// the download cache, where the upload tool keeps the server's version file for a moment
		readonly string cache_ = Network.GetAssetBundlePlatformLocalPath();
		readonly bool had_cache_;

		public DebugTests()
		{
			had_cache_ = Directory.Exists(cache_);
			Clean();
			Application.logMessageReceived += OnLog;
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			NetWorld.End();
			Clean();
			if(Directory.Exists(root_))
			{
				Directory.Delete(root_, true);
			}
			if(!had_cache_ && Directory.Exists(cache_))
			{
				Directory.Delete(cache_, true);
			}
		}

		void OnLog(string text, string stack, LogType type)
		{
			log_.Add(type + ": " + text);
		}

		// J41: the debug scene opened on its own loads the game's set-up; three fingers open the debug menu on
		// the current scene's panel and close it again; while open, a scene change shows the new scene's panel.
		// The title panel shows the build number and hides the title's UI and itself until the next tap.
		[Fact]
		public void DebugMenuShowsTheScenesPanelAndTitlePanelHidesTitleUi()
		{
			SceneManager.ClearScenes();
			host.Scenes.Register();
			var panels = DebugMenu();
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Story, 30));
			Engine.Run(() => GameManager.ChangeScene(SceneTags.Title));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Title, 120));
			Resources.Register("svn_version", new TextAsset("1234"));
			var title = panels[(int)SceneTags.Title].GetComponent<DebugTitle>();
			Assert.All(panels, p => Assert.False(p.activeSelf));

			Fingers(3);
			Assert.True(title.gameObject.activeSelf);
			Assert.Equal(1, panels.Count(p => p.activeSelf));
			Engine.RunFrame();
			Assert.Equal("Build_No. #1234", title.GetComponentInChildren<Text>(true).text);

			var ui_base = title.transform.Find("UIBase").gameObject;
			Engine.Run(() => title.ChangeCanvasEnable(false));
			Assert.False(TitleScene.instance_.UICanvas.activeSelf);
			Assert.False(ui_base.activeSelf);
			Engine.RunFrame();
			Assert.False(TitleScene.instance_.UICanvas.activeSelf);
			Tap();
			Assert.True(TitleScene.instance_.UICanvas.activeSelf);
			Assert.True(ui_base.activeSelf);

			Engine.Run(() => GameManager.ChangeScene(SceneTags.StageSelect));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect, 120));
			Assert.True(panels[(int)SceneTags.StageSelect].activeSelf);
			Assert.False(title.gameObject.activeSelf);

			Fingers(3);
			Assert.All(panels, p => Assert.False(p.activeSelf));
			Engine.Run(() => GameManager.ChangeScene(SceneTags.Title));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Title, 120));
			Assert.All(panels, p => Assert.False(p.activeSelf));
			Fingers(2);
			Assert.All(panels, p => Assert.False(p.activeSelf));
		}

		// J41 character create: the panel's buttons open, buy or close one part or all parts, add what opens to
		// the new-part list (close adds nothing), save, and reload the scene; "open for 30 seconds" sets the
		// part's open timer; with nothing left to change a one-part button does nothing. The all-part buttons
		// change flags only inside the character-create scene; closing all leaves the parts owned at start.
		[Fact]
		public void CharaCreatePanelChangesPartFlagsSavesAndReloadsTheScene()
		{
			Assert.True(host.Scenes.BootTo(SceneTags.Title, 120));
			var panel = DebugMenu()[(int)SceneTags.CharacterCreate].GetComponent<DebugCharaCreate>();
			int closed = Count(PS.Close, 0), bought = Count(PS.Buy, -1);
			Assert.True(closed > 2);
			Press(panel.OpenCharaCreatePartsAll);
			Assert.Equal(closed, Count(PS.Close, 0));
			Assert.Empty(CharaCreateParams.NewOpenParts);

			var scene = app.create.CharaCreateScene.instance_;
			Press(panel.OpenPartsRandom);
			Assert.True(app.create.CharaCreateScene.instance_ != scene);
			Assert.Equal(closed - 1, Count(PS.Close, 0));
			Assert.Single(CharaCreateParams.NewOpenParts);
			Engine.Run(panel.OpenPartsRandomLeft30Seconds);
			int timer = SaveDataManager.PlayData.FindPartsOpenTimerIndex(CharaCreateParams.NewOpenParts[1], false);
			Assert.Equal(TimeSpan.FromSeconds(30).Ticks, SaveDataManager.PlayData.PartsOpenTimer[timer]);
			Press(null);
			Assert.Equal(closed - 2, Count(PS.Close, 0));
			Press(panel.BuyPartsRandom);
			Assert.Equal(bought + 1, Count(PS.Buy, -1));
			Assert.Equal(closed - 3, Count(PS.Close, 0));
			Press(panel.ClosePartsRandom);
			Assert.Equal(bought, Count(PS.Buy, -1));
			Assert.Equal(3, CharaCreateParams.NewOpenParts.Count);
			Assert.Equal(SaveDataManager.PlayData.OpenPartsBytes, TestScenes.Saved().OpenPartsBytes);

			CharaCreateParams.NewOpenParts.Clear();
			int still_closed = Count(PS.Close, 0);
			Press(panel.OpenCharaCreatePartsAll);
			Assert.Equal(0, Count(PS.Close, 0));
			Assert.Equal(still_closed, CharaCreateParams.NewOpenParts.Count);
			Press(panel.BuyCharaCreatePartsAll);
			Assert.Equal(0, Count(PS.NotBuy, -1));
			Engine.Run(panel.OpenPartsRandom);
			Assert.Equal(SceneTags.None, GameManager.NextScene);
			Assert.Equal(0, TestScenes.Saved().GetPartsSaveFlagCount(PS.NotBuy, -1));
			Press(panel.CloseCharaCreatePartsAll);
			Assert.Equal(new PlayDataParam().OpenPartsBytes, SaveDataManager.PlayData.OpenPartsBytes);
		}

		// J41 download panel: on the download scene (started with the game and no download on the server), the
		// skip button does the set-up that follows a download and goes to the title.
		[Fact]
		public void DownloadPanelSkipsToTitleAfterTheSetUp()
		{
			AssetDownloadScene scene = null;
			NetWorld.Start(false, SceneTags.AssetDownload, go =>
			{
				go.SetActive(false);
				go.AddComponent<app.Scene>().tag_ = SceneTags.AssetDownload;
				scene = NetWorld.MakeUi<AssetDownloadScene>(null, go);
			});
			Engine.RunFrames(5);
			Assert.Equal(SceneTags.AssetDownload, GameManager.NowScene);
			Assert.Null(SoundManager.instance_);
			var panel = DebugMenu()[(int)SceneTags.AssetDownload].GetComponent<DebugAssetDownload>();
			Engine.Run(panel.ChangeSceneTitle);
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Title, 120));
			Assert.NotNull(SoundManager.instance_);
			Assert.Equal("Stage_0001", GameManager.instance_.stage_list_.GetStageName(0));
			Assert.True(scene == null);
		}

		// J41 main game: on a running stage the panel's fever cheat starts fever mode and its clear cheat
		// destroys every enemy, so the stage ends won; the result cheat ends a stage at once, enemies and all.
		// The play log writes the stage's summary when the scene ends.
		[Fact]
		public void MainGamePanelStartsFeverClearsAndShowsResult()
		{
			var m = MainStage.CreateWithWave();
			m.Load();
			var game = MainGamePanel();
			MainStage.Play();
			Engine.Run(game.StartFever);
			Assert.True(MainGameScene.Fever.is_fever);
			Engine.Run(game.Clear);
			Assert.True(Engine.RunUntil(() => MainGameScene.NowState != MainGameScene.GameState.Play, 1200));
			Assert.False(MainGameScene.Fever.is_fever);
			Assert.Empty(MainGameScene.CharaMng.ActiveEnemyList);
			Assert.Equal(EnumMainGameStateMachine.ResultWin, MainStage.Outcome());

			m = MainStage.CreateWithWave();
			m.Load();
			game = MainGamePanel();
			var play_log = new DebugPlayLog();
			play_log.Initialize();
			MainStage.Play();
			Engine.Run(game.Result);
			Assert.Equal(EnumMainGameStateMachine.ResultWin, MainStage.Outcome());
			Assert.Equal(2, MainGameScene.CharaMng.ActiveEnemyList.Count);
			Assert.False(MainGameScene.IsFailure());

			Engine.Run(() => GameManager.ChangeScene(SceneTags.StageSelect));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect, 120));
			var lines = File.ReadAllLines(Directory.GetFiles(Application.temporaryCachePath + "/log", "play_log_*__1.log").Single());
			Assert.Contains("ステージ番号\t\t：1", lines);
			Assert.Contains("目標達成した？\t：True", lines);
			Assert.Contains("LifeUp：False", lines);
		}

		// J41 main game: the info shows the stage's star scores, the wave's rank and the flicks left to keep it,
		// and the fever rate after a wave; the toggles force coins at a wave's end, or keep the pig off even when
		// forced; the time slider restarts the stage's end timer at its seconds.
		[Fact]
		public void MainGamePanelInfoTogglesAndTimeLimit()
		{
			var m = MainStage.Create();
			m.Wave(2, 1);
			m.Wave(0, 1);
			m.Load();
			var game = MainGamePanel();
			MainStage.Play();
			string info = game.transform.Find("Info").GetComponent<Text>().text;
			Assert.Contains("目標スコア☆1：300 ", info);
			Assert.Contains("目標スコア☆3：1000 ", info);
			Assert.Contains("現在のWave評価：Excellent ", info);
			Assert.Contains("次の評価まで：" + MainGameScene.Rule.GetPlayWave().ExcellentFlicCount + " ", info);

			var coin = game.GetComponentsInChildren<DebugMainGameToggleGroup>().Single(t => t.name == "Coin");
			coin.GetComponentsInChildren<Toggle>()[0].isOn = true;
			Engine.Run(coin.GroupToggleChanged);
			Assert.True(MainGameScene.Rule.coin_spawn_force_);
			Assert.False(MainGameScene.Rule.coin_spawn_disable_force_);
			var pig = game.GetComponentsInChildren<DebugMainGameToggleGroup>().Single(t => t.name == "Pig");
			Array.ForEach(pig.GetComponentsInChildren<Toggle>(), t => t.isOn = true);
			Engine.Run(pig.GroupToggleChanged);
			Assert.True(MainGameScene.Rule.pig_spawn_force_ && MainGameScene.Rule.pig_spawn_disable_force_);
			MainStage.Hit(MainGameScene.CharaMng.ActiveEnemyList.Single().gameObject);
			Engine.RunFrames(3);
			Assert.Single(MainGameScene.Rule.EndWaveParams);
			var spawned = MainGameScene.CharaMng.GimmickList.Where(g => g.gameObject.activeInHierarchy).ToList();
			Assert.InRange(spawned.Count, 3, 4);
			Assert.All(spawned, g => Assert.NotNull(g.GetComponent<GimmickCoin>()));
			info = game.transform.Find("Info").GetComponent<Text>().text;
			Assert.Contains("フィーバー出現率：40 ", info);

			var slider = game.GetComponentInChildren<DebugMainGameTimeLimitSlider>();
			slider.GetComponentInChildren<Slider>().value = 30;
			Engine.Run(slider.ChangeValue);
			Assert.Equal("30", slider.GetComponentInChildren<Text>().text);
			Engine.Run(slider.PressButton);
			Assert.Equal(30 * 60, MainGameScene.Rule.EndTimerFrame.time_count);
		}

		// J41 upload tool: for each platform folder it writes the version file (each pack's crc, a pack over the
		// split size cut in parts), then stores every pack (a cut one by its parts) and the version file as
		// server files in the platform's class, each under its file name.
		[Fact]
		public void UploadToolStoresPacksAndVersionFileOnTheServer()
		{
			string dir = Platform();
			string a = Pack(dir, AssetBundleDef.Tags.DLC001, 100, 'a');
			string b = Pack(dir, AssetBundleDef.Tags.DLC002, AssetBundleDef.SPLIT_SIZE + 100, 'b');
			Upload();

			var rows = NetWorld.Rows(Network.GetAssetBundleClassName());
			var files = rows.ToDictionary(r => r.Get<string>("applicantName"), r => File.ReadAllBytes(r.Get<ParseFile>("applicantResumeFile").Url.LocalPath));
			string version = AssetBundleDef.TagToSha256(AssetBundleDef.Tags.version);
			Assert.Equal(new[] { a, b + "_000", b + "_001", version }.OrderBy(n => n), files.Keys.OrderBy(n => n));
			foreach(var pair in files)
			{
				Assert.Equal(File.ReadAllBytes(Path.Combine(dir, pair.Key)), pair.Value);
			}
			Assert.Equal(File.ReadAllBytes(Path.Combine(dir, b)), files[b + "_000"].Concat(files[b + "_001"]).ToArray());
			Assert.All(rows, r => Assert.True(r.ACL.PublicReadAccess && !r.ACL.PublicWriteAccess));

			var infos = Version(Path.Combine(dir, version));
			var info_a = infos.Single(i => i.name_tag == AssetBundleDef.Tags.DLC001);
			Assert.Equal(int.Parse(Cryptography.CalcSha256(new string('a', 100)).Substring(0, 8), System.Globalization.NumberStyles.HexNumber), info_a.crc);
			Assert.Empty(info_a.split_files);
			Assert.Equal(new[] { b + "_000", b + "_001" }, infos.Single(i => i.name_tag == AssetBundleDef.Tags.DLC002).split_files);
			Assert.All(infos, i => Assert.Equal(0, i.version));
		}

		// J41 upload tool: the next upload reads the version file on the server and raises the version of a
		// pack whose content changed; an unchanged pack keeps its version.
		[Fact]
		public void UploadToolRaisesTheVersionOfChangedPacksOnly()
		{
			string dir = Platform();
			Pack(dir, AssetBundleDef.Tags.DLC001, 100, 'a');
			Pack(dir, AssetBundleDef.Tags.DLC002, 100, 'b');
			Upload();
			Pack(dir, AssetBundleDef.Tags.DLC001, 100, 'c');
			Upload();

			var infos = Version(Path.Combine(dir, AssetBundleDef.TagToSha256(AssetBundleDef.Tags.version)));
			Assert.Equal(1, infos.Single(i => i.name_tag == AssetBundleDef.Tags.DLC001).version);
			Assert.Equal(0, infos.Single(i => i.name_tag == AssetBundleDef.Tags.DLC002).version);
		}

		// ---- set-up ---------------------------------------------------------------------------------

		// The debug menu as its scene file holds it: a panel a scene tag (closed), the title's with the build
		// number and the UI base it hides, the download's and character create's with their scripts.
		static GameObject[] DebugMenu()
		{
			var root = new GameObject("DebugMenu");
			root.SetActive(false);
			var menu = root.AddComponent<DebugMenuScene>();
			var panels = new GameObject[(int)SceneTags.Max];
			for(int i = 0; i < panels.Length; ++i)
			{
				panels[i] = TestScenes.Go(((SceneTags)i).ToString(), root.transform);
				panels[i].SetActive(false);
			}
			var title = panels[(int)SceneTags.Title].AddComponent<DebugTitle>();
			var ui_base = TestScenes.Go("UIBase", title.transform);
			TestScenes.Set(title, "ui_base_", ui_base, "build_no_text_", TestScenes.Add<Text>("BuildNo", ui_base.transform));
			panels[(int)SceneTags.AssetDownload].AddComponent<DebugAssetDownload>();
			panels[(int)SceneTags.CharacterCreate].AddComponent<DebugCharaCreate>();
			TestScenes.Set(menu, "scene_base_objs_", panels);
			root.SetActive(true);
			return panels;
		}

		// The debug menu's main-game panel as the menu shows it on a running stage: the info window's script
		// (with its text) and the cheat buttons' script, the time slider and a toggle pair per gimmick type.
		static DebugMainGame MainGamePanel()
		{
			var panel = new GameObject("MainGame");
			panel.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(panel);
			panel.AddComponent<Image>();
			var info = TestScenes.Set(panel.AddComponent<DebugMainGameInfo>(), "draw_text_", TestScenes.Add<Text>("Info", panel.transform));
			var game = TestScenes.Set(panel.AddComponent<DebugMainGame>(), "info_", info, "input_menu_", TestScenes.Go("InputMenu", panel.transform));
			var time = TestScenes.Add<DebugMainGameTimeLimitSlider>("TimeLimit", panel.transform);
			var slider = TestScenes.Add<Slider>("Slider", time.transform);
			slider.maxValue = 300;
			TestScenes.Set(time, "slider_", slider, "num_text_", TestScenes.Add<Text>("Num", time.transform));
			foreach(var type in new[] { DebugMainGameToggleGroup.Type.Pig, DebugMainGameToggleGroup.Type.Coin, DebugMainGameToggleGroup.Type.FeverFruits })
			{
				var group = TestScenes.Add<DebugMainGameToggleGroup>(type.ToString(), panel.transform);
				TestScenes.Set(group, "toggle_force_", TestScenes.Add<Toggle>("Force", group.transform),
					"toggle_not_force_", TestScenes.Add<Toggle>("NotForce", group.transform), "type", type);
			}
			panel.SetActive(true);
			return game;
		}

		// The build's output folder for the Android packs (named as the tool expects: AssetBundles/<platform
		// hash>/<pack hash> with its .manifest).
		string Platform()
		{
			string dir = Path.Combine(root_, "AssetBundles", AssetBundleDef.TagToSha256(Network.GetAssetBundlePlatformTag()));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// A built pack of `size` bytes of `fill`, and its manifest; its file name.
		static string Pack(string dir, AssetBundleDef.Tags tag, long size, char fill)
		{
			string name = AssetBundleDef.TagToSha256(tag);
			File.WriteAllText(Path.Combine(dir, name), new string(fill, (int)size));
			File.WriteAllText(Path.Combine(dir, name + ".manifest"), "ManifestFileVersion: 0");
			return name;
		}

		// The tool run in the build's folder (the editor's working folder) until it reports the upload done.
		void Upload()
		{
			string cwd = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(root_);
			try
			{
				log_.Clear();
				var tool = new GameObject("EditorAssetUpload").AddComponent<EditorAssetUpload>();
				Assert.True(Engine.RunUntil(() => log_.Contains("Log: Upload Complete!"), 60));
				UnityEngine.Object.Destroy(tool.gameObject);
				Engine.RunFrame();
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
			}
		}

		static AssetBundleInfo[] Version(string path)
		{
			return LitJsonMapper.ToObject<AssetBundleVersion>(Cryptography.Load(path, Util.GetStrRand())).params_;
		}

		// n fingers down for a frame, then lifted.
		static void Fingers(int n)
		{
			Input.SetTouches(Enumerable.Range(0, n).Select(i => new Touch { fingerId = i, position = new Vector2(100 * i, 100), phase = TouchPhase.Began }).ToArray());
			Engine.RunFrame();
			Input.SetTouches();
			Engine.RunFrame();
		}

		static void Tap()
		{
			Input.SetMouse(new Vector3(10, 10, 0), true);
			Engine.RunFrame();
			Input.SetMouse(new Vector3(10, 10, 0), false);
			Engine.RunFrame();
		}

		// A panel button (null: one pressed already) that saves and reloads the character-create scene, run until
		// the reload is over.
		static void Press(System.Action button)
		{
			if(button != null)
			{
				Engine.Run(button);
			}
			Assert.Equal(SceneTags.CharacterCreate, GameManager.NextScene);
			Assert.True(host.Scenes.RunUntilScene(SceneTags.CharacterCreate, 120));
		}

		static int Count(PS flag, int color)
		{
			return SaveDataManager.PlayData.GetPartsSaveFlagCount(flag, color);
		}

		// Nothing running (the game saves as it ends), nothing registered, no save files or play logs, no new-part
		// list.
		static void Clean()
		{
			Engine.Reset();
			Resources.ClearRegistered();
			ParseServer.Reset();
			CharaCreateParams.NewOpenParts.Clear();
			if(Directory.Exists(Application.temporaryCachePath + "/log"))
			{
				Directory.Delete(Application.temporaryCachePath + "/log", true);
			}
			TestScenes.DeleteSaves();
		}
	}
}
