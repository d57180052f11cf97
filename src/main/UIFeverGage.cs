/*
 * Each frame while is_active is true, copies MainGameScene.Fever.fever_gage into the image's fill
 * amount, and flashes the gage colour while it is full and fever has not started. FeverStart is
 * subscribed in Start and removed in OnDestroy when a scene instance exists; it stops the flash
 * timer and restores the original colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	/// <summary>
	/// フィーバーゲージ
	/// </summary>
	public class UIFeverGage : MonoBehaviour
	{
		private RectTransform rect_trans_;
		private Image ui_image;

		[SerializeField]
		private Timer flash_timer = new Timer(20, 1.0f);

		[SerializeField]
		private RectTransform background_ui_;

		private Color default_color;
		private float add_color = 1.0f;
		private Color press_color = Color.white;

		private float FEVER_GAGE_DEFAULT_WIDTH = 203;
		private float FEVER_GAGE_BACKGROUND_DEFAULT_WIDTH = 221;

		public bool is_active = true;

		private void Awake()
		{
			ui_image = GetComponent<Image>();
			rect_trans_ = GetComponent<RectTransform>();
			default_color = ui_image.color;

			flash_timer.Restart();

			// The widths from the initializers are replaced here with the sizes from the layout.
			FEVER_GAGE_DEFAULT_WIDTH = rect_trans_.sizeDelta.x;
			FEVER_GAGE_BACKGROUND_DEFAULT_WIDTH = background_ui_.sizeDelta.x;
		}

		private void Start()
		{
			if (MainGameScene.instance)
			{
				MainGameScene.Fever.fever_start_event += FeverStart;
			}
		}

		private void OnDestroy()
		{
			if (MainGameScene.instance)
			{
				MainGameScene.Fever.fever_start_event -= FeverStart;
			}
		}

		private void Update()
		{
			if (is_active == false)
			{
				return;
			}

			if (ui_image.fillAmount != MainGameScene.Fever.fever_gage)
			{
				ui_image.fillAmount = MainGameScene.Fever.fever_gage;
			}

			if (MainGameScene.Fever.fever_gage >= 1.0f &&
				MainGameScene.Fever.is_fever == false)
			{
				// ゲージが最大&フィーバー中でないとき点滅させる
				flash_timer.Update();

				if (flash_timer.is_zero)
				{
					flash_timer.Restart();
					// Each time the timer runs out the sign flips, so the colour value below
					// alternates between positive and negative ramps.
					add_color *= -1;
				}

				float color = add_color * flash_timer.GetCountRatio();

				// Example: a ratio of 0.5 with add_color 1 gives red 0.5 and blue at half the
				// default. With add_color -1, red is -0.5 and blue is 1.5 times the default.
				press_color.r = color;
				press_color.g = default_color.g;
				press_color.b = default_color.b * (1.0f - color);

				ui_image.color = press_color;
			}
		}

		/// <summary>
		/// フィーバー開始.
		/// </summary>
		private void FeverStart()
		{
			flash_timer.SetEnable(false);
			add_color = 1.0f;
			ui_image.color = default_color;
		}
	}
}
