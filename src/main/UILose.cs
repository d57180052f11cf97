/*
 * When enabled, fills the failure result screen: score against score_1_ for the Time rule, and
 * mission 0 progress otherwise. It then sets up the high-score frame, may offer a rewarded video
 * for a life once per check flag, and caches both video locations. Update keeps the connect button
 * shown only while the player is not logged in.
 */
using UnityEngine;
using UnityEngine.UI;
using app;

namespace app.main
{
	/// <summary>
	/// ミッション女神UI
	/// </summary>
	public class UILose : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("分子")]
		private NumberText ui_numerator_text_;
		[SerializeField]
		[Tooltip("分母")]
		private NumberText ui_denominator_text_;
		[SerializeField]
		private HiScoreFrame high_score_frame_;

		[SerializeField]
		Button connect_button_;

		// アド広告再生率
		[SerializeField]
		[Range(0.0f, 1.0f)]
		private float ad_random_per_ = 0.33f;

		private void Awake()
		{
			ui_numerator_text_.Value = 0;
		}

		private void Start()
		{
		}

		private void OnDestroy()
		{
		}

		public void OnEnable()
		{
			if (!MainGameScene.instance)
			{
				return;
			}

			if (MainGameScene.StageParam.Rule == MainStageParam.RuleType.Time)
			{
				ui_numerator_text_.Value = MainGameScene.Score.score;
				ui_denominator_text_.Value = MainGameScene.StageParam.score_1_;
			}
			else
			{
				ui_numerator_text_.Value = MainGameScene.Rule.GetMission (0).complete_count_;
				ui_denominator_text_.Value = MainGameScene.Rule.GetMission (0).complete_target_;
			}

			ui_numerator_text_.Initialize();
			ui_denominator_text_.Initialize();

			ui_numerator_text_.Update();
			ui_denominator_text_.Update();

			high_score_frame_.Setup(GameManager.GameParam.play_stage_);

			if (!MainGameScene.AdLifePlusChecked)
			{
				// ad_random_per_ is the chance, 0.33 by default. A roll under it offers the video
				// only if one is available at that location.
				if (Random.value < ad_random_per_ && ChartboostManager.HasRewardedVideo (AdsDefine.Location.ResultRewordLife))
				{
					Util.Log ("random:show_ad_lifeplus");
					//アド広告待ってね
					GameManager.GameCanvas_.ConfirmAdUI.Open(AdLifePlusDecideEvent, AdLifePlusCancelEvent, "MSG_UI_TXT_MOVIE_HEART_PLUS", "MSG_UI_COM_YES");
				}

				// The flag is set whether or not the offer is made, so re-enabling the screen does
				// not roll again while the flag stays true.
				MainGameScene.AdLifePlusChecked = true;
			}

			//スキップするかもしれないのでここで呼んでおく
			ChartboostManager.CacheRewardedVideo(AdsDefine.Location.RewordContinue);
			ChartboostManager.CacheRewardedVideo(AdsDefine.Location.ResultRewordLife);
		}

		private void Update()
		{
			if (connect_button_ != null)
			{
				if (NetworkManager.LoggedIn)
				{
					// SetActive is called only when the button's state differs from the login
					// status.
					if (connect_button_.gameObject.activeSelf)
					{
						connect_button_.gameObject.SetActive (false);
					}
				}
				else
				{
					if (!connect_button_.gameObject.activeSelf)
					{
						connect_button_.gameObject.SetActive (true);
					}
				}
			}
		}

		public void AdLifePlusDecideEvent(ConfrimationUI confrim_ui)
		{
			// The confirmation is closed and released before the video is requested. Cancel does
			// the same without showing the video.
			GameManager.GameCanvas_.ConfirmAdUI.Close();
			GameManager.GameCanvas_.ConfirmAdUI.Release();

			//アド広告待ってね
			ChartboostManager.ShowRewardedVideo(AdsDefine.Location.ResultRewordLife);
		}

		public void AdLifePlusCancelEvent(ConfrimationUI confrim_ui)
		{
			GameManager.GameCanvas_.ConfirmAdUI.Close();
			GameManager.GameCanvas_.ConfirmAdUI.Release();
		}
	}
}
