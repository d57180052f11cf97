/*
 * Runs one play session as a scene-wide singleton. Awake publishes the instance. Start and
 * Initialize load the stage prefab, reset counters and managers, and queue the first state. Update
 * drives a small state machine: callers write next_state_request, and Update applies it once per
 * frame after the rule update. Pause causes are kept as bit flags, and time resumes only when
 * every flag is cleared. Effect-end, tutorial and Chartboost rewarded-video callbacks move the run
 * to clear, failure, continue or rescue screens, and EndScene banks earnings and releases managers
 * on both Restart and OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ChartboostSDK;
// using Modules;
// using Modules.Sound;
using app.main;

namespace app.main {

	/// <summary>
	/// Nearly every static member here dereferences instance, so they can only be used after Awake
	/// has set it.
	/// </summary>
	[RequireComponent( typeof( Scene ) )]
	public class MainGameScene : MonoBehaviour {

		/// <summary>
		/// These are the callback signatures for the session events below. Subscribers register
		/// through the static Add/Remove pairs further down.
		/// </summary>
		public delegate void OnDamageEvent( float dmg );
		public delegate void EnemyClashEvent( int num );
		public delegate void FailureEvent();
		public delegate void ClearEvent();
		public delegate void RestartEvent();
		public delegate void ContinueEvent();
		public delegate void ChangeLifeEvent();
		public delegate void PlayGameEvent();
		public delegate void AddCoinEvent();
		public delegate void AddDiamondEvent( int count );
		public delegate void EndSceneEvent();
		public delegate void InitializeEvent();
		public delegate void ChangeStateEvent( GameState state );

		/// <summary>
		/// Every place that raises one of these events checks it for null first, so raising an
		/// event with no subscribers does nothing.
		/// </summary>
		public event OnDamageEvent damage_event_;
		public event EnemyClashEvent enemy_clash_event_;
		public event FailureEvent failure_event_;
		public event ClearEvent clear_event_;
		public event RestartEvent restart_event_;
		public event ContinueEvent continue_event_;
		public event ChangeLifeEvent change_life_event_;
		public event PlayGameEvent play_game_event_;
		public event AddCoinEvent add_coin_event_;
		public event AddDiamondEvent add_diamond_event_;
		public event EndSceneEvent end_scene_event_;
		public event InitializeEvent initialize_event_;
		public event ChangeStateEvent change_state_event_;

		// ステート一覧
		public enum GameState {
			Startup1,
			Startup2,
			Play,
			Pause,
			Failed,
			Result,
			End,
			Restart,
			/// <summary>
			/// In next_state_request, None means no change is pending. now_state also starts as
			/// None until Initialize sets Startup1.
			/// </summary>
			None,		// ステートの変更をしないためのステート
		}

		// ポーズ要因
		public enum PauseState {
			/// <summary>
			/// The values are powers of two, so several causes can be held at once in pause_state_.
			/// For example, Menu and GiveUp together give 2 | 16 = 18.
			/// </summary>
			Result			= 1,
			Menu			= 2,
			HitStop			= 4,
			Tutorial		= 8,
			GiveUp			= 16,
			TutorialMenu	= 32,
		}

		/// <summary>
		/// EndScene indexes this table by Diamond, which is 0 to 7, when a bonus stage ends. Index
		/// 0 holds 0u, and indices 1 to 7 hold the per-count prices.
		/// </summary>
		public static readonly uint[]	price_table = new uint[] {
			0u, PriceLabelDef.PRICE_BONUS_STAGE_1, PriceLabelDef.PRICE_BONUS_STAGE_2, PriceLabelDef.PRICE_BONUS_STAGE_3,
			PriceLabelDef.PRICE_BONUS_STAGE_4, PriceLabelDef.PRICE_BONUS_STAGE_5, PriceLabelDef.PRICE_BONUS_STAGE_6, PriceLabelDef.PRICE_BONUS_STAGE_7
		};

		// インスタンス取得
		public static MainGameScene instance
		{
			get; set;
		}
		/// <summary>
		/// This only logs when instance is unset. It neither throws nor returns a value, so callers
		/// go on to use instance.
		/// </summary>
		public static void CheckInstance()
		{
			if( instance == null )
			{
				Util.LogError( "MainGameSceneインスタンスは未生成です。" );
			}
		}
		/// <summary>
		/// A bit set of PauseState causes, where 0 means running. It is cleared by Initialize and
		/// on the Restart frame in Update.
		/// </summary>
		public uint pause_state_ { get; private set; }
		/// <summary>
		/// HitStop is masked out, so a hit stop alone does not count as paused. With Tutorial and
		/// HitStop set, 12 &amp; ~4 = 8, so the result is true. With HitStop alone the result is 0,
		/// so it is false.
		/// </summary>
		public static bool IsPause() { return ( instance.pause_state_ & ~(uint)( PauseState.HitStop ) ) > 0; }
		/// <summary>
		/// Returns true when any bit of state is set. A combined value such as Result | HitStop
		/// therefore matches if either cause is active.
		/// </summary>
		public static bool IsPauseState( PauseState state ) { return ( instance.pause_state_ & (uint)( state ) ) > 0; }
		/// <summary>
		/// Returns true only when state is the sole active cause.
		/// </summary>
		public static bool IsPauseStateEqual( PauseState state ) { return instance.pause_state_ == (uint)( state ); }
		/// <summary>
		/// Adds or removes one cause and leaves the others alone. It does not touch time scale,
		/// characters or UI; PauseGame and PlayGame do that.
		/// </summary>
		public static void SetPauseState( PauseState state, bool enable )
		{
			if( enable )
			{
				instance.pause_state_ |= (uint)( state );
			} else {
				instance.pause_state_ &= ~(uint)( state );
			}
		}
		/// <summary>
		/// Every state other than Play counts as stopped, including Startup1, Startup2, Pause and
		/// the initial None.
		/// </summary>
		public static bool IsStopGame() { return ( instance.now_state != GameState.Play ) ; }
		/// <summary>
		/// Startup1, Startup2, Restart and Failed count as setup; Result, End, Pause and Play do
		/// not.
		/// </summary>
		public static bool IsSetup() { return instance.now_state == GameState.Startup1 || instance.now_state == GameState.Startup2 || instance.now_state == GameState.Restart || instance.now_state == GameState.Failed; }
		public static GameState NowState { get { return instance.now_state; } }
		public static GameState NextStateRequest { get { return instance.next_state_request; } }
		/// <summary>
		/// Update writes now_state from next_state_request. Initialize also sets it directly to
		/// Startup1, and EndScene sets it to End.
		/// </summary>
		private GameState	 now_state		= GameState.None;
		private GameState	 next_state_request	= GameState.None;

		// パラメータ
		public bool is_failure {				get; private set; }
		public static bool IsBossBattle { get { return instance.is_boss_battle; } }
		public static MainScore Score { get { return instance.score_; } }
		public int enemy_clash_count {		get; private set; }
		public static float TimeCount { get { return instance.time_count_; } }
		public static bool IsCatchPack { get { return instance.is_catch_pack_; } }
		public static int ContinueCount { get { return instance.continue_count_; } }
		public static bool AdContinueChecked { get; set; }
		public static bool AdLifePlusChecked { get; set; }
		public static bool AdContinueComplete { get; set; }
		public static bool AdLifeComplete { get; set; }

		public static bool RescueSuccess { get; set; }
		public static bool EndRescueScene { get; set; }

		private bool						is_boss_battle = false;
		private bool						is_initialized_ = false;
		/// <summary>
		/// score_ is created in Awake and reset in every Initialize, so Score is valid from Awake
		/// onward.
		/// </summary>
		private MainScore		score_;
		private float						time_count_;
		private bool						is_catch_pack_;
		private int 						continue_count_;

		// 参照
		[SerializeField] private	 MainFever 		fever_;
		[SerializeField] private	 Text 			change_attack_pow_text;

		// ライフ
		public static int LifeMax { get { return instance.life_max; } }
		public static int Life { get { return instance.life;  } }
		/// <summary>
		/// AddLife caps life at this value; SetLife does not check it.
		/// </summary>
		private int life_max = 3;
		/// <summary>
		/// Initialize sets this to 1 through SetLife, and a LifeUp boost applied right after raises
		/// it to 2.
		/// </summary>
		private int life = 1;
		private int rally_count;
		
		// ステージリソース
		private GameObject stage_res_;

		/// <summary>
		/// Increments, then clamps. With life 3 and LifeMax 3 the value stays 3, but
		/// change_life_event_ still fires.
		/// </summary>
		public static void AddLife()
		{
			instance.life ++;
			if( instance.life > LifeMax )
			{
				instance.life = LifeMax;
			}
			if( instance.change_life_event_ != null )
			{
				instance.change_life_event_.Invoke();
			}
		}

		/// <summary>
		/// Negative input is stored as 0, and no upper bound is enforced. Listeners are notified on
		/// every call, even when the value does not change.
		/// </summary>
		public static void SetLife( int life )
		{
			if( life <= 0 ) { life = 0; }
			instance.life = life;
			if( instance.change_life_event_ != null )
			{
				instance.change_life_event_.Invoke();
			}
		}

		// 所持コイン
		private int coin_count_ = 0;
		/// <summary>
		/// These are session-only coins. EndScene adds them to save data and then zeroes them.
		/// </summary>
		public static int Coin { get { return instance.coin_count_; } }
		/// <summary>
		/// count is added exactly as given, with no sign or overflow check.
		/// </summary>
		public static void AddCoin( int count )
		{
			instance.coin_count_ += count;
			if( instance.add_coin_event_ != null )
			{
				instance.add_coin_event_.Invoke();
			}
		} 

		// ダイヤ
		private uint diamond_count_ = 0x72C1EE30;
		/// <summary>
		/// The field holds the count times 57, XORed with the same constant that
		/// ClearCoinAndDiamond writes, which decodes to 0. Reading XORs back, divides by 57 and
		/// keeps the low three bits through the shift pair, giving 0 to 7. After two AddDiamond(1)
		/// calls the decoded value is 114, and 114 / 57 = 2. After eight calls it is 8, whose low
		/// three bits give 0.
		/// </summary>
		public static uint Diamond { get { return ( ( instance.diamond_count_ ^ 0x72C1EE30 ) / 57 ) << 29  >> 29 ; } }
		/// <summary>
		/// Accepts only 0 or 1; larger counts are logged and ignored. It decodes the stored value,
		/// adds count * 57 and re-encodes, so Diamond moves by exactly count.
		/// </summary>
		public static void AddDiamond( uint count )
		{
			if( count > 1 )
			{
				Util.LogError( "error:" + count);
				return;
			}
			uint temp = instance.diamond_count_ ^ 0x72C1EE30;
			temp += count * 57;
			instance.diamond_count_ = temp ^ 0x72C1EE30;

			if( instance.add_diamond_event_ != null )
			{
				instance.add_diamond_event_.Invoke( (int)count );
			}
		}

		/// <summary>
		/// Set to 1 in Awake and cycled 1, 2, 3 by ChangeAttackPower. GetAttackDamage returns it.
		/// </summary>
		public float attack_power { get; private set; }
		/// <summary>
		/// HitStop restarts this timer with a frame count, and Update resumes play by clearing
		/// HitStop when it reaches zero.
		/// </summary>
		private Timer hit_stop_timer_	= new Timer( 3f, 1f );
		/// <summary>
		/// Only Update's bonus-stage branch advances this timer. On a bonus stage Damage restarts
		/// it instead of respawning at once, and Update returns the puck when it hits zero. While
		/// it is active, Damage is ignored entirely.
		/// </summary>
		private Timer puck_spawn_timer_	= new Timer( 60f, 1f );

		public int boss_spawn_count { get; set; }	

		/// <summary>
		/// The MainStageParam of the instantiated stage prefab, or of the one found under
		/// stage_root_ in the debug path. EndScene destroys its GameObject.
		/// </summary>
		private MainStageParam stage_param_ { get; set; }
		public static MainStageParam StageParam { get { return instance.stage_param_; } }

		private MainChain chain_ = new MainChain();
		public static MainChain Chain { get { return instance.chain_ ; } }

		public static MainFever Fever { get { return instance.fever_; } }

		/// <summary>
		/// Resets coins to 0 and the diamond field to its encoded zero. EndScene calls this after
		/// banking, so a second EndScene banks 0 coins.
		/// </summary>
		public static void ClearCoinAndDiamond()
		{
			instance.coin_count_ = 0;
			instance.diamond_count_ = 0x72C1EE30;
		}

		/// <summary>
		/// Initialize resets this to None; otherwise it changes only through SetUnlockHostage.
		/// </summary>
		private PlayerID unlock_hostage_ = PlayerID.None;

		public static void SetUnlockHostage( PlayerID id )
		{
			instance.unlock_hostage_ = id;
		}

		public static PlayerID UnlockHostage { get { return instance.unlock_hostage_; } }


		/// <summary>
		/// The minimum time the start effect is shown. On a normal stage, Update does not leave
		/// Startup1 until this reaches zero, and Initialize restarts it.
		/// </summary>
		[SerializeField] private Timer start_effect_min_timer_ = new Timer( 120f, 1f );

		// エフェクト
		public static MainEffect MainEffect { get { return instance.effect_; } }
		[SerializeField] private MainEffect effect_;

		/// <summary>
		/// Set true by EnableFlicGuide. Set false by DisableFlicGuide and at the start of every
		/// ShowTutorial and ShowTutorials call.
		/// </summary>
		private bool is_enable_tutorial_flic_ = false;
		public static bool IsEnableTutorialFlic { get { return instance.is_enable_tutorial_flic_; } set { instance.is_enable_tutorial_flic_ = value; } }
		private bool is_enable_tutorial_drag_ = false;
		public static bool IsEnableTutorialDrag { get { return instance.is_enable_tutorial_drag_; } set { instance.is_enable_tutorial_drag_ = value; } }

		// 使用キャラ
		private PlayerID use_player_ = PlayerID.None;
		public static PlayerID UsePlayer { get { return instance.use_player_; } set { instance.use_player_ = value; } }
		/// <summary>
		/// Starts at -1 and changes only through UseCharaCreateIndex.
		/// </summary>
		private int use_chara_create_index_ = -1;
		public static int UseCharaCreateIndex { get { return instance.use_chara_create_index_; } set { instance.use_chara_create_index_ = value; } }

		// インスタンス管理
		[SerializeField] private CharaManager chara_mng;
		public static CharaManager CharaMng { get { return instance.chara_mng; } }

		// インスタンス管理
		[SerializeField] private MainRule rule_;
		public static MainRule Rule { get { return instance.rule_; } }

		// マネージャ一覧
		[SerializeField] private FieldManager field_mng;
		public static FieldManager FieldMng { get { return instance.field_mng; } }

		[SerializeField] private UIManager ui_mng;
		public static UIManager UIMng { get { return instance.ui_mng; } }

		[SerializeField] private UIStateMachineMainScene ui_state_machine_;
		public static UIStateMachineMainScene UIStateMachine_ { get { return instance.ui_state_machine_; } }

		// キャンバス一覧
		[SerializeField] private Canvas ui_canvas;
		public static Canvas UICanvas { get { return instance.ui_canvas; } private set { instance.ui_canvas = value; } }
		[SerializeField] private Canvas no_raycast_canvas_;
		public static Canvas NoRayCastCanvas { get { return instance.no_raycast_canvas_; } private set { instance.no_raycast_canvas_ = value; } }
		[SerializeField] private Canvas no_raycast_move_canvas_;
		public static Canvas NoRayCastMoveCanvas { get { return instance.no_raycast_move_canvas_; } private set { instance.no_raycast_move_canvas_ = value; } }

		// カメラ
		[SerializeField] private BaseCamera main_camera;				
		public static BaseCamera MainCamera { get { return instance.main_camera; } }
		[SerializeField] private BaseCamera background_camera;
		public static BaseCamera BackGroundCamera { get { return instance.background_camera; } }
		[SerializeField] private Camera nearest_camera;
		public static Camera NearestCamera { get { return instance.nearest_camera; } }

		// ルート
		[SerializeField] private GameObject stage_root_;
		public static GameObject StageRoot { get { return instance.stage_root_; } }

		// イベント登録
		public static void AddDamageEvent( OnDamageEvent ev ) { CheckInstance(); instance.damage_event_ += ev; }
		/// <summary>
		/// Each Add/Remove pair logs through CheckInstance before touching instance. Removing a
		/// handler that was never added leaves the event unchanged, as with any C# event.
		/// </summary>
		public static void RemoveDamageEvent( OnDamageEvent ev ) { CheckInstance(); instance.damage_event_ -= ev; }
		public static void AddClashEvent( EnemyClashEvent ev ) { CheckInstance(); instance.enemy_clash_event_ += ev; }
		public static void RemoveClashEvent( EnemyClashEvent ev ) { CheckInstance(); instance.enemy_clash_event_ -= ev; }
		public static void AddFailureEvent( FailureEvent ev ) { CheckInstance(); instance.failure_event_ += ev; }
		public static void RemoveFailureEvent( FailureEvent ev ) { CheckInstance(); instance.failure_event_ -= ev; }
		public static void AddClearEvent( ClearEvent ev ) { CheckInstance(); instance.clear_event_ += ev; }
		public static void RemoveClearEvent( ClearEvent ev ) { CheckInstance(); instance.clear_event_ -= ev; }
		public static void AddRestartEvent( RestartEvent ev ) { CheckInstance(); instance.restart_event_ += ev; }
		public static void RemoveRestartEvent( RestartEvent ev ) { CheckInstance(); instance.restart_event_ -= ev; }
		public static void AddContinueEvent( ContinueEvent ev ) { CheckInstance(); instance.continue_event_ += ev; }
		public static void RemoveContinueEvent( ContinueEvent ev ) { CheckInstance(); instance.continue_event_ -= ev; }
		public static void AddChangeLifeEvent( ChangeLifeEvent ev ) { CheckInstance(); instance.change_life_event_ += ev; }
		public static void RemoveChangeLifeEvent( ChangeLifeEvent ev ) { CheckInstance(); instance.change_life_event_ -= ev; }
		public static void AddPlayGameEvent( PlayGameEvent ev ) { CheckInstance(); instance.play_game_event_ += ev; }
		public static void RemovePlayGameEvent( PlayGameEvent ev ) { CheckInstance(); instance.play_game_event_ -= ev; }
		public static void AddAddCoinEvent( AddCoinEvent ev ) { CheckInstance(); instance.add_coin_event_ += ev; }
		public static void RemoveAddCoinEvent( AddCoinEvent ev ) { CheckInstance(); instance.add_coin_event_ -= ev; }
		public static void AddAddDiamondEvent( AddDiamondEvent ev ) { CheckInstance(); instance.add_diamond_event_ += ev; }
		public static void RemoveAddDiamondEvent( AddDiamondEvent ev ) { CheckInstance(); instance.add_diamond_event_ -= ev; }
		public static void AddEndSceneEvent( EndSceneEvent ev ) { CheckInstance(); instance.end_scene_event_ += ev; }
		public static void RemoveEndSceneEvent( EndSceneEvent ev ) { CheckInstance(); instance.end_scene_event_ -= ev; }
		public static void AddInitializeEvent( InitializeEvent ev ) { CheckInstance(); instance.initialize_event_ += ev; }
		public static void RemoveInitializeEvent( InitializeEvent ev ) { CheckInstance(); instance.initialize_event_ -= ev; }
		public static void AddChangeStateEvent( ChangeStateEvent ev ) { CheckInstance(); instance.change_state_event_ += ev; }
		public static void RemoveChangeStateEvent( ChangeStateEvent ev ) { CheckInstance(); instance.change_state_event_ -= ev; }

		// Awake
		public void Awake()
		{
			// A second instance only logs, then replaces the first as instance.
			if( instance )
			{
				Util.LogError( "MainGameSceneは２つ生成できません" );
			}
			instance = this;

			/* 全体に適用する初期化 */
			instance.attack_power = 1.0f;
			// Created here, before Start, so the Initialize call in Start can reset it.
			score_ = new MainScore();

			// 設定ファイルをロードする
			MainGameSettings.CreateInstance();
			// Settings are created here and destroyed in OnDestroy, bracketing the component's
			// life. UseBoostItem reads MainGameSettings.Rule for the score boost.
			MainGameSettings.Initialize();
		}

		/// <summary>
		/// Together with the next field, this forms a ring of three recent hit effects.
		/// PlayerHitEffect_ fills the slot at this index and advances it, wrapping after 2.
		/// </summary>
		private int player_hit_efc_index_ = 0;
		private EffectManager.ParticleInfo[] player_hit_efc_ = new EffectManager.ParticleInfo[3];



		/*================================================================================*/
		//  OnDestroy.
		/*================================================================================*/
		public void OnDestroy()
		{
			// EndScene runs here and also from Restart. On a second run the coin total is already
			// 0, so no more coins are banked.
			EndScene();
			GeneralAds.SetEnablePauseAd( true );

			// Detaches the two Chartboost handlers that Start attached.
			ChartboostSDK.Chartboost.didCloseRewardedVideo -= didCloseRewardedVideo;
			ChartboostSDK.Chartboost.didCompleteRewardedVideo -= didCompleteRewardedVideo;

			// 設定ファイルを破棄する
			MainGameSettings.DestroyInstance();
		}

		/*================================================================================*/
		//  終了処理
		/*================================================================================*/
		public void EndScene() 
		{
			// Subscribers run first, before any manager below is released, so they can still read
			// session state.
			if( end_scene_event_ != null ) 
			{
				end_scene_event_();
			}

			// TutorialManagerの終了通知を削除
			if( TutorialManager.instance_ )
			{
				TutorialManager.RemoveEndEvent( TutorialEndEvent );
			}

			// エフェクトの終了通知を削除
			if( effect_ )
			{
				effect_.motion_end_event_ -= EffectEndEvent;
			}
			
			// Coins from this session are added to save data before ClearCoinAndDiamond zeroes the
			// counter.
			if( SaveDataManager.instance_ != null ) 
			{
				SaveDataManager.instance_.AddCoin( coin_count_ );
			}

			// ボーナスステージのダイヤ獲得処理
			if( StageParam.Rule == MainStageParam.RuleType.BonusStage
				&& SaveDataManager.instance_ != null ) 
			{
				// On a bonus stage, the session's Diamond count (0 to 7) selects the price_table
				// entry passed to save data.
				SaveDataManager.instance_.AddDiamond( price_table[Diamond],false,string.Empty,string.Empty );
			}

			ClearCoinAndDiamond();

			/* ----ログインシュートの終了処理----- */
			if( GameManager.GameParam != null && GameManager.GameParam.play_mode_ == GameParameter.PlayMode.LoginShot )
			{
				// Login-shot play stores the server startup time as the time the bonus was played.
				SaveDataManager.PlayData.BonusPlayedTime = NetworkManager.StartupServerTime;
			}

			// 脱走キャラ
			if( GameManager.GameParam.RescueCharaData != null ){
				// When a rescue character is attached, RescueManager.FailureRescue runs here
				// instead of the plain SaveDataManager.Save call.
				RescueManager.FailureRescue();
			} else {
				SaveDataManager.Save( false, false );
			}
			
			/* リソースの破棄 */
			fever_.Release();
			// Managers are released only after saving. Initialize initializes them again when a
			// Restart follows.
			chara_mng.Release();
			field_mng.Release();
			score_.Release();

			SoundManager.StopBGM();
			EffectManager.DeleteAll();

			// The Unity truth test skips both a null reference and an already destroyed object.
			if( stage_param_ )
			{
				GameObject.Destroy( stage_param_.gameObject );
			}

			/* ステートを 終了にする */
			now_state = GameState.End;

			// Turns the version check back on, which Initialize turned off, and releases the sound
			// pause set by PauseGame.
			VersionChecker.SetEnable( true );
			SoundManager.PauseEnable(false);
		}

		/*================================================================================*/
		//  有効になったら初期化し直す.
		/*================================================================================*/
		private void OnEnable() {
			// The first enable happens before Start and is skipped here. Any later re-enable runs
			// a full Initialize.
			if (!is_initialized_) { return; }
			Initialize();
		}

		/*================================================================================*/
		//  Start.
		/*================================================================================*/
		private void Start()
		{
			SoundManager.PlayBGM( BGMDef.Tag.M02_PLAYGAME1, true, false );
			// Initialize runs after the play BGM starts. The Chartboost handlers are attached
			// after it and detached in OnDestroy.
			Initialize();


			Chartboost.didCloseRewardedVideo += didCloseRewardedVideo;
			Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
		}

		/*================================================================================*/
		//  初期化.
		/*================================================================================*/
		public void Initialize() 
		{
			// Resets per-run values. Initialize is called from Start, from OnEnable after the
			// first run, and from Update on the Restart frame.
			is_catch_pack_ = false;
			time_count_ = 0.0f;
			enemy_clash_count = 0;
			is_failure = false;
			is_boss_battle = false;

			AdContinueChecked = false;
			AdLifePlusChecked = false;
			AdContinueComplete = false;
			
			RescueSuccess = false;
			EndRescueScene = false;

			score_.Initialize();
			ClearCoinAndDiamond();
			// Clearing every cause here does not by itself restore time; the next line sets
			// timeScale to 1.
			pause_state_ = 0;
			continue_count_ = 0;

			unlock_hostage_ = PlayerID.None;

			// ゲームスタート
			Time.timeScale = 1.0f;

			// Ends any pending bonus respawn, because Damage ignores hits while that timer is
			// active.
			puck_spawn_timer_.End();

			// パックが見えている場合は、別の画面を表示すると問題が発生するので
			// バージョンチェックを無効にしておく
			VersionChecker.SetEnable( false );

			// Reports the stage and mode to save data before the stage prefab is loaded.
			SaveDataManager.instance_.StageStart( GameManager.GameParam.play_stage_, GameManager.GameParam.play_mode_ );

			// エフェクトの解放
			EffectManager.DeleteAll();
			SoundManager.StopSE();

			// プレイしているステージのロード
			switch( GameManager.GameParam.play_mode_ )
			{
			case GameParameter.PlayMode.Normal:

				// play_stage_ is a zero-based index, since the UI shows it plus one. A value of -1
				// selects the in-scene path below.
				if( GameManager.GameParam.play_stage_ != -1 )
				{
					stage_res_ = ResourceManager.Load<GameObject>( GameManager.GetPlayStagePath(), ResourceType.Stage, ResourceManager.ResExt.prefab );
					stage_param_ = GameObject.Instantiate( stage_res_ ).GetComponent<MainStageParam>();
					stage_param_.transform.SetParent( stage_root_.transform, false );
				}
				else
				{
					// デバッグ用機能
					stage_param_ = stage_root_.GetComponentInChildren<MainStageParam>();
					// If the in-scene stage's name matches no entry in the stage list, stage_id
					// stays 0.
					int stage_id = 0;
					// With no stage placed under stage_root_, stage 0 is loaded as if it had been
					// selected normally.
					if( stage_param_ == null )
					{
						GameManager.GameParam.SetPlayStage( 0 );
						stage_res_ = ResourceManager.Load<GameObject>( GameManager.GetPlayStagePath(), ResourceType.Stage, ResourceManager.ResExt.prefab );
						stage_param_ = GameObject.Instantiate( stage_res_ ).GetComponent<MainStageParam>();
						stage_param_.transform.SetParent( stage_root_.transform, false );
					}
					else 
					{
						int stage_num = GameManager.StageNum;
						for( int i=0; i<stage_num; i++ )
						{
							if( GameManager.instance_.stage_list_.GetStageName(i) == stage_param_.name )
							{
								stage_id = i;
								break;
							}
						}
						GameManager.GameParam.SetPlayStage( stage_id );
					}
				}
				break;

			case GameParameter.PlayMode.LoginShot:

				// Random.Range with int arguments excludes the upper bound, so after D4 formatting
				// the suffix is one of 0000 to 0008.
				string name = "Stage/ID/" + "Stage_LoginStage_" + Random.Range(0,9).ToString("D4");
				stage_res_ = ResourceManager.Load<GameObject>( name, ResourceType.Stage, ResourceManager.ResExt.prefab );
				stage_param_ = GameObject.Instantiate( stage_res_ ).GetComponent<MainStageParam>();
				stage_param_.transform.SetParent( stage_root_.transform, false );
				break;
			}

			// The rescue icon shows whether a rescue character is attached to this run.
			if( GameManager.GameParam.RescueCharaData != null ){
				UIMng.RescueIcon.SetActive(true);
			} else {
				UIMng.RescueIcon.SetActive(false);
			}
				
			/* パラメータの初期化 */
			stage_param_.Initialize();
			// The stage is initialized before the field, and the field before the shader colors,
			// which read FieldMng.FieldParam.
			field_mng.Initialize( stage_param_.FieldType );

			GameManager.InitCharaShaderValue( FieldMng.FieldParam.CharaLightColor, FieldMng.FieldParam.CharaShadeColor, FieldMng.FieldParam.CharaRimColor );

			// ルールクラスの初期化
			rule_.Initialize( stage_param_ );

			// ミッションパネルの初期化
			UIMng.MissionPanels.Initialize();

			// リザルトメッセージの初期化
			UIMng.ResultWin.SetActive( false );
			UIMng.ResultLose.SetActive( false );

			// キャラクターマネージャーの初期化
			CharaMng.Initialize();
			// The puck is spawned with the default spawn type at the start of each run.
			CharaMng.SpawnPuck( CharaManager.SpawnType.Default );
			
			// SetLife(1) must come before UseBoostItem, because the LifeUp boost adds to this
			// value and gives 2.
			SetLife( 1 );

			// ブーストアイテム（一回限り）
			UseBoostItem();

			// フィーバー
			fever_.Initialize();

			// チェイン
			chain_.Initialize();

			// Bonus stages hide the stage number and turn off the pause ad; OnDestroy turns the
			// pause ad back on.
			if( StageParam.Rule == MainStageParam.RuleType.BonusStage ) 
			{
				UIMng.StageNo.gameObject.SetActive( false );
				UIMng.StageText.gameObject.SetActive( false );
				GeneralAds.SetEnablePauseAd( false );
			}
			else
			{
				UIMng.StageNo.gameObject.SetActive( true );
				UIMng.StageText.gameObject.SetActive( true );
				// Shown one-based, so play_stage_ 0 displays as 1.
				UIMng.StageNo.Value = GameManager.GameParam.play_stage_ + 1;
			}

			UIMng.FlicLimit.InitializePosition();

			// ステートマシンの初期化
			UIStateMachine_.Initialize();

			// From here on, OnEnable reruns Initialize.
			is_initialized_ = true;

			// エフェクト
			next_state_request = GameState.None;
			// This is added on every Initialize and removed in EndScene, which Restart calls
			// before the next Initialize.
			TutorialManager.AddEndEvent( TutorialEndEvent );
			// With an effect component, the run waits in Startup1 for the start effect. Without
			// one, the request goes straight to Play.
			if( effect_ != null )
			{
				effect_.Initialize();
				next_state_request = GameState.Startup1;
				// EffectEndEvent drives the next transitions: SceneStart to Play, LoginShot to
				// fever and Play, and SceneEnd to the win screen.
				effect_.motion_end_event_ += EffectEndEvent;

				effect_.ApplyStageStartColor( field_mng.FieldParam );

				// ログインシュート
				if( StageParam.Rule == MainStageParam.RuleType.BonusStage )
				{
					// Bonus runs end through the fever: FeverEndEvent requests Result.
					fever_.fever_end_event += FeverEndEvent;
					effect_.Play( MainEffect.Triggers.LoginShot );
					start_effect_min_timer_.Restart();
					FieldMng.FieldBlank.SetActive( true ); // MainEffect.ApplyStageStartColor()で切ってるのでつけなおし
				}
				else
				{
					effect_.Play( MainEffect.Triggers.SceneStartLoop );
					start_effect_min_timer_.Restart();
					UIMng.MissionUI.SetActive( true );
					UIMng.MissionUIText.text = stage_param_.GetMissionText();
				}
			}
			else
			{
				next_state_request = GameState.Play;
			}

			// now_state is set here directly. The next_state_request chosen above (Startup1 or
			// Play) is applied by the next Update, which then fires change_state_event_.
			now_state = GameState.Startup1;

			// Preloading needs field_mng initialized first, because it reads
			// FieldMng.FieldParam.FlicEfc.
			PreloadResources();
			
			// イベントの実行
			if( initialize_event_ != null ) 
			{
				// initialize_event_ fires last, after every manager and the first state request
				// have been set.
				initialize_event_.Invoke();
			}
		}

		/*================================================================================*/
		//  ゲームシーンで使用するリソースのロード
		/*================================================================================*/
		private void PreloadResources()
		{
			// Loads the play, fever, clear and not-clear BGM tracks, then every sound effect and
			// voice used during play.
			SoundManager.LoadSound( BGMDef.Tag.M02_PLAYGAME1 );
			SoundManager.LoadSound( BGMDef.Tag.M05_FEVER );
			SoundManager.LoadSound( BGMDef.Tag.M03_CLEAR );
			SoundManager.LoadSound( BGMDef.Tag.M04_NOTCLEAR );
			
			SoundManager.LoadSound( SEDef.Tag.SE_BLOCKHIT1 );
			SoundManager.LoadSound( SEDef.Tag.SE_BLOCKHIT2 );
			SoundManager.LoadSound( SEDef.Tag.SE_BOUND2 );
			SoundManager.LoadSound( SEDef.Tag.SE_CRITICALSMASH1 );
			SoundManager.LoadSound( SEDef.Tag.SE_ENMHIT_CMBEFX1 );
			SoundManager.LoadSound( SEDef.Tag.SE_ENMHIT_CMBEFX2 );
			SoundManager.LoadSound( SEDef.Tag.SE_ENMHIT_CMBEFX3 );
			SoundManager.LoadSound( SEDef.Tag.SE_ENMHIT_CMBEFX4 );
			SoundManager.LoadSound( SEDef.Tag.SE_ENMHIT_CMBEFX5 );
			SoundManager.LoadSound( SEDef.Tag.SE_ENMHIT_CMBEFX6 );
			SoundManager.LoadSound( SEDef.Tag.SE_ENMHIT_CMBEFX7 );
			SoundManager.LoadSound( SEDef.Tag.SE_ENMHIT_CMBEFX8 );
			SoundManager.LoadSound( SEDef.Tag.SE_ENMHIT_CMBEFX9 );
			SoundManager.LoadSound( SEDef.Tag.SE_ENMHIT_CMBEFX10 );
			SoundManager.LoadSound( SEDef.Tag.SE_FLICK1 );
			SoundManager.LoadSound( SEDef.Tag.SE_FRUITSAPPEAR_LP );
			SoundManager.LoadSound( SEDef.Tag.SE_FLYAWAY );
			SoundManager.LoadSound( SEDef.Tag.SE_FTIME_EXTENTION );
			SoundManager.LoadSound( SEDef.Tag.SE_GETFRUITS );
			SoundManager.LoadSound( SEDef.Tag.SE_GATTCHA );
			SoundManager.LoadSound( SEDef.Tag.SE_JUMP );
			SoundManager.LoadSound( SEDef.Tag.SE_LOST );
			SoundManager.LoadSound( SEDef.Tag.SE_RESTART );
			SoundManager.LoadSound( SEDef.Tag.SE_RETREAT_LP );
			SoundManager.LoadSound( SEDef.Tag.SE_SMASH );
			SoundManager.LoadSound( SEDef.Tag.SE_UI_GETSTAR );
			SoundManager.LoadSound( SEDef.Tag.VCE_SYS_001 );
			SoundManager.LoadSound( SEDef.Tag.VCE_SYS_002 );
			SoundManager.LoadSound( SEDef.Tag.VCE_SYS_003 );
			SoundManager.LoadSound( SEDef.Tag.VCE_SYS_005 );
			SoundManager.LoadSound( SEDef.Tag.VCE_SYS_006 );
			SoundManager.LoadSound( SEDef.Tag.VCE_SYS_007 );
			SoundManager.LoadSound( SEDef.Tag.VCE_SYS_008 );
			SoundManager.LoadSound( SEDef.Tag.VCE_SYS_009 );
			SoundManager.LoadSound( SEDef.Tag.VCE_SYS_010 );
			SoundManager.LoadSound( SEDef.Tag.SE_BOMB );
			// Each effect is emitted once at this fixed point, 1000 units up, so an instance
			// exists before play starts. The returned handles are discarded.
			Vector3 pos = new Vector3( 0.0f, 1000.0f, 0.0f );
			EffectManager.Emit( EffectDef.Type.ATTACK_EFC,						pos, null );
			EffectManager.Emit( EffectDef.Type.CRITICAL_EFC,					pos, null );
			EffectManager.Emit( FieldMng.FieldParam.FlicEfc,					pos, null );
			EffectManager.Emit( EffectDef.Type.PTC_SCENE_CRITICALSHOT,			pos, null );
			EffectManager.Emit( EffectDef.Type.PTC_SMOKE,						pos, null );
			EffectManager.Emit( EffectDef.Type.PTC_SWEAT,						pos, null );
			EffectManager.Emit( EffectDef.Type.PTC_DEATH_GIMMICK_BOMB,			pos, null );
			EffectManager.Emit( EffectDef.Type.PTC_DEATH_GIMMICK_FEVERFRUITS,	pos, null );
			EffectManager.Emit( EffectDef.Type.PTC_DEATH_GIMMICK_FRUITSA,		pos, null );
			EffectManager.Emit( EffectDef.Type.PTC_DEATH_GIMMICK_FRUITSC,		pos, null );
			// Covers every EffectDef.Type value from WALK up to, but not including, BREAD, and
			// relies on the enum's order.
			for( int i=(int)EffectDef.Type.WALK; i<(int)EffectDef.Type.BREAD; ++i )
			{
				EffectManager.Emit( (EffectDef.Type)i, pos, null );
			}
			// A copy of each sprite under the effect and UI hierarchies is instantiated and
			// destroyed at once. Only the loading done along the way remains.
			SpriteRenderer[] sprite_renderers = effect_.GetComponentsInChildren<SpriteRenderer>();
			for( int i=0; i<sprite_renderers.Length; ++i )
			{
				if( sprite_renderers[i].sprite )
				{
					UnityEngine.Object obj = UnityEngine.Object.Instantiate( sprite_renderers[i].sprite );
					if( obj )
					{
						UnityEngine.Object.Destroy( obj );
					}
				}
			}
			Image[] images = ui_mng.gameObject.GetComponentsInChildren<Image>();
			for( int i=0; i<images.Length; ++i )
			{
				if( images[i].sprite )
				{
					UnityEngine.Object obj = UnityEngine.Object.Instantiate( images[i].sprite );
					if( obj )
					{
						UnityEngine.Object.Destroy( obj );
					}
				}
			}

			// The HighScoreUI prefab is handled the same way. Each step (load, instantiate,
			// destroy) runs only if the previous one returned an object.
			UnityEngine.Object obj_ = Resources.Load( "UI/Common/HighScoreUI" );
			if( obj_ ) obj_ = UnityEngine.Object.Instantiate( obj_ );
			if( obj_ ) UnityEngine.Object.Destroy( obj_ );
		}

		/*================================================================================*/
		//  疑似的にエフェクトクラスのイベントを組み込んでいるので
		//  部分部分で値の変更をしている
		/*================================================================================*/
		private void EffectEndEvent( MainEffect.Triggers trigger ) {

			// シーンスタートエフェクトの終了
			if( trigger == MainEffect.Triggers.SceneStart ) 
			{
				// SceneStart ends Startup2: Play is requested and stage-specific tutorials are
				// shown. Stage indices are zero-based, so 2 is the third stage.
				next_state_request = GameState.Play;
				if( GameManager.GameParam.play_stage_ == 0 )
				{
					// Stage 0 forces a three-page package. The other stages show a single page
					// without force, and the returned bool decides whether play pauses.
					ShowTutorials( new Tutorials[] {
						Tutorials.CharaIntroduction,
						Tutorials.GameClear1,
						Tutorials.Input1 }, true ); 
				}
				else if( GameManager.GameParam.play_stage_ == 6 )
				{
					ShowTutorial( Tutorials.Input2, false );
				}
				else if( GameManager.GameParam.play_stage_ == 2 )
				{
					ShowTutorial( Tutorials.Input3, false ); // 3ステもチュートリアル表示
				}
				else if( GameManager.GameParam.play_stage_ == 4 )
				{
					ShowTutorial( Tutorials.Fever, false );
				}
				else if( GameManager.GameParam.play_stage_ == 12 )
				{
					ShowTutorial( Tutorials.GameClear2, false );
				}
				else if( GameManager.GameParam.play_stage_ == 154 )
				{
					ShowTutorial( Tutorials.GameClear3, false );
				}
			}

			// アイテム効果を切る
			if( trigger == MainEffect.Triggers.SceneEnd )
			{
				// SceneEnd clears four boost flags, then opens the win or lose screen based on
				// is_failure, which GameClear or GameFailure set.
				Rule.SetBoostItemFlag( BoostItemID.SpeedUp, false );
				Rule.SetBoostItemFlag( BoostItemID.SpeedDown, false );
				Rule.SetBoostItemFlag( BoostItemID.Drop, false );
				Rule.SetBoostItemFlag( BoostItemID.FeverPlus, false );


				if( is_failure ) {
					UIStateMachine_.ChangeState( EnumMainGameStateMachine.ResultLose, UIStateMachine.RequestType.OverWrite );
				} else {
					UIStateMachine_.ChangeState( EnumMainGameStateMachine.ResultWin, UIStateMachine.RequestType.OverWrite );
				}
				CharaMng.HideGimmickList();
				if( clear_event_ != null ) 
				{
					clear_event_.Invoke();
				}
			}

			if( trigger == MainEffect.Triggers.SceneEndRescue )
			{
				// The rescue sequence starts only on a non-failed run whose rescue succeeded and
				// has not finished yet; clear_event_ fires in either case.
				if( !IsFailure() && RescueSuccess && !EndRescueScene )
				{
					// クリア演出へ、脱走キャラ演出へ移動
					CharaMng.ClearPlayerShell();
					CharaMng.ClearEnemyAll();
					CharaMng.HideGimmickList();
					SoundManager.StopSE();
					effect_.Rescue.gameObject.SetActive( true );
					effect_.Rescue.Initialize();
					UIStateMachine_.ChangeState( EnumMainGameStateMachine.RescueSetup, UIStateMachine.RequestType.OverWrite );
					SoundManager.FadeBGM( 20, 0.0f );
				}

				if( clear_event_ != null ) 
				{
					clear_event_.Invoke();
				}
			}

			// The end of the rescue sequence goes straight to the win screen.
			if( trigger == MainEffect.Triggers.RescueEnd ){

				// リザルト
				UIStateMachine_.ChangeState( EnumMainGameStateMachine.ResultWin, UIStateMachine.RequestType.OverWrite );
			}

			// ミスったのでコンティニューシーンへ
			if( trigger == MainEffect.Triggers.SceneFailed )
			{
				// SceneFailed leaves the Result cause set. ExecContinue or ShowResultFailureDecide
				// later clears it through PlayGame(Result).
				PauseGame( PauseState.Result );

				// On Time and DestroyAndTime stages whose end timer has run out, continuing is
				// skipped. The failure result is shown directly, and without the rescue
				// confirmation, because check_rescue_exit is false.
				if( ( StageParam.Rule == MainStageParam.RuleType.Time 
					|| StageParam.Rule == MainStageParam.RuleType.DestroyAndTime ) 
					&& Rule.EndTimerFrame.is_zero ) {

					ShowResultFailure( false );

				} else {

					UIStateMachine_.ChangeState( EnumMainGameStateMachine.Continue, UIStateMachine.RequestType.OverWrite );
					
					if( continue_event_ != null ) 
					{
						continue_event_.Invoke();
					}
				}
			}

			if( trigger == MainEffect.Triggers.SceneResult )
			{
				// Reached after ShowResultFailureDecide plays SceneResult. The game pauses again
				// and shows the lose screen.
				PauseGame( PauseState.Result );
				UIStateMachine_.ChangeState( EnumMainGameStateMachine.ResultLose, UIStateMachine.RequestType.OverWrite );
				CharaMng.HideGimmickList();
				if( failure_event_ != null ) 
				{
					failure_event_.Invoke();
				}
			}

			// ログインシュートの時
			if( trigger == MainEffect.Triggers.LoginShot )
			{
				// The login-shot intro starts fever mode at once and moves to Play.
				fever_.StartFeverMode( true );
				next_state_request = GameState.Play;
			}
			// ログインシュートの終了
			if( trigger == MainEffect.Triggers.LoginShotEnd )
			{
				UIMng.ResultLoginShot.SetActive( true );
			}
		}

		/// <summary>
		/// Subscribed only on bonus runs, and it checks the rule again. It plays the clear BGM and
		/// end effect, stops the puck in its victory pose and requests Result.
		/// </summary>
		private void FeverEndEvent()
		{
			if( StageParam.Rule == MainStageParam.RuleType.BonusStage )
			{
				SoundManager.RequestBGM( BGMDef.Tag.M03_CLEAR , 180 );
				MainEffect.ApplyStageResultColor( true );
				MainEffect.Play( MainEffect.Triggers.LoginShotEnd );
				CharaMng.StopPlayerPuck();
				next_state_request = GameState.Result;
				CharaMng.GetPlayerPuck().entity_.SetState(MainEntity.State.Victory,true);

				CharaMng.HideGimmickList();
			}
		}

		/*================================================================================*/
		//  テュートリアル関係
		/*================================================================================*/
		public void ShowTutorial( Tutorials tutorial, bool force = false, TutorialManager.ShowType type = TutorialManager.ShowType.Default )
		{
			// Bonus stages never show tutorials. When TutorialManager reports a page shown, play
			// pauses under the Tutorial cause and the menu bar is hidden; TutorialEndEvent undoes
			// both.
			if( StageParam.Rule == MainStageParam.RuleType.BonusStage ) { return; }

			is_enable_tutorial_flic_ = false;
			bool is_show = TutorialManager.Show( tutorial, UIMng.TutorialRoot.transform,  force, type );
			if( is_show )
			{
				PauseGame( PauseState.Tutorial );
				UIMng.MenuBar.gameObject.SetActive( false );
			}

			// An open tutorial menu is hidden behind the new page, and TutorialEndEvent shows it
			// again.
			if( IsPauseState( PauseState.TutorialMenu ) )
			{
				UIMng.TutorialMenu.gameObject.SetActive( false );
			}
		}

		/// <summary>
		/// Same flow as ShowTutorial, for a package of pages that is always shown with the default
		/// type.
		/// </summary>
		public void ShowTutorials( Tutorials[] tutorials, bool force )
		{
			if( StageParam.Rule == MainStageParam.RuleType.BonusStage ) { return; }

			is_enable_tutorial_flic_ = false;
			bool is_show = TutorialManager.ShowPackage( tutorials, UIMng.TutorialRoot.transform, force );
			if( is_show )
			{
				PauseGame( PauseState.Tutorial );
				UIMng.MenuBar.gameObject.SetActive( false );
			}

			if( IsPauseState( PauseState.TutorialMenu ) )
			{
				UIMng.TutorialMenu.gameObject.SetActive( false );
			}
		}

		/// <summary>
		/// Runs at the end of each tutorial. After the character introduction or game-over page,
		/// play stays paused and the flick guide starts; DisableFlicGuide resumes later. Input2
		/// resumes play and starts drag training, and other pages resume with the menu bar. With
		/// the pause menu open, PlayGame clears only Tutorial; Menu keeps the game paused and
		/// returns before the menu bar is shown.
		/// </summary>
		private void TutorialEndEvent( TutorialManager.TutorialParam param )
		{
			// ポーズメニューがアクティブだったらメニューバーを表示しない
			if( !IsPauseState( PauseState.Menu ) )
			{
				// 歩行キャラの説明が終了したらフリックのガイドを表示する
				if( param.type == Tutorials.CharaIntroduction || param.type == Tutorials.GameOver )
				{
					EnableFlicGuide();
				}
				else if( param.type == Tutorials.Input2 )
				{
					PlayGame( PauseState.Tutorial );
					EnableDragGuide();
				} else {
					PlayGame( PauseState.Tutorial );
					UIMng.MenuBar.gameObject.SetActive( true );
				}
			} else {
				PlayGame( PauseState.Tutorial );
			}
			
			if( IsPauseState( PauseState.TutorialMenu ) )
			{
				UIMng.TutorialMenu.gameObject.SetActive( true );
			}
		}
	

		/*================================================================================*/
		//  フリック用のガイドを表示
		/*================================================================================*/
		public static void EnableFlicGuide()
		{
			// Does not touch pause_state_. When called from TutorialEndEvent, the Tutorial cause
			// keeps the game paused until DisableFlicGuide calls PlayGame.
			instance.is_enable_tutorial_flic_ = true;
			UIMng.TutorialFlic.SetActive( true );
			FieldMng.TouchConvayer.StartFlicTutorial();
		}
		
		/*================================================================================*/
		//  フリック用のガイドを非表示
		/*================================================================================*/
		public static void DisableFlicGuide()
		{
			instance.is_enable_tutorial_flic_ = false;
			UIMng.TutorialFlic.SetActive( false );
			instance.PlayGame( PauseState.Tutorial );
		}

		/*================================================================================*/
		//  ドラッグ操作）トレーニングの開始
		/*================================================================================*/
		public static void EnableDragGuide()
		{
			// Shows the blank panel and hides the menu bar without pausing; DisableDragGuide
			// reverses both.
			instance.is_enable_tutorial_drag_ = true;
			UIMng.TutorialDrag.SetActive( true );

			UIMng.BlankPanel.SetActive( true );
			UIMng.MenuBar.gameObject.SetActive( false );
		}

		/*================================================================================*/
		//  ドラッグ操作）トレーニングの終了
		/*================================================================================*/
		public static void DisableDragGuide()
		{
			instance.is_enable_tutorial_drag_ = false;
			UIMng.TutorialDrag.SetActive( false );

			UIMng.BlankPanel.SetActive( false );
			UIMng.MenuBar.gameObject.SetActive( true );
		}
		

		/*================================================================================*/
		//  ブーストアイテムのパラメータ反映（ボーナスステージはボーナスステージのジャスティスで反映）
		/*================================================================================*/
		private void UseBoostItem()
		{
			// Each enabled item is applied once, switched off in GameManager.GameParam so the next
			// run does not reuse it, and recorded in Rule. Barricade, ScorePlus and CatchablePack
			// also reset their effect when absent.
			if( StageParam.Rule == MainStageParam.RuleType.BonusStage ) { return; }

			// バリケード
			if( GameManager.GameParam.IsEnableBoostItem( BoostItemID.Barricade ))
			{
				field_mng.LoadBarricade();
				GameManager.GameParam.SetBoostItem( BoostItemID.Barricade, false );
				Rule.SetBoostItemFlag( BoostItemID.Barricade, true );
			}
			else
			{
				field_mng.RemoveBarricade();
			}

			// ライフ増量
			if( GameManager.GameParam.IsEnableBoostItem( BoostItemID.LifeUp ))
			{
				AddLife();
				GameManager.GameParam.SetBoostItem( BoostItemID.LifeUp, false );
				Rule.SetBoostItemFlag( BoostItemID.LifeUp, true );
			}

			// スコア（２倍）
			if( GameManager.GameParam.IsEnableBoostItem( BoostItemID.ScorePlus ))
			{
				// With ScorePlus, the ratio is 1 plus the configured add ratio; an add ratio of
				// 1.0 gives 2.0.
				Score.SetScoreRatio( 1.0f + MainGameSettings.Rule.score_plus_add_ratio );
				GameManager.GameParam.SetBoostItem( BoostItemID.ScorePlus, false );
				Rule.SetBoostItemFlag( BoostItemID.ScorePlus, true );
			}
			else
			{
				Score.SetScoreRatio( 1.0f );
			}

			// お色気フルーツ
			if( GameManager.GameParam.IsEnableBoostItem( BoostItemID.CatchablePack ))
			{
				is_catch_pack_ = true;
				GameManager.GameParam.SetBoostItem( BoostItemID.CatchablePack, false );
				Rule.SetBoostItemFlag( BoostItemID.CatchablePack, true );
			}
			else
			{
				is_catch_pack_ = false;
			}

			// 敵出現変更（３回）
			if( GameManager.GameParam.IsEnableBoostItem( BoostItemID.SpeedDown ))
			{
				// This and the next two items only set Rule flags, and the SceneEnd callback
				// clears them again.
				GameManager.GameParam.SetBoostItem( BoostItemID.SpeedDown, false );
				Rule.SetBoostItemFlag( BoostItemID.SpeedDown, true );
			}

			// 敵出現変更（２回）
			if( GameManager.GameParam.IsEnableBoostItem( BoostItemID.SpeedUp ))
			{
				GameManager.GameParam.SetBoostItem( BoostItemID.SpeedUp, false );
				Rule.SetBoostItemFlag( BoostItemID.SpeedUp, true );
			}

			// 敵出現変更（１回）
			if( GameManager.GameParam.IsEnableBoostItem( BoostItemID.Drop ))
			{
				GameManager.GameParam.SetBoostItem( BoostItemID.Drop, false );
				Rule.SetBoostItemFlag( BoostItemID.Drop , true );
			}

			// フィーバーゲージ半分増加
			if( GameManager.GameParam.IsEnableBoostItem( BoostItemID.FeverPlus ))
			{
				GameManager.GameParam.SetBoostItem( BoostItemID.FeverPlus, false );
				Rule.SetBoostItemFlag( BoostItemID.FeverPlus , true );
			}
		}

		/*================================================================================*/
		//  操作ハンドラ.
		/*================================================================================*/
		private void Update() {

			// 再スタート
			if( now_state == GameState.Restart ) {
				// This branch runs on the frame after the Restart state was applied. Clearing
				// pause bits and enabling characters undoes what the ended run left behind, and
				// the return skips the rest of this frame.
				pause_state_ = 0u;
				chara_mng.EnableAll( true );
				Initialize();
				return;
			}


			// ステート変更前に行う処理
			switch( now_state )
			{
			case GameState.Startup1:
				// The timer advances on every Startup1 frame, including bonus runs, which leave
				// Startup1 through the LoginShot effect instead.
				start_effect_min_timer_.Update( Util.update_frame );

				// ログインシュートでは行わない
				if( StageParam.Rule == MainStageParam.RuleType.BonusStage ) { break; }

				// A stage with no waves leaves Startup1 at once. Otherwise the current wave must
				// finish spawning and the minimum effect time must pass. The request is applied
				// later in this same Update, so SceneStart is played only once.
				if( StageParam.child_waves_.Length <= 0 
					|| ( rule_.GetPlayWave().is_spawn_complete_ && start_effect_min_timer_.is_zero ) )
				{
					next_state_request = GameState.Startup2;
					effect_.Play( MainEffect.Triggers.SceneStart );
					UIMng.MissionUI.SetActive( false );
				}
				break;
			}

			// ルールクラスアップデート.
			rule_.Update();
			
			// ステート変更
			if( next_state_request != GameState.None ) {
				// Requests are applied after rule_.Update, so anything written earlier this frame
				// takes effect now. Only the last value written before this point is applied.
				now_state = next_state_request;
				// イベントの実行
				if( change_state_event_ != null ) 
				{
					change_state_event_.Invoke( now_state );
				}
				next_state_request = GameState.None;
			}



			// When the hit stop runs out, only HitStop is cleared; any other cause keeps the game
			// paused.
			if( hit_stop_timer_.is_active ) {
				hit_stop_timer_.Update( Util.update_frame );

				if( hit_stop_timer_.is_zero ) {
					PlayGame( PauseState.HitStop );
				}
			}

			// Bonus-stage respawn: the puck returns when the timer that Damage restarted reaches
			// zero.
			if( StageParam.Rule == MainStageParam.RuleType.BonusStage && puck_spawn_timer_.is_active )
			{
				puck_spawn_timer_.Update( Util.update_frame );
				if( puck_spawn_timer_.is_zero ) {
					CharaMng.SpawnPuck( CharaManager.SpawnType.Return );
				}
			}

			chain_.Update();


			// タイムのカウント
			time_count_ += Util.DeltaTime;

			// 戻るボタン処理
			if ( Input.GetKeyDown ( KeyCode.Escape ) ) { PressBackButton(); }
		}

		/*================================================================================*/
		//  戻るボタンの操作
		/*================================================================================*/
		private void PressBackButton() {

			// 他のアクションがある場合は「戻る」処理を中止する
			if( !GameManager.IsSelectable() ) { return; }

			// The game canvas gets the back key first; a true result means it consumed the key.
			if( GameManager.GameCanvas_.PressBackButton() ) { return; }

			// 各ステートによって動作を変える
			// 主にメニューバーの表示中であることが多いので、ここから記述を開始
			if( UIMng.MenuBar.gameObject.activeInHierarchy ) {

				// With the menu bar visible, back pauses under both Menu and GiveUp and opens the
				// give-up screen. Both causes must later be cleared for play to resume.
				this.PauseGame( PauseState.Menu );
				this.PauseGame( PauseState.GiveUp );
				UIMng.MenuBar.Open();
				UIStateMachine_.ChangeStateGiveup( true );
				return;
			}

			else if( UIStateMachine_.StateMachine.ActiveTargetKey == (int)EnumMainGameStateMachine.GiveUp ) {
				// From the give-up screen, back returns to the menu and clears only GiveUp, so
				// Menu still holds the pause.
				UIStateMachine_.ChangeStateMenu();

				PlayGame( PauseState.GiveUp, true );
				return;
			}

			else if( UIStateMachine_.StateMachine.ActiveTargetKey == (int)EnumMainGameStateMachine.Continue ) { ShowResultFailure( true ); return; }

			else if( UIStateMachine_.StateMachine.ActiveTargetKey == (int)EnumMainGameStateMachine.DiamondConfrim ) { ContinueCancel( UIMng.PriceConfrim ); return; }


			// 1つ前の画面に戻る
			else if( ui_state_machine_.StateMachine.StackCount > 0 ) {

				// In the tutorial state, back either force-ends a running tutorial or pops the
				// tutorial menu, and clears the matching pause cause.
				if( UIStateMachine_.StateMachine.ActiveTargetKey == (int)EnumMainGameStateMachine.Tutorial ) {
					if( TutorialManager.IsActive() ) {
						TutorialManager.EndForce();

						PlayGame( PauseState.Tutorial, true );
					} else {
						UIStateMachine_.ChangeStatePop();

						PlayGame( PauseState.TutorialMenu, true );
					}
				} else {
					UIStateMachine_.ChangeStatePop();
				}
				return;
			}

			// リザルト画面に戻ったら、ステージセレクトにいく
			else if( UIMng.ResultWin.activeSelf || UIMng.ResultLose.activeSelf ) { ChangeSceneStageSelect(); return; }
		}


		/*================================================================================*/
		//  ゲームの勝敗
		/*================================================================================*/
		public static void GameFailure()
		{
			// Ignored once the run is in Result or Failed. Sets is_failure, requests Failed and
			// plays SceneFailed, whose end callback opens the continue screen or the failure
			// result.
			if( instance.now_state != GameState.Result && instance.now_state != GameState.Failed  ) 
			{
				instance.effect_.ApplyStageResultColor( false );
				instance.is_failure = true;
				instance.next_state_request = GameState.Failed;
				SoundManager.StopSE();
				SoundManager.RequestBGM( BGMDef.Tag.M04_NOTCLEAR , 10 );
				UIMng.MenuBar.gameObject.SetActive( false );
				MainEffect.Play( MainEffect.Triggers.SceneFailed );
				MainEffect.PlayPuckVictoryMotionStart();
				CharaMng.StopPlayerPuck();
			}
		}

		public static void GameClear()
		{
			// Same guard as GameFailure. Sets is_failure false and requests Result.
			if( instance.now_state != GameState.Result && instance.now_state != GameState.Failed  ) 
			{
				instance.effect_.ApplyStageResultColor( true );
				instance.is_failure = false;
				instance.next_state_request = GameState.Result;
				SoundManager.StopSE();
				UIMng.MenuBar.gameObject.SetActive( false );
				CharaMng.ClearPlayerShell();

				// With an effect component, the puck is posed for victory and SceneEnd plays, or
				// SceneEndRescue after a successful rescue. Without one, only the clear BGM is
				// requested and no result screen is opened from EffectEndEvent.
				if( (bool)instance.effect_ )
				{
					CharaMng.GetPlayerPuck().entity_.SetState(MainEntity.State.Victory,true);
					CharaMng.GetPlayerPuck().entity_.SetState(MainEntity.State.Move,false);
					CharaMng.GetPlayerPuck().entity_.SetState(MainEntity.State.Catch,false);
					CharaMng.GetPlayerPuck().transform.eulerAngles = Vector3.zero;

					CharaMng.GetPlayerPuck().speed_limit_.SetActive( MainEntitySpeedLimit.AcceleType.Critical, false );

					CharaMng.GetPlayerPuck().EndGiantGrowth();

					// クリア演出
					if( RescueSuccess ) {
						SoundManager.StopBGM();
						SoundManager.StopRequestBGM();
						SoundManager.PlayBGM( BGMDef.Tag.M03_CLEAR , true ,true );
						instance.effect_.Play( MainEffect.Triggers.SceneEndRescue );
					} else {
						SoundManager.RequestBGM( BGMDef.Tag.M03_CLEAR , 10 );
						instance.effect_.Play( MainEffect.Triggers.SceneEnd );
					}
				}
				else
				{
					SoundManager.RequestBGM( BGMDef.Tag.M03_CLEAR , 10 );
				}
			}
		}

		/// <summary>
		/// Both this and IsFailure need now_state to be Result, which only happens once an Update
		/// has applied the request.
		/// </summary>
		public static bool IsWin(){ return instance.now_state == GameState.Result && instance.is_failure == false; }

		public static bool IsFailure(){ 
			return instance.now_state == GameState.Result && instance.is_failure;
		}

		/*================================================================================*/
		//  ゲームの再生と停止
		/*================================================================================*/

		public static void PauseGame( PauseState state, bool is_enable )
		{
			// Routes to the instance PauseGame or PlayGame based on is_enable.
			if( is_enable )
			{
				instance.PauseGame( state );
			}
			else
			{
				instance.PlayGame( state );
			}
		}

		/// <summary>
		/// Returns early if the cause is already set. Setting any cause stops time, disables
		/// characters, the fever timer and the chain, and pauses sound. The blank panel is shown
		/// unless Result or HitStop is among the set causes.
		/// </summary>
		public void PauseGame( PauseState state ) 
		{
			if( ! instance ) return;

			if( IsPauseState( state ) ){ return; }

			SetPauseState( state, true );
			if( !IsPauseState( PauseState.Result | PauseState.HitStop ) )
			{
				UIMng.BlankPanel.SetActive( true );
			}
			Time.timeScale = 0.0f;
			chara_mng.EnableAll( false );
			fever_.fever_timer.SetEnable( false );
			chain_.is_enable_ = false;
			SoundManager.PauseEnable(true);
		}

		/// <summary>
		/// Clears one cause and resumes only when no cause is left. For example, with Menu and
		/// GiveUp set (18), PlayGame(GiveUp) leaves 2 and returns, so time stays at 0. For a cause
		/// that is not set, it does nothing and fires no play_game_event_.
		/// </summary>
		public void PlayGame( PauseState state, bool show_menubar = true ) 
		{
			if( ! instance ) return;
			if( ! IsPauseState( state ) ){ return; }

			SetPauseState( state, false );

			if( pause_state_ != 0 ) {
				return;
			}

			UIMng.BlankPanel.SetActive( false );

			if( show_menubar ) {
				UIMng.MenuBar.gameObject.SetActive( true );
			}

			Time.timeScale = 1.0f;
			chara_mng.EnableAll( true );
			fever_.fever_timer.SetEnable( true );
			chain_.is_enable_ = true;

			SoundManager.PauseEnable(false);

			if( play_game_event_ != null ) {
				play_game_event_.Invoke();
			}
		}

		/*================================================================================*/
		//  次のステージへデータがまだあったら遷移して、データがなかったらステージセレクトへ戻る
		/*================================================================================*/
		public void ChangeSceneStageSelect_NextStage()
		{
			// NextStageInfoOpen is set after ChangeSceneStageSelect, which first clears it.
			ChangeSceneStageSelect();
			GameManager.NextStageInfoOpen = true;
		}

		public void ChangeSceneStageSelect()
		{
			GameManager.NextStageInfoOpen = false;

			// 再生しているStage終了処理後に次のシーンへ移動
			SoundManager.StopAll();
			// timeScale is restored before leaving, because a pause may have left it at 0.
			Time.timeScale = 1.0f;
			GameManager.ChangeScene( SceneTags.StageSelect );
		}

		/*================================================================================*/
		//  ダメージを受けた時の処理
		/*================================================================================*/
		public static void Damage() 
		{
			// Ignored during Failed or Result and while a bonus respawn is pending. Stage 0 never
			// costs a life and only returns the puck. Otherwise a life is removed: with life 2,
			// SetLife(1) then respawn; with life 1, SetLife(0) then Rule.StageEnd. Bonus stages
			// wait for the respawn timer instead.
			if( instance.now_state == GameState.Failed || instance.now_state == GameState.Result || instance.puck_spawn_timer_.is_active ) { return; }

			if( GameManager.GameParam.play_stage_ == 0 )
			{
				CharaMng.SpawnPuck( CharaManager.SpawnType.Return );
			} else {

				SetLife( Life - 1 );

				if( StageParam.Rule == MainStageParam.RuleType.BonusStage ) {

					instance.puck_spawn_timer_.Restart();

				} else if( instance.life <= 0 ) {

					Rule.StageEnd();
					
				}else{

					CharaMng.SpawnPuck( CharaManager.SpawnType.Return );
				}
			}

			// イベントの実行
			if( instance.damage_event_ != null ) 
			{
				// The event and lost sound fire on every accepted hit, including on stage 0.
				instance.damage_event_.Invoke( 1.0f );
			}
			
			SoundManager.PlaySE( SEDef.Tag.SE_LOST, false );

			// 残機切れの際は、飛行カウントを止める
			Rule.EndTimerFrame.SetEnable( false );
		}

		public static void PlayerHitEffect( Vector3 pos )
		{
			instance.PlayerHitEffect_( pos );
		}
		public void PlayerHitEffect_( Vector3 pos )
		{
			// If the slot about to be reused is still playing, that effect is stopped first, so at
			// most three hit effects from here run at once.
			if( player_hit_efc_[player_hit_efc_index_] != null
				&& !player_hit_efc_[player_hit_efc_index_].IsPlayEnd() )
			{
				EffectManager.Stop( EffectDef.Type.ATTACK_EFC, player_hit_efc_[player_hit_efc_index_] );
			}
			player_hit_efc_[player_hit_efc_index_] = EffectManager.Emit( EffectDef.Type.ATTACK_EFC, pos, null );
			// If Emit returned a handle already held in another slot, that slot is cleared, so
			// reusing it later cannot stop the new effect.
			for( int i=0; i<player_hit_efc_.Length; ++i )
			{
				if( i == player_hit_efc_index_ ) { continue; }

				if( player_hit_efc_[i] == player_hit_efc_[player_hit_efc_index_] )
				{
					player_hit_efc_[i] = null;
				}
			}
			// The index cycles 0, 1, 2, 0.
			player_hit_efc_index_++;
			if( player_hit_efc_index_ > player_hit_efc_.Length-1 ) { player_hit_efc_index_ = 0; }
		}

		public void ChangeAttackPower() 
		{
			// Cycles 1 → 2 → 3 → 1. The label is updated only when a text component is assigned.
			attack_power ++ ;
			if( attack_power > 3 ) { attack_power = 1; }
			if( change_attack_pow_text ) 
			{
				change_attack_pow_text.text = "パックレベル:" + (int) attack_power;
			}
		}	

		public static void AddRallyCount()
		{
			instance.rally_count++;
		}
		public static void ClearRallyCount()
		{
			instance.rally_count = 0;
		}
		public static float GetAttackDamage() { return instance.attack_power; }

		/*================================================================================*/
		//  クリア数.
		/*================================================================================*/
		public static void AddClashCount( int num = 1 ) {
			// num (default 1) is added as given and passed on to listeners.
			instance.enemy_clash_count += num;
			// イベントの実行
			if( instance.enemy_clash_event_ != null ) 
			{
				instance.enemy_clash_event_.Invoke( num );
			}
		}

		/*================================================================================*/
		//  ヒットストップ.
		/*================================================================================*/
		public static void HitStop( int frame ) {
			// Pauses under HitStop, which IsPause ignores and which keeps the blank panel hidden.
			// If HitStop is already set, PauseGame returns early, but the timer is still restarted
			// with the new frame count.
			instance.PauseGame( PauseState.HitStop );
			instance.hit_stop_timer_.Restart( frame );
		}

		/*================================================================================*/
		//  ステージリスタート.
		/*================================================================================*/
		public void Restart() {

			// timeScale is reset before EndScene. The Restart state is applied by the next Update,
			// and Initialize runs on the frame after that.
			Time.timeScale = 1.0f;

			// 終了して
			EndScene();

			// 初期化させる
			next_state_request = GameState.Restart;

			// イベントの実行
			if( restart_event_ != null ) 
			{
				restart_event_.Invoke();
			}
			
			SoundManager.PlayBGM( BGMDef.Tag.M02_PLAYGAME1, true, false );
		}

		/*================================================================================*/
		//  リスタート.
		/*================================================================================*/
		public void RestartStageInfo() 
		{
			// Restarting needs at least one stored life; otherwise the life shop opens.
			if( SaveDataManager.Life > 0 )
			{
				GameParameter.BuyBoostItem();
				UIMng.StageInfo.Close();
				Restart();
			}
			else
			{
				UIStateMachine_.ChangeStateLifeShop( true );
			}
		}

		/*================================================================================*/
		//  継続.
		/*================================================================================*/
		public void Continue() 
		{
			// Checks affordability first and opens the diamond shop if the player cannot pay.
			// Otherwise it stacks a price confirmation: Yes spends in ContinueDicide, and No pops
			// it in ContinueCancel.
			var price_info = PriceManager.GetPriceInfo( PriceLabelDef.PRICE_CONTINUE );

			if( !SaveDataManager.instance_.AddDiamondCheck( PriceLabelDef.PRICE_CONTINUE, false ) )
			{
				UIStateMachine_.ChangeStateDiamondShop( true );
				return;
			}
			UIMng.PriceConfrim.Setup( new ConfrimationUI.DecidedEvent( ContinueDicide ),
										new ConfrimationUI.CanceledEvent( ContinueCancel ),
										"MSG_UI_CONFRIM_PRICE_CONTINUE", 
										"MSG_UI_CONFRIM_BTN_YES",
										"MSG_UI_CONFRIM_BTN_NO",
										true );
			UIMng.PriceConfrim.GetComponent<PricedUI>().Apply( price_info );
			UIStateMachine_.ChangeState( EnumMainGameStateMachine.DiamondConfrim, UIStateMachine.RequestType.Stack );
		}

		public void ContinueDicide( ConfrimationUI confrim_ui ) 
		{
			// Diamonds are spent before continuing. A failed spend returns without continuing and
			// without counting a continue.
			if( !SaveDataManager.instance_.AddDiamond( PriceLabelDef.PRICE_CONTINUE, false, string.Empty, string.Empty ) )
			{
				return;
			}

			ExecContinue();
			continue_count_ ++;

			Analytics.LogEvent( Analytics.Categoly.Diamond, "コンティニュー", GameManager.GetPlayStageString(), 0L );
		}

		public void ContinueCancel( ConfrimationUI confrim_ui ) 
		{
			UIStateMachine_.ChangeStatePop();
		}

		/*================================================================================*/
		//  AD視聴によるContinueの終了
		/*================================================================================*/
		public void AdContinueEnd()
		{
			// The flag is cleared before continuing, so a second call for the same video does
			// nothing.
			if( AdContinueComplete )
			{
				AdContinueComplete = false; // 連続でContinueさせないように処理
				ExecContinue();
			}
		}

		/// <summary>
		/// Clears the Result cause set by SceneFailed, requests Play, returns the puck with one
		/// life and resets the UI to the default state.
		/// </summary>
		private void ExecContinue()
		{
			PlayGame( PauseState.Result );
			next_state_request = GameState.Play;

			CharaMng.SpawnPuck( CharaManager.SpawnType.Return );

			SetLife( 1 );
			SoundManager.RequestBGM( BGMDef.Tag.M02_PLAYGAME1, 10 );
			SoundManager.PlaySE( SEDef.Tag.SE_RESTART, false );

			UIStateMachine_.ChangeState( EnumMainGameStateMachine.Default, UIStateMachine.RequestType.OverWrite );
		}

		/*================================================================================*/
		//  失敗を選んだら実行
		/*================================================================================*/
		public void ShowResultFailure( bool check_rescue_exit ) {

			// 脱走中に失敗するとConfrimNoButtonが後ろで開いているので、ＵＩが被りすぎた
			if( check_rescue_exit && GameManager.GameParam.RescueCharaData != null && !RescueSuccess ) {
				// While the rescue confirmation is open, the UI state machine is paused. Both
				// ShowResultFailureDecide and ShowResultFailureCancel release it.
				UIStateMachine_.StateMachine.PauseRequest( true );	// 複数の状態遷移管理を容易にするためPauseを使用して、状態の混合を回避
				GameManager.GameCanvas_.ConfirmTwoButtonUI.Open(
					new ConfrimationUI.DecidedEvent( ShowResultFailureDecide ),
					new ConfrimationUI.CanceledEvent( ShowResultFailureCancel ),
					"MSG_UI_RESCUE_CONTINUE_CANCEL",
					"MSG_UI_CONFRIM_BTN_YES",
					"MSG_UI_CONFRIM_BTN_NO",
					true,
					false );
			} else {
				ShowResultFailureDecide( null );
			}
		}
		/// <summary>
		/// Releases the state machine and clears the Result cause without showing the menu bar. It
		/// then tidies characters and plays SceneResult, whose end callback shows the lose screen.
		/// On a rescue run it also records the failed rescue and drops the rescue data.
		/// </summary>
		private void ShowResultFailureDecide( ConfrimationUI ui )
		{
			UIStateMachine_.StateMachine.PauseRequest( false );
			CharaMng.ClearEnemyAll();

			// コミュニケーションシーンからリザルトシーンに移行するバグが確認されたので修正
			PlayGame( PauseState.Result, false );

			CharaMng.ClearPlayerShell();
			CharaMng.StopPlayerPuck();
			CharaMng.HideGimmickList();

			CharaMng.GetPlayerPuck().entity_.SetState( MainEntity.State.Failed,true );

			MainEffect.Play( MainEffect.Triggers.SceneResult );

			// UIクリア
			UIStateMachine_.ChangeState( EnumMainGameStateMachine.Default, UIStateMachine.RequestType.OverWrite );

			// 脱走に失敗
			if( GameManager.GameParam.RescueCharaData != null ){
				RescueManager.FailureRescue();
				GameManager.GameParam.SetRescueCharaData( null );
			}
		}
		private void ShowResultFailureCancel( ConfrimationUI ui )
		{
			UIStateMachine_.StateMachine.PauseRequest( false );
		}

		/*================================================================================*/
		//  あきらめる
		/*================================================================================*/
		public void Giveup() {

			// With a rescue in progress, confirmation is asked under a paused state machine: Yes
			// goes to stage select, and No releases the pause.
			if( GameManager.GameParam.RescueCharaData != null && !RescueSuccess ) {
				UIStateMachine_.StateMachine.PauseRequest( true );
				GameManager.GameCanvas_.ConfirmTwoButtonUI.Open(
					new ConfrimationUI.DecidedEvent( GiveupDecide ),
					new ConfrimationUI.CanceledEvent( GiveupCancel ),
					"MSG_UI_RESCUE_CONTINUE_CANCEL",
					"MSG_UI_CONFRIM_BTN_YES",
					"MSG_UI_CONFRIM_BTN_NO",
					true,
					false );
			} else {
				ChangeSceneStageSelect();
			}
		}
		private void GiveupDecide( ConfrimationUI ui )
		{
			ChangeSceneStageSelect();
		}
		private void GiveupCancel( ConfrimationUI ui )
		{
			UIStateMachine_.StateMachine.PauseRequest( false );
		}

		public void ShowAppStoreReview()
		{
			// Opens the store page, pops the current UI state and tells save data the review
			// prompt is done.
			Application.OpenURL( GameManager.GetStorePageURL() );
			UIStateMachine_.ChangeStatePop();
			SaveDataManager.instance_.ReviewEnd();
		}
		public void ConnectFacebook()
		{
			NetworkManager.Login();
		}

		/*================================================================================*/
		//  アプリケーション.
		/*================================================================================*/
		void OnApplicationPause( bool pause ) {
			// Going to the background during Play with the menu bar visible opens the pause menu.
			// Returning to the foreground does nothing here.
			if( GameManager.instance_ == null ) return;

			// アプリケーションの終了や停止は、外部のＯＳからバックグラウンドに移行することを検知因子とする
			if( NowState == GameState.Play && UIMng.MenuBar.gameObject.activeInHierarchy && pause )
			{
				UIStateMachine_.OpenStateMenu();
			}
		}

		/*================================================================================*/
		//  AD関係.
		/*================================================================================*/
		public void ShowRewardedVideo()
		{
			// Offers the coin video only when one is available at the MainMenu location; otherwise
			// it shows a notice.
			if( ChartboostManager.HasRewardedVideo( AdsDefine.Location.MainMenu ) )
			{
				GameManager.GameCanvas_.ConfirmAdUI.Open( new ConfrimationUI.DecidedEvent( AdCoinGetDecideEvent ), null, "MSG_UI_CONFRIM_AD_GET_COIN", "MSG_UI_COM_YES" );
			}
			else
			{
				GameManager.GameCanvas_.ConfirmNoButtonUI.Open(
					null,
					null,
					"MSG_UI_CONFRIM_FAILD_REWARD_VIDEO" );
			}
		}

		// 動画でコイン
		private void AdCoinGetDecideEvent( ConfrimationUI confrim_ui ) 
		{
			//広告データの読み込み失敗(動画読み込み中に、動画を読み込もうとしたら処理に入らない)
			ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
			// The load-failure handler is attached on each request. It is detached on a MainMenu
			// failure or when a MainMenu video closes.
			ChartboostManager.ShowRewardedVideo( AdsDefine.Location.MainMenu ); 
		}

		public void ShowRewardedVideoGetLife()
		{
			if( ChartboostManager.HasRewardedVideo( AdsDefine.Location.ResultRewordLife ) )
			{
				GameManager.GameCanvas_.ConfirmAdUI.Open( new ConfrimationUI.DecidedEvent( AdHeartGetDecideEvent ), null, "MSG_UI_TXT_MOVIE_GET_HEART_CONFIRM", "MSG_UI_COM_YES" );
			}
			else
			{
				GameManager.GameCanvas_.ConfirmNoButtonUI.Open(
					null,
					null,
					"MSG_UI_CONFRIM_FAILD_REWARD_VIDEO" );
			}
		}

		private void AdHeartGetDecideEvent( ConfrimationUI confrim_ui ) 
		{
			ChartboostManager.ShowRewardedVideo( AdsDefine.Location.ResultRewordLife ); 
		}

		public static void EnableInputBlockPanel( bool enable ) 
		{
			UIMng.InputBlockPanel.SetActive( enable );
		}

		/*================================================================================*/
		//  エラー通知（ローディングマスク削除）
		/*================================================================================*/
		void didFailToLoadRewardedVideo( CBLocation location, CBImpressionError error ) {
			Util.Log( "Maingame_didFailToLoadRewardedVideo:" + location );

			// Only failures at the MainMenu location are handled. The handler detaches itself and
			// stacks a failure screen.
			if( location == ChartboostManager.GetCBLocation( AdsDefine.Location.MainMenu ) )
			{
				Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideo;

				if( instance != null )
				{
					UIStateMachine_.ChangeState( EnumMainGameStateMachine.RewordFailed, UIStateMachine.RequestType.Stack );
					MainGameScene.EnableInputBlockPanel( false );
				}
			}
		}

		/*================================================================================*/
		//  動画の報酬受け取り通知
		/*================================================================================*/
		void didCloseRewardedVideo( CBLocation location ) {
			Util.Log( "Maingame_didCloseRewardedVideo:" + location );

			// Relies on didCompleteRewardedVideo having set the completion flags first. A close
			// without completion still adds a ticket, but AdContinueEnd then does nothing.
			if( location == ChartboostManager.GetCBLocation( AdsDefine.Location.RewordContinue ) ) {

				SaveDataManager.instance_.AddContinueTicket();

				if( SaveDataManager.instance_.CanUseContinueTicket() ){
					SaveDataManager.instance_.ResumeContinueTicket();

					AdContinueEnd();	// 直でContinueしていて良いのかどうかは調整必要
				}

				var cont_ui = UIMng.ContinueUI.GetComponent<UIContinue>();
				if( cont_ui )
				{
					cont_ui.UpdateAdContinueText();
				}

			} else if( location == ChartboostManager.GetCBLocation( AdsDefine.Location.ResultRewordLife ) ) {
				if( AdLifeComplete )
				{
					// 残り回復時間を少しだけ削る
					var lose_ui = UIMng.ResultLose.GetComponent<UILose>();
					if( lose_ui )
					{
						// Takes 60 * 5 = 300 off the remaining life recovery time, and only when
						// the lose screen has a UILose component.
						SaveDataManager.instance_.SubLifeTime( ( 60 * 5 ) );// 5分
					}

					AdLifeComplete = false;
					GameManager.GameCanvas_.ConfirmNoButtonUI.Open(
						null,
						null,
						"MSG_UI_TXT_MOVIE_HEART_PLUS_AFTER" );
				}
			} else if( location == ChartboostManager.GetCBLocation( AdsDefine.Location.MainMenu ) ) {
				Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideo;
			}
		}

		/*================================================================================*/
		//  動画報酬の許可通知
		/*================================================================================*/
		void didCompleteRewardedVideo( CBLocation location, int reward ) {
			Util.Log( "Maingame_didCompleteRewardedVideo:" + location );

			// Records completion for the close callback and disables the continue video button.
			if( location == ChartboostManager.GetCBLocation( AdsDefine.Location.RewordContinue ) ) {
				var cont_ui = UIMng.ContinueUI.GetComponent<UIContinue>();
				if( cont_ui )
				{
					cont_ui.ButtonMovie.interactable = false;
				}

				AdContinueComplete = true;
			} else if( location == ChartboostManager.GetCBLocation( AdsDefine.Location.ResultRewordLife ) ) {
				AdLifeComplete = true;
			}
		}
	}
}
