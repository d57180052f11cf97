using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using app;
using app.main;
using Facebook.Unity;
using LitJson;
using Parse;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.NetWorld;
using static Game.Tests.TestScenes;

namespace Game.Tests
{
	// The game's set-up over the server (Parse) and Facebook stand-ins, for the network and download tests.
	public static class NetWorld
	{
		const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Type save_type_ = typeof(GameManager).Assembly.GetType("app.SaveDataManager");

		public static string[] SaveFiles()
		{
			var base_path = (string)save_type_.GetField("BASE_PATH").GetValue(null);
			return new[] { "SAVE_PATH", "SAVE_BACKUP_PATH", "TIMESTAMP_SAVE_PATH", "DIAMOND_LOG_PATH" }
				.Select(n => (string)save_type_.GetField(n, ANY).GetValue(null))
				.Concat(new[] { base_path + "/" + Util.StringToUInt32("NetwrokRequestedTime") + ".bin" }).ToArray();
		}

		// A fresh start of the game (server, Facebook and save files emptied, the server holding this
		// version); keep_data restarts the game over the same server and save files, as a relaunch does.
		public static void Start(bool keep_data = false)
		{
			Engine.Reset();
			Resources.ClearRegistered();
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			if(keep_data)
			{
				// a relaunch: the Facebook SDK starts again (a fresh start has it as the last test's End left it)
				FacebookStandIn.Reset();
			}
			else
			{
				ParseServer.Reset();
				DeleteSaves();
				PutVersion("1.4.2");
			}
			NewProcess();
			NetworkManager.RequestedTime_Clear(false);
			StageSelectScene.ResetLastPlayStage();
			host.Scenes.LoadSetup();
			Engine.RunFrames(4);
		}

		public static void End()
		{
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Engine.Reset();
			DeleteSaves();
			ParseServer.Reset();
			FacebookStandIn.Reset();
		}

		// The server's version record (all its fields, as the server holds them).
		public static void PutVersion(string version)
		{
			var obj = new ParseObject("Version");
			obj["platform"] = "iOS";
			obj["version"] = version;
			obj["location"] = "jp";
			obj["OpenDiamondCurrency"] = "jpy";
			obj["CloseDiamondCurrency"] = "";
			obj["OpenDiamondShop"] = true;
			obj["Ads"] = "{\"GoogleAds\":{\"priority\":1,\"enable_currency\":[\"*\"],\"disable_currency\":[]},"
				+ "\"ChartBoost\":{\"priority\":0,\"enable_currency\":[\"*\"],\"disable_currency\":[]}}";
			obj["ExtParam"] = "";
			obj.SaveAsync().Wait();
		}

		// A player's play-data row on the server, written as the game writes it.
		public static void PutPlayData(string id, int stage, params uint[] scores)
		{
			var data = new PlayDataParam();
			data.Id = id;
			data.CurrentStageIdx = (ushort)stage;
			for(int i = 0; i < scores.Length; ++i)
			{
				data.SetHiScore(i, scores[i]);
			}
			data.ToParseObject(new ParseObject(PlayDataParam.GetParseClassName())).SaveAsync().Wait();
		}

		public static List<ParseObject> Rows(string class_name)
		{
			return new ParseQuery<ParseObject>(class_name).FindAsync().Result.ToList();
		}

		public static ParseObject Row(string id)
		{
			return Rows(PlayDataParam.GetParseClassName()).Single(r => r.Get<string>("Id") == id);
		}

		// The login button's call, run until the login and its icon loads are over.
		public static void Login()
		{
			Engine.Run(NetworkManager.Login);
			Assert.True(Engine.RunUntil(LoginOver, 600));
		}

		public static bool LoginOver()
		{
			return !NetworkManager.Logining && !FacebookManager.IsApiCalling && !FacebookManager.IsPictureLoading;
		}

		public static string Request(string action, string type, int unlock_lv = 0)
		{
			return "{\"action\":\"" + action + "\",\"type\":\"" + type + "\",\"num\":1" + (unlock_lv > 0 ? ",\"unlock_lv\":" + unlock_lv : "") + "}";
		}

		public static JsonData Data(FacebookStandIn.AppRequest request)
		{
			return JsonMapper.ToObject(request.Data);
		}

		// The stage select (the introductions seen), changed to from the set-up's first scene; a few frames on.
		public static StageSelectScene StageSelect()
		{
			IntroductionsSeen();
			Assert.True(host.Scenes.ChangeTo(SceneTags.StageSelect));
			Engine.RunFrames(5);
			return StageSelectScene.instance_;
		}
	}

	// J35-J38: login, requests, feed posts, server time, rankings and upload, over the Parse and Facebook stand-ins.
	public class NetworkTests : IDisposable
	{
		const string ANN = "2001";
		const string BOB = "2002";

		public void Dispose()
		{
			End();
		}

		// J35: the login checks the version, logs in to Facebook, reads me, friends and requests, merges the
		// play data with the server's row (the further stage wins) and sends the merged row back.
		[Fact]
		public void LoginReadsFacebookAndSyncsPlayData()
		{
			Start();
			FacebookStandIn.AddFriend(ANN, "Ann");
			FacebookStandIn.AddAppRequest(ANN, "Ann", Request("give", "heart"), DateTime.Now);
			PutPlayData(FacebookStandIn.Me.Id, 12, 300);
			PutPlayData(ANN, 4, 500);
			Login();

			Assert.True(NetworkManager.LoggedIn);
			Assert.Equal(FacebookStandIn.Me.Id, NetworkManager.Me.UserId);
			Assert.Equal("Ann", NetworkManager.AppFriends[ANN].Name);
			Assert.Single(NetworkManager.GiveHearts);
			Assert.Equal(12, PlayData.CurrentStageIdx);
			Assert.Equal(300u, PlayData.GetHiScore(0));
			Assert.Equal(4, NetworkManager.PlayDatas[ANN].CurrentStageIdx);
			Assert.True(PlayData.IsFlag(PlayDataParam.Flags.FB_AUTO_LOGIN));
			var row = Row(FacebookStandIn.Me.Id);
			Assert.NotEqual(row.CreatedAt, row.UpdatedAt);
			Assert.NotNull(NetworkManager.Me.Icon);
		}

		// The version check decides the login: the same version logs in; a minor update is told and may be
		// put off, then logs in; a major update is told (OK only), sends the player to the store and does not log in.
		[Theory]
		[InlineData("1.4.2", null, true)]
		[InlineData("1.5.0", "MSG_UI_NEW_VERSION_MIN", true)]
		[InlineData("2.0.0", "MSG_UI_NEW_VERSION", false)]
		public void VersionCheckGatesLogin(string server_version, string notice, bool logs_in)
		{
			Start();
			var version = Rows("Version").Single();
			version["version"] = server_version;
			version.SaveAsync().Wait();
			var canvas = GameManager.GameCanvas_;
			var dialog = logs_in ? canvas.ConfirmTwoButtonUI : canvas.ConfirmCommonUI;
			Engine.Run(NetworkManager.Login);
			Assert.True(Engine.RunUntil(() => !NetworkManager.Logining || dialog.Enable, 60));
			Assert.Equal(notice != null, dialog.Enable);
			if(notice != null)
			{
				Assert.Equal(TextManager.GetText(notice), dialog.message_text_.GetComponent<Text>().text);
				Assert.Equal(logs_in, dialog.transform.Find("Button2") != null);	// a major update's notice has one button
				Tap(dialog.transform.Find(logs_in ? "Button2" : "Button").GetComponent<Button>(), 0);
			}
			Assert.True(Engine.RunUntil(LoginOver, 600));

			Assert.Equal(logs_in, NetworkManager.LoggedIn);
			Assert.Equal(logs_in, FacebookManager.IsLoggedIn);
			Assert.Equal(logs_in ? 1 : 0, Rows(PlayDataParam.GetParseClassName()).Count);
		}

		// A version record without the currency fields and with an ExtParam that is not JSON still ends the
		// check, and the login goes on.
		[Fact]
		public void VersionRecordWithMissingFieldsStillLogsIn()
		{
			Start();
			var version = Rows("Version").Single();
			var record = new ParseObject("Version");
			foreach(var key in new[] { "platform", "version", "Ads" })
			{
				record[key] = version[key];
			}
			record["ExtParam"] = "{";
			version.DeleteAsync().Wait();
			record.SaveAsync().Wait();
			Login();
			Assert.True(NetworkManager.LoggedIn);
		}

		// A closed Facebook dialog or no network: the login error is shown and the player stays logged out.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void FailedLoginShowsErrorAndStaysLoggedOut(bool offline)
		{
			Start();
			var dialog = GameManager.GameCanvas_.ConfirmCommonUI;
			FacebookStandIn.CancelLogin = !offline;
			Application.internetReachability = offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
			Engine.Run(NetworkManager.Login);
			Assert.True(Engine.RunUntil(() => dialog.Enable, 60));
			Assert.Equal(TextManager.GetText("MSG_UI_TXT_FB_LOGIN_ERROR"), dialog.message_text_.GetComponent<Text>().text);
			Assert.True(NetworkManager.Logining);

			Decide(dialog, 0);
			Assert.True(Engine.RunUntil(() => !NetworkManager.Logining, 10));
			Assert.False(NetworkManager.LoggedIn);
			Assert.False(FacebookManager.IsLoggedIn);
			Assert.Empty(Rows(PlayDataParam.GetParseClassName()));
		}

		// Logout, and an ended server session (the next server call fails), both leave the player logged out
		// of the server and Facebook with the friends dropped and auto-login off.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void LogoutAndInvalidSessionLogOut(bool session_revoked)
		{
			Start();
			FacebookStandIn.AddFriend(ANN, "Ann");
			Login();
			Assert.True(NetworkManager.LoggedIn);

			if(session_revoked)
			{
				ParseServer.RevokeSessions();
				Engine.Run(NetworkManager.PlayData_Save);
			}
			else
			{
				Engine.Run(NetworkManager.Logout);
			}
			Assert.True(Engine.RunUntil(() => !NetworkManager.LoggedIn, 10));
			Engine.RunFrames(2);

			Assert.False(FacebookManager.IsLoggedIn);
			Assert.Empty(NetworkManager.AppFriends);
			Assert.False(PlayData.IsFlag(PlayDataParam.Flags.FB_AUTO_LOGIN));
			Assert.Equal(session_revoked, ParseUser.CurrentUser == null);
			Assert.False(NetworkManager.IsEnableConnectingUI());
		}

		// ---- J36: requests ----

		// The screen's send button (each row names its friend), run until the screen closes.
		static void Execute(UiBehaviour ui)
		{
			Assert.All(ui.GetComponentsInChildren<RequestListNode>(), row => Assert.Equal(row.GetComponentInChildren<FacebookIcon>().UserInfo.Name, row.NameText.text));
			Tap(ui.transform.Find("SendButton").GetComponent<Button>());
			Assert.True(Engine.RunUntil(() => !ui.Enable, 60));
			Engine.RunFrames(2);
		}

		// The inbox, opened by its shelf's button.
		static MessageInfoUI Inbox()
		{
			Tap("MessageUI/InboxButton");
			return Field<MessageInfoUI>(StageSelectScene.instance_, "massage_info_ui_");
		}

		// The ask screen, from the life shop's ask button (lives run out), sent.
		static void AskForLives()
		{
			PlayData.Life = 0;
			Tap("LifeUI/PlusButton");
			Tap("LifeShopUI/RequestButton");
			Execute(Field<LifeRequestUI>(StageSelectScene.instance_, "life_request_ui_"));
		}

		// J36: the inbox takes a friend's life, the send screen gives a life to a friend who asked (the ask is
		// then deleted), and the ask screen asks the friends for lives, keeping the time of each ask.
		[Fact]
		public void LivesAreReceivedGivenAndAsked()
		{
			Start();
			FacebookStandIn.AddFriend(ANN, "Ann");
			FacebookStandIn.AddAppRequest(ANN, "Ann", Request("give", "heart"), DateTime.Now);
			var ask = FacebookStandIn.AddAppRequest(ANN, "Ann", Request("ask", "heart"), DateTime.Now);
			Login();
			PlayData.Life = 3;
			StageSelect();

			var inbox = Inbox();
			Assert.False(Field<Button>(inbox, "connect_button_").gameObject.activeInHierarchy);
			Assert.True(Field<RectTransform>(inbox, "life_receive_").gameObject.activeSelf);
			Assert.Equal(1, Field<RectTransform>(inbox, "life_send_").GetComponentInChildren<GridLayoutGroup>().transform.childCount);
			Tap("life_receive_/Button");
			Assert.True(Engine.RunUntil(() => !inbox.Enable, 60));
			Engine.RunFrames(2);
			Assert.Equal(4, PlayData.Life);
			Assert.Equal(new[] { ask }, FacebookStandIn.Inbox);

			Inbox();
			Tap("life_send_/Button");
			Execute(Field<LifeSendUI>(StageSelectScene.instance_, "life_send_ui_"));
			var gift = FacebookStandIn.Sent.Single();
			Assert.Equal(ANN, gift.ToIds);
			Assert.Equal("give", (string)Data(gift)["action"]);
			Assert.Equal("heart", (string)Data(gift)["type"]);
			Assert.Empty(FacebookStandIn.Inbox);
			Assert.Empty(NetworkManager.AskHearts);

			Tap("MessageInfoUI/CloseButton");
			AskForLives();
			var asked = FacebookStandIn.Sent.Last();
			Assert.Equal(ANN, asked.ToIds);
			Assert.Equal("ask", (string)Data(asked)["action"]);
			Assert.True((DateTime.Now - NetworkManager.LastLifeRequestedTime[ANN]).TotalMinutes < 1);
		}

		// Receiving all stops at full life: the gifts not taken stay in the inbox for later.
		[Fact]
		public void ReceiveAllStopsAtFullLife()
		{
			Start();
			FacebookStandIn.AddFriend(ANN, "Ann");
			for(int i = 0; i < 3; ++i)
			{
				FacebookStandIn.AddAppRequest(ANN, "Ann", Request("give", "heart"), DateTime.Now);
			}
			Login();
			PlayData.Life = 4;
			StageSelect();
			var inbox = Inbox();
			Tap("life_receive_/Button");
			Assert.True(Engine.RunUntil(() => !inbox.Enable, 60));

			Assert.Equal(5, PlayData.Life);
			Assert.Equal(2, NetworkManager.GiveHearts.Count);
			Assert.Equal(2, FacebookStandIn.Inbox.Count);
			Assert.False(NetworkManager.ExistsMessageRequests());
		}

		// The inbox read at login: a non-friend's request, a life gift of 30 days or more and the older of two
		// asks by one friend are deleted; a request without data is left alone; unlock asks and gifts are
		// listed by level.
		[Fact]
		public void InboxKeepsValidRequestsAndDeletesTheRest()
		{
			Start();
			FacebookStandIn.AddFriend(ANN, "Ann");
			FacebookStandIn.AddFriend(BOB, "Bob");
			var now = DateTime.Now;
			var stranger = FacebookStandIn.AddAppRequest("2999", "Carl", Request("give", "heart"), now);
			var stale = FacebookStandIn.AddAppRequest(ANN, "Ann", Request("give", "heart"), now.AddDays(-31));
			var newer = FacebookStandIn.AddAppRequest(ANN, "Ann", Request("ask", "heart"), now.AddHours(-1));
			var older = FacebookStandIn.AddAppRequest(ANN, "Ann", Request("ask", "heart"), now.AddHours(-5));
			var plain = FacebookStandIn.AddAppRequest(BOB, "Bob", null, now);
			var unlock_ask = FacebookStandIn.AddAppRequest(BOB, "Bob", Request("ask", "stage_unlock", 3), now);
			FacebookStandIn.AddAppRequest(BOB, "Bob", Request("give", "stage_unlock", 2), now);
			FacebookStandIn.AddAppRequest(BOB, "Bob", Request("give", "stage_unlock", 2), now);
			FacebookStandIn.AddAppRequest(ANN, "Ann", Request("give", "stage_unlock", 2), now);
			Login();
			Assert.True(Engine.RunUntil(() => NetworkManager.DeleteRequests.Count == 0 && !FacebookManager.IsApiCalling, 30));

			Assert.Equal(newer.Id, NetworkManager.AskHearts.Single().Id);
			Assert.Empty(NetworkManager.GiveHearts);
			Assert.Equal(unlock_ask.Id, NetworkManager.AskStageUnlocks.Single().Id);
			Assert.Equal(3, NetworkManager.AskStageUnlocks[0].UnlockLv);
			Assert.Equal(new[] { ANN, BOB }, NetworkManager.AppRequest_GetCoopUnlockFrends(2).OrderBy(id => id));
			Assert.Empty(NetworkManager.AppRequest_GetCoopUnlockFrends(3));
			Assert.DoesNotContain(stranger, FacebookStandIn.Inbox);
			Assert.DoesNotContain(stale, FacebookStandIn.Inbox);
			Assert.DoesNotContain(older, FacebookStandIn.Inbox);
			Assert.Contains(plain, FacebookStandIn.Inbox);
			Assert.Equal(6, FacebookStandIn.Inbox.Count);
		}

		// A friend asked for a life less than an hour ago is skipped; the ask times are saved, so the wait
		// holds after a restart, and an hour later the friend is asked again.
		[Fact]
		public void LifeAskWaitsAnHourPerFriendAcrossRestarts()
		{
			Start();
			FacebookStandIn.AddFriend(ANN, "Ann");
			FacebookStandIn.AddFriend(BOB, "Bob");
			Login();
			NetworkManager.LastLifeRequestedTime[BOB] = DateTime.Now.AddMinutes(-50);
			StageSelect();
			AskForLives();
			Assert.Equal(ANN, FacebookStandIn.Sent.Single().ToIds);

			Start(true);
			FacebookStandIn.AddFriend(ANN, "Ann");
			FacebookStandIn.AddFriend(BOB, "Bob");
			Login();
			Assert.Equal(new[] { ANN, BOB }, NetworkManager.LastLifeRequestedTime.Keys.OrderBy(id => id));
			StageSelect();
			AskForLives();
			Assert.Empty(FacebookStandIn.Sent);

			NetworkManager.LastLifeRequestedTime[BOB] = DateTime.Now.AddMinutes(-61);
			AskForLives();
			Assert.Equal(BOB, FacebookStandIn.Sent.Single().ToIds);
		}

		// Stage unlocks: the unlock's friend button opens the ask screen, which asks the friends for the next unlock
		// level, once per friend until the times are cleared; the inbox's give screen answers a friend's ask with
		// the level asked for and deletes it.
		[Fact]
		public void StageUnlocksAreAskedOnceAndGiven()
		{
			Start();
			FacebookStandIn.AddFriend(ANN, "Ann");
			FacebookStandIn.AddFriend(BOB, "Bob");
			FacebookStandIn.AddAppRequest(BOB, "Bob", Request("ask", "stage_unlock", 4), DateTime.Now);
			Login();
			PlayData.UnlockStageLv = 2;
			PlayData.CurrentStageIdx = 150;
			var scene = StageSelect();
			var unlock = Field<StageUnlockUI>(scene, "stage_unlock_ui_");
			var send = Field<CoopUnlockSendUI>(scene, "coop_unlock_send_ui_");
			Assert.True(Engine.RunUntil(() => unlock.Enable, 60));

			Tap(unlock, "unlock_friend_btn_");
			Execute(send);
			var ask = FacebookStandIn.Sent.Single();
			Assert.Equal(ANN + "," + BOB, ask.ToIds);
			Assert.Equal("ask", (string)Data(ask)["action"]);
			Assert.Equal(3, (int)Data(ask)["unlock_lv"]);
			Assert.True(Engine.RunUntil(() => unlock.Enable, 10));
			Tap(unlock, "unlock_friend_btn_");
			Execute(send);
			Assert.Single(FacebookStandIn.Sent);

			Tap("StageUnlockUI/CloseButton");
			Engine.RunFrames(2);
			Inbox();
			Tap("coop_unlock_/Button");
			Execute(Field<CoopUnlockReceiveUI>(scene, "coop_unlock_receive_ui_"));
			var gift = FacebookStandIn.Sent.Last();
			Assert.Equal(BOB, gift.ToIds);
			Assert.Equal("give", (string)Data(gift)["action"]);
			Assert.Equal("stage_unlock", (string)Data(gift)["type"]);
			Assert.Equal(4, (int)Data(gift)["unlock_lv"]);
			Assert.Empty(NetworkManager.AskStageUnlocks);
			Assert.Empty(FacebookStandIn.Inbox);
		}

		// ---- J37, J38: posts, server time, rankings, upload ----

		// J37: the posting dialog posts a high score (a won stage's, from its result's post button), a stage unlock
		// or a character purchase to the feed and closes; the unlock and purchase posts pay the post reward in coins
		// (saved with the server), the high score does not.
		[Theory]
		[InlineData(Facebook_PostingUI.Type.HiScore, "MSG_UI_FB_SHARE_TXT_HISCORE")]
		[InlineData(Facebook_PostingUI.Type.StageUnlock, "MSG_UI_FB_SHARE_TXT_STAGE_UNLOCK")]
		[InlineData(Facebook_PostingUI.Type.CharaPurchase, "MSG_UI_FB_SHARE_TXT_CHARA_PURCHASE")]
		public void PostGoesToTheFeedAndPaysItsReward(Facebook_PostingUI.Type type, string label)
		{
			Start();
			Login();
			var scene = StageSelect();
			var dialog = Field<Facebook_PostingUI>(scene, "facebook_posting_ui_");
			string text;
			switch(type)
			{
			case Facebook_PostingUI.Type.HiScore:
				GameManager.GameParam.SetPlayStage(1);
				Assert.True(host.Scenes.ChangeTo(SceneTags.MainGame));
				MainStage.Play();
				MainStage.KillAll();
				Assert.Equal(EnumMainGameStateMachine.ResultWin, MainStage.Outcome());
				Tap("ResultWin/Post", 3);
				dialog = UnityEngine.Object.FindObjectOfType<Facebook_PostingUI>();
				text = string.Format(TextManager.GetText(label), 2, MainGameScene.Score.score);
				break;
			case Facebook_PostingUI.Type.StageUnlock:
				Engine.Run(() => scene.OpenFacebookShareStageUnlock(11));
				text = string.Format(TextManager.GetText(label), 11);
				break;
			default:
				Engine.Run(() => scene.OpenFacebookShareCharaPurchase(PlayerID.puck_003));
				text = string.Format(TextManager.GetText(label), TextManager.GetText(GameParameter.CHARA_NAME_LABELS[(int)PlayerID.puck_003]));
				break;
			}
			uint coins = PlayData.Coin;
			int reward = type == Facebook_PostingUI.Type.HiScore ? 0 : PriceManager.GetPriceInfo(3660676327u).Value;
			Assert.True(type == Facebook_PostingUI.Type.HiScore || reward > 0, "reward " + reward);

			Tap("PostButton");
			Assert.True(Engine.RunUntil(() => !dialog.isActiveAndEnabled, 10));
			var post = FacebookStandIn.Posts.Single();
			Assert.Equal(text, post.LinkDescription);
			Assert.Equal(TextManager.GetText("MSG_UI_TITLE"), post.LinkName);
			Assert.EndsWith(".png", post.Picture);
			Assert.Equal(coins + (uint)reward, PlayData.Coin);
			Assert.Equal(PlayData.Coin, Row(FacebookStandIn.Me.Id).Get<uint>("Coin"));
		}

		// A post that fails (logged out of Facebook) pays nothing: the network error shows, then the dialog again.
		[Fact]
		public void FailedPostPaysNothing()
		{
			Start();
			Login();
			var scene = StageSelect();
			FacebookManager.Logout();
			var dialog = Field<Facebook_PostingUI>(scene, "facebook_posting_ui_");
			Engine.Run(() => scene.OpenFacebookShareStageUnlock(11));
			uint coins = PlayData.Coin;
			Tap("Facebook_PostingUI/PostButton");
			var error = Field<ConfrimationUI>(scene, "confrimation_nobtn_ui_");
			Assert.Equal(TextManager.GetText("MSG_UI_NETWORK_CONNECT_ERROR"), error.message_text_.GetTextObjString());
			Decide(error);

			Assert.Empty(FacebookStandIn.Posts);
			Assert.True(dialog.Enable);
			Assert.Equal(coins, PlayData.Coin);
		}

		// J38: the start takes the server's time from a time-stamp row it saves and keeps the row's id in a
		// file; the next start saves the same row again (a later time); a row gone from the server is made anew.
		[Fact]
		public void ServerTimeComesFromTheTimeStampRow()
		{
			string id_file = SaveFiles()[2];
			Start();
			Assert.True(Engine.RunUntil(() => NetworkManager.StartupServerTime != null, 30));
			var stamp = Rows("TimeStamp").Single();
			Assert.Equal(stamp.UpdatedAt, NetworkManager.StartupServerTime);
			Assert.Equal(stamp.ObjectId, File.ReadAllText(id_file));
			var first = NetworkManager.StartupServerTime;

			Start(true);
			Assert.True(Engine.RunUntil(() => NetworkManager.StartupServerTime != null, 30));
			Assert.Equal(stamp.ObjectId, Rows("TimeStamp").Single().ObjectId);
			Assert.True(NetworkManager.StartupServerTime > first);

			stamp.DeleteAsync().Wait();
			Start(true);
			Assert.True(Engine.RunUntil(() => NetworkManager.StartupServerTime != null && File.Exists(id_file), 30));
			var made = Rows("TimeStamp").Single();
			Assert.NotEqual(stamp.ObjectId, made.ObjectId);
			Assert.Equal(made.ObjectId, File.ReadAllText(id_file));
			Assert.Equal(made.UpdatedAt, NetworkManager.StartupServerTime);
		}

		// Each page of ten stages goes to the best summed rank among the players past the page (the player
		// keeps a tie; a page no one passed goes to no one); the high-score frame ranks the player and the
		// friends who reached a stage.
		[Fact]
		public void AreaRankingsAndHighScoresRankThePlayers()
		{
			Start();
			string me = FacebookStandIn.Me.Id;
			FacebookStandIn.AddFriend(ANN, "Ann");
			FacebookStandIn.AddFriend(BOB, "Bob");
			uint[] mine = Enumerable.Repeat(100u, 10).Concat(Enumerable.Repeat(500u, 10)).ToArray();
			uint[] anns = Enumerable.Repeat(200u, 10).Concat(Enumerable.Repeat(500u, 10)).ToArray();
			PutPlayData(me, 25, mine);
			PutPlayData(ANN, 25, anns);
			PutPlayData(BOB, 5, Enumerable.Repeat(900u, 10).ToArray());
			Login();

			Assert.Equal(GameManager.StageNum / 10, NetworkManager.AreaRankings.Count);
			Assert.Equal(ANN, NetworkManager.AreaRankings[0]);
			Assert.Equal(me, NetworkManager.AreaRankings[1]);
			Assert.Equal(string.Empty, NetworkManager.AreaRankings[2]);

			// the map, moved from the player's page to the first, shows that page's leader
			var map = StageSelect().stage_select_ui_;
			Tap(map, "button_move_left_", 40);
			Tap(map, "button_move_left_", 40);
			var leader = Field<UiBehaviour>(map, "arearanking_");
			Assert.True(leader.gameObject.activeSelf);
			Assert.Equal("Ann", leader.GetComponent<FacebookIcon>().UserInfo.Name);

			Func<int, Dictionary<string, HighScoreUI>> scores = icon =>
			{
				Tap(Field<StageIconPage>(map, "icon_page_").StageIcons[icon], "button_");
				return Field<Dictionary<string, HighScoreUI>>(Field<HiScoreFrame>(Field<StageInfo>(StageSelectScene.instance_, "stage_info_ui_"), "hi_score_frame_"), "HighScoreNodes_");
			};
			var nodes = scores(0);
			Assert.Equal(new[] { 3, 2, 1 }, new[] { me, ANN, BOB }.Select(id => nodes[id].rank_.Value));
			Assert.Equal(new[] { 100, 200, 900 }, new[] { me, ANN, BOB }.Select(id => nodes[id].score_.Value));
			Assert.True(nodes[BOB].gameObject.activeSelf);
			Tap("StageInfo/CloseButton", 2);
			scores(7);
			Assert.False(nodes[BOB].gameObject.activeSelf);
			Assert.True(nodes[ANN].gameObject.activeSelf);
		}

		// Play data goes to the server only while logged in: the first login makes the player's row (read by
		// all, written by the player only) and each upload after it carries the progress.
		[Fact]
		public void PlayDataIsUploadedOnlyWhenLoggedIn()
		{
			Start();
			PlayData.SetHiScore(3, 777);
			Engine.Run(NetworkManager.PlayData_Save);
			Assert.Empty(Rows(PlayDataParam.GetParseClassName()));

			Login();
			var row = Row(FacebookStandIn.Me.Id);
			Assert.Equal(777u, new PlayDataParam(row).GetHiScore(3));
			Assert.True(row.ACL.PublicReadAccess);
			Assert.False(row.ACL.PublicWriteAccess);

			PlayData.CurrentStageIdx = 9;
			Engine.Run(NetworkManager.PlayData_Save);
			Assert.Equal(9, new PlayDataParam(Row(FacebookStandIn.Me.Id)).CurrentStageIdx);
			Assert.Single(Rows(PlayDataParam.GetParseClassName()));
		}
	}
}
