using System;
using System.Linq;
using app;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestScenes;

namespace Game.Tests
{
	// J13-J19: the stage select scene (the host's), its panels opened and used by the taps a player makes.
	public class StageSelectTests : IDisposable
	{
		// After each test: logged out, everything destroyed, the save files gone.
		public void Dispose()
		{
			if(NetworkManager.LoggedIn)
			{
				Engine.Run(NetworkManager.Logout);
			}
			Engine.Reset();
			DeleteSaves();
			Facebook.Unity.FacebookStandIn.Reset();
		}

		// ---- the stage select (TestScenes.StageSelect: the program started on a prepared save) ----

		static T P<T>(string field)
		{
			return Field<T>(StageSelectScene.instance_, field);
		}

		static void Flick(float dx, float dy)
		{
			Input.SetMouse(new Vector3(300, 500, 0), true);
			Engine.RunFrame();
			Input.SetMouse(new Vector3(300 + dx, 500 + dy, 0), true);
			Engine.RunFrame();
			Input.SetMouse(new Vector3(300 + dx, 500 + dy, 0), false);
			Engine.RunFrames(30);
		}

		static StageIcon Icon(int i)
		{
			return Field<StageIconPage>(StageSelectScene.instance_.stage_select_ui_, "icon_page_").StageIcons[i];
		}

		// ---- J13 stage map ----

		// J13: the map opens on the player's page; next, previous, the marker back to the player's page and a
		// sideways flick move it and redraw its icons (a flick up does not).
		[Fact]
		public void StageMapMovesBetweenPages()
		{
			var ui = StageSelect(p => p.CurrentStageIdx = 5).stage_select_ui_;
			Func<int> page = () => Field<int>(ui, "page_");
			Assert.Equal(0, page());
			Action<string> move = button =>
			{
				Tap(ui, button);
				Engine.RunFrames(40);
			};
			move("button_move_right_");
			move("button_move_right_");
			Assert.Equal(2, page());
			Assert.Equal(21, Field<NumberText>(ui, "slider_stage_no_").Value);
			Assert.Equal(21, Icon(0).stage_no_);
			move("button_move_left_");
			move("playerplace_left_");
			Assert.Equal(0, page());
			Assert.Equal(1, Icon(0).stage_no_);
			Flick(-200, 10);
			Assert.Equal(1, page());
			Flick(20, 200);
			Assert.Equal(1, page());
			Flick(200, -10);
			Assert.Equal(0, page());
		}

		// J13 rules: an icon lights one star a rank and the 3-star bonus mark; stages up to the one after the
		// last cleared can be played, the rest are locked.
		[Fact]
		public void StageIconsShowStarsAndLockUnreachedStages()
		{
			StageSelect(p => { p.CurrentStageIdx = 5; p.SetRank(1, 2); p.SetRank(2, 3); p.SetRank3BonusFlag(2, true); });
			Func<int, string, bool> on = (i, image) => Field<Image>(Icon(i), image).gameObject.activeSelf;
			Assert.True(on(1, "rank2_on_") && !on(1, "rank3_on_") && on(1, "rank3_off_") && !on(1, "diamond_on_"));
			Assert.True(on(2, "rank3_on_") && on(2, "diamond_on_"));
			Assert.True(on(5, "rank1_off_") && !on(5, "rank1_on_"));
			Assert.True(Field<Button>(Icon(5), "button_").interactable);
			Assert.False(Field<Button>(Icon(6), "button_").interactable);
			Assert.Equal(7, Icon(6).stage_no_);
		}

		// J13: a page whose 10 stages all have the 3-star bonus pays the area reward (coins) once; the page is
		// recorded and saved, and the map shown again does not pay it again.
		[Fact]
		public void AreaCompleteRewardIsPaidOnce()
		{
			var scene = StageSelect(p =>
			{
				p.CurrentStageIdx = 5;
				p.Coin = 100;
				for(int i = 0; i < 10; ++i)
				{
					p.SetRank3BonusFlag(i, true);
				}
			});
			var dialog = P<ConfrimationUI>("confrimation_ui_");
			Assert.True(Engine.RunUntil(() => dialog.Enable, 120));
			Assert.False(scene.IsSelectable);
			Decide(dialog);
			Assert.True(Engine.RunUntil(() => scene.IsSelectable, 120));
			var reward = PriceManager.GetPriceInfo(PriceLabelDef.PRICE_AREA_RANK3_COMPLETE_REWARD).Value;
			Assert.Equal(100 + reward, (int)Saved().Coin);
			Assert.Contains((ushort)0, Saved().AreaCompletedPages);

			Assert.True(host.Scenes.ChangeTo(SceneTags.Title));
			Assert.True(host.Scenes.ChangeTo(SceneTags.StageSelect));
			Engine.RunFrames(120);
			Assert.NotSame(scene, StageSelectScene.instance_);
			Assert.False(P<ConfrimationUI>("confrimation_ui_").Enable);
			Assert.True(StageSelectScene.instance_.IsSelectable);
			Assert.Equal(100 + reward, (int)PlayData.Coin);
		}

		// ---- J14 stage info and boost items ----

		// The boost item nodes' toggles, in BoostItemID order as BoostItem lays them out.
		static Toggle Boost(BoostItemID id)
		{
			return P<StageInfo>("stage_info_ui_").BoostItem_.GetComponentsInChildren<Toggle>()[(int)id];
		}

		static StageInfo OpenStageInfo(int icon)
		{
			Tap(Icon(icon), "button_");
			Engine.RunFrames(2);
			return P<StageInfo>("stage_info_ui_");
		}

		static void PrepareBoost(PlayDataParam p, int coins, int diamonds)
		{
			p.CurrentStageIdx = 5;
			p.Coin = (uint)coins;
			p.DiamondFree = (uint)diamonds;
			p.BoostItemFlag = 0xFFFF;
		}

		// J14: a coin item and a diamond item chosen (speed up, just opened, tapped on this first visit; speed down
		// replacing it), play pays both and goes to the main game with them on.
		[Fact]
		public void BoostItemsArePaidAndPlayGoesToMainGame()
		{
			var scene = StageSelect(p => { PrepareBoost(p, 1000, 10); p.BoostItemFlag &= ~(uint)PlayDataParam.BoostItemFlags.SPEEDUP_OPENED; });
			var info = OpenStageInfo(2);
			Assert.True(Engine.RunUntil(() => !P<RectTransform>("unselectable_").gameObject.activeSelf, 200));	// the open effect
			Tap(Boost(BoostItemID.SpeedUp));
			Assert.Equal(7, scene.diamond_ui_.UsableDiamondNum);
			Boost(BoostItemID.LifeUp).isOn = true;
			Boost(BoostItemID.SpeedDown).isOn = true;
			Assert.False(Boost(BoostItemID.SpeedUp).isOn);
			Assert.Equal(500, scene.coin_ui_.UsableCoinNum);
			Assert.Equal(7, scene.diamond_ui_.UsableDiamondNum);

			Tap(info, "play_button_");
			Assert.Equal(SceneTags.MainGame, GameManager.NextScene);
			Assert.Equal(2, GameManager.GameParam.play_stage_);
			Assert.Equal(500, (int)PlayData.Coin);
			Assert.Equal(7, (int)Saved().Diamond);
			Assert.True(GameManager.GameParam.IsEnableBoostItem(BoostItemID.LifeUp));
			Assert.True(GameManager.GameParam.IsEnableBoostItem(BoostItemID.SpeedDown));
			Assert.False(GameManager.GameParam.IsEnableBoostItem(BoostItemID.SpeedUp));
		}

		// J14 rules: an item not yet open (its flags unset) can't be tapped, however full the wallet; an item's own
		// flags open its node and no other.
		[Theory]
		[InlineData((PlayDataParam.BoostItemFlags)0, null)]
		[InlineData(PlayDataParam.BoostItemFlags.SCOREUP_OPEN | PlayDataParam.BoostItemFlags.SCOREUP_OPENED, "Node_Score")]
		public void LockedBoostItemsCannotBeTapped(PlayDataParam.BoostItemFlags flags, string open)
		{
			StageSelect(p => { PrepareBoost(p, 1000, 10); p.BoostItemFlag = (uint)flags; });
			OpenStageInfo(2);
			Assert.Equal(open == null ? new string[0] : new[] { open }, host.Scenes.Tappable("Toggle").Select(t => t.transform.parent.name));
		}

		// J14 rules: a choice the wallet can't pay stays off and what it can't pay is greyed; turning an item off
		// refunds it; without a life play opens the life shop and charges nothing; the stage info opened again
		// has its choices cleared.
		[Fact]
		public void BoostItemRulesAndPlayWithoutLife()
		{
			var scene = StageSelect(p => { PrepareBoost(p, 1000, 10); p.Life = 0; });
			var info = OpenStageInfo(2);
			Boost(BoostItemID.LifeUp).isOn = true;
			Boost(BoostItemID.CatchablePack).isOn = true;
			Assert.False(Boost(BoostItemID.CatchablePack).isOn);
			Assert.False(Boost(BoostItemID.CatchablePack).interactable);
			Assert.True(Boost(BoostItemID.ScorePlus).interactable);
			Boost(BoostItemID.FeverPlus).isOn = true;
			Boost(BoostItemID.Drop).isOn = true;
			Assert.Equal(0, scene.diamond_ui_.UsableDiamondNum);
			Assert.False(Boost(BoostItemID.SpeedUp).interactable);
			Assert.True(Boost(BoostItemID.Drop).interactable);
			Boost(BoostItemID.LifeUp).isOn = false;
			Assert.Equal(1000, scene.coin_ui_.UsableCoinNum);
			Assert.True(Boost(BoostItemID.CatchablePack).interactable);

			Tap(info, "play_button_");
			Engine.RunFrames(2);
			Assert.Same(P<UiBehaviour>("life_shop_ui_"), P<UiBehaviour>("active_ui_"));
			Assert.NotEqual(SceneTags.MainGame, GameManager.NextScene);
			Assert.Equal(1000, (int)PlayData.Coin);
			Assert.Equal(10, (int)PlayData.Diamond);

			Tap("LifeShopUI/CloseButton");
			Engine.RunFrames(2);
			Assert.Same(info, P<UiBehaviour>("active_ui_"));
			Tap("StageInfo/CloseButton");
			Engine.RunFrames(2);
			OpenStageInfo(3);
			Assert.False(Boost(BoostItemID.Drop).isOn);
			Assert.Equal(10, scene.diamond_ui_.UsableDiamondNum);
		}

		// ---- J15 character select ----

		static ConfrimationUI PriceDialog
		{
			get { return P<ConfrimationUI>("confrimation_chara_diamond_buy_ui_"); }
		}

		// The icons: two avatar slots first (once character create is open), then the pucks by PlayerID.
		static int PuckIcon(PlayerID id)
		{
			return 2 + (int)id;
		}

		// The map's character button opens character select.
		static CharaSelectUI OpenCharaSelect()
		{
			Tap(StageSelectScene.instance_.stage_select_ui_, "chara_select_btn_");
			Engine.RunFrames(2);
			return StageSelectScene.instance_.chara_select_ui_;
		}

		static void Select(int icon)
		{
			Tap(Field<System.Collections.Generic.List<CharaSelectIcon>>(StageSelectScene.instance_.chara_select_ui_, "icons_")[icon].GetComponent<Button>());
		}

		// J15: a locked puck bought with coins, an avatar slot bought with diamonds, play saves the choice, edit
		// goes to character create with the slot.
		[Fact]
		public void CharaSelectBuysPlaysAndEdits()
		{
			StageSelect(p => { p.CurrentStageIdx = 5; p.Coin = 1500; p.DiamondFree = 60; p.OpendPlayerPuck |= 1u << (int)PlayerID.puck_001; p.CharaCreateNum = 1; });
			var chara = OpenCharaSelect();
			Select(PuckIcon(PlayerID.puck_001));
			Tap(chara, "coin_buy_button_");
			Decide(PriceDialog);
			Assert.Equal(500, (int)Saved().Coin);
			Assert.NotEqual(0u, Saved().UsablePlayerPuck & (1u << (int)PlayerID.puck_001));

			Select(1);
			Tap(chara, "chara_create_buy_button_");
			Decide(PriceDialog);
			Assert.Equal(2, Saved().CharaCreateNum);
			Assert.Equal(10, (int)Saved().Diamond);

			Select(PuckIcon(PlayerID.puck_001));
			Tap(chara, "play_button_");
			Assert.Equal((byte)PlayerID.puck_001, Saved().PlayCharaId);
			Assert.Equal(PlayerID.puck_001, GameManager.GameParam.UsePlayer);

			OpenCharaSelect();
			Select(1);
			Tap(chara, "chara_create_edit_button_");
			Assert.Equal(SceneTags.CharacterCreate, GameManager.NextScene);
			Assert.Equal(1, GameManager.GameParam.EditCharaCreateIndex);
		}

		// J15 rules: a puck not yet met shows its coin lock with the stage that opens it; one met but too dear
		// can't be bought with coins; once the stage for its diamond price is passed a puck is bought with
		// diamonds; created slots beyond the bought ones are for sale.
		[Fact]
		public void CharaSelectLocksAndPrices()
		{
			StageSelect(p => { p.CurrentStageIdx = 25; p.Coin = 100; p.DiamondFree = 40; p.OpendPlayerPuck |= 1u << (int)PlayerID.puck_003; });
			var chara = OpenCharaSelect();
			Func<string, bool> shown = field => Field<Component>(chara, field).gameObject.activeSelf;
			Select(PuckIcon(PlayerID.puck_002));
			Assert.True(shown("coin_lock_button_") && !shown("coin_buy_button_") && !shown("play_button_"));
			Assert.Equal(PriceManager.GetPriceInfo(PriceLabelDef.PRICE_CHARA_002).CharaCoinStageNo, Field<NumberText>(chara, "coin_lock_number_").Value);
			Select(PuckIcon(PlayerID.puck_003));
			Assert.True(shown("coin_buy_button_"));
			Assert.False(Field<Button>(chara, "coin_buy_button_").interactable);

			Select(PuckIcon(PlayerID.puck_001));
			Assert.True(shown("diamond_buy_button_") && !shown("diamond_lock_button_"));
			Tap(chara, "diamond_buy_button_");
			Decide(PriceDialog);
			Assert.NotEqual(0u, Saved().UsablePlayerPuck & (1u << (int)PlayerID.puck_001));
			Assert.Equal(10, (int)Saved().Diamond);
			Assert.True(shown("play_button_"));
			Select(1);
			Assert.True(shown("chara_create_buy_button_") && !shown("chara_create_edit_button_"));
			Assert.False(Field<Button>(chara, "chara_create_buy_button_").interactable);
		}

		// ---- J16 stage unlock ----

		// J16: the map reaching the locked area opens the unlock; diamonds unlock it, the complete screen
		// follows (no friend shown) and the new level is saved.
		[Fact]
		public void StageUnlockByDiamonds()
		{
			var scene = StageSelect(p => { p.CurrentStageIdx = 50; p.DiamondFree = 40; });
			var unlock = P<StageUnlockUI>("stage_unlock_ui_");
			Assert.True(Engine.RunUntil(() => unlock.Enable, 60));
			Tap("StageUnlockUI/KeyButton");
			Decide(PriceDialog);
			Assert.True(Engine.RunUntil(() => scene.stage_unlock_complete_ui_.Enable, 10));
			Assert.DoesNotContain(scene.stage_unlock_complete_ui_.GetComponentsInChildren<FacebookIcon>(), icon => icon.gameObject.activeInHierarchy);
			Assert.Equal(1, Saved().UnlockStageLv);
			Assert.Equal(10, (int)Saved().Diamond);
		}

		// J16: three friends who gave their help unlock the area when the unlock opens after logging in from its
		// friend button; the complete screen shows them, their requests are used up and the level is saved.
		[Fact]
		public void StageUnlockByThreeFriends()
		{
			Facebook.Unity.FacebookStandIn.Reset();
			foreach(var id in new[] { "11", "12", "13" })
			{
				Facebook.Unity.FacebookStandIn.AddFriend(id, "Friend" + id);
				Facebook.Unity.FacebookStandIn.AddAppRequest(id, "Friend" + id, "{\"type\":\"stage_unlock\",\"action\":\"give\",\"unlock_lv\":1}", DateTime.Now);
			}
			var scene = StageSelect(p => { p.CurrentStageIdx = 50; p.DiamondFree = 40; });
			var unlock = P<StageUnlockUI>("stage_unlock_ui_");
			Assert.True(Engine.RunUntil(() => unlock.Enable, 60));
			Tap(unlock, "unlock_friend_btn_");
			var complete = scene.stage_unlock_complete_ui_;
			Assert.True(Engine.RunUntil(() => complete.Enable, 600));
			Assert.True(NetworkManager.LoggedIn);
			Assert.Equal(1, Saved().UnlockStageLv);
			Assert.Equal(40, (int)Saved().Diamond);
			Assert.True(Engine.RunUntil(() => Field<FacebookIcon>(complete, "coop_friend_2").CachedText.text == "Friend12", 60));
			Assert.Empty(NetworkManager.GiveStageUnlocks);
		}

		// J16 rules: without the diamonds the key opens the diamond shop; the timed challenge starts its first
		// step (saved) and its button stays off while it runs.
		[Fact]
		public void StageUnlockShortOfDiamondsAndTimedChallenge()
		{
			var scene = StageSelect(p => { p.CurrentStageIdx = 50; p.DiamondFree = 10; });
			var unlock = P<StageUnlockUI>("stage_unlock_ui_");
			Assert.True(Engine.RunUntil(() => unlock.Enable, 60));
			Tap("StageUnlockUI/KeyButton");
			Engine.RunFrames(2);
			Assert.Same(P<UiBehaviour>("diamond_shop_ui_"), P<UiBehaviour>("active_ui_"));
			Assert.Equal(0, PlayData.UnlockStageLv);
			Tap("DiamondShopUI/CloseButton");
			Assert.True(Engine.RunUntil(() => unlock.Enable, 10));

			Tap(unlock, "unlock_create_btn_");
			Engine.RunFrames(2);
			Assert.Equal(1, Saved().UnlockStageProgress);
			Assert.True(Saved().UnlockStageRestTick > 0);
			Assert.False(Field<Button>(unlock, "unlock_create_btn_").interactable);
			Assert.Equal(0, Saved().UnlockStageLv);
		}

		// ---- J17 language ----

		// J17: switching to English relabels the panel's texts and is saved on close.
		[Fact]
		public void LanguageSwitchRelabelsAndSaves()
		{
			StageSelect(p => p.Language = (byte)SystemLanguage.Japanese);
			Tap("MenuBarUI/LanguageButton");
			Engine.RunFrames(2);
			var lang = P<LanguageUI>("language_ui_");
			var caption = Field<LabeledText>(lang, "caption_text_");
			var japanese = caption.GetTextObjString();
			Tap("LanguageUI/EnglishButton");
			Assert.Equal(SystemLanguage.English, TextManager.GetLanguage());
			Assert.NotEqual(japanese, caption.GetTextObjString());
			Assert.Equal(TextManager.GetText("MSG_UI_TITLE"), caption.GetTextObjString());
			Assert.Equal((byte)SystemLanguage.Japanese, Saved().Language);
			Tap("LanguageUI/CloseButton");
			Engine.RunFrames(2);
			Assert.Equal((byte)SystemLanguage.English, Saved().Language);
		}

		// ---- J18 menu bar ----

		// J18: the menu bar's button opens it; its BGM and SE toggles mute and save the mute flags (off clears
		// them). The forced rescue (its panel's button stays off: diamonds are never offered) opens its price
		// dialog, and deciding it requests the rescue: the bar closes and the rescue is offered on the map.
		[Fact]
		public void MenuBarMutesAndForcesTheRescue()
		{
			StageSelect(p => p.CurrentStageIdx = 8);
			var bar = P<MenuBarUI>("menubar_ui_");
			Tap("MenuBarUI/MenuButton");
			Assert.True(bar.IsOpen);
			Tap(bar, "toggle_bgm_");
			Tap(bar, "toggle_se_");
			Assert.True(Saved().IsFlag(PlayDataParam.Flags.MUTE_BGM));
			Assert.True(Saved().IsFlag(PlayDataParam.Flags.MUTE_SE));
			Assert.True(SoundManager.isSaveMuteBgm && SoundManager.isSaveMuteSE);
			Tap(bar, "toggle_bgm_");
			Assert.False(Saved().IsFlag(PlayDataParam.Flags.MUTE_BGM));
			Assert.True(Saved().IsFlag(PlayDataParam.Flags.MUTE_SE));
			Assert.False(SoundManager.isSaveMuteBgm);

			var panel = Field<RescueConditionsUI>(bar, "rescue_ui_");
			Assert.True(Field<GameObject>(panel, "rescue_wait_menu_").activeInHierarchy);
			Assert.False(Field<Button>(panel, "rescue_wait_force_apper_btn_").interactable);
			Engine.Run(bar.AppearRescueForce);
			Engine.RunFrame();
			Assert.Equal(PriceManager.GetPriceInfo(0).Value, Field<NumberText>(PriceDialog.GetComponent<PricedUI>(), "price_number_").Value);
			Decide(PriceDialog);
			var rescue = typeof(GameManager).Assembly.GetType("app.RescueManager");
			Assert.True((bool)rescue.GetProperty("HasRescueRequest").GetValue(null));
			Assert.False(bar.IsOpen);
			var offer = P<ConfrimationUI>("confrimation_nobtn_ui_");
			Assert.True(Engine.RunUntil(() => offer.Enable, 120));
			Assert.Equal(string.Format(TextManager.GetText("MSG_UI_RESCUE_START"), 9), offer.message_text_.GetTextObjString());
		}

		// ---- J19 tutorials ----

		// J19: after a stage opens a new puck the character tutorial shows its pages (next, previous, close); its
		// seen flag is saved, and the help menu lists it (only the seen ones) and opens it again.
		[Fact]
		public void TutorialPagesSeenFlagAndHelpMenu()
		{
			var scene = StageSelect(p => { p.CurrentStageIdx = 3; p.AddFlag(PlayDataParam.Flags.NEXT_STAGE); p.OpendPlayerPuck |= 1u << (int)PlayerID.puck_001; });
			Assert.True(Engine.RunUntil(() => scene.tutorial_ui_.Enable, 600));
			var window = scene.tutorial_ui_.GetComponentInChildren<Tutorial>();
			var body = Field<Text>(window, "ui_body_text_");
			Action<string> tap = button => Tap(window, button);
			Assert.Equal(TextManager.GetText("MSG_TUTORIAL_CHANGE_CHARACTER_1"), body.text);
			Engine.RunFrames(60);
			tap("ui_next_button_");
			Assert.Equal(TextManager.GetText("MSG_TUTORIAL_CHANGE_CHARACTER_2"), body.text);
			Engine.RunFrames(20);
			tap("ui_prev_button_");
			Assert.Equal(TextManager.GetText("MSG_TUTORIAL_CHANGE_CHARACTER_1"), body.text);
			Engine.RunFrames(20);
			tap("ui_next_button_");
			Engine.RunFrames(20);
			tap("ui_close_button_");
			Assert.True(Engine.RunUntil(() => !PlayData.IsFlag(PlayDataParam.Flags.NEXT_STAGE), 300));
			Assert.False(scene.tutorial_ui_.Enable);
			Assert.NotEqual(0u, Saved().TutorialFlag & (1u << (int)Tutorials.ChangeCharacter));

			Engine.RunFrames(5);
			Tap("MenuBarUI/HelpButton");
			Engine.RunFrames(2);
			var buttons = Field<Button[]>(P<TutorialMenuUI>("tutorial_menu_ui_"), "buttons_");
			Assert.True(buttons[(int)Tutorials.ChangeCharacter].gameObject.activeSelf);
			Assert.False(buttons[(int)Tutorials.Fever].gameObject.activeSelf);
			Tap(buttons[(int)Tutorials.ChangeCharacter]);
			Engine.RunFrames(2);
			Assert.True(scene.tutorial_ui_.Enable);
			window = scene.tutorial_ui_.GetComponentInChildren<Tutorial>();
			Assert.Equal(TextManager.GetText("MSG_TUTORIAL_CHANGE_CHARACTER_1"), Field<Text>(window, "ui_body_text_").text);
			Assert.True(Field<Text>(window, "ui_title_text_").gameObject.activeSelf);
		}
	}
}
