using System;
using System.Linq;
using app;
using app.main;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestScenes;

namespace Game.Tests
{
	// A stage of the host's MainGame scene, reached from the set-up through GameManager.ChangeScene: the
	// host's plain stage, or a case's own variant at the second stage's path; collisions and the puck's moves
	// are sent as the physics engine would.
	public class MainStage
	{
		public GameObject stage_;

		// A gimmick's reference as a stage places it ("coin", "diamond", "life", "feverfruits", "bumper", "pigA",
		// "steroid", "sbomb", "bomb", "blockAa").
		public static GameObject Ref(string gimmick)
		{
			return host.Scenes.Prefab(gimmick + "_ref");
		}

		// The game's set-up until the title or story is on, saves cleared.
		public static void Boot()
		{
			host.Scenes.LoadSetup();
			DeleteSaves();
			Application.printLog = false;
			UnityEngine.Random.InitState(20);
			Assert.True(Engine.RunUntil(() => GameManager.instance_ != null && GameManager.NowScene != SceneTags.None, 60));
		}

		// The diamonds of the save (read back from the file before each change).
		public static void SetDiamonds(uint free)
		{
			PlayData.DiamondFree = free;
			PlayData.DiamondPay = 0;
			SaveGame();
		}

		// A normal stage (index 1, star scores 300/600/1000, a 2-second end timer) with no wave yet.
		public static MainStage Create(MainStageParam.RuleType rule = MainStageParam.RuleType.EnemyDestroy, params BoostItemID[] boosts)
		{
			Boot();
			GameManager.GameParam.SetPlayStage(1);
			GameManager.GameParam.SetPlayMode(GameParameter.PlayMode.Normal);
			foreach(var boost in boosts)
			{
				GameManager.GameParam.SetBoostItem(boost, true);
			}
			return new MainStage { stage_ = host.Scenes.StagePrefab("Stage/ID/Stage_0002", rule, 2, 300, 600, 1000) };
		}

		// That stage with one wave: enemies of 2 and 1 hit points.
		public static MainStage CreateWithWave(MainStageParam.RuleType rule = MainStageParam.RuleType.EnemyDestroy, params BoostItemID[] boosts)
		{
			var m = Create(rule, boosts);
			m.Wave(0, 2, 1);
			return m;
		}

		// A wave of moles (hp each), after the previous wave when there is one.
		public MainWave Wave(int excellent_flic, params int[] hps)
		{
			return host.Scenes.Wave(stage_, excellent_flic, Array.ConvertAll(hps, hp => host.Scenes.EnemyPrefab(hp)));
		}

		// A gimmick placed on the stage's block layer.
		public void Place(GameObject reference, Vector3 pos)
		{
			var go = UnityEngine.Object.Instantiate(reference, stage_.transform.Find("Block"));
			go.transform.position = pos;
		}

		// Changes to MainGame, as stage info's play does, and runs until its start has run.
		public void Load()
		{
			Engine.Run(() => GameManager.ChangeScene(SceneTags.MainGame));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.MainGame));
		}

		// The host's stage of this index (from 0) loaded from the set-up, run until its start shows its tutorial
		// window; the window.
		public static Tutorial LoadTutorialStage(int stage_idx)
		{
			Boot();
			GameManager.GameParam.SetPlayStage(stage_idx);
			GameManager.GameParam.SetPlayMode(GameParameter.PlayMode.Normal);
			new MainStage().Load();
			Tutorial window = null;
			Assert.True(Engine.RunUntil(() => (window = MainGameScene.UIMng.TutorialRoot.GetComponentInChildren<Tutorial>()) != null, 600));
			return window;
		}

		// Runs the start (waves spawned, start effect) until play begins.
		public static void Play()
		{
			Assert.True(Engine.RunUntil(() => MainGameScene.NowState == MainGameScene.GameState.Play, 600));
		}

		// Runs the decided stage's end effect until its screen is up (a freed puck's after the win's).
		public static EnumMainGameStateMachine Outcome()
		{
			var ends = new[] { EnumMainGameStateMachine.ResultWin, EnumMainGameStateMachine.ResultLose, EnumMainGameStateMachine.Continue };
			var machine = MainGameScene.UIStateMachine_.StateMachine;
			Assert.True(Engine.RunUntil(() => ends.Contains((EnumMainGameStateMachine)machine.ActiveTargetKey), 600));
			Engine.RunFrames(3);
			return (EnumMainGameStateMachine)machine.ActiveTargetKey;
		}

		// A tap on the shown button whose object path ends so.
		public static void Tap(string path)
		{
			Func<Transform, string> path_of = null;
			path_of = t => t.parent == null ? t.name : path_of(t.parent) + "/" + t.name;
			var button = UnityEngine.Object.FindObjectsOfType<Button>().Single(b => b.isActiveAndEnabled && b.interactable && path_of(b.transform).EndsWith(path));
			Engine.Run(button.onClick.Invoke);
			Engine.RunFrames(2);
		}

		// Hits every enemy until the wave is cleared (waiting out the invincibility after each hit).
		public static void KillAll()
		{
			for(int i = 0; i < 10 && MainGameScene.CharaMng.ActiveEnemyList.Count > 0; ++i)
			{
				foreach(var enemy in MainGameScene.CharaMng.ActiveEnemyList.ToArray())
				{
					Hit(enemy.gameObject);
				}
				Engine.RunFrames(21);
			}
		}

		// A drag on the screen over the ground from one field point to another, held a frame, released.
		public static void Flick(Vector3 from, Vector3 to)
		{
			var cam = Camera.main;
			Input.SetMouse(cam.WorldToScreenPoint(from), true);
			Engine.RunFrame();
			Input.SetMouse(cam.WorldToScreenPoint(to), true);
			Engine.RunFrames(2);
			Input.SetMouse(cam.WorldToScreenPoint(to), false);
			Engine.RunFrame();
		}

		// A key pressed for one frame.
		public static void Press(KeyCode key)
		{
			Input.SetKey(key, true);
			Engine.RunFrame();
			Input.SetKey(key, false);
			Engine.RunFrames(2);
		}

		// The physics engine carrying the puck to pos, a step a frame.
		public static void Carry(Vector3 pos)
		{
			var puck = MainGameScene.CharaMng.GetPlayerPuck();
			for(int i = 0; i < 100 && puck && puck.transform.position != pos; ++i)
			{
				puck.transform.position = Vector3.MoveTowards(puck.transform.position, pos, 0.5f);
				Engine.RunFrame();
			}
			Engine.RunFrame();
		}

		// What the physics engine reports when the puck touches `other`.
		public static void Hit(GameObject other)
		{
			var puck = MainGameScene.CharaMng.GetPlayerPuck().gameObject;
			other.SendMessage("OnCollisionEnter", new Collision(puck, Vector3.forward, new ContactPoint(other.transform.position)));
		}
	}

	public class MainGameTests : IDisposable
	{
		public void Dispose()
		{
			Engine.Reset();
			Resources.ClearRegistered();
			DeleteSaves();
		}

		// J20: MainGameScene.Initialize loads the stage prefab, sets the rule and its mission, spawns the
		// puck, uses a life, applies the boost items once, and plays after the waves and the start effect.
		[Fact]
		public void J20_StageStartsWithRuleMissionPuckLivesAndBoosts()
		{
			var m = MainStage.CreateWithWave(MainStageParam.RuleType.EnemyDestroy, BoostItemID.LifeUp, BoostItemID.ScorePlus);
			int lives = PlayData.Life;
			m.Load();

			Assert.Equal(lives - 1, PlayData.Life);
			Assert.Equal(MainStageParam.RuleType.EnemyDestroy, MainGameScene.StageParam.Rule);
			Assert.Equal(1, MainGameScene.Rule.MissionCount);
			Assert.Equal(2, MainGameScene.Rule.GetMission(0).complete_target_);
			var puck = MainGameScene.CharaMng.GetPlayerPuck();
			Assert.Equal(new Vector3(0, 0, 3), puck.transform.position);
			Assert.Same(MainGameScene.CharaMng.PlayerRoot.transform, puck.transform.parent);
			Assert.Equal(2, MainGameScene.Life);
			Assert.Equal(1.25f, MainGameScene.Score.ScoreRatio);
			Assert.True(MainGameScene.Rule.IsBoostItemFlag(BoostItemID.LifeUp));
			Assert.False(GameManager.GameParam.IsEnableBoostItem(BoostItemID.LifeUp));
			Assert.Equal(2, MainGameScene.UIMng.StageNo.Value);
			Assert.Equal(MainGameScene.GameState.Startup1, MainGameScene.NowState);

			MainStage.Play();
			Assert.Equal(2, MainGameScene.CharaMng.ActiveEnemyList.Count);
			Assert.Contains(puck, MainGameScene.CharaMng.PlayerList);
		}

		// Stage 1 as the host holds it: its start shows its tutorials in one window, paused; the window pages
		// by its buttons and closes by its own, the flick guide shows, and the guided flick launches the puck
		// and resumes play; its mole, not hit, runs off, which ends the stage won, and the result goes back to
		// the stage select.
		[Fact]
		public void J20_Stage1TutorialPagesAndClosesThenTheGuidedFlickPlays()
		{
			var window = MainStage.LoadTutorialStage(0);
			Assert.True(MainGameScene.IsPauseState(MainGameScene.PauseState.Tutorial));
			var body = window.transform.Find("Body").GetComponent<Text>();
			string first = body.text;
			Engine.RunFrames(50);
			MainStage.Tap("Tutorial(Clone)/NextButton");
			Assert.NotEqual(first, body.text);
			Engine.RunFrames(15);
			MainStage.Tap("Tutorial(Clone)/PrevButton");
			Assert.Equal(first, body.text);
			for(int page = 1; page < 6; ++page)
			{
				Engine.RunFrames(15);
				MainStage.Tap("Tutorial(Clone)/NextButton");
			}
			MainStage.Tap("Tutorial(Clone)/CloseButton");
			Assert.True(MainGameScene.UIMng.TutorialFlic.activeSelf);
			Assert.Equal(0f, Time.timeScale);

			MainStage.Flick(new Vector3(0, 0, 2), new Vector3(0, 0, 3));
			Assert.False(MainGameScene.IsPause());
			Assert.Equal(1f, Time.timeScale);
			Assert.True(MainGameScene.CharaMng.GetPlayerPuck().rigid_body_.velocity.z > 5.0f);

			Assert.Equal(EnumMainGameStateMachine.ResultWin, MainStage.Outcome());
			Assert.Equal(1, MainGameScene.Rule.escape_enemy_counter_);
			MainStage.Tap("ResultWin/BackButton");
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect));
		}

		// J20/J21: stage 7's drag tutorial closes into the drag guide (the menu bar hidden), which ends once the
		// puck has moved (TutorialDrag), the menu bar back.
		[Fact]
		public void DragGuideEndsOnceThePuckMoves()
		{
			MainStage.LoadTutorialStage(6);
			Engine.RunFrames(50);
			MainStage.Tap("Tutorial(Clone)/NextButton");
			Engine.RunFrames(15);
			MainStage.Tap("Tutorial(Clone)/CloseButton");
			Assert.True(MainGameScene.UIMng.TutorialDrag.activeSelf);
			Assert.False(MainGameScene.UIMng.MenuBar.gameObject.activeSelf);

			MainStage.Carry(MainGameScene.CharaMng.GetPlayerPuck().transform.position + new Vector3(0, 0, 2));
			Assert.False(MainGameScene.UIMng.TutorialDrag.activeSelf);
			Assert.True(MainGameScene.UIMng.MenuBar.gameObject.activeSelf);
		}

		// The other boost items: the barricade is laid, the pack can be caught, speed up raises and
		// speed down lowers the puck's top speed (down wins when both are on), fever plus lengthens
		// fever.
		[Theory]
		[InlineData(BoostItemID.Barricade)]
		[InlineData(BoostItemID.CatchablePack)]
		[InlineData(BoostItemID.SpeedUp)]
		[InlineData(BoostItemID.SpeedDown, BoostItemID.SpeedUp)]
		[InlineData(BoostItemID.FeverPlus)]
		public void BoostItemsApply(params BoostItemID[] boosts)
		{
			var m = MainStage.CreateWithWave(MainStageParam.RuleType.EnemyDestroy, boosts);
			m.Load();
			Engine.RunFrame();
			var puck = MainGameScene.CharaMng.GetPlayerPuck();
			Assert.Equal(boosts[0] == BoostItemID.Barricade, MainGameScene.FieldMng.item_barricade_ins_ != null);
			Assert.Equal(boosts[0] == BoostItemID.CatchablePack, MainGameScene.IsCatchPack);
			float speed = boosts[0] == BoostItemID.SpeedUp ? 27.0f : boosts[0] == BoostItemID.SpeedDown ? 17.0f : 20.0f;
			Assert.Equal(speed, puck.speed_limit_.GetMaxSpeed());
			Assert.Equal(boosts[0] == BoostItemID.FeverPlus ? 840.0f : 540.0f, MainGameScene.Fever.fever_timer.time_max);
			Assert.All(boosts, b => Assert.False(GameManager.GameParam.IsEnableBoostItem(b)));
		}

		// J21: a drag over the ground flicks the puck forward and uses one of the five flowers; a puck
		// leaving the field costs a life and a new puck returns.
		[Fact]
		public void J21_FlickMovesPuckUsesFlowerLeavingCostsLife()
		{
			var m = MainStage.CreateWithWave(MainStageParam.RuleType.EnemyDestroy, BoostItemID.LifeUp);
			m.Load();
			MainStage.Play();
			var puck = MainGameScene.CharaMng.GetPlayerPuck();

			MainStage.Flick(new Vector3(0, 0, 2), new Vector3(0, 0, 3));
			Assert.True(puck.rigid_body_.velocity.z > 5.0f);
			Assert.True(puck.entity_.IsState(MainEntity.State.Move));
			Assert.Equal(1, MainGameScene.Rule.ppuck_shot_counter_);
			var flowers = MainGameScene.UIMng.FlicLimit.GetComponentsInChildren<Animator>();
			Assert.Equal(Animator.StringToHash("FlowerVanish"), flowers[4].GetCurrentAnimatorStateInfo(0).shortNameHash);
			Assert.Equal(Animator.StringToHash("Idle"), flowers[3].GetCurrentAnimatorStateInfo(0).shortNameHash);

			MainStage.Carry(new Vector3(0, 0, -3));
			Assert.Equal(1, MainGameScene.Life);
			Assert.False(puck);
			Assert.True(MainGameScene.CharaMng.GetPlayerPuck().entity_.IsState(MainEntity.State.Return));
		}

		// The flick stock: five quick flicks of a puck that bounced use the five flowers, and a sixth
		// moves nothing until a flower grows back.
		[Fact]
		public void FlickStockRunsOutAfterFiveQuickFlicks()
		{
			var m = MainStage.CreateWithWave();
			m.Load();
			MainStage.Play();
			var puck = MainGameScene.CharaMng.GetPlayerPuck();
			var wall = new GameObject("Wall");
			wall.layer = UnityLayerMasks.FieldWall;
			for(int i = 0; i < 6; ++i)
			{
				puck.OnCollisionEnter(new Collision(wall, Vector3.back));
				puck.rigid_body_.velocity = Vector3.zero;
				MainStage.Flick(new Vector3(0, 0, 2), new Vector3(0, 0, 3));
				Assert.Equal(i < 5, puck.rigid_body_.velocity.z > 0.0f);
			}
			Assert.Equal(5, MainGameScene.Rule.ppuck_shot_counter_);
		}

		// J22: the wave spawns its enemies; a hit takes a hit point (or kills and scores with the chain
		// multiplier, showing a popup), kills count toward the mission, and the wave's end ranks it by
		// the flicks it took (none here: Excellent, +1000).
		[Fact]
		public void J22_WaveSpawnsHitsDamageAndChainWaveEndRanks()
		{
			var m = MainStage.CreateWithWave();
			m.Load();
			MainStage.Play();
			var enemies = MainGameScene.CharaMng.ActiveEnemyList.ToArray();
			Assert.Equal(new[] { 2, 1 }, Array.ConvertAll(enemies, e => e.HP));

			MainStage.Hit(enemies[0].gameObject);
			Assert.Equal(1, enemies[0].HP);
			Assert.True(enemies[0].entity_.IsState(MainEntity.State.Damage));
			Assert.Equal(1, MainGameScene.Chain.chain_count);
			MainStage.Hit(enemies[0].gameObject);
			Assert.Equal(1, enemies[0].HP);

			MainStage.Hit(enemies[1].gameObject);
			Assert.Equal(150, MainGameScene.Score.score);
			Assert.Equal(2, MainGameScene.Chain.chain_count);
			var popup = MainGameScene.NoRayCastMoveCanvas.GetComponentsInChildren<HitScore>();
			Assert.Contains(popup, p => p.score == 150);
			Engine.RunFrame();
			Assert.False(enemies[1].gameObject.activeInHierarchy);
			Assert.Equal(1, MainGameScene.Rule.GetMission(0).complete_count_);

			Engine.RunFrames(20);
			MainStage.Hit(enemies[0].gameObject);
			Assert.Equal(350, MainGameScene.Score.score);
			Engine.RunFrames(2);
			Assert.Single(MainGameScene.Rule.EndWaveParams);
			Assert.Equal(MainRule.EndWaveParam.EndRank.Excellent, MainGameScene.Rule.EndWaveParams[0].end_rank_);
			Assert.Equal(1350, MainGameScene.Score.score);
		}

		// The wave's rank by its flick count against the excellent count (2 here: two hit points), its
		// bonus, and one rank lower when an enemy escaped.
		[Theory]
		[InlineData(2, false, MainRule.EndWaveParam.EndRank.Excellent, 1000)]
		[InlineData(5, false, MainRule.EndWaveParam.EndRank.Great, 500)]
		[InlineData(8, false, MainRule.EndWaveParam.EndRank.Nice, 100)]
		[InlineData(9, false, MainRule.EndWaveParam.EndRank.None, 0)]
		[InlineData(2, true, MainRule.EndWaveParam.EndRank.Great, 500)]
		public void WaveEndRanksByFlicksEscapeLowersIt(int flicks, bool escaped, MainRule.EndWaveParam.EndRank rank, int bonus)
		{
			var m = MainStage.Create();
			m.Wave(0, 1, 1);
			m.Load();
			MainStage.Play();
			for(int i = 0; i < flicks; ++i)
			{
				MainGameScene.Rule.AddPlayerPuckShotCounter();
			}
			var enemies = MainGameScene.CharaMng.ActiveEnemyList.ToArray();
			MainStage.Hit(enemies[0].gameObject);
			if(escaped)
			{
				enemies[1].entity_.SetState(MainEntity.State.EscapeEnd, true);
			}
			else
			{
				MainStage.Hit(enemies[1].gameObject);
			}
			int score = MainGameScene.Score.score;
			Engine.RunFrames(3);
			Assert.Equal(rank, MainGameScene.Rule.EndWaveParams[0].end_rank_);
			Assert.Equal(score + bonus, MainGameScene.Score.score);
		}

		// J24: each rule ends the stage as written: destroy rules clear when every enemy is down, a
		// lost last life fails with a continue offered, and a timed stage at time-up clears on the
		// one-star score or fails without a continue.
		[Theory]
		[InlineData(MainStageParam.RuleType.EnemyDestroy, "kill", EnumMainGameStateMachine.ResultWin)]
		[InlineData(MainStageParam.RuleType.EnemyDestroy, "out", EnumMainGameStateMachine.Continue)]
		[InlineData(MainStageParam.RuleType.Time, "kill,time", EnumMainGameStateMachine.ResultWin)]
		[InlineData(MainStageParam.RuleType.Time, "time", EnumMainGameStateMachine.ResultLose)]
		[InlineData(MainStageParam.RuleType.DestroyAndTime, "kill", EnumMainGameStateMachine.ResultWin)]
		[InlineData(MainStageParam.RuleType.DestroyAndTime, "time", EnumMainGameStateMachine.ResultLose)]
		public void J24_EachRuleEndsTheStage(MainStageParam.RuleType rule, string plays, EnumMainGameStateMachine result)
		{
			var m = MainStage.CreateWithWave(rule);
			m.Load();
			MainStage.Play();
			foreach(var play in plays.Split(','))
			{
				switch(play)
				{
				case "kill": MainStage.KillAll(); break;
				case "out": MainStage.Carry(new Vector3(0, 0, -3)); break;
				case "time":
					MainStage.Carry(new Vector3(0, 0, 8));
					Assert.True(Engine.RunUntil(() => MainGameScene.NowState != MainGameScene.GameState.Play, 200));
					break;
				}
			}
			Assert.Equal(result, MainStage.Outcome());
		}

		// J24: fever: a ranked wave fills the fever rate; the fever fruit starts fever mode, which drops
		// fruit and runs out after its time; the wave after a fever adds nothing to the rate.
		[Fact]
		public void FeverFillsRunsAndEnds()
		{
			var m = MainStage.Create();
			m.Wave(0, 1);
			m.Wave(0, 1);
			m.Place(MainStage.Ref("feverfruits"), new Vector3(3, 0, 8));
			m.Load();
			MainStage.Play();
			MainStage.Hit(MainGameScene.CharaMng.ActiveEnemyList[0].gameObject);
			Engine.RunFrames(3);
			Assert.Equal(0.4f, MainGameScene.Rule.fever_rate_, 3);

			MainStage.Hit(MainGameScene.CharaMng.GimmickList.Single(g => g.LocalID == 6).gameObject);
			Assert.True(MainGameScene.Fever.is_fever);
			Assert.True(MainGameScene.FieldMng.FieldBlank.activeSelf);
			Engine.RunFrames(30);
			Assert.Contains(MainGameScene.CharaMng.GimmickList, g => g.LocalID == 2048 && g.gameObject.activeInHierarchy);
			Assert.True(Engine.RunUntil(() => !MainGameScene.Fever.is_fever, 600));
			Assert.True(MainGameScene.Rule.IsFeverEndWave);
			Assert.False(MainGameScene.FieldMng.FieldBlank.activeSelf);

			Assert.True(Engine.RunUntil(() => MainGameScene.CharaMng.ActiveEnemyList.Count > 0, 300));
			MainStage.KillAll();
			Assert.Equal(2, MainGameScene.Rule.EndWaveParams.Count);
			Assert.Equal(0.4f, MainGameScene.Rule.fever_rate_, 3);
		}

		// J25: a won stage saves its clear (high score, rank, next stage) and pays the three-star
		// diamonds the first time only; a replayed three-star win pays none.
		[Fact]
		public void J25_WinSavesClearAndPaysThreeStarDiamondOnce()
		{
			var m = MainStage.CreateWithWave();
			m.Load();
			MainStage.Play();
			uint diamonds = PlayData.Diamond;
			MainStage.KillAll();
			Assert.Equal(EnumMainGameStateMachine.ResultWin, MainStage.Outcome());

			var saved = Saved();
			Assert.Equal(1350u, saved.GetHiScore(1));
			Assert.Equal(3u, saved.GetRank(1));
			Assert.Equal(2, saved.CurrentStageIdx);
			Assert.True(saved.IsRank3BonusFlag(1));
			uint bonus = (uint)PriceManager.GetPriceInfo(2449470891u).Value;
			Assert.True(bonus > 0);
			Assert.Equal(diamonds + bonus, PlayData.Diamond);
			Assert.True(MainGameScene.UIMng.ResultWin.transform.Find("DiamondPlus").gameObject.activeSelf);

			MainStage.Tap("ResultWin/RetryButton");
			MainStage.Tap("StageInfo/PlayButton");
			MainStage.Play();
			MainStage.KillAll();
			Assert.Equal(EnumMainGameStateMachine.ResultWin, MainStage.Outcome());
			Assert.Equal(diamonds + bonus, PlayData.Diamond);
			Assert.False(MainGameScene.UIMng.ResultWin.transform.Find("DiamondPlus").gameObject.activeSelf);
		}

		// J25: a lost stage offers a continue for diamonds: without enough the diamond shop opens
		// instead; paid, the play goes on with one life and a returning puck.
		[Fact]
		public void J25_LossOffersDiamondContinueRefusedWithoutDiamonds()
		{
			var m = MainStage.CreateWithWave();
			m.Load();
			MainStage.Play();
			MainStage.Carry(new Vector3(0, 0, -3));
			Assert.Equal(EnumMainGameStateMachine.Continue, MainStage.Outcome());
			var machine = MainGameScene.UIStateMachine_.StateMachine;

			MainStage.SetDiamonds(0);
			MainStage.Tap("Continue/ContinueButton");
			Assert.Equal((int)EnumMainGameStateMachine.DiamondShop, machine.ActiveTargetKey);
			MainStage.Tap("DiamondShop/CloseButton");
			Assert.Equal((int)EnumMainGameStateMachine.Continue, machine.ActiveTargetKey);

			MainStage.SetDiamonds(50);
			MainStage.Tap("Continue/ContinueButton");
			Assert.Equal((int)EnumMainGameStateMachine.DiamondConfrim, machine.ActiveTargetKey);
			MainStage.Tap("PriceConfirm/Button");
			Assert.Equal(50u - (uint)PriceManager.GetPriceInfo(2193663259u).Value, PlayData.Diamond);
			Assert.Equal(MainGameScene.GameState.Play, MainGameScene.NowState);
			Assert.Equal(1, MainGameScene.Life);
			Assert.Equal(1, MainGameScene.ContinueCount);
			Assert.Equal(0f + 1, Time.timeScale);
			Assert.True(MainGameScene.CharaMng.GetPlayerPuck().entity_.IsState(MainEntity.State.Return));
		}

		// J25: retry from the result needs a life: with none the life shop opens, with one the stage
		// starts again and uses it.
		[Fact]
		public void J25_RetryNeedsALife()
		{
			var m = MainStage.CreateWithWave(MainStageParam.RuleType.Time);
			m.Load();
			MainStage.Play();
			MainStage.Carry(new Vector3(0, 0, 8));
			Engine.RunUntil(() => MainGameScene.NowState != MainGameScene.GameState.Play, 200);
			Assert.Equal(EnumMainGameStateMachine.ResultLose, MainStage.Outcome());

			MainStage.Tap("ResultLose/RetryButton");
			PlayData.Life = 0;
			MainStage.Tap("StageInfo/PlayButton");
			Assert.Equal((int)EnumMainGameStateMachine.LifeShop, MainGameScene.UIStateMachine_.StateMachine.ActiveTargetKey);
			MainStage.Tap("LifeShop/CloseButton");

			PlayData.Life = 2;
			MainStage.Tap("StageInfo/PlayButton");
			Assert.Equal(1, PlayData.Life);
			Assert.Equal(MainGameScene.GameState.Startup1, MainGameScene.NowState);
			Assert.Equal(0, MainGameScene.Score.score);
		}

		// J26: the pause menu stops time (time scale 0, the stage's end timer, the puck's scripts, the
		// chain and the fever timer), its BGM toggle mutes and saves, and closing it restores them.
		[Fact]
		public void J26_PauseStopsTimeResumeRestoresIt()
		{
			var m = MainStage.CreateWithWave(MainStageParam.RuleType.Time);
			m.Load();
			MainStage.Play();
			MainStage.Carry(new Vector3(0, 0, 8));
			var puck = MainGameScene.CharaMng.GetPlayerPuck();
			var timer = MainGameScene.Rule.EndTimerFrame;
			Assert.True(timer.is_enable);

			MainStage.Tap("PauseMenu/MenuButton");
			Assert.Equal(0f, Time.timeScale);
			Assert.True(MainGameScene.IsPause());
			Assert.True(MainGameScene.UIMng.BlankPanel.activeSelf);
			Assert.True(MainGameScene.UIMng.MenuBar.IsOpen);
			Assert.False(puck.enabled);
			Assert.False(MainGameScene.Chain.is_enable_);
			Assert.False(MainGameScene.Fever.fever_timer.is_enable);
			Tap("PauseMenu/Bgm");
			Assert.True(Saved().IsFlag(PlayDataParam.Flags.MUTE_BGM));
			float time = MainGameScene.TimeCount, left = timer.time_count;
			Engine.RunFrames(10);
			Assert.Equal(time, MainGameScene.TimeCount);
			Assert.Equal(left, timer.time_count);

			MainStage.Tap("PauseMenu/MenuButton");
			Assert.Equal(1f, Time.timeScale);
			Assert.False(MainGameScene.IsPause());
			Assert.False(MainGameScene.UIMng.BlankPanel.activeSelf);
			Assert.False(MainGameScene.UIMng.MenuBar.IsOpen);
			Assert.True(puck.enabled);
			Assert.True(MainGameScene.Chain.is_enable_);
			Engine.RunFrames(10);
			Assert.True(MainGameScene.TimeCount > time);
			Assert.True(timer.time_count < left);
		}

		// J26: the back key in play pauses and asks to give up; again, it goes back to the pause menu
		// (still paused), and again it asks to give up, where yes goes back to the stage select.
		[Fact]
		public void BackKeyPausesToGiveUpThenPauseMenu()
		{
			var m = MainStage.CreateWithWave();
			m.Load();
			MainStage.Play();
			var machine = MainGameScene.UIStateMachine_.StateMachine;

			MainStage.Press(KeyCode.Escape);
			Assert.Equal((int)EnumMainGameStateMachine.GiveUp, machine.ActiveTargetKey);
			Assert.True(MainGameScene.IsPauseState(MainGameScene.PauseState.GiveUp));
			Assert.Equal(0f, Time.timeScale);

			MainStage.Press(KeyCode.Escape);
			Assert.Equal((int)EnumMainGameStateMachine.PauseMenu, machine.ActiveTargetKey);
			Assert.True(MainGameScene.IsPauseStateEqual(MainGameScene.PauseState.Menu));
			Assert.Equal(0f, Time.timeScale);

			MainStage.Press(KeyCode.Escape);
			Assert.Equal((int)EnumMainGameStateMachine.GiveUp, machine.ActiveTargetKey);
			MainStage.Tap("GiveUp/YesButton");
			Assert.True(host.Scenes.RunUntilScene(SceneTags.StageSelect));
		}

		// J27: the login shot plays a bonus stage without using a life: its fever drops coins and
		// diamonds, and when it ends the stage shows and keeps them (coins, and diamonds by the price
		// table) in the save.
		[Fact]
		public void J27_LoginBonusStageKeepsCoinsAndDiamonds()
		{
			MainStage.Boot();
			GameManager.GameParam.SetPlayMode(GameParameter.PlayMode.LoginShot);
			var m = new MainStage();
			int lives = PlayData.Life;
			uint coins = PlayData.Coin, diamonds = PlayData.Diamond;
			m.Load();
			Assert.Equal(lives, PlayData.Life);
			Assert.True(Engine.RunUntil(() => MainGameScene.NowState == MainGameScene.GameState.Play, 120));
			Assert.True(MainGameScene.Fever.is_login_bonus_fever_);

			int hit_coins = 0, hit_diamonds = 0;
			while(MainGameScene.NowState == MainGameScene.GameState.Play && Time.frameCount < 3000)
			{
				foreach(var g in MainGameScene.CharaMng.GimmickList.ToArray())
				{
					if(g.gameObject.activeInHierarchy && !g.entity_.IsState(MainEntity.State.Death) && (g.LocalID == 1025 || g.LocalID == 1026))
					{
						MainStage.Hit(g.gameObject);
						if(g.LocalID == 1025) { ++hit_coins; } else { ++hit_diamonds; }
					}
				}
				Engine.RunFrames(10);
			}
			Assert.Equal(MainGameScene.GameState.Result, MainGameScene.NowState);
			Assert.True(hit_coins > 0 && hit_diamonds > 0);
			Assert.Equal(hit_coins, MainGameScene.Coin);
			Assert.Equal((uint)hit_diamonds, MainGameScene.Diamond);
			Assert.True(Engine.RunUntil(() => MainGameScene.UIMng.ResultLoginShot.activeSelf, 120));

			uint paid = (uint)PriceManager.GetPriceInfo(MainGameScene.price_table[hit_diamonds]).Value;
			MainStage.Tap("ResultLoginShot/BackButton");
			Assert.True(Engine.RunUntil(() => !MainGameScene.instance, 300));
			Assert.Equal(coins + (uint)hit_coins, PlayData.Coin);
			Assert.Equal(diamonds + paid, PlayData.Diamond);
		}
	}
}
