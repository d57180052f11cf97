using System;
using System.Collections.Generic;
using System.Linq;
using app;
using app.main;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestScenes;

namespace Game.Tests
{
	// The MainGame scene as its scene file holds it and the prefabs a stage loads (engine data, built here;
	// prefabs sit under an inactive holder, as a prefab gets no messages), over the game's own set-up.
	public class MainStage
	{
		public static MainStage current_;
		public GameObject store_, stage_, node_;
		public GameObject coin_, diamond_, life_, fever_fruit_, bomb_, bumper_, pig_, steroid_, sbomb_, block_;

		public static GameObject Go(string name, GameObject parent, params Type[] components)
		{
			var go = new GameObject(name);
			if(parent != null)
			{
				go.transform.SetParent(parent.transform, false);
			}
			foreach(var type in components)
			{
				go.AddComponent(type);
			}
			return go;
		}

		// A child object with a T, its fields set.
		static T Add<T>(GameObject parent, string name, params object[] fields) where T : Component
		{
			return Set(Go(name, parent).AddComponent<T>(), fields);
		}

		static Animator Anim(GameObject go, params string[] triggers)
		{
			var controller = new AnimatorControllerStandIn(go.name).AddState("Idle", null);
			foreach(var t in triggers)
			{
				controller.AddState(t, t);
			}
			var anim = go.AddComponent<Animator>();
			anim.runtimeAnimatorController = controller;
			return anim;
		}

		// The game's set-up (host/'s scene table and "Setup") until the title or story is on, saves cleared.
		public static void Boot()
		{
			Engine.Reset();
			DeleteSaves();
			Application.printLog = false;
			UnityEngine.Random.InitState(20);
			SceneManager.ClearScenes();
			Resources.ClearRegistered();
			host.Scenes.Register();
			SceneManager.AddScene(SceneTags.MainGame.ToString(), BuildScene);
			SceneManager.LoadScene("Setup");
			Engine.RunUntil(() => GameManager.instance_ != null && GameManager.NowScene != SceneTags.None, 60);
		}

		// SaveDataManager is internal to the game: its data and files through reflection.
		static readonly Type save_ = typeof(GameManager).Assembly.GetType("app.SaveDataManager");

		// The play data as the save file holds it.
		public static PlayDataParam LoadSave()
		{
			var args = new object[] { null, false, true, false };
			Assert.True((bool)save_.GetMethod("LoadPlayData").Invoke(null, args));
			return (PlayDataParam)args[0];
		}

		// The diamonds of the save (read back from the file before each change).
		public static void SetDiamonds(uint free)
		{
			PlayData.DiamondFree = free;
			PlayData.DiamondPay = 0;
			Assert.True((bool)save_.GetMethod("Save").Invoke(null, new object[] { false, true }));
		}

		// ---- prefabs ----

		public MainStage()
		{
			store_ = new GameObject("Prefabs");
			store_.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(store_);
			RegisterPuck(PlayerID.puck_rollie);
			Resources.Register("Field/stageAa/stageAa", Go("Field", store_, typeof(MainFieldParam)));
			Resources.Register("Field/CollisionPlane", Go("CollisionPlane", store_));
			Resources.Register("Stage/Parts/Item/ItemBarricade", Go("ItemBarricade", store_));
			// NumberText's digit and sprites, an effect for each EffectDef.Type, the score popup
			var effect = Go("Effect", store_, typeof(ParticleSystem));
			for(var type = (EffectDef.Type)0; type < EffectDef.Type.Max; ++type)
			{
				Resources.Register(("Effects/" + type).ToLower(), effect);
			}
			Resources.Register("UI/MainGame/HitScore", Go("HitScore", store_, typeof(RectTransform), typeof(NumberText), typeof(HitScore)));
			node_ = Go("HighScoreNode", store_, typeof(FacebookIcon));
			Set(node_.AddComponent<HighScoreUI>(), "rank_", Add<NumberText>(node_, "Rank"), "score_", Add<NumberText>(node_, "Score"));

			coin_ = Ref(Gimmick<GimmickCoin>("coin", 1024, 1));
			diamond_ = Ref(Gimmick<GimmickDiamond>("diamond", 1026, 1));
			life_ = Ref(Gimmick<GimmickLife>("life", 7, 1));
			fever_fruit_ = Ref(Gimmick<GimmickFeverFruits>("feverfruits", 6, 1));
			bumper_ = Ref(Gimmick<GimmickBumper>("bumper", 5, 0));
			pig_ = Ref(Gimmick<GimmickPigA>("pigA", 9, 1));
			steroid_ = Ref(Gimmick<GimmickSteroid>("steroid", 12, 1));
			sbomb_ = Ref(Gimmick<GimmickSurpriseBomb>("sbomb", 10, 1));
			var bomb = Gimmick<GimmickBomb>("bomb", 4, 1);
			Set(bomb.GetComponent<GimmickBomb>(), "bomb_collision_", Go("Blast", bomb.gameObject, typeof(SphereCollider)).AddComponent<CollisionEventHandler>());
			bomb_ = Ref(bomb);
			block_ = Ref(Set(Gimmick<GimmickItemBlock>("blockAa", 1, 1).GetComponent<GimmickItemBlock>(), "drop_items_", Random(coin_)).GetComponent<Gimmick>());
		}

		public PlayerPuck RegisterPuck(PlayerID id)
		{
			var go = Go(id.ToString(), store_, typeof(MainEntity), typeof(Rigidbody), typeof(SphereCollider), typeof(BoardEntity));
			go.layer = UnityLayerMasks.PlayerPuck;
			var limit = go.AddComponent<MainEntitySpeedLimit>();
			for(int i = 0; i < limit.accele_params_.Length; ++i)
			{
				limit.accele_params_[i] = new MainEntitySpeedLimit.AcceleParam { min_speed_ = 5.0f, max_speed_ = 20.0f };
			}
			limit.accele_params_[(int)MainEntitySpeedLimit.AcceleType.Critical].active_timer_ = new Timer(120.0f, 1.0f);
			var puck = Set(go.AddComponent<PlayerPuck>(), "local_id_", (uint)id);
			Resources.Register("char/puck/" + id + "/" + id, go);
			return puck;
		}

		public static RandomArray Random(params GameObject[] resources)
		{
			return new RandomArray { params_ = Array.ConvertAll(resources, r => new RandomArray.Param { resource_ = r }) };
		}

		public Gimmick Gimmick<T>(string name, uint local_id, int max_hp) where T : Component
		{
			var go = Go(name, store_, typeof(MainEntity), typeof(SphereCollider));
			go.layer = UnityLayerMasks.Gimmick;
			var gimmick = Set(go.AddComponent<Gimmick>(), "local_id_", local_id, "max_hp_", max_hp);
			go.AddComponent<T>();
			return gimmick;
		}

		public GameObject Ref(Gimmick gimmick)
		{
			var go = Go(gimmick.name + "_ref", store_);
			go.AddComponent<GimmickReference>().Entity = gimmick.GetComponent<MainEntity>();
			return go;
		}

		// An enemy with its motions: a short damage clip back to standing, an escape clip played once.
		public Enemy EnemyPrefab(int hp)
		{
			var go = Go("moleA", store_, typeof(MainEntity), typeof(Rigidbody), typeof(SphereCollider));
			go.layer = UnityLayerMasks.Enemy;
			Set(go.GetComponent<MainEntity>(), "score_point_", new[] { 100, 200, 300 });
			var enemy = Set(go.AddComponent<Enemy>(), "max_hp_", hp, "sweat_root_", Go("Sweat", go));
			go.AddComponent<Animator>().runtimeAnimatorController = new AnimatorControllerStandIn("moleA").AddState("stand st00", null)
				.AddState("damage dm00", "DamageTrigger").SetClip("damage dm00", new AnimationClip { length = 0.1f }, "stand st00")
				.AddState("escape es01", "EscapeTrigger").SetClip("escape es01", new AnimationClip { length = 0.5f }, null);
			go.AddComponent<MainEntityAnimation>();
			return enemy;
		}

		// The stage prefab at its resource path.
		public MainStage Stage(string path, MainStageParam.RuleType rule, float end_timer_sec = 0, int score_1 = 0, int score_2 = 0, int score_3 = 0)
		{
			stage_ = Go("Stage", store_);
			Set(stage_.AddComponent<MainStageParam>(), "field_type_", FieldType.stageAa, "field_group_", Go("FieldGroup", store_), "rule_", rule,
				"end_timer_sec_", end_timer_sec, "score_1_", score_1, "score_2_", score_2, "score_3_", score_3);
			Go("Block", stage_);
			Go("Enemy", stage_);
			Resources.Register(path, stage_);
			return this;
		}

		// A wave of enemies (hp each, level 0), after the previous wave when there is one.
		public MainWave Wave(int excellent_flic, params int[] hps)
		{
			return Wave(excellent_flic, Array.ConvertAll(hps, hp => EnemyPrefab(hp)));
		}

		public MainWave Wave(int excellent_flic, params Enemy[] enemies)
		{
			var root = stage_.transform.Find("Enemy");
			var wave = Set(Go("Wave", root.gameObject).AddComponent<MainWave>(), "excellent_flic_count_", excellent_flic, "escape_count_", 0);
			if(root.childCount > 1)
			{
				Set(wave, "depend_target_", root.GetChild(root.childCount - 2).GetComponent<MainWave>());
				wave.gameObject.AddComponent<MainWaveRuleEnemyDestroyed>();
			}
			for(int i = 0; i < enemies.Length; ++i)
			{
				var reference = Go("enemy_ref", wave.gameObject);
				reference.transform.position = new Vector3(i * 2 - 2, 0, 12);
				reference.AddComponent<EnemyReference>().Entity = enemies[i].GetComponent<MainEntity>();
			}
			return wave;
		}

		// A gimmick placed on the stage's block layer.
		public void Place(GameObject reference, Vector3 pos)
		{
			var go = UnityEngine.Object.Instantiate(reference, stage_.transform.Find("Block"));
			go.transform.position = pos;
		}

		// ---- the MainGame scene ----

		static void BuildScene()
		{
			var p = current_;
			var root = new GameObject("MainGame");
			root.AddComponent<app.Scene>().tag_ = SceneTags.MainGame;
			var game = root.AddComponent<MainGameScene>();
			// a camera looking down on the field: screen up is field forward (+z)
			var cam = Go("MainCamera", root);
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(0, 30, 10);
			cam.transform.rotation = Quaternion.Euler(90, 0, 0);
			var camera = cam.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 12.0f;
			var canvas = Add<Canvas>(root, "Canvas");
			Set(game, "main_camera", cam.AddComponent<BaseCamera>(), "background_camera", Go("BgCamera", root, typeof(Camera)).AddComponent<BaseCamera>(),
				"nearest_camera", Add<Camera>(root, "NearestCamera"), "ui_canvas", canvas, "no_raycast_canvas_", Add<Canvas>(root, "NoRaycast"),
				"no_raycast_move_canvas_", Add<Canvas>(root, "NoRaycastMove"), "stage_root_", Go("StageRoot", root), "rule_", new MainRule());

			var fever = Add<MainFever>(root, "Fever", "fever_start_item_res_", p.fever_fruit_, "fruits_params_", Random(p.Ref(p.Gimmick<GimmickCoin>("fruitsA", 2048, 1))),
				"bonus_stage_fruits_params_", Random(p.Ref(p.Gimmick<GimmickCoin>("fruitsL", 1024, 1)), p.Ref(p.Gimmick<GimmickCoin>("coinL", 1025, 1)), p.Ref(p.Gimmick<GimmickDiamond>("diamondL", 1026, 1))));
			var chara = Add<CharaManager>(root, "Chara", "coin_prefab_", p.coin_, "pig_prefab_", p.pig_);
			Set(chara, "enemy_root_", Go("EnemyRoot", chara.gameObject), "player_root_", Go("PlayerRoot", chara.gameObject), "gimmick_root_", Go("GimmickRoot", chara.gameObject));

			// the field: touch area z 0..5 (its near edge the destroy line), field z 0..20
			var field = Add<FieldManager>(root, "Field");
			var plane = Go("FieldPlane", field.gameObject);
			plane.transform.position = new Vector3(0, 0, 10);
			plane.transform.localScale = new Vector3(9, 1, 22);
			var touch = Go("FieldTouch", field.gameObject);
			touch.transform.position = new Vector3(0, 0, 2.5f);
			touch.transform.localScale = new Vector3(9, 1, 5);
			var conveyor = Add<MainTouchConvayer>(field.gameObject, "TouchConvayer");
			Set(conveyor, "critial_line_obj_", Go("CriticalLine", conveyor.gameObject));
			Set(field, "field_root_", Go("FieldRoot", field.gameObject), "field_plane_", plane, "field_touch_", touch, "touch_convayer", conveyor,
				"static_collisions_", Add<app.util.MeshCombiner>(field.gameObject, "Collisions"), "field_blank_", Go("FieldBlank", field.gameObject));

			Set(game, "fever_", fever, "chara_mng", chara, "field_mng", field, "effect_", BuildEffect(root));
			BuildUI(root, canvas.gameObject, game);
		}

		// The HUD (UIManager's references) and the UI state machine with its controller.
		static void BuildUI(GameObject root, GameObject canvas, MainGameScene game)
		{
			var ui = Add<UIManager>(canvas, "UI");
			var u = ui.gameObject;
			foreach(var name in new[] { "blank_panel", "input_block_panel", "time_count", "tutorial_root_", "stage_text_", "result_loginshot_", "giveup_ui_",
				"mission_ui_", "tutorial_flic_", "tutorial_drag_", "rescue_icon_" })
			{
				Set(ui, name, Go(name, u));
			}
			var gage_root = Go("FeverGageRoot", u);
			var gage_bg = Go("FeverGageBg", gage_root, typeof(RectTransform));
			var gage = Set(Go("FeverGage", gage_root, typeof(Image)).AddComponent<UIFeverGage>(), "background_ui_", gage_bg.transform);
			var score = Add<UIScore>(u, "Score");
			var stars = new UIScoreStar[3];
			for(int i = 0; i < 3; ++i)
			{
				Anim(Go("Star" + i, score.gameObject, typeof(Image)));
				stars[i] = score.transform.GetChild(i).gameObject.AddComponent<UIScoreStar>();
			}
			Set(score, "star_icons_", stars, "ui_number_text_", Add<NumberText>(score.gameObject, "Number"), "ui_denominator_text_", Add<NumberText>(score.gameObject, "Denominator"),
				"slash_text_", Add<Image>(score.gameObject, "Slash"), "score_up_icon_", Add<Image>(score.gameObject, "Up"), "score_gage_", Add<Image>(score.gameObject, "Gage"));
			var missions = Add<UIMissionPanelManager>(u, "Missions");
			var panel = Add<UIMissionPanel>(missions.gameObject, "Panel");
			Set(panel, "countup_anim_", Anim(Go("CountUp", panel.gameObject)), "ui_numerator_text_", Add<NumberText>(panel.gameObject, "Numerator"),
				"ui_denominator_text_", Add<NumberText>(panel.gameObject, "Denominator"));
			var menu = Add<MenuBarUI>(u, "MenuBar");
			Set(menu, "menu_bar_body_", Go("Body", menu.gameObject, typeof(RectTransform)).transform, "toggle_bgm_", Add<Toggle>(menu.gameObject, "Bgm"),
				"toggle_se_", Add<Toggle>(menu.gameObject, "Se"));
			menu.transform.Find("Body").gameObject.SetActive(false);
			var flower = Go("Flower", current_.store_);
			Anim(flower, "FlowerVanish", "FlowerArrival");
			var cont = Add<UIContinue>(u, "Continue", "stage_time_base_", Go("TimeBase", u));
			Set(cont, "stage_time_", Add<NumberText>(cont.gameObject, "Time"), "diamond_number_", Add<NumberText>(cont.gameObject, "Diamond"), "button_movie_", Add<Button>(cont.gameObject, "Movie"));
			var win = Add<UIWin>(u, "ResultWin");
			Set(win, "ui_number_text_", Add<NumberText>(win.gameObject, "Score"), "high_score_image_", Add<Image>(win.gameObject, "HighScore"),
				"high_score_image_facebook_post_", Go("Post", win.gameObject), "diamond_plus_", Go("DiamondPlus", win.gameObject), "high_score_frame_", ScoreFrame(win.gameObject));
			var lose = Add<UILose>(u, "ResultLose");
			Set(lose, "ui_numerator_text_", Add<NumberText>(lose.gameObject, "Numerator"), "ui_denominator_text_", Add<NumberText>(lose.gameObject, "Denominator"),
				"high_score_frame_", ScoreFrame(lose.gameObject));
			var login = u.transform.Find("result_loginshot_").gameObject.AddComponent<UILoginBonusResult>();
			Set(login, "ui_coin_text_", Add<NumberText>(login.gameObject, "Coin"), "ui_diamond_text_", Add<NumberText>(login.gameObject, "Diamond"));
			var confirm = Add<ConfrimationUI>(u, "PriceConfirm");
			Set(confirm.gameObject.AddComponent<PricedUI>(), "price_number_", Add<NumberText>(confirm.gameObject, "Price"), "price_icon_image_", Add<Image>(confirm.gameObject, "Icon"));
			var info = Add<StageInfo>(u, "StageInfo");
			Set(info, "boost_item_", Add<BoostItem>(info.gameObject, "BoostItem"));
			Set(ui, "fever_gage", gage, "score", score, "mission_ui_text_", Add<Text>(u, "MissionText"),
				"stage_no_", Add<NumberText>(Go("StageNoBase", u), "StageNo"), "mission_panels", missions, "menu_bar_", menu,
				"flic_limit_", Add<UIFlicLimitBase>(u, "FlicLimit", "flower_prefab_", flower), "continue_ui_", cont.gameObject, "result_win_", win.gameObject,
				"result_lose_", lose.gameObject, "price_confrim_", confirm, "stage_info_", info);

			// the controller: a state a member of EnumMainGameStateMachine, entered by its trigger, opening its screen
			var targets = new Dictionary<EnumMainGameStateMachine, GameObject>
			{
				{ EnumMainGameStateMachine.ResultWin, win.gameObject }, { EnumMainGameStateMachine.ResultLose, lose.gameObject },
				{ EnumMainGameStateMachine.Continue, cont.gameObject }, { EnumMainGameStateMachine.ResultLoginShot, login.gameObject },
				{ EnumMainGameStateMachine.GiveUp, u.transform.Find("giveup_ui_").gameObject }, { EnumMainGameStateMachine.PauseMenu, menu.gameObject },
				{ EnumMainGameStateMachine.StageInfo, info.gameObject }, { EnumMainGameStateMachine.DiamondConfrim, confirm.gameObject },
				{ EnumMainGameStateMachine.LifeShop, Go("LifeShop", u) }, { EnumMainGameStateMachine.DiamondShop, Go("DiamondShop", u) },
			};
			var controller = new AnimatorControllerStandIn("MainGameStateMachine").AddState("Idle", null);
			var list = new List<UIStateMachine.ValuePair>();
			foreach(EnumMainGameStateMachine state in Enum.GetValues(typeof(EnumMainGameStateMachine)))
			{
				GameObject target;
				if(targets.TryGetValue(state, out target))
				{
					target.SetActive(false);
				}
				if(state != EnumMainGameStateMachine.Max)
				{
					controller.AddState(state.ToString(), state + "Trigger", ScriptableObject.CreateInstance<UIState>());
					list.Add(new UIStateMachine.ValuePair((int)state, target));
				}
			}
			var machine = Go("UIStateMachine", root, typeof(Animator));
			machine.GetComponent<Animator>().runtimeAnimatorController = controller;
			machine.AddComponent<UIStateMachine>().fake_dictionary_ = list;
			Set(game, "ui_state_machine_", machine.AddComponent<UIStateMachineMainScene>(), "ui_mng", ui);
		}

		static HiScoreFrame ScoreFrame(GameObject parent)
		{
			var frame = Add<HiScoreFrame>(parent, "HiScoreFrame", "node_prefab_", current_.node_.GetComponent<HighScoreUI>());
			return Set(frame, "node_parent_", Go("Nodes", frame.gameObject, typeof(RectTransform)).transform);
		}

		// The stage effects: the animator fires MainEffect.Triggers; a motion's end is its clip's event,
		// which a test sends (EndMotion) as the engine would.
		static MainEffect BuildEffect(GameObject root)
		{
			var go = Go("Effect", root);
			Anim(go, Enum.GetNames(typeof(MainEffect.Triggers)).Select(t => t + "Trigger").ToArray());
			var commends = new GameObject[3];
			for(int i = 0; i < 3; ++i)
			{
				commends[i] = Go("Commend", current_.store_, typeof(Animator));
				commends[i].GetComponent<Animator>().enabled = false;
			}
			var border = Add<MeshRenderer>(go, "Border");
			border.sharedMaterial = new Material();
			Func<string, MeshRenderer> light = name => Add<MeshRenderer>(go, name);
			Func<string, SpriteRenderer> star = name => Add<SpriteRenderer>(go, name);
			return Set(go.AddComponent<MainEffect>(), "border_renderer_", border, "commend_prefabs_", commends, "result_stars_", new[] { star("S0"), star("S1"), star("S2") },
				"spot_lights_", new[] { light("L0"), light("L1"), light("L2") }, "scene_timeup_", new Animator[0], "mission_a_complished_", Go("MissionComp", go));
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
			return new MainStage().Stage("Stage/ID/Stage_0002", rule, 2, 300, 600, 1000);
		}

		// That stage with one wave: enemies of 2 and 1 hit points.
		public static MainStage CreateWithWave(MainStageParam.RuleType rule = MainStageParam.RuleType.EnemyDestroy, params BoostItemID[] boosts)
		{
			var m = Create(rule, boosts);
			m.Wave(0, 2, 1);
			return m;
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

		// Plays the end effect of a decided stage; the result screen the UI state machine then shows.
		public static EnumMainGameStateMachine Outcome()
		{
			Engine.RunFrame();
			EndMotion(MainGameScene.NowState == MainGameScene.GameState.Result ? MainEffect.Triggers.SceneEnd : MainEffect.Triggers.SceneFailed);
			Engine.RunFrames(2);
			if(MainGameScene.UIStateMachine_.StateMachine.ActiveTargetKey == (int)EnumMainGameStateMachine.Default)
			{
				EndMotion(MainEffect.Triggers.SceneResult);
				Engine.RunFrames(2);
			}
			return (EnumMainGameStateMachine)MainGameScene.UIStateMachine_.StateMachine.ActiveTargetKey;
		}

		// ---- driving the game ----

		// Loads MainGame (the scene registers itself with GameManager) and runs its start.
		public void Load()
		{
			current_ = this;
			SceneManager.LoadScene(SceneTags.MainGame.ToString(), LoadSceneMode.Additive);
			Engine.RunFrames(2);
		}

		// The end of an effect motion, as the clip's event delivers it.
		public static void EndMotion(MainEffect.Triggers trigger)
		{
			MainGameScene.MainEffect.gameObject.SendMessage("EndMotion", trigger);
		}

		// Runs the start (waves spawned, start effect) until play begins.
		public static void Play()
		{
			Assert.True(Engine.RunUntil(() => MainGameScene.NowState == MainGameScene.GameState.Startup2, 300));
			EndMotion(MainEffect.Triggers.SceneStart);
			Engine.RunFrame();
			Assert.Equal(MainGameScene.GameState.Play, MainGameScene.NowState);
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
			var wall = MainStage.Go("Wall", null);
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
			m.Place(m.fever_fruit_, new Vector3(3, 0, 8));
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

			var saved = MainStage.LoadSave();
			Assert.Equal(1350u, saved.GetHiScore(1));
			Assert.Equal(3u, saved.GetRank(1));
			Assert.Equal(2, saved.CurrentStageIdx);
			Assert.True(saved.IsRank3BonusFlag(1));
			uint bonus = (uint)PriceManager.GetPriceInfo(2449470891u).Value;
			Assert.True(bonus > 0);
			Assert.Equal(diamonds + bonus, PlayData.Diamond);
			Assert.True(MainGameScene.UIMng.ResultWin.transform.Find("DiamondPlus").gameObject.activeSelf);

			MainGameScene.instance.Restart();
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
			MainGameScene.instance.Continue();
			Engine.RunFrames(2);
			Assert.Equal((int)EnumMainGameStateMachine.DiamondShop, machine.ActiveTargetKey);
			MainGameScene.UIStateMachine_.ChangeStatePop();
			Engine.RunFrames(2);

			MainStage.SetDiamonds(50);
			MainGameScene.instance.Continue();
			Engine.RunFrames(2);
			Assert.Equal((int)EnumMainGameStateMachine.DiamondConfrim, machine.ActiveTargetKey);
			MainGameScene.UIMng.PriceConfrim.OnDecide();
			Engine.RunFrames(2);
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

			PlayData.Life = 0;
			MainGameScene.instance.RestartStageInfo();
			Engine.RunFrames(2);
			Assert.Equal((int)EnumMainGameStateMachine.LifeShop, MainGameScene.UIStateMachine_.StateMachine.ActiveTargetKey);

			PlayData.Life = 2;
			MainGameScene.instance.RestartStageInfo();
			Engine.RunFrames(2);
			Assert.Equal(1, PlayData.Life);
			Assert.Equal(MainGameScene.GameState.Startup1, MainGameScene.NowState);
			Assert.Equal(0, MainGameScene.Score.score);
		}

		// J26: the pause menu stops time (time scale 0, the stage's end timer, the puck's scripts, the
		// chain and the fever timer) and closing it restores them.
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

			MainGameScene.UIStateMachine_.ChangeStateMenu();
			Engine.RunFrames(2);
			Assert.Equal(0f, Time.timeScale);
			Assert.True(MainGameScene.IsPause());
			Assert.True(MainGameScene.UIMng.BlankPanel.activeSelf);
			Assert.True(MainGameScene.UIMng.MenuBar.IsOpen);
			Assert.False(puck.enabled);
			Assert.False(MainGameScene.Chain.is_enable_);
			Assert.False(MainGameScene.Fever.fever_timer.is_enable);
			float time = MainGameScene.TimeCount, left = timer.time_count;
			Engine.RunFrames(10);
			Assert.Equal(time, MainGameScene.TimeCount);
			Assert.Equal(left, timer.time_count);

			MainGameScene.UIStateMachine_.ChangeStateMenu();
			Engine.RunFrames(2);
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
		// (still paused).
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
			for(int i = 0; i < 9; ++i)
			{
				m.Stage("Stage/ID/Stage_LoginStage_" + i.ToString("D4"), MainStageParam.RuleType.BonusStage);
			}
			int lives = PlayData.Life;
			uint coins = PlayData.Coin, diamonds = PlayData.Diamond;
			m.Load();
			Assert.Equal(lives, PlayData.Life);
			MainStage.EndMotion(MainEffect.Triggers.LoginShot);
			Engine.RunFrame();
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
			MainStage.EndMotion(MainEffect.Triggers.LoginShotEnd);
			Assert.True(MainGameScene.UIMng.ResultLoginShot.activeSelf);

			uint paid = (uint)PriceManager.GetPriceInfo(MainGameScene.price_table[hit_diamonds]).Value;
			MainGameScene.instance.ChangeSceneStageSelect();
			Assert.True(Engine.RunUntil(() => !MainGameScene.instance, 300));
			Assert.Equal(coins + (uint)hit_coins, PlayData.Coin);
			Assert.Equal(diamonds + paid, PlayData.Diamond);
		}
	}
}
