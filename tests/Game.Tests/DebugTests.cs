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

		// J41: the debug scene opened over the game shows nothing until three fingers open the debug menu on the
		// current scene's panel and close it again; while open, a scene change shows the new scene's panel. The
		// title panel shows the build number; its hide button hides the title's UI and itself until the next tap.
		[Fact]
		public void DebugMenuShowsTheScenesPanelAndTitlePanelHidesTitleUi()
		{
			Assert.True(host.Scenes.BootTo(SceneTags.Title));
			var panels = Open();
			var title = panels[(int)SceneTags.Title];
			Assert.All(panels, p => Assert.False(p.activeSelf));

			Fingers(3);
			Assert.True(title.activeSelf);
			Assert.Equal(1, panels.Count(p => p.activeSelf));
			Assert.Equal("Build_No. #0", title.GetComponentInChildren<Text>().text);

			var ui_base = title.transform.Find("UIBase").gameObject;
			Tap(title, "UIBase/HideButton");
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
			Assert.False(title.activeSelf);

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
		// part's open timer; with nothing left to change a one-part button does nothing. Closing all leaves the
		// parts owned at start.
		[Fact]
		public void CharaCreatePanelChangesPartFlagsSavesAndReloadsTheScene()
		{
			Assert.True(host.Scenes.BootTo(SceneTags.CharacterCreate, 300));
			var panels = Open();
			Fingers(3);
			var panel = panels[(int)SceneTags.CharacterCreate];
			int closed = Count(PS.Close, 0), bought = Count(PS.Buy, -1);
			Assert.True(closed > 2);
			Assert.Empty(CharaCreateParams.NewOpenParts);

			var scene = app.create.CharaCreateScene.instance_;
			Press(panel, "OpenPartsRandom");
			Assert.True(app.create.CharaCreateScene.instance_ != scene);
			Assert.Equal(closed - 1, Count(PS.Close, 0));
			Assert.Single(CharaCreateParams.NewOpenParts);
			Tap(panel, "OpenPartsRandomLeft30Seconds");
			int timer = SaveDataManager.PlayData.FindPartsOpenTimerIndex(CharaCreateParams.NewOpenParts[1], false);
			Assert.Equal(TimeSpan.FromSeconds(30).Ticks, SaveDataManager.PlayData.PartsOpenTimer[timer]);
			Press(panel, null);
			Assert.Equal(closed - 2, Count(PS.Close, 0));
			Press(panel, "BuyPartsRandom");
			Assert.Equal(bought + 1, Count(PS.Buy, -1));
			Assert.Equal(closed - 3, Count(PS.Close, 0));
			Press(panel, "ClosePartsRandom");
			Assert.Equal(bought, Count(PS.Buy, -1));
			Assert.Equal(3, CharaCreateParams.NewOpenParts.Count);
			Assert.Equal(SaveDataManager.PlayData.OpenPartsBytes, TestScenes.Saved().OpenPartsBytes);

			CharaCreateParams.NewOpenParts.Clear();
			int still_closed = Count(PS.Close, 0);
			Press(panel, "OpenCharaCreatePartsAll");
			Assert.Equal(0, Count(PS.Close, 0));
			Assert.Equal(still_closed, CharaCreateParams.NewOpenParts.Count);
			Press(panel, "BuyCharaCreatePartsAll");
			Assert.Equal(0, Count(PS.NotBuy, -1));
			Tap(panel, "OpenPartsRandom");
			Assert.Equal(SceneTags.None, GameManager.NextScene);
			Assert.Equal(0, TestScenes.Saved().GetPartsSaveFlagCount(PS.NotBuy, -1));
			Press(panel, "CloseCharaCreatePartsAll");
			Assert.Equal(new PlayDataParam().OpenPartsBytes, SaveDataManager.PlayData.OpenPartsBytes);
		}

		// J41 download panel: on the download scene (the game started on it, no download on the server), the skip
		// button does the set-up that follows a download and goes to the title.
		[Fact]
		public void DownloadPanelSkipsToTitleAfterTheSetUp()
		{
			host.Scenes.StartOnAssetDownload();
			var scene = UnityEngine.Object.FindObjectOfType<AssetDownloadScene>();
			Engine.RunFrames(5);
			Assert.Equal(SceneTags.AssetDownload, GameManager.NowScene);
			Assert.Null(SoundManager.instance_);
			var panels = Open();
			Fingers(3);
			Tap(panels[(int)SceneTags.AssetDownload], "TitleButton");
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Title, 120));
			Assert.NotNull(SoundManager.instance_);
			Assert.Equal("Stage_0001", GameManager.instance_.stage_list_.GetStageName(0));
			Assert.True(scene == null);
			Assert.True(panels[(int)SceneTags.Title].activeSelf);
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
			Tap(game, "InputMenu/StartFever");
			Assert.True(MainGameScene.Fever.is_fever);
			Tap(game, "InputMenu/Clear");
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
			Tap(game, "InputMenu/Result");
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

			Flip(game, "InputMenu/Coin/Force");
			Assert.True(MainGameScene.Rule.coin_spawn_force_);
			Assert.False(MainGameScene.Rule.coin_spawn_disable_force_);
			Flip(game, "InputMenu/Pig/Force");
			Flip(game, "InputMenu/Pig/NotForce");
			Assert.True(MainGameScene.Rule.pig_spawn_force_ && MainGameScene.Rule.pig_spawn_disable_force_);
			MainStage.Hit(MainGameScene.CharaMng.ActiveEnemyList.Single().gameObject);
			Engine.RunFrames(3);
			Assert.Single(MainGameScene.Rule.EndWaveParams);
			var spawned = MainGameScene.CharaMng.GimmickList.Where(g => g.gameObject.activeInHierarchy).ToList();
			Assert.InRange(spawned.Count, 3, 4);
			Assert.All(spawned, g => Assert.NotNull(g.GetComponent<GimmickCoin>()));
			info = game.transform.Find("Info").GetComponent<Text>().text;
			Assert.Contains("フィーバー出現率：40 ", info);

			var time = game.transform.Find("InputMenu/TimeLimit");
			Engine.Run(() => time.Find("Slider").GetComponent<Slider>().value = 30);
			Assert.Equal("30", time.Find("Num").GetComponent<Text>().text);
			Tap(time.gameObject, "SetButton");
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
		// pack whose content changed; an unchanged pack keeps its version, also one raised before (the server
		// then holding the last version file alone).
		[Fact]
		public void UploadToolRaisesTheVersionOfChangedPacksOnly()
		{
			string dir = Platform();
			string version = AssetBundleDef.TagToSha256(AssetBundleDef.Tags.version);
			Pack(dir, AssetBundleDef.Tags.DLC001, 100, 'a');
			Pack(dir, AssetBundleDef.Tags.DLC002, 100, 'b');
			Upload();
			Pack(dir, AssetBundleDef.Tags.DLC001, 100, 'c');
			Upload();

			var infos = Version(Path.Combine(dir, version));
			Assert.Equal(1, infos.Single(i => i.name_tag == AssetBundleDef.Tags.DLC001).version);
			Assert.Equal(0, infos.Single(i => i.name_tag == AssetBundleDef.Tags.DLC002).version);

			ParseServer.Reset();
			AssetDownloadTests.Upload(dir, version);
			Upload();
			Assert.Equal(1, Version(Path.Combine(dir, version)).Single(i => i.name_tag == AssetBundleDef.Tags.DLC001).version);
		}

		// ---- set-up ---------------------------------------------------------------------------------

		// The debug overlay opened over the game (host's DebugMenu scene, as the editor opens it); its panels, a scene tag.
		static GameObject[] Open()
		{
			SceneManager.LoadScene(host.Scenes.DEBUG_MENU, LoadSceneMode.Additive);
			Engine.RunFrame();
			return TestScenes.Field<GameObject[]>(UnityEngine.Object.FindObjectOfType<DebugMenuScene>(), "scene_base_objs_");
		}

		// The debug menu opened on a running stage: its main-game panel.
		static GameObject MainGamePanel()
		{
			var panel = Open()[(int)SceneTags.MainGame];
			Fingers(3);
			Assert.True(panel.activeSelf);
			return panel;
		}

		// A tap on a panel's button.
		static void Tap(GameObject panel, string button)
		{
			Engine.Run(panel.transform.Find(button).GetComponent<Button>().onClick.Invoke);
		}

		// A tap on a panel's toggle, which turns it on or off.
		static void Flip(GameObject panel, string toggle)
		{
			var t = panel.transform.Find(toggle).GetComponent<Toggle>();
			Engine.Run(() => t.isOn = !t.isOn);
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

		// The tool's scene (host's AssetUpload in the program's scene table, opened as the editor runs it) in the
		// build's folder (the editor's working folder) until it reports the upload done.
		void Upload()
		{
			string cwd = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(root_);
			try
			{
				log_.Clear();
				host.Scenes.Register();
				SceneManager.LoadScene(host.Scenes.ASSET_UPLOAD, LoadSceneMode.Additive);
				Assert.True(Engine.RunUntil(() => log_.Contains("Log: Upload Complete!"), 60));
				SceneManager.UnloadScene(host.Scenes.ASSET_UPLOAD);
				Engine.RunFrame();
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
			}
		}

		static AssetBundleInfo[] Version(string path)
		{
			return LitJson.JsonMapper.ToObject<AssetBundleVersion>(Cryptography.Load(path, Util.GetStrRand())).params_;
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

		// A tap on a panel button (null: one tapped already) that saves and reloads the character-create scene, run
		// until the reload is over.
		static void Press(GameObject panel, string button)
		{
			if(button != null)
			{
				Tap(panel, button);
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
