/*
 * Drives the title screen: Start starts server time and version checks, registers the login and
 * logout buttons, initializes the title UI state machine, logs in automatically when the saved
 * flag asks for it, caches rewarded ads and plays the title music. Each frame Update shows
 * whichever of the login or logout buttons fits the login state and maps the back key onto state
 * machine transitions. The user support flow runs DoConnectUserSupport, a polling coroutine and a
 * callback that share user_support_connected_. Entering stage select goes through the policy flag,
 * opening the policy dialog until PolicyAccept sets it.
 */
using Parse;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace app
{
	/// <summary>
	/// タイトルシーンGameObject
	/// </summary>
	[RequireComponent(typeof(Scene))]
	public class TitleScene : MonoBehaviour
	{
		/// <summary>
		/// SceneクラスのSceneManagerに登録されているインスタンスを取ってくる
		/// </summary>
		public static TitleScene instance_ { get; private set; }

		/// <summary>
		/// ログインボタン
		/// </summary>
		[SerializeField]
		public Button login_button_ = null;
		/// <summary>
		/// ログアウトボタン
		/// </summary>
		[SerializeField]
		public Button logout_button_ = null;
		/// <summary>
		/// バージョンテキスト
		/// </summary>
		[SerializeField]
		private Text version_text_ = null;
		/// <summary>
		/// 今までのトータルスコア
		/// </summary>
		[SerializeField]
		private NumberText total_score_ = null;
		/// <summary>
		/// UIステートマシン
		/// </summary>
		[SerializeField]
		private UIStateMachineTitle state_machine_title_ = null;
		/// <summary>
		/// 広告が出ているかのフラグ
		/// </summary>
		public static bool is_show_ad { get; private set; }
				
		/// <summary>
		/// UICanvas
		/// </summary>
		[SerializeField]
		private GameObject ui_canvas_ = null;
		public GameObject UICanvas { get { return ui_canvas_; } }

		/// <summary>
		/// ユーザーサポート入力欄
		/// </summary>
		[SerializeField]
		UnityEngine.UI.InputField user_support_id_text_ = null;

		bool version_check_end_ = false;

		/// <summary>
		/// Set by SendUserSupportCallback on both success and failure; ConnectingUserSupport polls
		/// it to stop waiting.
		/// </summary>
		bool user_support_connected_ = false;

		/// <summary>
		/// Last ID returned by user support; UserSupportIDChanged writes it back into the input
		/// field.
		/// </summary>
		string user_support_value;

		/// <summary>
		/// 初期化
		/// </summary>
		void Awake()
		{
			// A second instance only logs an error and then replaces the static reference.
			if (instance_)
			{
				Util.LogError("既にインスタンスは生成されています。");
			}
			instance_ = this;
		}

		/// <summary>
		/// スタートシーン開始
		/// </summary>
		void Start()
		{
			StartCoroutine(NetworkManager.MakeServerTime());
			Analytics.Dispatch();

			if (login_button_ != null)
			{
				NetworkManager.RegistLoginButton(login_button_);
			}
			if (logout_button_ != null)
			{
				NetworkManager.RegistLogoutButton(logout_button_);
			}
			if (version_text_)
			{
				version_text_.text = "ver 1.4.2";
			}
			if (total_score_)
			{
				total_score_.Value = (int)SaveDataManager.PlayData.GetTotalHiScore();
			}
			GameManager.CheckThrough();
			StartCoroutine(VersionChecker.CheckVersion(false, false, false, null));

			state_machine_title_.Initialize();
			// The handler removes itself after its first call.
			GameManager.AddChangeSceneCompleteEvent(ChangeSceneCompleteEvent);
			VersionChecker.SetEnable(true);

			// Auto login runs only when the saved flag is set and no session is active.
			if (SaveDataManager.PlayData.IsFlag(PlayDataParam.Flags.FB_AUTO_LOGIN) && !NetworkManager.LoggedIn)
			{
				NetworkManager.Login();
			}

			// 広告のキャッシュ
			ChartboostManager.CacheRewardedVideo(AdsDefine.Location.RewordContinue);
			ChartboostManager.CacheRewardedVideo(AdsDefine.Location.ResultRewordLife);

			// PlayBGM returns early when the title track is already current, so coming back to
			// this scene does not restart it.
			SoundManager.PlayBGM(BGMDef.Tag.M01_TITLE);
		}

		/// <summary>
		/// CallバックCode試験的に使用
		/// </summary>
		public void TestCloudCodeCallback(bool success, Task<object> ret)
		{
			// Failure covers both cancellation and a fault; ret.Exception is logged in either
			// case.
			if (ret.IsCanceled || ret.IsFaulted)
			{
				Util.Log("Send ConsumeReceipt Faild...");
				Util.Log("result:" + ret.Exception);
			}
			else
			{
				Util.Log("result:" + ret.Result);
			}
		}

		/// <summary>
		/// 規約に同意
		/// </summary>
		public void PolicyAccept()
		{
			SaveDataManager.PlayData.AddFlag(PlayDataParam.Flags.POLICY);
			// The flag is set first, so ChangeSceneStageSelect now takes the scene-change branch
			// instead of reopening the dialog.
			ChangeSceneStageSelect();
		}

		/// <summary>
		/// シーンチェンジコンプリートイベント（広告を開く為に必要）
		/// </summary>
		/// <param name="tag">シーンのタグ名</param>
		public void ChangeSceneCompleteEvent(SceneTags tag)
		{
			// is_show_ad is static, so this handler shows the startup interstitial only once while
			// the app runs, however often the title scene loads.
			if (!is_show_ad)
			{
				ShowInterstitial();
				is_show_ad = true;
			}
			GameManager.RemoveChangeSceneCompleteEvent(ChangeSceneCompleteEvent);
		}

		// 更新
		void Update()
		{
			// Buttons are switched only when their active state differs, every frame, so they
			// follow logins and logouts made anywhere.
			if (NetworkManager.LoggedIn)
			{
				if (login_button_.gameObject.activeSelf)
				{
					login_button_.gameObject.SetActive(false);
				}
				if (!logout_button_.gameObject.activeSelf)
				{
					logout_button_.gameObject.SetActive(true);
				}
			}
			else
			{
				if (!login_button_.gameObject.activeSelf)
				{
					login_button_.gameObject.SetActive(true);
				}
				if (logout_button_.gameObject.activeSelf)
				{
					logout_button_.gameObject.SetActive(false);
				}
			}

			// バックキー入力
			if (Input.GetKeyDown(KeyCode.Escape) && GameManager.IsSelectable())
			{
				// On the default screen the back key asks to exit; from a support result screen it
				// returns straight to default; otherwise it pops one stacked state if there is
				// any.
				if (state_machine_title_.StateMachine.ActiveTargetKey == (int)EnumTitleStateMachine.Default)
				{
					state_machine_title_.ChangeStateGameExit();
				}
				else if (state_machine_title_.StateMachine.ActiveTargetKey == (int)EnumTitleStateMachine.SupportConnectComp
					|| state_machine_title_.StateMachine.ActiveTargetKey == (int)EnumTitleStateMachine.SupportConnectFailed)
				{
					state_machine_title_.ChangeStateDefault();
				}
				else if (state_machine_title_.StateMachine.StackCount > 0)
				{
					state_machine_title_.ChangeStatePop();
				}
			}
		}

		// ステージ選択へ
		public void ChangeSceneStageSelect()
		{
			// Without the policy flag the dialog opens instead of changing scene.
			if (!SaveDataManager.PlayData.IsFlag(PlayDataParam.Flags.POLICY))
			{
				state_machine_title_.ChangeStatePolicyDialog();
			}
			else
			{
				GameManager.ChangeScene(SceneTags.StageSelect);
			}
		}
		public void ShowInterstitial()
		{
			ChartboostManager.ShowInterstitial(AdsDefine.Location.Startup);
		}

		/// <summary>
		/// ユーザーサポート情報取得
		/// </summary>
		public void DoConnectUserSupport()
		{
			NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.UserSupport, true);
			state_machine_title_.ChangeStateSupportConnection();

			StartCoroutine(ConnectingUserSupport());
		}

		IEnumerator ConnectingUserSupport()
		{
			// Reset so a callback from an earlier attempt does not end this wait.
			user_support_connected_ = false;

			// Waits one frame before sending the request.
			yield return null;
			yield return StartCoroutine(NetworkManager.instance_.SendUserSupport(SendUserSupportCallback));

			const int time_out_time = 45;
			// Checks the flag, then waits through Util.WaitForSecondsIgnoreTimeScale(1), up to 45
			// times; if the callback already ran during SendUserSupport the loop exits at the
			// first check.
			for (int i = 0; i < time_out_time; ++i)
			{
				// 繋がったら抜ける
				if (user_support_connected_)
				{
					break;
				}
				yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(1)); // 1s
			}
			// time-out
			if (!user_support_connected_)
			{
				// Timeout path; the callback handles the UI for its own success and failure cases.
				state_machine_title_.ChangeStateSupportConnectFailed();
				NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.UserSupport, false);
			}
		}

		/// <summary>
		/// ユーザーサポート情報取得後のコールバック
		/// </summary>
		/// <param name="object_id"></param>
		public void SendUserSupportCallback(string object_id)
		{
			Util.Log(object_id);
			// A null or empty ID counts as failure.
			if (object_id == default(string) || object_id == string.Empty)
			{
				state_machine_title_.ChangeStateSupportConnectFailed();
				NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.UserSupport, false);
			}
			else
			{
				state_machine_title_.ChangeStateSupportConnectComp();
				NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.UserSupport, false);
				user_support_value = object_id;
				user_support_id_text_.text = user_support_value;
			}
			// Set on both outcomes so the polling coroutine stops without reporting a timeout.
			user_support_connected_ = true;
		}

		public void UserSupportIDChanged()
		{
			// Writes the stored ID back whenever the field changes, so edits made in the field are
			// undone.
			user_support_id_text_.text = user_support_value;
		}

		/// <summary>
		/// ゲームを終了する
		/// </summary>
		public void QuitGame()
		{
			Application.Quit();
		}

		/// <summary>
		/// WEBでのユーザーサポートサイト参照
		/// </summary>
		public void JumpUserSupportSite()
		{
			GameManager.JumpUserSupport();
		}

		/// <summary>
		/// クリップボードにコピー
		/// </summary>
		public void CopyClipboard()
		{
		}
	}
}
