/*
 * Shows the remaining time in whole seconds, computed from the end timer's frame count divided by
 * the base frame rate. The display updates only when that value changes and is not negative. At 10
 * seconds or fewer, each new value triggers the animator and the countdown effect, and zero gets
 * its own sound.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	public class UITimeCount : MonoBehaviour
	{
		static readonly int UNIQUE_TRIGGER = Animator.StringToHash("UniqueTrigger");
		
		Animator anim_;
		NumberText ui_number_text_;
	
		void Awake()
		{
			ui_number_text_ = GetComponent<NumberText>();
			anim_ = GetComponent<Animator>();
		}
	
		void Update()
		{
			if(MainGameScene.Rule == null || MainGameScene.Rule.EndTimerFrame == null)
				return;
		
			// Both operands are truncated to int before dividing. Example: with base_fps 60, 599
			// frames gives 9.
			int val = (int)MainGameScene.Rule.EndTimerFrame.time_count/(int)Util.base_fps;
			
			if(val != ui_number_text_.Value && val>=0){
				ui_number_text_.Value = val;
				if (val <= 10) {
					anim_.SetTrigger (UNIQUE_TRIGGER);
					MainGameScene.MainEffect.PlayTimeup(val);
					if (val == 0) {
						SoundManager.PlaySE (SEDef.Tag.VCE_SYS_008, false);
					} else {
						SoundManager.PlaySE (SEDef.Tag.SE_UI_CTD, false);
					}
				}
			}
		}
	}
}
