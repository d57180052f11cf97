using System;
using System.Collections.Generic;
using System.Linq;
using app;
using Parse;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestScenes;

namespace Game.Tests
{
	// From the start to the title (J2-J7), through "Setup" and the scene table of host/.
	public class FlowTests : IDisposable
	{
		public FlowTests()
		{
			Clean();
		}

		public void Dispose()
		{
			Clean();
		}

		// J2: GameManager.Awake/Start create the managers and load the data; with no save the first scene is
		// Story (which sets the story flag); the game ends (OnDestroy saves) and the next start goes to Title.
		[Fact]
		public void SetupCreatesManagersThenStoryWithoutSaveAndTitleWithStoryFlag()
		{
			host.Scenes.LoadSetup();
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Story, 30));
			Assert.NotNull(StoryScene.instance_);
			Assert.NotNull(ResourceManager.instance_);
			Assert.NotNull(TouchInputManager.instance_);
			Assert.NotNull(SoundManager.instance_);
			Assert.NotEqual("MSG_UI_ERROR", TextManager.GetText("MSG_UI_ERROR"));
			Assert.True(CharaCreateParams.GetPartsCountMax(CharaCreatePartsRegion.Body) > 0);
			Assert.Equal("ステージ：1", GameManager.GetSaveDataNowStageString());
			Assert.Equal("Stage_0001", GameManager.instance_.stage_list_.GetStageName(0));
			Assert.Equal("Stage_0300", GameManager.instance_.stage_list_.GetStageName(299));
			Assert.Equal(GameManager.StageNum, GameManager.instance_.stage_params_.Count);
			Assert.Equal(60f, GameManager.instance_.GetStageParamEndTimerSec(299));

			Engine.Reset();
			host.Scenes.LoadSetup();
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Title, 30));
			Assert.NotNull(TitleScene.instance_);
			Assert.True(StoryScene.instance_ == null);
			Assert.Equal(SceneTags.Title.ToString(), SceneManager.GetActiveScene().name);
		}

		// J3: ChangeScene plays the change, loads the Loading scene, which loads the next scene and ends in
		// LoadComplete with the new tag; the next change reuses the Loading scene (LoadStart) and the old
		// scene is unloaded.
		[Fact]
		public void SceneChangeThroughLoadingEndsInLoadCompleteWithTheNewTag()
		{
			Assert.True(host.Scenes.BootTo(SceneTags.Story, 30));
			var completed = new List<SceneTags>();
			GameManager.AddChangeSceneCompleteEvent(tag => completed.Add(tag));

			Engine.Run(() => GameManager.ChangeScene(SceneTags.Title));
			Assert.Equal(SceneTags.Title, GameManager.NextScene);
			Assert.True(Engine.RunUntil(() => completed.Count > 0, 120));
			Assert.Equal(new[] { SceneTags.Title }, completed);
			Assert.Equal(SceneTags.Title, GameManager.NowScene);
			Assert.Equal(SceneTags.None, GameManager.NextScene);
			Assert.False(LoadingScene.instance_.gameObject.activeSelf);
			Assert.True(StoryScene.instance_ == null);
			Assert.Equal(1f, Time.timeScale);
			var loading = LoadingScene.instance_;

			Engine.Run(() => GameManager.ChangeScene(SceneTags.Story));
			Assert.True(Engine.RunUntil(() => completed.Count > 1, 120));
			Assert.Equal(new[] { SceneTags.Title, SceneTags.Story }, completed);
			Assert.Same(loading, LoadingScene.instance_);
			Assert.True(TitleScene.instance_ == null);
			Assert.False(SceneManager.GetSceneByName(SceneTags.Title.ToString()).isLoaded);
			Assert.True(GameManager.IsSelectable());
		}

		// J4: a failed device check (on resume) shows the error dialog, stops time and blocks scene changes
		// and the back key; at start it stops the set-up before any scene, and its Quit (no play data yet) opens
		// the default support page.
		[Fact]
		public void FailedDeviceCheckShowsErrorDialogAndBlocksSceneChange()
		{
			Assert.True(host.Scenes.BootTo(SceneTags.Story, 30));
			AIRPlugins.StandInSetModified(true);
			Engine.Run(() => Engine.Broadcast("OnApplicationPause", false));

			var error = GameManager.GameCanvas_.ConfirmErrorUI;
			Assert.True(error.gameObject.activeSelf && error.Enable);
			Assert.Equal(TextManager.GetText("MSG_UI_ERROR"), error.message_text_.GetComponent<Text>().text);
			Assert.Equal(0f, Time.timeScale);
			Assert.False(GameManager.IsSelectable());
			Assert.True(GameManager.GameCanvas_.PressBackButton());
			Engine.Run(() => GameManager.ChangeScene(SceneTags.Title));
			Engine.RunFrames(60);
			Assert.Equal(SceneTags.Story, GameManager.NowScene);
			Assert.NotEqual(SceneTags.Title, GameManager.NextScene);
			Assert.True(error.gameObject.activeSelf);

			Engine.Reset();
			host.Scenes.LoadSetup();
			Engine.RunFrames(30);
			Assert.True(GameManager.instance_.is_error_);
			Assert.True(GameManager.GameCanvas_.ConfirmErrorUI.gameObject.activeSelf);
			Assert.Equal(SceneTags.None, GameManager.NowScene);
			var logs = new List<string>();
			Application.LogCallback log = (text, stack, type) => logs.Add(type + " " + text);
			Application.logMessageReceived += log;
			try
			{
				host.Scenes.Tap(GameManager.GameCanvas_.ConfirmErrorUI.GetComponentInChildren<Button>());
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			Assert.Contains("Log Application.OpenURL: http://www.game-site.example/support/", logs);
		}

		// J5: the title's version check tells of a newer version on the server (its text); the start button opens
		// the policy dialog while it is not accepted (the back key closes it, and on the title opens the quit
		// dialog); accepting sets the flag and goes to StageSelect.
		[Fact]
		public void TitleStartAsksPolicyThenAcceptGoesToStageSelect()
		{
			NetWorld.PutVersion("1.5.0");
			Assert.True(host.Scenes.BootTo(SceneTags.Title));
			var notice = GameManager.GameCanvas_.ConfirmTwoButtonUI;
			Assert.True(Engine.RunUntil(() => notice.Enable, 60));
			Assert.Equal(TextManager.GetText("MSG_UI_NEW_VERSION_MIN"), notice.message_text_.GetComponent<Text>().text);
			Assert.NotEqual("MSG_UI_NEW_VERSION_MIN", TextManager.GetText("MSG_UI_NEW_VERSION_MIN"));
			host.Scenes.Tap(notice.transform.Find("Button2").GetComponent<Button>());
			var machine = TitleMachine();
			Engine.RunFrames(2);
			Assert.Equal((int)EnumTitleStateMachine.Default, machine.ActiveTargetKey);

			Click("Default/StartButton");
			Engine.RunFrames(2);
			Assert.Equal((int)EnumTitleStateMachine.PolicyDialog, machine.ActiveTargetKey);
			Assert.True(Panel("PolicyDialog").activeSelf);
			Assert.False(Panel("Default").activeSelf);
			Assert.Equal(SceneTags.None, GameManager.NextScene);

			PressBack();
			Assert.Equal((int)EnumTitleStateMachine.Default, machine.ActiveTargetKey);
			PressBack();
			Assert.Equal((int)EnumTitleStateMachine.GameExit, machine.ActiveTargetKey);
			PressBack();
			Assert.Equal((int)EnumTitleStateMachine.Default, machine.ActiveTargetKey);

			Click("Default/StartButton");
			Engine.RunFrames(2);
			Click("PolicyDialog/AcceptButton");
			Assert.True(PlayData.IsFlag(PlayDataParam.Flags.POLICY));
			Assert.Equal(SceneTags.StageSelect, GameManager.NextScene);
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect, 120));
			Assert.True(TitleScene.instance_ == null);

			Engine.Run(() => GameManager.ChangeScene(SceneTags.Title));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Title, 120));
			Engine.RunFrames(2);
			Click("Default/StartButton");
			Assert.Equal(SceneTags.StageSelect, GameManager.NextScene);
		}

		// J6: the title's support button opens the support message, whose connect saves the play data as a
		// record on the server and shows its id; when the server does not take it (an ended session) the failed
		// state shows and the connecting indicator goes off.
		[Fact]
		public void UserSupportStoresRecordAndShowsIdOrFailedState()
		{
			Assert.True(host.Scenes.BootTo(SceneTags.Title));
			var machine = TitleMachine();
			ConnectUserSupport();
			Assert.True(NetworkManager.IsEnableConnectingUI());
			Engine.RunFrames(5);

			Assert.Equal((int)EnumTitleStateMachine.SupportConnectComp, machine.ActiveTargetKey);
			var records = ParseObject.GetQuery("UserSupport").FindAsync().Result.ToList();
			Assert.Single(records);
			Assert.Equal(AIRPlugins.GetUniqueID(), records[0].Get<string>("UniqueId"));
			var id_field = Panel("SupportConnectComp").transform.Find("SupportId").GetComponent<InputField>();
			Assert.Equal(records[0].ObjectId, id_field.text);
			Assert.False(NetworkManager.IsEnableConnectingUI());

			ParseFacebookUtils.LogInAsync("10001", "token", DateTime.UtcNow.AddDays(1)).Wait();
			ParseServer.RevokeSessions();
			PressBack();
			ConnectUserSupport();
			Engine.RunFrames(5);
			Assert.Equal((int)EnumTitleStateMachine.SupportConnectFailed, machine.ActiveTargetKey);
			Assert.False(NetworkManager.IsEnableConnectingUI());
			ParseUser.LogOutAsync().Wait();
			Assert.Single(ParseObject.GetQuery("UserSupport").FindAsync().Result);
		}

		// J7: the story sets the story flag; its end goes to Title the first time, to StageSelect after.
		[Fact]
		public void StoryEndGoesToTitleFirstThenStageSelect()
		{
			Assert.True(host.Scenes.BootTo(SceneTags.Story, 30));
			Assert.True(PlayData.IsFlag(PlayDataParam.Flags.STORY));
			Engine.Run(() => StoryScene.instance_.close_button_.onClick.Invoke());
			Assert.Equal(SceneTags.Title, GameManager.NextScene);
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Title, 120));

			Engine.Run(() => GameManager.ChangeScene(SceneTags.Story));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Story, 120));
			Engine.Run(() => StoryScene.instance_.close_button_.onClick.Invoke());
			Assert.Equal(SceneTags.StageSelect, GameManager.NextScene);
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect, 120));
		}

		static UIStateMachine TitleMachine()
		{
			return TitleScene.instance_.GetComponentInChildren<UIStateMachineTitle>().StateMachine;
		}

		// A panel of the title's state machine (by state name).
		static GameObject Panel(string path)
		{
			return TitleScene.instance_.GetComponentInChildren<UIStateMachineTitle>().transform.Find(path).gameObject;
		}

		static void Click(string path)
		{
			Engine.Run(() => Panel(path).GetComponent<Button>().onClick.Invoke());
		}

		// The support button on the title, then connect on the support message.
		static void ConnectUserSupport()
		{
			Engine.RunFrames(2);
			Tap("Default/SupportButton", 2);
			Tap("SupportMsg/ConnectButton", 0);
		}

		// Nothing running (the game saves as it ends), no save files, an empty server, an unmodified device.
		static void Clean()
		{
			Engine.Reset();
			AIRPlugins.StandInSetModified(false);
			ParseServer.Reset();
			DeleteSaves();
		}
	}
}
