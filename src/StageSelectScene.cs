/*
 * Runs the stage-select screen as a single scene-wide instance that owns every panel and dialog on
 * it and shows one at a time. OpenUi and CloseUi keep the active panel plus a stack of the panels
 * it covered, while two reference counts decide when the shared background and the pause
 * background are shown, so each stacked open must be matched by exactly one close. Update drives
 * the flow each frame: it closes the active panel once that panel reports itself disabled, and it
 * maps the Escape key to popping the stack or returning to the title. Start opens the stage-select
 * panel as the bottom of the stack, applies one-time save-data migrations, preloads ads and
 * subscribes to the Chartboost rewarded-video callback, which OnDestroy removes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Collections;
using ChartboostSDK;


namespace app
{
/// <summary>
/// シーン：ステージセレクト
/// </summary>
[RequireComponent(typeof(Scene))]
public class StageSelectScene : MonoBehaviour
{
	/// <summary>
	/// インスタンス取得
	/// </summary>
	public static StageSelectScene instance_
	{
		get;
		private set;
	}

	/// <summary>
	/// "ライフ補充"
	/// </summary>
	[SerializeField]
	private LifeShopUI life_shop_ui_;

	/// <summary>
	/// "ゲーム内通貨（コイン）のチャージ"
	/// </summary>
	[SerializeField]
	private DiamondShopUI diamond_shop_ui_;

	/// <summary>
	/// "ステージ情報"
	/// </summary>
	[SerializeField]
	private StageInfo stage_info_ui_;

	/// <summary>
	/// "救出情報"
	/// </summary>
	[SerializeField]
	public RescueInfoUI rescue_info_ui_;

	/// <summary>
	/// "キャラ選択"
	/// </summary>
	[SerializeField]
	public CharaSelectUI chara_select_ui_;

	/// <summary>
	/// "お知らせメッセージ情報"
	/// </summary>
	[SerializeField]
	private MessageInfoUI massage_info_ui_;

	/// <summary>
	/// "ライフ送信"
	/// </summary>
	[SerializeField]
	private LifeSendUI life_send_ui_;

	/// <summary>
	/// "ライフ受信"
	/// </summary>
	[SerializeField]
	private LifeRequestUI life_request_ui_;

	/// <summary>
	/// "コラボ面解除受信"
	/// </summary>
	[SerializeField]
	private CoopUnlockReceiveUI coop_unlock_receive_ui_;

	/// <summary>
	/// "コラボ面解除送信"
	/// </summary>
	[SerializeField]
	private CoopUnlockSendUI coop_unlock_send_ui_;

	/// <summary>
	/// "友人を招待"
	/// </summary>
	[SerializeField]
	private FriendInviteUI frend_invite_ui_;

	/// <summary>
	/// ステージセレクト
	/// </summary>
	[SerializeField]
	public StageSelectUI stage_select_ui_;

	/// <summary>
	/// "ヘルプ"
	/// </summary>
	[SerializeField]
	private TutorialMenuUI tutorial_menu_ui_;

	/// <summary>
	/// チュートリアル
	/// </summary>
	[SerializeField]
	public TutorialUI tutorial_ui_;

	/// <summary>
	/// ステージ解放
	/// </summary>
	[SerializeField]
	private StageUnlockUI stage_unlock_ui_;

	/// <summary>
	/// ステージ解放者
	/// </summary>
	[SerializeField]
	public StageUnlockCompleteUI stage_unlock_complete_ui_;

	/// <summary>
	/// クレジット
	/// </summary>
	[SerializeField]
	private CreditUI credit_ui_;

	/// <summary>
	/// メニューバー
	/// </summary>
	[SerializeField]
	private MenuBarUI menubar_ui_;

	/// <summary>
	/// 清算法ダイアログ
	/// </summary>
	[SerializeField]
	private UiBehaviour settlement_law_dialog_;

	/// <summary>
	/// 販売法ダイアログ
	/// </summary>
	[SerializeField]
	private UiBehaviour transaction_law_dialog_;

	/// <summary>
	/// 決定確認
	/// </summary>
	[SerializeField]
	private ConfrimationUI confrimation_ui_;

	/// <summary>
	/// 決定却下確認
	/// </summary>
	[SerializeField]
	private ConfrimationUI confrimation_2btn_ui_;

	/// <summary>
	/// 決定却下確認
	/// </summary>
	[SerializeField]
	private ConfrimationUI confrimation_nobtn_ui_;

	/// <summary>
	/// 決定却下確認
	/// </summary>
	[SerializeField]
	private ConfrimationUI confrimation_chara_diamond_buy_ui_;

	/// <summary>
	/// 購入申請開始ダイアログ
	/// </summary>
	[SerializeField]
	private BuyingInfomationUI buyinginfomation_ui_;

	/// <summary>
	/// 言語設定
	/// </summary>
	[SerializeField]
	private LanguageUI language_ui_;

	/// <summary>
	/// フェイスブック投稿
	/// </summary>
	[SerializeField]
	private Facebook_PostingUI facebook_posting_ui_;


	/// <summary>
	/// 待機画面
	/// </summary>
	[SerializeField]
	private ConnectingWaitUI connecting_wait_ui_;

	/// <summary>
	/// メッセージ棚
	/// </summary>
	[SerializeField]
	private RectTransform message_ui_;

	/// <summary>
	/// 広告棚
	/// </summary>
	[SerializeField]
	private RectTransform advertisement_ui_;

	/// <summary>
	/// ログインショット
	/// </summary>
	[SerializeField]
	private RectTransform loginshot_ui_;

	/// <summary>
	/// ログインボーナス操作禁止
	/// </summary>
	[SerializeField]
	private GameObject login_bonus_guard_;

	/// <summary>
	/// キャラ選択操作禁止
	/// </summary>
	[SerializeField]
	private GameObject chara_select_guard_;

	/// <summary>
	/// キャラ生成操作禁止
	/// </summary>
	[SerializeField]
	private GameObject chara_create_guard_;

	/// <summary>
	/// 背景
	/// </summary>
	[SerializeField]
	private RectTransform background_;

	/// <summary>
	/// 背景登録数
	/// </summary>
	private int background_rec_count_;

	/// <summary>
	/// ポーズ背景
	/// </summary>
	[SerializeField]
	private RectTransform pause_background_;

	/// <summary>
	/// ポーズ背景登録数
	/// </summary>
	private int pause_background_rec_count_;

	/// <summary>
	/// 操作抑制
	/// </summary>
	[SerializeField]
	private RectTransform unselectable_;

	/// <summary>
	/// ライフ表示
	/// </summary>
	[SerializeField]
	public LifeUI life_ui_;

	/// <summary>
	/// コイン表示
	/// </summary>
	[SerializeField]
	public CoinUI coin_ui_;

	/// <summary>
	/// ダイヤ表示
	/// </summary>
	[SerializeField]
	public DiamondUI diamond_ui_;

	/// <summary>
	/// 広告視聴報酬
	/// </summary>
	[SerializeField]
	private NumberText ad_reward_price_;

	/// <summary>
	/// 操作中UI
	/// </summary>
	private UiBehaviour active_ui_;

	/// <summary>
	/// 操作不能
	/// </summary>
	[SerializeField]
	private GameObject miss_touch_guard_;

	/// <summary>
	/// UIスタック
	/// </summary>
	private Stack<UiBehaviour> stack_ui_ = new Stack<UiBehaviour>(8);

	/// <summary>
	/// ログインボーナスを強制的に表示する
	/// ※チュートリアルのステージ選択画面が対象
	/// </summary>
	public static bool IsForceLoginBonus;

	/// <summary>
	/// ブーストアイテムを強制的に使わせる
	/// ※チュートリアルが対象
	/// </summary>
	public static bool IsForceBoostItem;

	/// <summary>
	/// 直近でプレイしたステージ
	/// </summary>
	private static int last_play_stage_ = -1;

	/// <summary>
	/// 確認UI
	/// </summary>
	private ConfrimationUI active_confrimation_ui_;

	/// <summary>
	/// 救出出現確認UI
	/// </summary>
	private ConfrimationUI rescue_appear_confrimation_ui_;

	/// <summary>
	/// 救出終了確認UI
	/// </summary>
	private ConfrimationUI rescue_finish_confrimation_ui_;

	/// <summary>
	/// 操作対象か
	/// </summary>
	public bool IsSelectable
	{
		// True while the unselectable_ overlay is inactive; SetSelectable toggles that overlay
		// inversely, so SetSelectable(false) makes this property false.
		get { return !unselectable_.gameObject.activeSelf; }
	}

	/// <summary>
	/// 直近でプレイしたステージ
	/// </summary>
	public static int LastPlayStage
	{
		// -1 means no stage recorded; ChangeSceneBattle sets it, and ResetLastPlayStage restores
		// -1.
		get { return last_play_stage_; }
	}

	/// <summary>
	/// ログインショットを表示するか判定する
	/// </summary>
	public static bool IsDispLoginShot
	{
		// Re-evaluated on every read, so it can change while the scene runs; Start copies it into
		// IsDispLoginShotCache so the login-shot panel keeps one visibility for the scene's
		// lifetime.
		get { return (IsForceLoginBonus || SaveDataManager.IsPlayableBonus()); }
	}

	/// <summary>
	/// ログインショットキャッシュを表示するか判定する
	/// </summary>
	public static bool IsDispLoginShotCache
	{
		get;
		private set;
	}

	/// <summary>
	/// チュートリアルのログインショットか否か
	/// </summary>
	public static bool IsTutorialLoginShot
	{
		get;
		set;
	}

	/// <summary>
	/// ライストプレイステージをリセットする
	/// </summary>
	public static void ResetLastPlayStage()
	{
		// Restores the same -1 sentinel that the static field starts with.
		last_play_stage_ = -1;
	}

	/// <summary>
	/// UI初期化
	/// </summary>
	private void InitializeUi()
	{
		// Every managed panel must be listed here, or it keeps whatever active state it had in the
		// scene when it loaded; a null entry would throw on the next loop.
		var ui = new UiBehaviour[]
		{
			life_shop_ui_, diamond_shop_ui_, stage_info_ui_, rescue_info_ui_, chara_select_ui_ ,massage_info_ui_,life_send_ui_,life_request_ui_,
			coop_unlock_receive_ui_, coop_unlock_send_ui_, frend_invite_ui_, stage_select_ui_, tutorial_menu_ui_, tutorial_ui_ ,
			stage_unlock_ui_ ,stage_unlock_complete_ui_, credit_ui_ ,menubar_ui_,settlement_law_dialog_,transaction_law_dialog_,confrimation_ui_,confrimation_2btn_ui_,confrimation_nobtn_ui_,confrimation_chara_diamond_buy_ui_,buyinginfomation_ui_,language_ui_, facebook_posting_ui_, connecting_wait_ui_
		};
		// Each panel is activated before Close so that its own Close logic can run, leaving it in
		// the closed state that OpenUi expects.
		foreach (var u in ui)
		{
			// 有効化
			u.gameObject.SetActive(true);
			// 完全に非表示にする
			u.Close();
		}

		// ログインショット
		loginshot_ui_.gameObject.SetActive(false);
	}

	/// <summary>
	/// UI開く
	/// </summary>
	private void OpenUi(UiBehaviour ui)
	{
		// On the first call there is no active panel, so nothing is stacked and no background is
		// counted; this makes the first opened panel, the stage select from Start, the base layer.
		if (active_ui_)
		{
			// 自分なら、スルー
			if (ui == active_ui_)
			{
				// Re-opening the active panel is a no-op: no background count change and no
				// stacking, so the counts stay balanced.
				return;
			}

			// The background counter is raised by the panel being opened, and CloseUi lowers it by
			// that same panel's IsPauseMenu, keeping the two counters paired.
			if (ui.IsPauseMenu)
			{
				ShowPauseBackground();
			}
			else
			{
				ShowBackground();
			}

			// 重複確認
			if (stack_ui_.Contains(ui) == true)
			{
				// Stack.ToArray returns items from top to bottom, so the loop below walks from the
				// last index (the bottom) upward and pushes the entries back in their original
				// order. Example: stack bottom-to-top [A, B], active C, opening B gives array [B,
				// A]; A is pushed back and B is skipped, leaving [A], then C is pushed, giving [A,
				// C], with B active.
				var array = stack_ui_.ToArray();

				stack_ui_.Clear();

				for (int i = array.Length - 1; i >= 0; --i)
				{
					if (ui != array[i])
					{
						stack_ui_.Push(array[i]);
					}
					else
					{
						// ポップしたので、一つ分戻す
						if (ui.IsPauseMenu)
						{
							// Dropping the panel from the stack drops the background reference it
							// took when it was covered, so the count stays at one per stacked
							// panel plus the active one.
							HidePauseBackground();
						}
						else
						{
							HideBackground();
						}
					}
				}
			}

			// 操作中UIを閉じる
			active_ui_.Close();

			// 操作中UIをスタックする
			stack_ui_.Push(active_ui_);
		}

		// 操作対象を指定
		active_ui_ = ui;

		// UI開く
		active_ui_.Open();

		// 操作受付停止
		miss_touch_guard_.SetActive(true);
	}

	/// <summary>
	/// UI閉じる
	/// </summary>
	private void CloseUi()
	{
		// 操作対象を閉じる
		active_ui_.Close();

		// A chained NextUi replaces the active panel without touching the stack or either
		// background counter, so the chained panel inherits the closed panel's background
		// reference.
		if (active_ui_.NextUi != null)
		{
			// 操作対象変更
			active_ui_ = active_ui_.NextUi;

			// 操作対象を開く
			active_ui_.Open();
		}
		else
		{
			// スタックがあるか？
			if (stack_ui_.Count > 0)
			{
				// The counter lowered here is picked by the closing panel's IsPauseMenu, matching
				// the one OpenUi raised when that panel was opened. If the stack is empty, nothing
				// is popped and active_ui_ keeps pointing at the panel that just closed.
				if (active_ui_.IsPauseMenu)
				{
					HidePauseBackground();
				}
				else
				{
					HideBackground();
				}

				// ポップしたUIを操作対象にする
				active_ui_ = stack_ui_.Pop();

				// 開く
				active_ui_.Open();
			}
		}
	}

	/// <summary>
	/// 生成
	/// </summary>
	private void Awake()
	{
		// UnityEngine.Object converts to true only for a live object, so this fires when a second
		// instance wakes while the first still exists; the error is logged and the newer instance
		// takes over anyway.
		if (instance_ == true)
		{
			Util.LogError("既にインスタンスは生成されています。");
		}

		// インスタンスを設定
		instance_ = this;

		// UI初期化
		InitializeUi();
	}

	/// <summary>
	/// 開始
	/// </summary>
	private void Start()
	{
		// フレンドリクエストを取得する。
		NetworkManager.RequestRefreshFriends();
		// Runs as a coroutine on this component, so it stops if this object is destroyed first.
		StartCoroutine(NetworkManager.MakeServerTime());

		// ログインショットの可否を事前に判定する
		IsDispLoginShotCache = IsDispLoginShot;

		// 広告視聴報酬を表示更新
		ad_reward_price_.Value = PriceManager.GetPriceInfo(PriceLabelDef.PRICE_REWARD_AD_MOVIE).value;

		// ログインショット
		loginshot_ui_.gameObject.SetActive(IsDispLoginShotCache);

		// ステージセレクトを開く
		OpenStageSelect(SaveDataManager.PlayData.IsFlag(PlayDataParam.Flags.NEXT_STAGE));

		// 事前広告読み込み
		GeneralAds.CheckInitialize();
		// Interstitials for both locations are requested up front so they can be shown later
		// without a load delay.
		GeneralAds.LoadInterstatial(AdsDefine.Location.Pause);
		GeneralAds.LoadInterstatial(AdsDefine.Location.MainMenu);

		// Collects whether any migration below ran, so that at most one save is written.
		var is_save = false;
		// One-time migration guarded by a save flag that is deleted afterwards. Example: version 3
		// with CurrentStageIdx 250 skips the first check (not 200) and sets UnlockStageLv to 5;
		// version 2 with index 200 sets it to 4.
		if (SaveDataManager.PlayData.IsFlag(PlayDataParam.Flags.VERSION_ALLCLEAR))
		{
			// お知らせ：フェルトが利用可能になりました
			if (PlayDataParam.GetVersion() >= 2)
			{
				// 安全の為に利用可能にしておく
				SaveDataManager.instance_.UnlockPlayerPuck(PlayerID.puck_008);
			}

			// バージョン２：ステージ２００までアクセス可能
			if (PlayDataParam.GetVersion() >= 2 && SaveDataManager.PlayData.CurrentStageIdx == 200)
			{
				SaveDataManager.PlayData.UnlockStageLv = 4;
			}
			// バージョン３：ステージ２５０までアクセス可能
			if (PlayDataParam.GetVersion() >= 3 && SaveDataManager.PlayData.CurrentStageIdx == 250)
			{
				SaveDataManager.PlayData.UnlockStageLv = 5;
			}

			// Deleting the flag keeps this block from running again once the save is written.
			SaveDataManager.PlayData.DelFlag(PlayDataParam.Flags.VERSION_ALLCLEAR);
			is_save = true;
		}
		if (SaveDataManager.PlayData.IsFlag(PlayDataParam.Flags.VERSION_UNLOCK_CHARA))
		{
			// The hint dialog opens on top of the stage select just opened above, so the stage
			// select is pushed onto the stack beneath it.
			if (PlayDataParam.GetVersion() >= 2)
			{
				// バージョン２：ダイヤモンドでキャラを解放するためのヒントを表示
				OpenConfrimationCharaBuyDiamondOpen();
			}
			SaveDataManager.PlayData.DelFlag(PlayDataParam.Flags.VERSION_UNLOCK_CHARA);
			is_save = true;
		}
		if(is_save)
		{
			// Written only when a migration flag was consumed, so ordinary scene starts do not
			// save here.
			SaveDataManager.Save(true, false);
		}

		// チャートブースト：ビデオ再生完了通知登録
		Chartboost.didCompleteRewardedVideo += didCompletedRewardedVideo;

		// BGM再生
		SoundManager.PlayBGM(BGMDef.Tag.M01_TITLE, true);
	}

	/// <summary>
	/// 破棄
	/// </summary>
	private void OnDestroy()
	{
		// チャートブースト：ビデオ再生完了通知解放
		Chartboost.didCompleteRewardedVideo -= didCompletedRewardedVideo;
	}

	#region 更新

	/// <summary>
	/// UI更新
	/// </summary>
	private void Update()
	{
		// 操作可能で操作対象がない場合に、バックキー検査
		if (GameManager.IsSelectable() == true && IsGuarding() == false &&
			Input.GetKeyDown(KeyCode.Escape) == true)
		{
			// バックボタン入力受付
			OnBackButton();
		}

		// 操作対象が終了しているか？
		if (active_ui_ != null && active_ui_.Enable == false)
		{
			// Panels end themselves by turning Enable off; this is where that becomes a pop or a
			// NextUi switch.
			CloseUi();
		}
	}

	/// <summary>
	/// バックボタン入力受付
	/// </summary>
	private void OnBackButton()
	{
		// ポーズ中は不可能
		if (GameManager.GameCanvas_.PressBackButton() == true)
		{
			// The global canvas gets the key first; when it reports it handled the key, the local
			// stack is left alone.
			return;
		}

		// メニューバーを戻る
		// メニューバーももしくは、システムメッセージ
		// 開いている場合もあるので、そっちから閉じる
		if (stack_ui_.Count > 0)
		{
			// UI閉じる
			CloseUi();
		}
		else
		{
			// With an empty stack only the base stage-select panel is open, so back leaves the
			// scene for the title.
			ChangeSceneTitle();
		}
	}

	#endregion

	#region シーン

	/// <summary>
	/// シーン切り替え：ゲームタイトル
	/// </summary>
	public void ChangeSceneTitle()
	{
		GameManager.ChangeScene(SceneTags.Title);
	}

	/// <summary>
	/// シーン切り替え：ゲームメイン
	/// </summary>
	public void ChangeSceneBattle()
	{
		// Recorded before the life check, so it is updated even when the player has no life and
		// the life shop opens instead.
		last_play_stage_ = GameManager.GameParam.play_stage_;

		// Boost items are bought and the mode is set only when at least one life remains.
		if (SaveDataManager.Life > 0)
		{
			// ブーストアイテム消費
			GameParameter.BuyBoostItem();

			// 動作モード指定
			GameManager.GameParam.SetPlayMode(GameParameter.PlayMode.Battle);
			// 緊急退避中であれば
			if (RescueManager.HasRescue == true && RescueManager.IsRescueStageIdx(GameManager.GameParam.play_stage_) == true)
			{
				// 救出キャラを指定
				GameManager.GameParam.SetRescueCharaData(RescueManager.RescueCharaData);
			}
			else
			{
				// 救出キャラは無し
				GameManager.GameParam.SetRescueCharaData(null);
			}

			// メインゲーム
			GameManager.ChangeScene(SceneTags.MainGame);
		}
		else
		{
			// With zero life, no scene change happens; the life shop is pushed over the current
			// panel instead.
			OpenLifeShop();
		}
	}

	/// <summary>
	/// シーン切り替え：ログインショット
	/// </summary>
	public void ChangeSceneLoginShot()
	{
		// 「とりあえず000をタップ」した時は
		// ダイアログを経由する
		active_confrimation_ui_ = OpenConfrimation(
			"MSG_UI_CONFRIM_LOGIN_BONUS",
			"MSG_UI_CONFRIM_BTN_YES",
			"MSG_UI_CONFRIM_BTN_NO");

		// Started by method name, so renaming the coroutine silently breaks this call.
		StartCoroutine("Coroutine_ChangeSceneLoginShot");
	}

	/// <summary>
	/// シーン切り替え：ログインショット
	/// </summary>
	private IEnumerator Coroutine_ChangeSceneLoginShot()
	{
		// 確認が行われるまで待つ
		while (active_confrimation_ui_.Enable == true)
		{
			// Polls once per frame until the shared two-button dialog stops being enabled.
			yield return null;
		}

		// If the dialog closed with neither Decided nor Canceled set, the coroutine ends without
		// changing anything.
		if (active_confrimation_ui_.Decided == true)
		{
			// ログインショット
			// Ok時は、別のタイミングで表示可否を確認しているので、ここで再確認する
			if (IsDispLoginShot == true)
			{
				// チュートリアルのログインショットでは無い
				IsTutorialLoginShot = false;

				// 動作モード指定
				GameManager.GameParam.SetPlayMode(GameParameter.PlayMode.LoginShot);
				// 救出キャラは無し
				GameManager.GameParam.SetRescueCharaData(null);
				// シーン遷移
				GameManager.ChangeScene(SceneTags.MainGame);
			}
		}
		else if (active_confrimation_ui_.Canceled == true)
		{
			// 抑制を解除する
			IsTutorialLoginShot = false;
			// Cancelling clears the guard that blocks back-key handling and rescue polling (see
			// IsGuarding).
			login_bonus_guard_.SetActive(false);
		}
	}

	#endregion

	#region UI操作

	/// <summary>
	/// 背景表示
	/// </summary>
	public void ShowBackground()
	{
		// 背景登録数を増やす
		if (background_rec_count_ == 0)
		{
			// The 0-to-1 transition hides the menu bar, message, ad and login-shot areas and
			// clears all three input guards; later calls only raise the count.
			background_.gameObject.SetActive(true);
			menubar_ui_.gameObject.SetActive(false);
			message_ui_.gameObject.SetActive(false);
			advertisement_ui_.gameObject.SetActive(false);
			if (IsDispLoginShotCache == true)
			{
				loginshot_ui_.gameObject.SetActive(false);
			}
			login_bonus_guard_.SetActive(false);
			chara_select_guard_.SetActive(false);
			chara_create_guard_.SetActive(false);
			// The pause background's image is turned off while the normal background is up, and
			// HideBackground turns it back on.
			pause_background_.GetComponent<Image>().enabled = false;
		}
		background_rec_count_++;
	}

	/// <summary>
	/// 背景非表示
	/// </summary>
	public void HideBackground(bool sync_ui = true)
	{
		// Must be paired with one earlier ShowBackground; only the 1-to-0 transition restores the
		// screen.
		background_rec_count_--;
		if (background_rec_count_ == 0)
		{
			background_.gameObject.SetActive(false);
			menubar_ui_.gameObject.SetActive(true);
			message_ui_.gameObject.SetActive(true);
			advertisement_ui_.gameObject.SetActive(true);
			if (IsDispLoginShotCache == true)
			{
				loginshot_ui_.gameObject.SetActive(true);
			}

			// チュートリアルのログインショットであれば
			if (IsTutorialLoginShot == true)
			{
				// Only the login-bonus guard is restored here; the two character guards cleared by
				// ShowBackground stay off.
				login_bonus_guard_.SetActive(true);
			}

			pause_background_.GetComponent<Image>().enabled = true;
		}
	}

	/// <summary>
	/// ポーズ背景表示
	/// </summary>
	public void ShowPauseBackground()
	{
		// ポーズ背景登録数を増やす
		if (pause_background_rec_count_ == 0)
		{
			pause_background_.gameObject.SetActive(true);
		}
		// Counted like background_rec_count_: the first show activates the object and the matching
		// last hide deactivates it.
		pause_background_rec_count_++;
	}

	/// <summary>
	/// ポーズ背景非表示
	/// </summary>
	public void HidePauseBackground()
	{
		pause_background_rec_count_--;
		if (pause_background_rec_count_ == 0)
		{
			pause_background_.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// 操作設定
	/// </summary>
	public void SetSelectable(bool enable)
	{
		Util.Log("SetSelectable=" + enable);
		// The overlay is active when input is disabled, hence the inverted flag.
		unselectable_.gameObject.SetActive(enable == false);
	}

	/// <summary>
	/// 操作抑制中か
	/// </summary>
	public bool IsGuarding()
	{
		// Any one active guard blocks the Escape handling in Update and rescue polling.
		if (login_bonus_guard_.activeSelf == true ||
			chara_select_guard_.activeSelf == true ||
			chara_create_guard_.activeSelf == true)
		{
			return true;
		}

		// Out
		return false;
	}

	/// <summary>
	/// フレンドアイコン更新
	/// </summary>
	public void RefreshFriendIcon()
	{
		stage_select_ui_.RefreshFriendIcon();
	}

	/// <summary>
	/// 緊急退避更新
	/// </summary>
	public void PollingRescue()
	{
		// 操作可能でなければ、出現しない
		if (IsSelectable == false)
		{
			return;
		}

		// メニューバーが開かれていれば、出現しない
		if (IsGuarding() == true)
		{
			return;
		}

		// 緊急退避を行っていなければ、出現しない
		if (RescueManager.IsActiveRescue == false)
		{
			// Checks run cheapest-first; any failing guard returns without showing a dialog.
			return;
		}

		// 出現確認UIが表示されて無く、緊急退避キャラが登場させる時間になっているか？
		if (rescue_appear_confrimation_ui_ == null && RescueManager.CanRescueAppear(RescueManager.HasRescueRequest) == true)
		{
			// 救出キャラのステージ情報がありません
			if (RescueManager.IsEmptyRescueCharaDataStandbyQueue() == true)
			{
				// ステージ情報を見繕ってもらう
				RescueManager.RefreshRescueCharaDataStandbyQueue();
			}
			else
			{
				// 緊急退避するステージ番号を確定させる
				int rescue_stage_idx = RescueManager.ComputeRescueStageIdx();
				// A negative index means no stage was chosen, so no dialog opens and the next poll
				// tries again.
				if (rescue_stage_idx >= 0)
				{
					// フォーマット文に置き換える（n-m）
					var rescue_sutage_no_msg = string.Format(TextManager.GetText("MSG_UI_RESCUE_START"), Util.StageIdxToNo(rescue_stage_idx));

					// 出現確認UIを表示する
					rescue_appear_confrimation_ui_ = StageSelectScene.instance_.OpenConfrimationForMessage(rescue_sutage_no_msg);
					// The handler is attached to the shared no-button dialog, which other callers
					// reuse, so CallbackRescueAppear removes it after one firing.
					rescue_appear_confrimation_ui_.decided_event_ += CallbackRescueAppear;
				}
			}
		}
		// 終了確認UIが表示されて無く、緊急退避キャラが終了させる時間になっているか？
		else if (rescue_finish_confrimation_ui_ == null && RescueManager.CanRescueFinish() == true)
		{
			// 終了確認UIを表示する
			rescue_finish_confrimation_ui_ = StageSelectScene.instance_.OpenConfrimation("MSG_UI_RESCUE_FINISH");
			// Non-null rescue_finish_confrimation_ui_ blocks a second finish dialog until
			// CallbackRescueFinish clears it.
			rescue_finish_confrimation_ui_.decided_event_ += CallbackRescueFinish;
		}
	}

	/// <summary>
	/// 緊急退避：出現確認コールバック
	/// </summary>
	private void CallbackRescueAppear(ConfrimationUI confrim_ui)
	{
		// 緊急退避キャラを出現させる
		RescueManager.AppearRescue(RescueManager.HasRescueRequest);

		// Unsubscribing matters because the same dialog instance is returned by every
		// OpenConfrimation(string) call, and a stale handler would re-run AppearRescue on an
		// unrelated decision.
		confrim_ui.decided_event_ -= CallbackRescueAppear;
		// Clearing the field lets PollingRescue open a new appear dialog.
		rescue_appear_confrimation_ui_ = null;
	}

	/// <summary>
	/// 緊急退避：終了確認コールバック
	/// </summary>
	private void CallbackRescueFinish(ConfrimationUI confrim_ui)
	{
		// 緊急退避キャラを終了させる
		RescueManager.FinishRescue();

		confrim_ui.decided_event_ -= CallbackRescueFinish;
		rescue_finish_confrimation_ui_ = null;
	}

	#endregion

	/// <summary>
	/// ステージセレクト：開く
	/// </summary>
	public void OpenStageSelect(bool next_stage)
	{
		// Set before OpenUi so the flag is in place when the panel opens.
		stage_select_ui_.NextStageOpen = next_stage;

		OpenUi(stage_select_ui_);
	}

	/// <summary>
	/// ライフショップ：開く
	/// </summary>
	public void OpenLifeShop()
	{
		OpenUi(life_shop_ui_);
	}

	/// <summary>
	/// ダイヤショップ：開く
	/// </summary>
	public void OpenDiamondShop()
	{
		OpenUi(diamond_shop_ui_);
	}

	/// <summary>
	/// ステージ情報：開く
	/// </summary>
	public void OpenStageInfo(int stage_no)
	{
		// The panel is opened first and filled with the stage afterwards.
		OpenUi(stage_info_ui_);

		// ステージ情報 設定
		stage_info_ui_.Setup(stage_no);
	}

	/// <summary>
	/// 救出情報：開く
	/// </summary>
	public void OpenRescueInfo()
	{
		OpenUi(rescue_info_ui_);
	}

	/// <summary>
	/// キャラ選択：開く
	/// </summary>
	public void OpenCharaSelect()
	{
		OpenUi(chara_select_ui_);
	}

	/// <summary>
	/// お知らせメッセージ情報：開く
	/// </summary>
	public void OpenMessageInfo()
	{
		OpenUi(massage_info_ui_);
	}

	/// <summary>
	/// ライフ送信：開く
	/// </summary>
	public void OpenLifeSend()
	{
		OpenUi(life_send_ui_);
	}

	/// <summary>
	/// ライフ受信：開く
	/// </summary>
	public void OpenLifeRequest()
	{
		OpenUi(life_request_ui_);
	}

	/// <summary>
	/// コラボ面解除受信：開く
	/// </summary>
	public void OpenCoopUnlockReceive()
	{
		OpenUi(coop_unlock_receive_ui_);
	}

	/// <summary>
	/// コラボ面解除送信：開く
	/// </summary>
	public void OpenCoopUnlockSend()
	{
		OpenUi(coop_unlock_send_ui_);
	}

	/// <summary>
	/// 友人を招待：開く
	/// </summary>
	public void OpenFriendInvite()
	{
		OpenUi(frend_invite_ui_);
	}

	/// <summary>
	/// ヘルプ：開く
	/// </summary>
	public void OpenTutorialMenu()
	{
		OpenUi(tutorial_menu_ui_);
	}

	/// <summary>
	/// チュートリアル：開く
	/// </summary>
	public void OpenTutorial(int id)
	{
		// The int is cast to the Tutorials enum without a range check.
		tutorial_ui_.DispTutorialId = (Tutorials)id;
		OpenUi(tutorial_ui_);
	}

	/// <summary>
	/// 解放ビュワー：開く
	/// </summary>
	public void OpenStageUnlock()
	{
		OpenUi(stage_unlock_ui_);
	}

	/// <summary>
	/// 解放者リスト：開く
	/// </summary>
	public void OpenStageUnlockComplete()
	{
		OpenUi(stage_unlock_complete_ui_);
	}

	/// <summary>
	/// メニューバー：開く
	/// </summary>
	public void OpenMenubar()
	{
		OpenUi(menubar_ui_);
	}

	/// <summary>
	/// ストーリー：開く
	/// </summary>
	public void OpenStory()
	{
		// Restores normal time; StoryScene's Update only starts its BGM while Time.timeScale is
		// non-zero.
		Time.timeScale = 1.0f;

		GameManager.ChangeScene(SceneTags.Story);
	}

	/// <summary>
	/// クレジット：開く
	/// </summary>
	public void OpenCredit()
	{
		OpenUi(credit_ui_);
	}

	/// <summary>
	/// 清算法ダイアログ：開く
	/// </summary>
	public void OpenSettlementLawDialog()
	{
		OpenUi(settlement_law_dialog_);
	}

	/// <summary>
	/// 販売法ダイアログ：開く
	/// </summary>
	public void OpenTransactionLawDialog()
	{
		OpenUi(transaction_law_dialog_);
	}

	/// <summary>
	/// 購入申請開始ダイアログ：開く
	/// </summary>
	public void OpenBuyingInfomation()
	{
		OpenUi(buyinginfomation_ui_);
	}

	/// <summary>
	/// 言語設定：開く
	/// </summary>
	public void OpenLanguageSelect()
	{
		OpenUi(language_ui_);
	}

	/// <summary>
	/// 待機画面表示
	/// </summary>
	public void OpenConnectingWait()
	{
		OpenUi(connecting_wait_ui_);
	}

	/// <summary>
	/// フェイスブック投稿：開く
	/// </summary>
	public void OpenFacebookShareHiScore(int stage_no, uint hiscore)
	{
		// The shared posting panel is configured before it opens; the three Facebook methods
		// differ only in this setup call.
		facebook_posting_ui_.SetupHiScore(stage_no, hiscore);
		OpenUi(facebook_posting_ui_);
	}

	/// <summary>
	/// フェイスブック投稿：開く
	/// </summary>
	public void OpenFacebookShareStageUnlock(int stage_no)
	{
		facebook_posting_ui_.SetupStageUnlock(stage_no);
		OpenUi(facebook_posting_ui_);
	}

	/// <summary>
	/// フェイスブック投稿：開く
	/// </summary>
	public void OpenFacebookShareCharaPurchase(PlayerID player_id)
	{
		facebook_posting_ui_.SetupCharaPurchase(player_id);
		OpenUi(facebook_posting_ui_);
	}

	/// <summary>
	/// 確認ダイアログ：開く
	/// </summary>
	/// <details>
	/// 「はい」「いいえ」表示なし
	/// </details>
	public ConfrimationUI OpenConfrimation(string mesage_label)
	{
		// The no-button dialog is a single shared instance, so a second request replaces the text;
		// if it is already active, OpenUi returns early and only the text changes.
		confrimation_nobtn_ui_.message_text_.SetLabel(mesage_label);
		OpenUi(confrimation_nobtn_ui_);

		// 応答待ち・確認UI取得
		return confrimation_nobtn_ui_;
	}

	/// <summary>
	/// 確認ダイアログ：開く
	/// </summary>
	/// <details>
	/// 「はい」「いいえ」表示なし
	/// </details>
	public ConfrimationUI OpenConfrimationForMessage(string mesage)
	{
		// Same shared dialog as OpenConfrimation(string), but takes ready-formatted text instead
		// of a label key.
		confrimation_nobtn_ui_.message_text_.SetMessage(mesage);
		OpenUi(confrimation_nobtn_ui_);

		// 応答待ち・確認UI取得
		return confrimation_nobtn_ui_;
	}

	/// <summary>
	/// 確認ダイアログ：閉じる
	/// </summary>
	/// <details>
	/// 「はい」「いいえ」表示なし
	/// </details>
	public ConfrimationUI CloseConfrimation()
	{
		if (confrimation_nobtn_ui_.Enable == true)
		{
			// Closes the dialog directly without touching the stack; Update then sees it disabled
			// and runs CloseUi.
			confrimation_nobtn_ui_.Close();
		}

		// 応答待ち・確認UI取得
		return confrimation_nobtn_ui_;
	}

	/// <summary>
	/// 確認ダイアログ：開く
	/// </summary>
	public ConfrimationUI OpenConfrimation(string mesage_label, string button_label)
	{
		// Labels are written before OpenUi, so callers reusing this dialog while it is open see
		// the new text in place.
		confrimation_ui_.message_text_.SetLabel(mesage_label);
		confrimation_ui_.button_text_.SetLabel(button_label);
		OpenUi(confrimation_ui_);

		// 応答待ち・確認UI取得
		return confrimation_ui_;
	}

	/// <summary>
	/// 確認ダイアログ：開く
	/// </summary>
	public ConfrimationUI OpenConfrimation(string mesage_label, string button_label, string button2_label)
	{
		// Returned so callers can poll Enable, Decided and Canceled, as
		// Coroutine_ChangeSceneLoginShot does.
		confrimation_2btn_ui_.message_text_.SetLabel(mesage_label);
		confrimation_2btn_ui_.button_text_.SetLabel(button_label);
		confrimation_2btn_ui_.button2_text_.SetLabel(button2_label);
		OpenUi(confrimation_2btn_ui_);

		// 応答待ち・確認UI取得
		return confrimation_2btn_ui_;
	}

	/// <summary>
	/// 価格更新：開く
	/// </summary>
	public ConfrimationUI OpenPriceConfrimation(PriceManager.PriceInfo price_info, string mesage_label, string button_label, string button2_label)
	{
		// テキスト
		confrimation_chara_diamond_buy_ui_.message_text_.SetLabel(mesage_label);
		// The two buttons plus the PricedUI component on this dialog let one instance serve every
		// priced purchase prompt below.
		confrimation_chara_diamond_buy_ui_.button_text_.SetLabel(button_label);
		confrimation_chara_diamond_buy_ui_.button2_text_.SetLabel(button2_label);

		// 価格
		confrimation_chara_diamond_buy_ui_.GetComponent<PricedUI>().Apply(price_info);

		// 開く
		OpenUi(confrimation_chara_diamond_buy_ui_);

		// 応答待ち・確認UI取得
		return confrimation_chara_diamond_buy_ui_;
	}

	public ConfrimationUI OpenConfrimationStageReward(PriceManager.PriceInfo price_info, string button_label = "MSG_UI_CONFRIM_BTN_CNFRIM")
	{
		string label_key = "MSG_UI_CONFRIM_STAGE_CLEAR_COIN";
		// Diamond rewards swap in a different text key; both formats receive the amount and the
		// reward stage number as arguments 0 and 1.
		if (price_info.IsDiamond)
		{
			label_key = "MSG_UI_CONFRIM_REWARD_DIAMOND";
		}

		confrimation_ui_.message_text_.SetMessage(string.Format(TextManager.GetText(label_key), price_info.Value, price_info.RewardStageNo));
		confrimation_ui_.button_text_.SetLabel(button_label);
		OpenUi(confrimation_ui_);

		// 応答待ち・確認UI取得
		return confrimation_ui_;
	}

	public ConfrimationUI OpenConfrimationCharaBuyDiamondOpen()
	{
		// Uses the no-button variant, so it shares the instance used by rescue prompts.
		return OpenConfrimation(
			"MSG_UI_CONFRIM_CHARA_BUY_DIAMOND_OPEN");
	}

	public ConfrimationUI OpenConfrimationCharaBuyCoin(PriceManager.PriceInfo price_info)
	{
		// The coin and the three diamond prompts differ only in message key and all open the same
		// priced dialog.
		return OpenPriceConfrimation(price_info,
			"MSG_UI_CONFRIM_MSG_BUY_CHARA_COIN",
			"MSG_UI_CONFRIM_BTN_YES",
			"MSG_UI_CONFRIM_BTN_NO");
	}

	public ConfrimationUI OpenConfrimationCharaBuyDiamondNotUnlocked(PriceManager.PriceInfo price_info)
	{
		return OpenPriceConfrimation(price_info,
			"MSG_UI_CONFRIM_CHARA_BUY_DIAMOND_NOT_UNLOCKD",
			"MSG_UI_CONFRIM_BTN_YES",
			"MSG_UI_CONFRIM_BTN_NO");
	}

	public ConfrimationUI OpenConfrimationCharaBuyDiamondUnlocked(PriceManager.PriceInfo price_info)
	{
		return OpenPriceConfrimation(price_info,
			"MSG_UI_CONFRIM_CHARA_BUY_DIAMOND_UNLOCKD",
			"MSG_UI_CONFRIM_BTN_YES",
			"MSG_UI_CONFRIM_BTN_NO");
	}

	public ConfrimationUI OpenConfrimationCharaCreateBuyDiamondUnlocked(PriceManager.PriceInfo price_info)
	{
		return OpenPriceConfrimation(price_info,
			"MSG_UI_CONFRIM_CHARA_CREATE_BUY_DIAMOND_UNLOCKD",
			"MSG_UI_CONFRIM_BTN_YES",
			"MSG_UI_CONFRIM_BTN_NO");
	}

	public ConfrimationUI OpenConfrimationAreaRank3Complated(PriceManager.PriceInfo price_info, string button_label = "MSG_UI_CONFRIM_BTN_CNFRIM")
	{
		confrimation_ui_.message_text_.SetMessage(string.Format(TextManager.GetText("MSG_UI_CONFRIM_AREA_COMPLETE_COIN"), price_info.Value, price_info.Value));
		confrimation_ui_.button_text_.SetLabel(button_label);
		OpenUi(confrimation_ui_);

		// 応答待ち・確認UI取得
		return confrimation_ui_;
	}

	#region 広告

	/// <summary>
	/// リワード広告表示
	/// </summary>
	public void ShowRewardedVideo()
	{
		// Falls back to a no-button failure message when no video is available for the main-menu
		// location.
		if (ChartboostManager.HasRewardedVideo(AdsDefine.Location.MainMenu))
		{
			// The video itself plays only after the player confirms, via AdCoinGetDecideEvent.
			GameManager.GameCanvas_.ConfirmAdUI.Open(AdCoinGetDecideEvent, null,
				"MSG_UI_CONFRIM_AD_GET_COIN", "MSG_UI_COM_YES");
		}
		else
		{
			GameManager.GameCanvas_.ConfirmNoButtonUI.Open(null, null,
				"MSG_UI_CONFRIM_FAILD_REWARD_VIDEO");
		}
	}

	/// <summary>
	/// インステ広告表示
	/// </summary>
	public void ShowInterstitial()
	{
		// Shows the interstitial that Start preloaded for the main-menu location.
		ChartboostManager.ShowInterstitial(AdsDefine.Location.MainMenu);
	}

	/// <summary>
	/// コイン取得：決定
	/// </summary>
	private void AdCoinGetDecideEvent(ConfrimationUI confrim_ui)
	{
		ChartboostManager.ShowRewardedVideo(AdsDefine.Location.MainMenu);
	}

	/// <summary>
	/// 広告視聴完了（Chartboostのコールバック）
	/// </summary>
	private void didCompletedRewardedVideo(CBLocation location, int reward)
	{
		// 300秒延長
		if (location == ChartboostManager.GetCBLocation(AdsDefine.Location.ResultRewordLife))
		{
			// Only completions at the life-reward location pass 300 to SubLifeTime; completions at
			// other locations besides the main menu are ignored.
			SaveDataManager.instance_.SubLifeTime(300);

			GameManager.GameCanvas_.ConfirmCommonUI.Open(null, null,
				"MSG_UI_TXT_MOVIE_HEART_PLUS_AFTER", "MSG_UI_COM_YES");
		}
		else if (location == ChartboostManager.GetCBLocation(AdsDefine.Location.MainMenu))
		{
			// For the main-menu location this handler only shows the follow-up message.
			GameManager.GameCanvas_.ConfirmCommonUI.Open(null, null,
				"MSG_UI_CONFRIM_AD_GET_COIN_AFTER", "MSG_UI_COM_YES");
		}
	}

	/// <summary>
	/// ライフ取得リワード広告表示
	/// </summary>
	public void ShowRewardedVideoGetLife()
	{
		// Same flow as ShowRewardedVideo, but for the life-reward location, whose completion is
		// handled in didCompletedRewardedVideo.
		if (ChartboostManager.HasRewardedVideo(AdsDefine.Location.ResultRewordLife))
		{
			GameManager.GameCanvas_.ConfirmAdUI.Open(AdHeartGetDecideEvent, null,
				"MSG_UI_TXT_MOVIE_GET_HEART_CONFIRM", "MSG_UI_COM_YES");
		}
		else
		{
			GameManager.GameCanvas_.ConfirmNoButtonUI.Open(null, null,
				"MSG_UI_CONFRIM_FAILD_REWARD_VIDEO");
		}
	}

	/// <summary>
	/// ライフ取得広告視聴：決定
	/// </summary>
	private void AdHeartGetDecideEvent(ConfrimationUI confrim_ui)
	{
		// ライフの回復を行う
		ChartboostManager.ShowRewardedVideo(AdsDefine.Location.ResultRewordLife);
	}

	#endregion
}
}
