/*
 * Shows its image only while the matching boost item is active, with the serialized flag choosing
 * between speed-up and speed-down. The check reruns on the scene's initialize, play, continue,
 * restart and clear events, and once at Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	public class UISpeedUpDown : MonoBehaviour
	{
		[SerializeField]
		bool is_speedup_ui_ = false;
		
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
			if (is_speedup_ui_)
			{
				image_ui_.enabled = MainGameScene.Rule.IsBoostItemFlag(BoostItemID.SpeedUp);
			}
			else
			{
				image_ui_.enabled = MainGameScene.Rule.IsBoostItemFlag(BoostItemID.SpeedDown);
			}
		}
	}
}
