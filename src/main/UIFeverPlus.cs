/*
 * Shows the fever-plus icon only while the current rule has the FeverPlus boost item flag,
 * rechecking on continue, play, restart, clear and initialize events and once at Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	/// <summary>
	/// フィーバープラスアイコン
	/// </summary>
	public class UIFeverPlus : MonoBehaviour
	{
		private Image image_ui_;

		private void Start()
		{
			image_ui_ = GetComponent<Image>();

			MainGameScene.AddContinueEvent(CheckChange);
			MainGameScene.AddPlayGameEvent(CheckChange);
			MainGameScene.AddRestartEvent(CheckChange);
			MainGameScene.AddClearEvent(CheckChange);
			MainGameScene.AddInitializeEvent(CheckChange);

			CheckChange();
		}

		private void CheckChange()
		{
			image_ui_.enabled = MainGameScene.Rule.IsBoostItemFlag(BoostItemID.FeverPlus);
		}
	}
}
