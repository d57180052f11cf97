/*
 * Shows its image only while the Drop boost item is active, rechecking on the scene's initialize,
 * play, continue, restart and clear events and once at Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	public class UIWind : MonoBehaviour
	{
		Image image_ui_;
	
		void Start()
		{
			image_ui_ = GetComponent<Image>();
		
			MainGameScene.AddContinueEvent(CheckChange);
			MainGameScene.AddPlayGameEvent(CheckChange);
			MainGameScene.AddRestartEvent(CheckChange);
			MainGameScene.AddClearEvent(CheckChange);
			MainGameScene.AddInitializeEvent(CheckChange);
		
			CheckChange();
		}

		void CheckChange()
		{
			image_ui_.enabled = MainGameScene.Rule.IsBoostItemFlag(BoostItemID.Drop);
		}
	}
}
