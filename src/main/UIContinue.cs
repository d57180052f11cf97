/*
 * Drives the continue screen. Each time it is enabled, it shows the remaining stage time for timed
 * rules, hiding the main timer while it is up, and once per check flag it rolls whether to offer a
 * rewarded-video continue. Pressing the video button opens a confirmation, and confirming plays
 * the video. The close callback only sets a flag, which Update consumes on the next frame to call
 * AdContinueEnd. Restart hides the screen and the video button, and PlayGame shows the main timer
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	/// <summary>
	/// ライフコンティニュー
	/// </summary>
	public class UIContinue : MonoBehaviour
	{

		[SerializeField]
		GameObject stage_time_base_;
		[SerializeField]
		private NumberText stage_time_;
		[SerializeField]
		private NumberText diamond_number_;
		static readonly Color yellow_color = new Color(1.0f, 0.84705883f, 0.0f);
		static readonly Color red_color = new Color(1.0f, 0, 0);
		[SerializeField]
		Button button_movie_;

		// 広告視聴後か
		private bool ad_closed_ = false;
		[SerializeField]
		private Text continue_count_text_;

		public Button ButtonMovie
		{
			get
			{
				return button_movie_;
			}
		}

		public Text ContinueCountText
		{
			get
			{
				return continue_count_text_;
			}
		}

		private void Start()
		{
			MainGameScene.AddRestartEvent(Restart);
			MainGameScene.AddPlayGameEvent(PlayGame);

			var price_info = PriceManager.GetPriceInfo(PriceLabelDef.PRICE_CONTINUE);
			// The continue price is read once in Start and is not refreshed on later enables.
			diamond_number_.Value = price_info.Value;
		}

		private void OnDestroy()
		{
			MainGameScene.RemoveRestartEvent(Restart);
			MainGameScene.RemovePlayGameEvent(PlayGame);
		}

		private void OnEnable()
		{
			ad_closed_ = false;

			gameObject.SetActive(true);

			if (	MainGameScene.StageParam.Rule == MainStageParam.RuleType.DestroyAndTime
				|| 	MainGameScene.StageParam.Rule == MainStageParam.RuleType.Time)
			{
				// Remaining time is counted in whole seconds, truncated. With a base_fps of 60,
				// 330 frames gives 5, drawn red, and 360 gives 6, drawn yellow.
				float time = (int)(MainGameScene.Rule.EndTimerFrame.time_count / Util.base_fps);

				if (MainGameScene.Rule.EndTimerFrame.is_zero == false) {
					stage_time_.Value = (int)time;

					if (time <= 5)
					{
						stage_time_.ChangeColor = red_color;
					}
					else
					{
						stage_time_.ChangeColor = yellow_color;
					}

					stage_time_base_.SetActive(true);
					MainGameScene.UIMng.TimeCountObj.gameObject.SetActive(false);
				} else {
					stage_time_base_.SetActive(false);
				}
			}
			else
			{
				stage_time_base_.SetActive(false);
			}

			if (MainGameScene.AdContinueChecked == false)
			{
				if (UnityEngine.Random.value < GameManager.GameParam.GetExtAdRate() && ChartboostManager.HasRewardedVideo (AdsDefine.Location.RewordContinue))
				{
					Util.Log("random:show_ad_lifeplus");

					UpdateAdContinueText();

					button_movie_.gameObject.SetActive (true);
					button_movie_.interactable = true;
				}

				// The flag is set whether or not the roll passes, so later enables skip the roll
				// while the flag stays true.
				MainGameScene.AdContinueChecked = true;
			}
		}

		public void UpdateAdContinueText()
		{
			if (continue_count_text_ != null)
			{
				continue_count_text_.text = string.Empty;
			}
		}

		private void Update()
		{
			// AdContinueEnd runs here rather than inside CallbackAdClose, which moves it out of
			// the ad callback and into the next frame's Update.
			if (ad_closed_ == true)
			{
				// 閉じられていたら進行
				MainGameScene.instance.AdContinueEnd();
				ad_closed_ = false;
			}
		}

		private void Restart()
		{
			gameObject.SetActive(false);

			// Child images of the video button are reset to white before the button is hidden.
			for (int i = 0; i < button_movie_.transform.childCount; ++i)
			{
				Image child_image = button_movie_.transform.GetChild (i).GetComponent<Image> ();
				if (child_image != null)
				{
					child_image.color = Color.white;
				}
			}

			button_movie_.gameObject.SetActive (false);
		}

		private void PlayGame()
		{
			if (	MainGameScene.StageParam.Rule == MainStageParam.RuleType.DestroyAndTime
				|| 	MainGameScene.StageParam.Rule == MainStageParam.RuleType.Time)
			{
				MainGameScene.UIMng.TimeCountObj.gameObject.SetActive(true);
			}
		}

		public void PressAdContinue()
		{
			GameManager.GameCanvas_.ConfirmCommonUI.Setup (PressAdContinueDecided, null, null, "MSG_UI_COM_YES", null, true);

			// The message is given the difference between the ticket maximum and the saved ticket
			// count.
			var text = string.Format (TextManager.GetText ("MSG_UI_TXT_MOVIE_CONTINUE_CONFIRM"), PlayDataParam.ContinueTicketMax () - SaveDataManager.instance_.GetContinueTucketNum ());
			GameManager.GameCanvas_.ConfirmCommonUI.message_text_.SetMessage (text);

			GameManager.GameCanvas_.ConfirmCommonUI.Open ();
		}

		public void PressAdContinueDecided(ConfrimationUI conf_ui)
		{
			ChartboostManager.ShowRewardedVideo(AdsDefine.Location.RewordContinue);
		}

		public void CallbackAdClose (object sender, System.EventArgs args)
		{
			Util.Log("UIContinue: interstitial CallbackAdClose: " + sender.ToString () + " ... " + args);

			ad_closed_ = true;
		}
	}
}
