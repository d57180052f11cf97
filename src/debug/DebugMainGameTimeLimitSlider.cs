/*
 * Mirrors the slider value as an integer and restarts the end timer from it.
 */
using app.main;

namespace app.debug
{
	public class DebugMainGameTimeLimitSlider : UnityEngine.MonoBehaviour
	{
		[UnityEngine.SerializeField]
		UnityEngine.UI.Slider slider_;

		/// <summary>
		/// 数値表示テキスト.
		/// </summary>
		[UnityEngine.SerializeField]
		private UnityEngine.UI.Text num_text_;

		/// <summary>
		/// スライダー変更時.
		/// </summary>
		public void ChangeValue()
		{
			// 変更したボリュームを画面に反映.
			num_text_.text = ((int)slider_.value) + "";
		}

		public void PressButton()
		{
			// The length is value times Util.base_fps; value 30 with base_fps 60 would give 1800.
			MainGameScene.Rule.EndTimerFrame.Restart(slider_.value * Util.base_fps);
		}
	}
}
