/*
 * Keeps one MonoBehaviour instance, reachable through the static instance_ property, that starts
 * and stops the game's service singletons and moves between scene objects. Awake sets shader
 * globals, text, storage and integrity checks, then creates resource, input, effect, save and
 * rescue services, stopping early with is_error_ set if a check fails. DownloadAfterInitialize
 * then loads prices, sound, the stage list and the stage JSON, from Awake or from Start depending
 * on whether a scene object is already registered. A scene change goes ChangeScene, then
 * ChangeSceneMotEnd when the transition animation ends, then either the found scene or the loading
 * path, and LoadComplete finally fires change_scene_comp_ with the current tag.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using app.main;

namespace app
{
	/// <summary>
	/// ゲーム全体を管理するクラス
	/// </summary>
	public class GameManager : MonoBehaviour 
	{
		/// <summary>
		/// シーン切り替え完了時のイベント
		/// </summary>
		public delegate void ChangeSceneCompleteEvent(SceneTags tag);
		/// <summary>
		/// Invoked only by LoadComplete with the tag of the scene that is current at that moment;
		/// handlers join and leave through the static Add/Remove helpers below.
		/// </summary>
		public event ChangeSceneCompleteEvent change_scene_comp_ = null;

		/// <summary>
		/// Assigned in Awake and cleared in OnDestroy; most static members below dereference it
		/// without a null check, so they need Awake to have run.
		/// </summary>
		public static GameManager instance_{ get; private set; }

		//========================================================================
		// シーン
		//========================================================================
		/// <summary>
		/// シーンのルート
		/// </summary>
		[SerializeField]
		GameObject scene_root_ = null;

		/// <summary>
		/// 切り替え中のシーン
		/// </summary>
		Scene now_scene_ = null;

		/// <summary>
		/// 読み込み済みのシーン
		/// </summary>
		List<Scene> loaded_scenes_ = new List<Scene>();

		/// <summary>
		/// Like most static accessors here, this throws if no GameManager exists yet.
		/// </summary>
		public static SceneTags NowScene{ get{ return instance_.now_scene_tag_; } }
		/// <summary>
		/// シーンのタグ
		/// </summary>
		SceneTags now_scene_tag_ = SceneTags.None;

		/// <summary>
		/// Set by ChangeScene, and reset to None either when ChangeSceneMotEnd finds the scene
		/// already loaded or when LoadComplete runs.
		/// </summary>
		public static SceneTags NextScene{ get{ return instance_.next_scene_tag_; } }
		/// <summary>
		/// シーンのタグ
		/// </summary>
		SceneTags next_scene_tag_ = SceneTags.None;

		/// <summary>
		/// シーンの切り替えマネージャ
		/// </summary>
		[SerializeField]
		ChangeSceneUI change_scene_ui_ = null;

		/// <summary>
		/// 表示判定用キャッシュイメージ
		/// </summary>
		Image change_scene_img_ = null;

		/// <summary>
		/// Unlike the other static accessors, this one returns null instead of throwing when there
		/// is no instance.
		/// </summary>
		public static GameParameter GameParam{ get{ return instance_ != null ? instance_.game_param_ : null; } }
		/// <summary>
		/// ゲーム開始時に決まるパラメータ郡
		/// </summary>
		public GameParameter game_param_ = new GameParameter();
		/// <summary>
		/// ステージデータ郡
		/// </summary>
		public StageList stage_list_ { get; private set; }

		//
		public static string GetPlayStagePath(){
			// Needs stage_list_, which DownloadAfterInitialize fills, and uses the zero-based
			// play_stage_ as the lookup key into the stage list.
			return "Stage/ID/" + instance_.stage_list_.GetStageName(instance_.game_param_.play_stage_);
		}

		/// <summary>
		/// JSON array with one object per stage index; stays null if the StageParam asset fails to
		/// load.
		/// </summary>
		public JsonData stage_params_{ get; private set; }

		/// <summary>
		/// An index past the end falls back to EnemyDestroy, e.g. stage_idx 5 with 3 entries;
		/// otherwise the "rule" field is read as an int and cast to the enum.
		/// </summary>
		public MainStageParam.RuleType GetStageParamRule(uint stage_idx){
			return stage_idx < instance_.stage_params_.Count ? (MainStageParam.RuleType)((int)instance_.stage_params_[(int)stage_idx]["rule"]) : MainStageParam.RuleType.EnemyDestroy;
		}
		public float GetStageParamEndTimerSec(uint stage_idx){
			// The JSON number is read as a double and narrowed to float; an out-of-range index
			// yields 0.
			return stage_idx < instance_.stage_params_.Count ? (float)((double)instance_.stage_params_[(int)stage_idx]["end_timer_sec"]) : 0f;
		}
		public float GetStageParamScore1(uint stage_idx){
			// Same bounds rule as the timer: a missing stage gives 0, otherwise "score_1" as a
			// float.
			return stage_idx < instance_.stage_params_.Count ? (float)((double)instance_.stage_params_[(int)stage_idx]["score_1"]) : 0f;
		}


		//========================================================================
		// スプライト
		//========================================================================
		public static NumberSprites NumberSprite{ get{ return instance_.number_sprites_; } }
		/// <summary>
		/// 数字スプライト
		/// </summary>
		NumberSprites number_sprites_ = new NumberSprites();

		public static bool NextStageInfoOpen{ get; set; }

		/// <summary>
		/// ゲーム内の最大ステージ数
		/// </summary>
		public static int StageNum{ get{ return 300; } }

		/// <summary>
		/// 所持ダイヤ最大数
		/// </summary>
		public static int DiamondMax{ get{ return 999; } }
		/// <summary>
		/// コイン最大数
		/// </summary>
		public static int CoinMax{ get{ return 999999; } }

		/// <summary>
		/// Turned on by SetNowScene when StageSelect or MainGame becomes current; nothing in this
		/// class turns it off.
		/// </summary>
		public static bool StartedGame{ get; set; }

		/// <summary>
		/// Raised by failed checks in Awake and by the error-message methods; Start,
		/// DownloadAfterInitialize and ChangeScene return at once while it is set.
		/// </summary>
		public bool is_error_{ get; set; }

		public static string GetPlayStageString(){
			// play_stage_ is zero-based, so stage 0 shows as 1; right after
			// GameParameter.Initialize it is -1, which shows as 0.
			return "ステージ：" + (GameParam.play_stage_ + 1);
		}
		public static string GetSaveDataNowStageString(){
			// Same one-based display, taken from the saved current stage instead of the stage
			// being played.
			return "ステージ：" + (SaveDataManager.PlayData.CurrentStageIdx + 1);
		}
		public static string GetPlayCharaString(){
			// UsePlayer is cast to an int and used as an index into CHARA_NAME_LABELS, whose key
			// is then resolved by TextManager.
			return "キャラ：" + TextManager.GetText(GameParameter.CHARA_NAME_LABELS[(int)GameParam.UsePlayer]);
		}
			
		public static bool DiamondShopCloseForce{ get; set; }

		/// <summary>
		/// Fetched once from change_scene_ui_ and cached; IsSelectable treats an enabled image as a
		/// transition in progress.
		/// </summary>
		Image CachedChangeSceneImg{ get{ return change_scene_img_ ?? (change_scene_img_ = change_scene_ui_.GetComponent<Image>()); } }

		/// <summary>
		/// ゲーム全体のキャンバス
		/// </summary>
		[SerializeField]
		GameCanvas game_canvas_ = null;
		/// <summary>
		/// ゲーム全体のキャンバス
		/// </summary>
		public static GameCanvas GameCanvas_{ get{ return instance_.game_canvas_; } }
		/// <summary>
		/// The UI state machine now in charge, set by a scene's state machine when it initialises.
		/// </summary>
		public static UIStateMachine ActiveStateMachine{ get; set; }
			
		//ランダムキャラの仕様
		//・ランダムで選ばれるプレイヤー候補が１体しかいないときはそれにする
		//・ランダムで選ばれるプレイヤー候補がいないときはローリーにする
		//・前回ランダムで選ばれたキャラと違うキャラが選ばれる
		int old_random_id_ = 0;

		/// <summary>
		/// エラー時にユーザーサポートへ飛ぶか
		/// </summary>
		bool error_jump_usersupport_ = false;

		/// <summary>
		/// 前回ランダムで選ばれたプレイヤー
		/// </summary>
		PlayerID old_player_id_ = PlayerID.None;

		/// <summary>
		/// Candidates are every player whose bit is set in the usable mask, minus the previous
		/// random pick, plus one puck_create entry if any created character has a body part; the
		/// pick is stored in old_player_id_ so the next call skips it.
		/// </summary>
		public PlayerID GetRandomPlayerId(){
			List<PlayerID> id_array = new List<PlayerID>();
			PlayerID default_player_id = PlayerID.puck_rollie;

			var puck = SaveDataManager.PlayData.UsablePlayerPuck;
			for(PlayerID i = PlayerID.puck_rollie; i < PlayerID.num; i++){
				// Bit i of the mask stands for PlayerID i, e.g. i = 2 tests mask & 4.
				if((puck & (uint)(1 << (int)i)) > 0){
					if (old_player_id_ != i){
						id_array.Add(i);
					}
				}
			}

			int num = CharaCreateDataManager.GetMyDataNum();
			//作ったキャラがいりゃあはいるもんね
			for(int i = 0 ; i < num ; i++){
				// A created character whose body part index is -1 is skipped as empty.
				if(CharaCreateDataManager.GetMyData(i).Param.parts[(int)CharaCreatePartsTabs.Body].parts_index == -1){continue;}
				id_array.Add(PlayerID.puck_create);
				// The break adds puck_create at most once, however many valid created characters
				// exist.
				break;
			}

			if(id_array.Count > 0){
				// The int overload of Random.Range excludes the upper bound, so rand runs from 0
				// to Count - 1.
				int rand = Random.Range(0,id_array.Count);
				old_player_id_ = id_array[rand];
				return id_array[rand];
			}
			else{
				// Also reached when the only usable player was the previous pick, since that
				// player was filtered out above.
				return default_player_id;
			}
		}

		/// <summary>
		/// Picks a random valid created-character index other than old_random_id_, remembers it,
		/// and returns 0 when no index qualifies; because old_random_id_ starts at 0, index 0 is
		/// excluded on the first call.
		/// </summary>
		public int GetRandomCreateCharaId(){
			int c_num = CharaCreateDataManager.GetMyDataNum();
			List<int> id_array = new List<int>();

			for(int i = 0 ; i < c_num ; i++){
				if(CharaCreateDataManager.GetMyData(i).Param.parts[(int)CharaCreatePartsTabs.Body].parts_index == -1){continue;}
				if(i == old_random_id_){continue;}
				id_array.Add(i);
			}

			if(id_array.Count > 0){
				int rand = Random.Range(0,id_array.Count);
				old_random_id_ = id_array[rand];
				return id_array[rand];
			}
			else{
				return 0;
			}
		}

		/// <summary>
		/// シーン切り替え完了時のイベントを追加する
		/// </summary>
		public static void AddChangeSceneCompleteEvent(ChangeSceneCompleteEvent ev){ instance_.change_scene_comp_ += ev; }
		/// <summary>
		/// シーン切り替え完了時のイベントを削除する
		/// </summary>
		public static void RemoveChangeSceneCompleteEvent(ChangeSceneCompleteEvent ev){ instance_.change_scene_comp_ -= ev; }

		/// <summary>
		/// シェーダーのパラメーター（禁止色、固定色などの使用）
		/// </summary>
		public static readonly Vector3 LIGHT_DIR_DEFAULT = new Vector3(0.56f, 0.05f, -0.82f);
		/// <summary>
		/// -1 marks that the shader property ID has not been looked up yet; SetShaderLightDir fills
		/// it on first use.
		/// </summary>
		private static int property_id_light_dir_ = -1;

		/// <summary>
		/// Order matters: text comes before the checks so their error messages can be shown, and
		/// services created later may depend on ResourceManager.
		/// </summary>
		void Awake()
		{
			// インスタンスを記録
			if( instance_ != null ){ 
				// Only logs; the newer component still replaces instance_.
				Util.LogError("GameManagerインスタンスは複数生成できません");
			}
			instance_ = this;

			// Global character shader colours are set before any scene content renders.
			InitCharaShaderValue(Color.white, Color.white, new Color(0.5215f, 0.3196f, 1f));

			DiamondShopCloseForce = false;

			AIRPlugins.CreateInstance();

			Util.Log("initialize Text...");
			TextManager.CreateInstance();
			// Only a Japanese system language selects Japanese text; every other language passes
			// Unknown.
			if(Application.systemLanguage == SystemLanguage.Japanese){
				TextManager.Initialize(SystemLanguage.Japanese);
			}
			else{
				TextManager.Initialize(SystemLanguage.Unknown);
			}

			// 保存容量チェック、改ざんチェック
			if (!SaveDataManager.CheckStorageEmpty(true)){
				// Returning here leaves every later service uncreated; Start checks is_error_ and
				// does nothing more.
				is_error_ = true;
				return;
			}
			// On failure CheckThrough has already shown the error dialog through ErrorMsg.
			if (!CheckThrough()){
				is_error_ = true;
				return;
			}

			// Resets stage to -1, mode to Battle and clears all boost flags.
			GameParam.Initialize();

			Util.Log("initialize resource_mng...");
			ResourceManager.CreateInstance();
			ResourceManager.Initialize();
			number_sprites_.Initialize();

			Util.Log("load chara_create_preset_datas...");
			CharaCreateDataManager.LoadPresetDatas();

			Util.Log("initialize chara_create_names...");
			CharaCreateParams.CreateInstance();
			CharaCreateParams.Initialize();

			Util.Log("initialize touch_input...");
			TouchInputManager.CreateInstance();
			TouchInputManager.instance_.Initialize();

			Util.Log("initialize effect...");
			EffectManager.CreateInstance();
			EffectManager.Initialize(instance_.transform);

			Util.Log("initialize save data...");
			SaveDataManager.CreateInstance();

			Util.Log("initialize rescue system...");
			RescueManager.CreateInstance();


			// 初期シーンの取得
			SetShaderLightDir(LIGHT_DIR_DEFAULT);
			// A scene object registered through SetNowScene before this point becomes current
			// here, and unless it is AssetDownload the post-download data loads now; otherwise
			// Start handles the first scene.
			if(instance_.now_scene_){
				instance_.now_scene_tag_ = instance_.now_scene_.Tag;
				if (instance_.now_scene_tag_ != SceneTags.AssetDownload){
					DownloadAfterInitialize();
				}
			}
		}

		#region -- シーン外で待機し、連続処理に使う

		void Start()
		{
			// Skips all startup, including the first scene change, when Awake hit an error.
			if(is_error_){return;}

			StartCoroutine(NetworkManager.MakeServerTime());

			if(instance_.change_scene_ui_){
				// ChangeSceneMotEnd runs each time the transition animation finishes, which
				// completes every ChangeScene call.
				instance_.change_scene_ui_.end_motion_event_ += ChangeSceneMotEnd;
			}

			// 直起動したシーンがGameManagerを参照する前に始めてGameManagerを生成したいので、はじめのシーンはSceneComponentをもっていない。
			// そのため先行してGameManagerを立ち上げ、先行して起動したシーンも他のシーンと同じように管理する。
			if(!instance_.now_scene_){
				// With no scene registered, data loads here and the first scene is Title when the
				// story flag is set, else Story; ChangeSceneMotEnd is called directly, and since
				// now_scene_tag_ is still None it loads that scene additively.
				DownloadAfterInitialize();
				if(SaveDataManager.instance_.GetStoryFlag()){
					instance_.next_scene_tag_ = SceneTags.Title;
				}
				else{
					instance_.next_scene_tag_ = SceneTags.Story;
				}
				ChangeSceneMotEnd();
			}

			Util.Log("UniqueID:" + AIRPlugins.GetOldUniqueID());
		}

		#endregion // シーン外で待機し、連続処理に使う

		/// <summary>
		/// Loads prices, sound, the stage list and the stage JSON in that order, unless an error is
		/// flagged; a missing StageParam asset returns early and leaves stage_params_ unset, so the
		/// GetStageParam methods would then fail.
		/// </summary>
		public static void DownloadAfterInitialize()
		{
			if(instance_.is_error_){return;}
			Util.Log("initialize PriceData...");
			PriceManager.CreateInstance();
			PriceManager.Initialize();

			Util.Log("initialize sound...");
			SoundManager.CreateInstance();
			SoundManager.Initialize(instance_.transform);

			Util.Log("loading stagelist...");
			instance_.stage_list_ = new StageList();
			instance_.stage_list_.Initialize("Params/Stage/StageList");

			Util.Log("loading stageparam...");
			var stage_param_path = "Params/Stage/StageParam";
			// The JSON is read from a bytes resource cast to TextAsset; a failed load or cast
			// gives null.
			var stage_param_asset = ResourceManager.Load(stage_param_path, ResourceType.None, ResourceManager.ResExt.bytes) as TextAsset;
			if (stage_param_asset == null) {return;}
			instance_.stage_params_ = LitJson.JsonMapper.ToObject<JsonData>(stage_param_asset.text);
		}
		#region -- シーン外で待機し、連続処理に使う

		/// <summary>
		/// Destroys the services created in Awake and DownloadAfterInitialize, then clears
		/// instance_ last so static accessors stop reaching this object.
		/// </summary>
		void OnDestroy()
		{

			Util.Log("finalize rescue system...");
			RescueManager.DestroyInstance();

			Util.Log("finalize save data...");
			SaveDataManager.DestroyInstance();

			Util.Log("finalize price data...");
			PriceManager.DestroyInstance();

			Util.Log("finalize text...");
			TextManager.DestroyInstance();

			Util.Log("finalize effect...");
			EffectManager.DestroyInstance();

			Util.Log("finalize sound...");
			SoundManager.DestroyInstance();

			Util.Log("finalize toucn_input...");
			TouchInputManager.DestroyInstance();

			Util.Log("finalize characreate names...");
			CharaCreateParams.DestroyInstance();

			Util.Log("finalize resource_mng...");
			ResourceManager.DestroyInstance();

			// 記録消去
			instance_ = null;
		}

		/// <summary>
		/// Returns the plugin's check result; on failure ErrorMsg shows the dialog, freezes time
		/// and flags the error.
		/// </summary>
		public static bool CheckThrough(){
			if(!AIRPlugins.CheckThrough()){
				ErrorMsg();
				return false;
			}
			return true;
		}

		void Update()
		{
			// Advances the static managers once per frame in a fixed order.
			TouchInputManager.Update();
			SoundManager.Update();
			SaveDataManager.Update();
			RescueManager.Update();
		}

		#endregion // シーン外で待機し、連続処理に使う

		#region -- シーン切り替え

		/// <summary>
		/// シーンの切り替え開始
		/// </summary>
		public static void ChangeScene(SceneTags tag)
		{
			// 現シーンの遷移チェックを単一処理する
			if(!instance_){return;}
			// A flagged error blocks every scene change.
			if(instance_.is_error_){return;}

			// Only records the target; the actual switch waits until the transition animation ends
			// and ChangeSceneMotEnd runs.
			instance_.next_scene_tag_ = tag;

			if(instance_.change_scene_ui_){
				instance_.change_scene_ui_.PlayChangeSceneStart();
			}
			if(tag == SceneTags.MainGame){
				// The MainGame transition also plays a voice effect, once, with loop off.
				SoundManager.PlaySE(SEDef.Tag.VCE_SYS_010, false);
			}
		}

		/// <summary>
		/// シーンの切り替えアニメーション完了
		/// </summary>
		public void ChangeSceneMotEnd()
		{
			// 現シーンの破棄
			if (instance_.now_scene_) {
				// The current scene object is hidden, dropped from loaded_scenes_ and then
				// destroyed, so FindScene can no longer return it.
				instance_.now_scene_.gameObject.SetActive(false);
				instance_.loaded_scenes_.Remove(instance_.now_scene_);
				if(LoadingScene.instance_ != null){
					// 一旦loadingシーンをアクティブにする
					var act_scene = SceneManager.GetSceneByName(SceneTags.Loading.ToString());
					// The Loading scene becomes Unity's active scene before the current scene
					// object is destroyed.
					SceneManager.SetActiveScene(act_scene);

				}

				Destroy(instance_.now_scene_.gameObject);
			}

			// 次シーンの接続
			var scene = FindScene(next_scene_tag_);
			// An already-loaded target is switched in at once; next_scene_tag_ is cleared here and
			// LoadComplete is not called on this path.
			if (scene) {
				instance_.now_scene_ = scene;
				instance_.now_scene_.gameObject.SetActive(true);
				instance_.now_scene_tag_ = instance_.next_scene_tag_;
				instance_.next_scene_tag_ = SceneTags.None;
			}
			// 追加の状態、ロードしたシーンが無いor未ロードであれば読み込む
			else if(instance_.next_scene_tag_ == SceneTags.AssetDownload ||
			        instance_.now_scene_tag_ == SceneTags.None){
				// The Unity scene is loaded by the enum name, so each SceneTags name must match a
				// scene name in the build.
				SceneManager.LoadScene(NextScene.ToString(), LoadSceneMode.Additive);
				// DLがないときはタイトルに行くので直接BGM再生
				if(NextScene == SceneTags.Title){SoundManager.PlayBGM(BGMDef.Tag.M01_TITLE, true, false);}
			}
			// 既に追加数したシーンがあるので存在活性化
			else{
				// Every other target goes through the Loading scene: an existing one is shown and
				// its LoadStart coroutine runs on this component; otherwise the Loading scene
				// itself is loaded additively.
				if(LoadingScene.instance_ != null){
					// 一旦loadingシーンでファイルの読み込みをして待機する
					LoadingScene.instance_.gameObject.SetActive(true);
					instance_.StartCoroutine(LoadingScene.instance_.LoadStart());
				}
				else{
					SceneManager.LoadSceneAsync(SceneTags.Loading.ToString(), LoadSceneMode.Additive);
				}
			}
		}

		/// <summary>
		/// 読み込み済みのシーンを検索
		/// </summary>
		public static Scene FindScene(SceneTags tag)
		{
			// Returns the first registered scene with the tag, or null when none matches.
			return instance_.loaded_scenes_.Find((Scene s)=> s.Tag == tag);
		}
			
		/// <summary>
		/// 読み込み済みのシーンを検索し、見つかったらそれをアクティブにする
		/// </summary>
		public static void UpdateActiveScene(SceneTags tag)
		{
			// Does nothing without an instance or when no registered scene has the tag.
			if(!instance_) { return; }

			Scene scene = instance_.loaded_scenes_.Find((Scene s)=> s.Tag == tag);
			if (scene) {
				SetNowScene(scene);
			}
		}

		/// <summary>
		/// シーンのアクティブ化
		/// </summary>
		public static void SetNowScene(Scene scene)
		{
			if(instance_ == scene){
				return;
			}
			// Re-registering the current scene is ignored, so its Unity scene is not unloaded.
			if(instance_.now_scene_ == scene){
				return;
			}

			// 読み込み済みのシーンに登録
			if(scene && !instance_.loaded_scenes_.Contains(scene)){
				// Registering here is what lets FindScene return this scene on later changes.
				instance_.loaded_scenes_.Add(scene);
			}
			// The Loading scene stays loaded, and None means no scene is loaded yet.
			if(instance_.now_scene_tag_ != SceneTags.Loading && instance_.now_scene_tag_ != SceneTags.None){
				// Uses the previous tag, so it must run before now_scene_tag_ is overwritten
				// below.
				SceneManager.UnloadScene(instance_.now_scene_tag_.ToString());
			}

			// ここにくるシーンはstartでGetComponentして接続している為、直接接続する
			instance_.now_scene_ = scene;
			// A null scene would throw here, since it is dereferenced without a check.
			instance_.now_scene_.gameObject.SetActive(true);
			instance_.now_scene_tag_ = scene.Tag; 

			// 現在アクティブなシーンのセット
			var act_scene = SceneManager.GetSceneByName(instance_.now_scene_tag_.ToString());
			// Relies on the Unity scene having the same name as the tag.
			SceneManager.SetActiveScene(act_scene);

			if(instance_.now_scene_tag_ == SceneTags.StageSelect ||
			   instance_.now_scene_tag_ == SceneTags.MainGame){
				// Reaching StageSelect or MainGame marks the game as started.
				StartedGame = true;
			}
		}

		/// <summary>
		/// ロード完了
		/// シーンの切り替えを完了の連絡
		/// </summary>
		public static void LoadComplete()
		{
			// Expects a LoadingScene instance to exist; it is hidden, the pending tag cleared, the
			// end animation played and then the completion event fired.
			LoadingScene.instance_.gameObject.SetActive(false);
			instance_.next_scene_tag_ = SceneTags.None;
			if(instance_.change_scene_ui_){
				instance_.change_scene_ui_.PlayChangeSceneEnd();
			}
			if(instance_.change_scene_comp_ != null){instance_.change_scene_comp_(instance_.now_scene_tag_);}
		}
		#endregion // -- シーン切り替え

		public static void ErrorMsg()
		{
			// Freezes game time with timeScale 0, blocks further scene changes through is_error_,
			// and marks that quitting should open user support.
			GameCanvas_.ShowErrorMsg("MSG_UI_ERROR", "MSG_UI_ERROR_BUTTON", null);
			Time.timeScale = 0f;
			instance_.is_error_ = true;
			instance_.error_jump_usersupport_ = true;
		}

		public static void ErrorMsgSaveData()
		{
			// Same freeze and error flag with the save-data messages, but without the user-support
			// flag.
			GameCanvas_.ShowErrorMsg("MSG_UI_ERROR_SAVE", "MSG_UI_ERROR_BUTTON_SAVE", null);
			Time.timeScale = 0f;
			instance_.is_error_ = true;
		}

		public void AccessFAQ_ForceExit()
		{
			// Opens the user support page after the quit call only when the error came from
			// ErrorMsg.
			Application.Quit();
			if(error_jump_usersupport_){
				JumpUserSupport();
			}
		}

		public void ForceExit()
		{
			Application.Quit();
		}

		//========================================================================
		// シェーダー
		//========================================================================

		public static void InitCharaShaderValue(Color light_color, Color shade_color, Color rim_color)
		{
			// Writes the three character colours as global shader vectors by property name.
			Shader.SetGlobalVector("_lightCol", light_color);
			Shader.SetGlobalVector("_shadeCol", shade_color);
			Shader.SetGlobalVector("_rimCol", rim_color);
		}
		
		/// <summary>
		/// ライトの向きを設定する
		/// </summary>
		/// <param name="dir_light">Dir light.</param>
		public static void SetShaderLightDir(Vector3 dir_light)
		{
			// The property ID is looked up once and reused on later calls.
			if(property_id_light_dir_ == -1){property_id_light_dir_ = Shader.PropertyToID("_lightDir");}
			Shader.SetGlobalVector(property_id_light_dir_, dir_light);
		}

		/// <summary>
		/// 選択可能な状態かどうか
		/// </summary>
		/// <returns></returns>
		public static bool IsSelectable()
		{
			// 通信準備中
			if(NetworkManager.Logining){return false;}
			// Each check returns false as soon as something would block input; true comes back
			// only when none hold.
			if(NetworkManager.IsEnableConnectingUI()){return false;}

			// チャートブースト広告準備中
			if(!ChartboostManager.IsSelectable){return false;}

			// ステージセレクトを開いている最中
			if(StageSelectScene.instance_ != null && !StageSelectScene.instance_.IsSelectable){return false;}

			// シーンに遷移中
			if(LoadingScene.instance_ != null && LoadingScene.instance_.gameObject.activeInHierarchy){return false;}

			// 切り替え演出が行われている
			if(instance_ != null && instance_.CachedChangeSceneImg.enabled){return false;}

			// エラーが表示されている
			if(GameCanvas_ && GameCanvas_.ConfirmErrorUI && GameCanvas_.ConfirmErrorUI.gameObject.activeSelf){return false;}

			// Nothing is loading, transitioning, connecting or showing an error.
			return true;
		}

		//コントローラの押下で起動した場合、フォーカスは当たるけどOnApplicationPauseが呼ばれない
		//ので補填しておく
		//バックグラウンドにもっていってもPlayerLogが動く(EditorLogのみ)ので、時間は気にしないでおこう
		void OnApplicationPause( bool pause )
		{
			// On resume the storage and integrity checks run again, which can raise the error
			// dialog; the ad module hears both pause and resume.
			if(!pause){
				SaveDataManager.CheckStorageEmpty(true);
				CheckThrough();
			}
			GeneralAds.OnApplicationPause(pause);
		}

		public static bool IsJpLanguage()
		{
			// The saved language setting wins; the system language is used only before save data
			// exists.
			if(SaveDataManager.PlayData != null){
				return SaveDataManager.PlayData.Language == (int)SystemLanguage.Japanese;
			}
			else{
				return Application.systemLanguage == SystemLanguage.Japanese;
			}
		}

		public static string GetStorePageURL()
		{
			// Without an instance, parameters or save data the fixed fallback is used; otherwise
			// the configured URL is chosen by the saved language.
			if(instance_ == null || instance_.game_param_ == null || SaveDataManager.PlayData == null){
				if(IsJpLanguage()){
					return "https://play.google.com/store/apps/details?id=com.example.game";
				}
				else{
					return "https://play.google.com/store/apps/details?id=com.example.game";
				}
			}
			else{
				//jp
				if(SaveDataManager.PlayData.Language == (int)SystemLanguage.Japanese){
					return instance_.game_param_.GetURLs().STORE_PAGE_URL_ANDROID;
				}
				//us
				else{
					return instance_.game_param_.GetURLs().STORE_PAGE_URL_US_ANDROID;
				}
			}
		}

		public static string GetOfficialSiteURL()
		{
			// Same fallback rule; otherwise IsJpLanguage picks between the configured Japanese and
			// other-language URLs.
			if(instance_ == null || instance_.game_param_ == null || SaveDataManager.PlayData == null){
				if(IsJpLanguage()){
					return "http://jp.game-site.example/";
				}
				else{
					return "http://www.game-site.example/";
				}
			}
			else{
				if(IsJpLanguage()){
					return instance_.game_param_.GetURLs().OFFICIAL_SITE_URL;
				}
				else{
					return instance_.game_param_.GetURLs().OFFICIAL_SITE_URL_US;
				}
			}
		}

		public static string GetOfficialFacebookURL()
		{
			// Same fallback and language rule as the official site URL.
			if(instance_ == null || instance_.game_param_ == null || SaveDataManager.PlayData == null){
				if(IsJpLanguage()){
					return "https://www.facebook.com/example.game.jp";
				}
				else{
					return "https://www.facebook.com/example.game";
				}
			}
			else{
				if(IsJpLanguage()){
					return instance_.game_param_.GetURLs().OFFICIAL_FACEBOOK_URL;
				}
				else{
					return instance_.game_param_.GetURLs().OFFICIAL_FACEBOOK_URL_US;
				}
			}
		}

		public static string GetCompanyURL()
		{
			// Needs only the instance and its parameters; there is no language split.
			if(instance_ == null || instance_.game_param_ == null){
				return "https://www.developer.example/";
			}
			else{
				return instance_.game_param_.GetURLs().COMPANY_URL;
			}
		}

		public static string GetOfficialTwitterURL()
		{
			// Same instance and parameter check, with one address for all languages.
			if(instance_ == null || instance_.game_param_ == null){
				return "https://twitter.com/example_game";
			}
			else{
				return instance_.game_param_.GetURLs().OFFICIAL_TWITTER_URL;
			}
		}

		public static void JumpUserSupport()
		{
			// Opens rather than returns the address, using the same fallback and language rule as
			// the site URLs.
			if(instance_ == null || instance_.game_param_ == null || SaveDataManager.PlayData == null){
				if(IsJpLanguage()){
					Application.OpenURL("http://jp.game-site.example/support/");
				}
				else{
					Application.OpenURL("http://www.game-site.example/support/");
				}
			}
			else{
				if(IsJpLanguage()){
					Application.OpenURL(instance_.game_param_.GetURLs().USER_SUPPORT_URL);
				}
				else{
					Application.OpenURL(instance_.game_param_.GetURLs().USER_SUPPORT_URL_US);
				}
			}
		}

		public static string GetFBSharePicBase()
		{
			// Configured base address when parameters exist, fixed fallback otherwise.
			if(instance_ == null || instance_.game_param_ == null){
				return "https://data.game-site.example/";
			}
			else{
				return instance_.game_param_.GetURLs().FB_SHARE_PICS_BASE_URL;
			}
		}
	}
}
