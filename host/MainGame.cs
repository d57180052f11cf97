using System;
using System.Collections.Generic;
using app;
using app.main;
using UnityEngine;
using UnityEngine.UI;

namespace host
{
	public static partial class Scenes
	{
		// ---- the prefabs a stage loads ----

		// A prefab under the inactive holder by its name: the gimmick references ("coin_ref", ...).
		public static GameObject Prefab(string name)
		{
			return prefabs_.Find(name).gameObject;
		}

		// An animator whose controller has an idle state and a state a trigger (entered by that trigger).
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

		// A weighted list of these resources.
		public static RandomArray RandomOf(params GameObject[] resources)
		{
			return new RandomArray { params_ = Array.ConvertAll(resources, r => new RandomArray.Param { resource_ = r }) };
		}

		// A puck at char/puck/<name>/<name>: its speed limits (critical for 2 seconds), the player's layer, its animator.
		public static PlayerPuck PuckPrefab(PlayerID id, string name = null)
		{
			name = name ?? id.ToString();
			var go = Model(name, prefabs_, typeof(MainEntity), typeof(Rigidbody), typeof(SphereCollider), typeof(BoardEntity), typeof(Animator));
			go.layer = UnityLayerMasks.PlayerPuck;
			var limit = go.AddComponent<MainEntitySpeedLimit>();
			for(int i = 0; i < limit.accele_params_.Length; ++i)
			{
				limit.accele_params_[i] = new MainEntitySpeedLimit.AcceleParam { min_speed_ = 5.0f, max_speed_ = 20.0f };
			}
			limit.accele_params_[(int)MainEntitySpeedLimit.AcceleType.Critical].active_timer_ = new Timer(120.0f, 1.0f);
			var puck = Set(go.AddComponent<PlayerPuck>(), "local_id_", (uint)id);
			Resources.Register("char/puck/" + name + "/" + name, go);
			return puck;
		}

		// A gimmick (its local id and hit points, the script T) and the reference a stage places.
		static GameObject GimmickRef<T>(string name, uint local_id, int max_hp) where T : Component
		{
			var go = Model(name, prefabs_, typeof(MainEntity), typeof(SphereCollider));
			go.layer = UnityLayerMasks.Gimmick;
			Set(go.AddComponent<Gimmick>(), "local_id_", local_id, "max_hp_", max_hp);
			go.AddComponent<T>();
			var reference = Model(name + "_ref", prefabs_);
			reference.AddComponent<GimmickReference>().Entity = go.GetComponent<MainEntity>();
			return reference;
		}

		// A mole with its motions: a short damage clip back to standing, an escape clip played once.
		public static Enemy EnemyPrefab(int hp)
		{
			var go = Model("moleA", prefabs_, typeof(MainEntity), typeof(Rigidbody), typeof(SphereCollider));
			go.layer = UnityLayerMasks.Enemy;
			Set(go.GetComponent<MainEntity>(), "score_point_", new[] { 100, 200, 300 });
			var enemy = Set(go.AddComponent<Enemy>(), "max_hp_", hp, "sweat_root_", Model("Sweat", go.transform));
			go.AddComponent<Animator>().runtimeAnimatorController = new AnimatorControllerStandIn("moleA").AddState("stand st00", null)
				.AddState("damage dm00", "DamageTrigger").SetClip("damage dm00", new AnimationClip { length = 0.1f }, "stand st00")
				.AddState("escape es01", "EscapeTrigger").SetClip("escape es01", new AnimationClip { length = 0.5f }, null);
			go.AddComponent<MainEntityAnimation>();
			return enemy;
		}

		// A stage prefab at its path (field stageAa), its gimmicks under "Block", its waves under "Enemy".
		public static GameObject StagePrefab(string path, MainStageParam.RuleType rule, float end_timer_sec = 0, int score_1 = 0, int score_2 = 0, int score_3 = 0)
		{
			var stage = Model("Stage", prefabs_);
			Set(stage.AddComponent<MainStageParam>(), "field_type_", FieldType.stageAa, "field_group_", Model("FieldGroup", prefabs_), "rule_", rule,
				"end_timer_sec_", end_timer_sec, "score_1_", score_1, "score_2_", score_2, "score_3_", score_3);
			Model("Block", stage.transform);
			Model("Enemy", stage.transform);
			Resources.Register(path, stage);
			return stage;
		}

		// A wave of enemies (level 0, in a row at z 12) on the stage, after its previous wave when there is one.
		public static MainWave Wave(GameObject stage, int excellent_flic, params Enemy[] enemies)
		{
			var root = stage.transform.Find("Enemy");
			var wave = Set(Model("Wave", root).AddComponent<MainWave>(), "excellent_flic_count_", excellent_flic, "escape_count_", 0);
			if(root.childCount > 1)
			{
				Set(wave, "depend_target_", root.GetChild(root.childCount - 2).GetComponent<MainWave>());
				wave.gameObject.AddComponent<MainWaveRuleEnemyDestroyed>();
			}
			for(int i = 0; i < enemies.Length; ++i)
			{
				var reference = Model("enemy_ref", wave.transform);
				reference.transform.position = new Vector3(i * 2 - 2, 0, 12);
				reference.AddComponent<EnemyReference>().Entity = enemies[i].GetComponent<MainEntity>();
			}
			return wave;
		}

		// Pucks, the fields, gimmicks, enemies, effects, popups and the stages: a plain stage (the stage
		// table's rule and end time, a wave of a mole that runs off when not hit) under every name of the
		// stage list, the login bonus stages; what the rescue loads.
		static void RegisterMainGamePrefabs()
		{
			for(var id = PlayerID.puck_rollie; id < PlayerID.PlayableMax; ++id)
			{
				PuckPrefab(id);
			}
			PuckPrefab(PlayerID.shellA, "puck_shellA").gameObject.AddComponent<PlayerPuckShell>();

			var field = Model("Field", prefabs_, typeof(MainFieldParam));
			foreach(FieldType type in Enum.GetValues(typeof(FieldType)))
			{
				Resources.Register("Field/" + type + "/" + type, field);
			}
			Resources.Register("Field/CollisionPlane", Model("CollisionPlane", prefabs_));
			Resources.Register("Stage/Parts/Item/ItemBarricade", Model("ItemBarricade", prefabs_));
			var effect = Model("Effect", prefabs_, typeof(ParticleSystem));
			for(var type = (EffectDef.Type)0; type < EffectDef.Type.Max; ++type)
			{
				Resources.Register(("Effects/" + type).ToLower(), effect);
			}
			// the critical effect carries the collider that the critical puck hits with
			var critical = Model("CriticalEffect", prefabs_, typeof(ParticleSystem));
			Model("Collider", critical.transform, typeof(SphereCollider));
			Resources.Register(("Effects/" + EffectDef.Type.CRITICAL_EFC).ToLower(), critical);
			Resources.Register("UI/MainGame/HitScore", Go("HitScore", prefabs_, typeof(NumberText), typeof(HitScore)));
			var node = Go("HighScoreNode", prefabs_, typeof(FacebookIcon));
			Set(node.AddComponent<HighScoreUI>(), "rank_", Add<NumberText>("Rank", node.transform), "score_", Add<NumberText>("Score", node.transform));
			Resources.Register("UI/Common/HighScoreUI", node);
			Anim(Go("Flower", prefabs_), "FlowerVanish", "FlowerArrival");
			for(int i = 0; i < 3; ++i)
			{
				Model("Commend" + i, prefabs_, typeof(Animator)).GetComponent<Animator>().enabled = false;
			}

			var coin = GimmickRef<GimmickCoin>("coin", 1024, 1);
			GimmickRef<GimmickDiamond>("diamond", 1026, 1);
			GimmickRef<GimmickLife>("life", 7, 1);
			GimmickRef<GimmickFeverFruits>("feverfruits", 6, 1);
			GimmickRef<GimmickBumper>("bumper", 5, 0);
			GimmickRef<GimmickPigA>("pigA", 9, 1);
			GimmickRef<GimmickSteroid>("steroid", 12, 1);
			GimmickRef<GimmickSurpriseBomb>("sbomb", 10, 1);
			var bomb = GimmickRef<GimmickBomb>("bomb", 4, 1).GetComponent<GimmickReference>().Entity;
			Set(bomb.GetComponent<GimmickBomb>(), "bomb_collision_", Model("Blast", bomb.transform, typeof(SphereCollider)).AddComponent<CollisionEventHandler>());
			var block = GimmickRef<GimmickItemBlock>("blockAa", 1, 1).GetComponent<GimmickReference>().Entity;
			Set(block.GetComponent<GimmickItemBlock>(), "drop_items_", RandomOf(coin));
			GimmickRef<GimmickCoin>("fruitsA", 2048, 1);
			GimmickRef<GimmickCoin>("fruitsL", 1024, 1);
			GimmickRef<GimmickCoin>("coinL", 1025, 1);
			GimmickRef<GimmickDiamond>("diamondL", 1026, 1);

			var table = LitJson.JsonMapper.ToObject(Resources.Load<TextAsset>("Params/Stage/StageParam").text)[0];
			var stage = StagePrefab("Stage/ID/Stage_0001", (MainStageParam.RuleType)(int)table["rule"], (float)(double)table["end_timer_sec"], (int)(double)table["score_1"]);
			Set(Wave(stage, 0, EnemyPrefab(1)), "escape_count_", 1);
			foreach(var line in Resources.Load<TextAsset>("Params/Stage/StageList").text.Split('\n'))
			{
				if(line.Trim().Length > 0)
				{
					Resources.Register("Stage/ID/" + line.Trim(), stage);
				}
			}
			var login = StagePrefab("Stage/ID/Stage_LoginStage_0000", MainStageParam.RuleType.BonusStage);
			for(int i = 1; i < 9; ++i)
			{
				Resources.Register("Stage/ID/Stage_LoginStage_" + i.ToString("D4"), login);
			}
			RegisterRescuePrefabs();
		}

		// ---- the MainGame scene ----

		// MainGame: the cameras over the field (looking down: screen up is field forward, +z), the canvases, the
		// fever, the characters' roots, the field (touch area z 0..5, its near edge the destroy line, field z
		// 0..20), the stage effects, the HUD and the UI state machine.
		static void BuildMainGame(GameObject root, Component script)
		{
			var game = (MainGameScene)script;
			var r = root.transform;
			var cam = Model("MainCamera", r);
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(0, 30, 10);
			cam.transform.rotation = Quaternion.Euler(90, 0, 0);
			var camera = cam.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 12.0f;
			var canvas = Model("Canvas", r, typeof(Canvas)).GetComponent<Canvas>();
			Set(game, "main_camera", cam.AddComponent<BaseCamera>(), "background_camera", Model("BgCamera", r, typeof(Camera)).AddComponent<BaseCamera>(),
				"nearest_camera", Model("NearestCamera", r, typeof(Camera)).GetComponent<Camera>(), "ui_canvas", canvas,
				"no_raycast_canvas_", Model("NoRaycast", r, typeof(Canvas)).GetComponent<Canvas>(),
				"no_raycast_move_canvas_", Model("NoRaycastMove", r, typeof(Canvas)).GetComponent<Canvas>(), "stage_root_", Model("StageRoot", r), "rule_", new MainRule());

			var fever = Set(Model("Fever", r).AddComponent<MainFever>(), "fever_start_item_res_", Prefab("feverfruits_ref"), "fruits_params_", RandomOf(Prefab("fruitsA_ref")),
				"bonus_stage_fruits_params_", RandomOf(Prefab("fruitsL_ref"), Prefab("coinL_ref"), Prefab("diamondL_ref")));
			var chara = Set(Model("Chara", r).AddComponent<CharaManager>(), "coin_prefab_", Prefab("coin_ref"), "pig_prefab_", Prefab("pigA_ref"));
			Set(chara, "enemy_root_", Model("EnemyRoot", chara.transform), "player_root_", Model("PlayerRoot", chara.transform), "gimmick_root_", Model("GimmickRoot", chara.transform));

			var field = Model("Field", r).AddComponent<FieldManager>();
			var plane = Model("FieldPlane", field.transform);
			plane.transform.position = new Vector3(0, 0, 10);
			plane.transform.localScale = new Vector3(9, 1, 22);
			var touch = Model("FieldTouch", field.transform);
			touch.transform.position = new Vector3(0, 0, 2.5f);
			touch.transform.localScale = new Vector3(9, 1, 5);
			var conveyor = Model("TouchConvayer", field.transform).AddComponent<MainTouchConvayer>();
			Set(conveyor, "critial_line_obj_", Model("CriticalLine", conveyor.transform));
			Set(field, "field_root_", Model("FieldRoot", field.transform), "field_plane_", plane, "field_touch_", touch, "touch_convayer", conveyor,
				"static_collisions_", Model("Collisions", field.transform).AddComponent<app.util.MeshCombiner>(), "field_blank_", Model("FieldBlank", field.transform));

			Set(game, "fever_", fever, "chara_mng", chara, "field_mng", field, "effect_", BuildMainEffect(r));
			BuildMainUI(canvas.transform, game);
			BuildRescueDemo(r, canvas.transform.Find("UIStateMachine/" + EnumMainGameStateMachine.Rescue), Field<MainEffect>(game, "effect_"));
		}

		// The stage effects: the animator fires MainEffect.Triggers; each motion the game waits for plays a clip
		// whose event at its end reports it (MainEffect.EndMotion with the trigger), then goes back to idle.
		static MainEffect BuildMainEffect(Transform parent)
		{
			var go = Model("Effect", parent);
			var controller = new AnimatorControllerStandIn("MainEffect").AddState("Idle", null);
			foreach(MainEffect.Triggers trigger in Enum.GetValues(typeof(MainEffect.Triggers)))
			{
				if(trigger == MainEffect.Triggers.Max)
				{
					continue;
				}
				controller.AddState(trigger.ToString(), trigger + "Trigger");
				if(trigger != MainEffect.Triggers.SceneStartLoop)
				{
					var clip = new AnimationClip { length = 1.0f };
					clip.AddEvent(new AnimationEvent { functionName = "EndMotion", time = 1.0f, intParameter = (int)trigger });
					controller.SetClip(trigger.ToString(), clip, "Idle");
				}
			}
			go.AddComponent<Animator>().runtimeAnimatorController = controller;
			var border = Model("Border", go.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
			border.sharedMaterial = new Material();
			Func<string, MeshRenderer> light = name => Model(name, go.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
			Func<string, SpriteRenderer> star = name => Model(name, go.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
			return Set(go.AddComponent<MainEffect>(), "border_renderer_", border, "commend_prefabs_", new[] { Prefab("Commend0"), Prefab("Commend1"), Prefab("Commend2") },
				"result_stars_", new[] { star("S0"), star("S1"), star("S2") }, "spot_lights_", new[] { light("L0"), light("L1"), light("L2") },
				"scene_timeup_", new Animator[0], "mission_a_complished_", Model("MissionComp", go.transform));
		}

		// The HUD (UIManager's references) and the UI state machine: a panel a state, closed until its state
		// opens it (the menu bar is the pause menu's, shown in play), each with its buttons.
		static void BuildMainUI(Transform canvas, MainGameScene game)
		{
			var ui = Add<UIManager>("UI", canvas);
			var u = ui.transform;
			foreach(var name in new[] { "blank_panel", "input_block_panel", "time_count", "tutorial_root_", "stage_text_", "mission_ui_", "tutorial_flic_",
				"rescue_icon_" })
			{
				Set(ui, name, Go(name, u));
			}
			// the drag guide, hidden until the tutorial shows it; it ends once the puck moves
			var drag = Go("tutorial_drag_", u, typeof(TutorialDrag));
			drag.SetActive(false);
			Set(ui, "tutorial_drag_", drag);
			var gage_root = Go("FeverGageRoot", u);
			var gage = Set(Add<UIFeverGage>("FeverGage", gage_root.transform, typeof(Image)), "background_ui_", Go("FeverGageBg", gage_root.transform).transform);
			var score = Add<UIScore>("Score", u);
			var stars = new UIScoreStar[3];
			for(int i = 0; i < 3; ++i)
			{
				var star = Go("Star" + i, score.transform, typeof(Image));
				Anim(star);
				stars[i] = star.AddComponent<UIScoreStar>();
			}
			Set(score, "star_icons_", stars, "ui_number_text_", Add<NumberText>("Number", score.transform), "ui_denominator_text_", Add<NumberText>("Denominator", score.transform),
				"slash_text_", Add<Image>("Slash", score.transform), "score_up_icon_", Add<Image>("Up", score.transform), "score_gage_", Add<Image>("Gage", score.transform));
			var missions = Add<UIMissionPanelManager>("Missions", u);
			var panel = Add<UIMissionPanel>("Panel", missions.transform);
			Set(panel, "countup_anim_", Anim(Go("CountUp", panel.transform)), "ui_numerator_text_", Add<NumberText>("Numerator", panel.transform),
				"ui_denominator_text_", Add<NumberText>("Denominator", panel.transform));

			var machine = AddStateMachine(Go("UIStateMachine", canvas), typeof(EnumMainGameStateMachine));
			var states = machine.gameObject.AddComponent<UIStateMachineMainScene>();
			var events = Set(machine.gameObject.AddComponent<MainGameStateMachineBase>(), "setup_state_", EnumMainGameStateMachine.Default);
			Func<EnumMainGameStateMachine, Transform> state = s => machine.transform.Find(s.ToString());

			// the menu bar (the pause menu's): its button pauses and resumes, the sound toggles, the body (opened
			// paused); the back key asks to give up
			var menu = state(EnumMainGameStateMachine.PauseMenu).gameObject.AddComponent<MenuBarUI>();
			var body = Go("Body", menu.transform);
			body.SetActive(false);
			Set(menu, "menu_bar_body_", body.transform, "toggle_bgm_", Add<Toggle>("Bgm", menu.transform), "toggle_se_", Add<Toggle>("Se", menu.transform));
			Field<Toggle>(menu, "toggle_bgm_").onValueChanged.AddPersistentListener(menu.ToggleBGM);
			Field<Toggle>(menu, "toggle_se_").onValueChanged.AddPersistentListener(menu.ToggleSE);
			Button(menu.transform, "MenuButton", states.ChangeStateMenu);
			var give_up = state(EnumMainGameStateMachine.GiveUp);
			Button(give_up, "YesButton", game.Giveup);
			Button(give_up, "NoButton", () => states.ChangeStateGiveup(false));

			// continue: for diamonds (a price dialog), for a video, or no (the result)
			var cont = state(EnumMainGameStateMachine.Continue).gameObject.AddComponent<UIContinue>();
			Set(cont, "stage_time_base_", Go("TimeBase", cont.transform), "stage_time_", Add<NumberText>("Time", cont.transform), "diamond_number_", Add<NumberText>("Diamond", cont.transform),
				"button_movie_", Button(cont.transform, "Movie", cont.PressAdContinue));
			Field<Button>(cont, "button_movie_").gameObject.SetActive(false);
			Button(cont.transform, "ContinueButton", game.Continue);
			Button(cont.transform, "NoButton", () => game.ShowResultFailure(true));
			var confirm = Dialog(machine.transform, "PriceConfirm", true);
			Priced(confirm.gameObject);
			machine.SetFakeDic((int)EnumMainGameStateMachine.DiamondConfrim, confirm.gameObject);

			// the results: won (next stage, retry, stage select, the new high score's post), lost (retry, stage
			// select), a freed puck, the login bonus, the review request; the post's dialog
			var win = state(EnumMainGameStateMachine.ResultWin).gameObject.AddComponent<UIWin>();
			Set(win, "ui_number_text_", Add<NumberText>("Score", win.transform), "high_score_image_", Add<Image>("HighScore", win.transform),
				"high_score_image_facebook_post_", Button(win.transform, "Post", events.ChangeStateFacebookPostingStack).gameObject,
				"diamond_plus_", Go("DiamondPlus", win.transform), "high_score_frame_", ScoreFrame(win.transform));
			Field<GameObject>(win, "high_score_image_facebook_post_").SetActive(false);	// shown on a new high score
			Button(win.transform, "NextButton", game.ChangeSceneStageSelect_NextStage);
			var lose = state(EnumMainGameStateMachine.ResultLose).gameObject.AddComponent<UILose>();
			Set(lose, "ui_numerator_text_", Add<NumberText>("Numerator", lose.transform), "ui_denominator_text_", Add<NumberText>("Denominator", lose.transform),
				"high_score_frame_", ScoreFrame(lose.transform));
			foreach(var result in new[] { win.transform, lose.transform })
			{
				Button(result, "RetryButton", () => states.ChangeStateStageInfo(true));
				Button(result, "BackButton", game.ChangeSceneStageSelect);
			}
			var release = state(EnumMainGameStateMachine.CharaRelease).gameObject.AddComponent<UIResultCharaRelease>();
			Set(release, "draw_puck_icon_", Add<Image>("Icon", release.transform));
			var login = state(EnumMainGameStateMachine.ResultLoginShot).gameObject.AddComponent<UILoginBonusResult>();
			Set(login, "ui_coin_text_", Add<NumberText>("Coin", login.transform), "ui_diamond_text_", Add<NumberText>("Diamond", login.transform));
			Button(login.transform, "BackButton", game.ChangeSceneStageSelect);
			Button(state(EnumMainGameStateMachine.Review), "ReviewButton", game.ShowAppStoreReview);
			var posting = state(EnumMainGameStateMachine.FacebookPosting).gameObject.AddComponent<Facebook_PostingUI>();
			Set(posting, "massage_text_", Label(posting.transform, "Message"));
			Button(posting.transform, "PostButton", posting.OnPost);
			foreach(var s in new[] { EnumMainGameStateMachine.CharaRelease, EnumMainGameStateMachine.Review, EnumMainGameStateMachine.LifeShop, EnumMainGameStateMachine.DiamondShop,
				EnumMainGameStateMachine.FacebookPosting })
			{
				Button(state(s), "CloseButton", states.ChangeStatePop);
			}

			// stage info (retry): the stage's boost items and play
			var info = state(EnumMainGameStateMachine.StageInfo).gameObject.AddComponent<StageInfo>();
			var boost = Add<BoostItem>("BoostItem", info.transform);
			Set(boost, "BoostItemNodePrefab", BoostNode(prefabs_), "ExplainText", Add<Text>("Explain", boost.transform),
				"coin_ui_", Add<CoinUI>("Coin", info.transform), "diamond_ui_", Add<DiamondUI>("Diamond", info.transform));
			Go("Number", Field<CoinUI>(boost, "coin_ui_").transform, typeof(NumberText));
			Go("Number", Field<DiamondUI>(boost, "diamond_ui_").transform, typeof(NumberText));
			var play = Button(info.transform, "PlayButton", info.OnButtonDownGameStart);
			play.onClick.AddPersistentListener(info.OnButtonUpGameStart);
			Set(info, "boost_item_", boost, "stage_no_text_", Add<NumberText>("StageNo", info.transform), "mission_text_", Add<Text>("Mission", info.transform),
				"hi_score_frame_", ScoreFrame(info.transform), "play_button_", play);
			Button(info.transform, "CloseButton", () => states.ChangeStateStageInfo(false));

			Set(ui, "fever_gage", gage, "score", score, "mission_ui_text_", Add<Text>("MissionText", Field<GameObject>(ui, "mission_ui_").transform), "stage_no_", Add<NumberText>("StageNo", Go("StageNoBase", u).transform),
				"mission_panels", missions, "menu_bar_", menu, "flic_limit_", Set(Add<UIFlicLimitBase>("FlicLimit", u), "flower_prefab_", Prefab("Flower")),
				"continue_ui_", cont.gameObject, "result_win_", win.gameObject, "result_lose_", lose.gameObject, "result_loginshot_", login.gameObject,
				"result_chara_release_", release, "giveup_ui_", give_up.gameObject, "review_ui_", state(EnumMainGameStateMachine.Review).gameObject,
				"price_confrim_", confirm, "stage_info_", info);
			Set(game, "ui_state_machine_", states, "ui_mng", ui);
		}

		// ---- the rescue ----

		// What the rescue loads: the rescue stage's extra wave (after the stage's waves, a cage holding the captive on
		// its joint), the created character's puck (the captive in play), each puck's demo motions, and the demos:
		// each motion moves on as its clip ends (the drum roll, a fight in the third, the celebration, then the
		// photo); the exit trigger leads to the result.
		static void RegisterRescuePrefabs()
		{
			var cage = EnemyPrefab(1);
			cage.name = "cage_rescue";
			Set(cage.gameObject.AddComponent<EnemyCageRescue>(), "item_joint_", Model("ItemJoint", cage.transform));
			var wave = Set(Model("WaveGroupRule_Rescue", prefabs_).AddComponent<MainWave>(), "escape_count_", 0);
			wave.gameObject.AddComponent<MainWaveRuleEnemyDestroyed>();
			Model("enemy_ref", wave.transform).AddComponent<EnemyReference>().Entity = cage.GetComponent<MainEntity>();
			Resources.Register("stage/parts/common/WaveGroupRule_Rescue", wave.gameObject);
			PuckPrefab(PlayerID.puck_create);
			for(var id = PlayerID.puck_rollie; id < PlayerID.PlayableMax; ++id)
			{
				Resources.Register(MainRescue.GetPuckAnimResourcePath(id), new AnimatorControllerStandIn(id.ToString()).AddState("anim", null).AddState("joy", "JoyTrigger"));
			}
			for(int i = 1; i <= 3; ++i)
			{
				string name = "rescue_demo_00" + i;
				var motions = i == 3 ? new[] { "anim com", "anim fight", "anim demo", "demo end" } : new[] { "anim com", "anim demo", "demo end" };
				var controller = new AnimatorControllerStandIn(name);
				foreach(var motion in motions)
				{
					controller.AddState(motion, null, ScriptableObject.CreateInstance<RescueDemoState>());
				}
				controller.AddState("to result", "Exit Trigger", ScriptableObject.CreateInstance<RescueDemoState>());
				for(int m = 0; m + 1 < motions.Length; ++m)
				{
					controller.SetClip(motions[m], new AnimationClip { length = 1.0f }, motions[m + 1]);
				}
				Resources.Register("Rescue/demo/" + name + "/" + name, controller);
			}
		}

		// The rescue demo (MainEffect's, off until a rescue stage ends with the captive freed): its animator (the
		// drawn demo's motions), camera, turntable and start-up commands (the camera placed, both characters shown,
		// the player's joy); the photo screen in the main UI's Rescue panel.
		static void BuildRescueDemo(Transform root, Transform panel, MainEffect effect)
		{
			var go = Model("Rescue", root, typeof(Animator));
			go.SetActive(false);
			var commands = ScriptableObject.CreateInstance<MainRescueUserCommands>();
			commands.DefineUserCommands = new[]
			{
				new MainRescueUserCommands.UserCommandInfo { name = "StartupDemo", commands = new[] { "SetActive:Camera:true", "SetCamera:Position:0,1,-6",
					"UserCommand:ShowCharas", "ChangeMotion:PlayerChara:JoyTrigger" } },
				new MainRescueUserCommands.UserCommandInfo { name = "ShowCharas", commands = new[] { "SetActive:PlayerChara:true", "SetActive:RescueChara:true" } },
			};
			var demo = Set(go.AddComponent<MainRescue>(), "camera_", Model("Camera", go.transform, typeof(Camera)).GetComponent<Camera>(),
				"rotate_", Model("Rotate", go.transform, typeof(RescueCameraController)).transform, "background_material_", new Material(),
				"UserCommandData", commands, "rescue_demo_ui_", BuildRescueDemoUI(panel));
			Set(effect, "rescue_", demo);
		}

		// The photo screen: its state machine (photo; the parts reward's dialog, whose button moves on to finish;
		// the coin reward; finish), the photo, frame and finish buttons, the frame with the date and the names, the
		// flash.
		static RescueDemoUI BuildRescueDemoUI(Transform panel)
		{
			var go = Go("RescueDemoUI", panel);
			var machine = AddStateMachine(go, typeof(EnumRescueStateMachine));
			var states = Set(go.AddComponent<RescueStateMachineBase>(), "auto_initialize_", true, "setup_state_", EnumRescueStateMachine.Photo);
			var ui = go.AddComponent<RescueDemoUI>();
			var frame = Go("PhotoFrame", go.transform, typeof(Image));
			Set(ui, "PhotoButton", Button(go.transform, "PhotoButton", ui.OnPhotoButton), "FrameButton", Button(go.transform, "FrameButton", ui.OnFrameButton),
				"FinishButton", Button(go.transform, "FinishButton", ui.OnFinishButton), "PhotoFrame", frame, "PhotoFlash", Add<Image>("PhotoFlash", go.transform),
				"RescueDate", Add<Text>("Date", frame.transform), "RescueCharaName", Add<Text>("CharaName", frame.transform),
				"RescueCharaFriendNameDescription", Add<Text>("FriendNameDescription", frame.transform), "RescueCharaFriendName", Add<Text>("FriendName", frame.transform));
			Add<Text>("Label", Field<Button>(ui, "FrameButton").transform);
			var reward = Dialog(go.transform, "RewardDialog", false);
			reward.transform.Find("Button").GetComponent<Button>().onClick.AddPersistentListener(states.ChangeStateFinishOverWrite);
			machine.SetFakeDic((int)EnumRescueStateMachine.RewardParts, reward.gameObject);
			return ui;
		}

		static HiScoreFrame ScoreFrame(Transform parent)
		{
			var frame = Set(Add<HiScoreFrame>("HiScoreFrame", parent), "node_prefab_", Prefab("HighScoreNode").GetComponent<HighScoreUI>());
			return Set(frame, "node_parent_", Go("Nodes", frame.transform).transform);
		}
	}
}
