/*
 * Shows a mission progress fraction as numerator over denominator and plays a count-up animation
 * when the numerator grows. Handlers registered with MainGameScene in Start hide the panel on
 * clear or failure and show it again on restart.
 */
using UnityEngine;
using app.main;

namespace app
{
	public class UIMissionPanel : MonoBehaviour 
	{
		[SerializeField]
		Animator countup_anim_;

		readonly static int UNIQUE_TRIGGER = Animator.StringToHash("UniqueTrigger");

		[SerializeField]
		[Tooltip("分子")]
		private NumberText ui_numerator_text_ = null;
		
		[SerializeField]
		[Tooltip("分母")]
		private NumberText ui_denominator_text_ = null;
		
		[SerializeField]
		private Color complete_color_ = Color.black;
		private Color default_color_ = Color.white;
		
		private void Awake()
		{
			ui_numerator_text_.Value = 0;
		}

		private void Start()
		{
			MainGameScene.AddClearEvent(ClearEvent);
			MainGameScene.AddFailureEvent(FailureEvent);
			MainGameScene.AddRestartEvent(RestartEvent);
		}

		public void UpdateText(int denominator, int numerator)
		{
			// The check runs before the new value is stored. If 2 is shown, UpdateText(5, 3)
			// animates and shows 3/5, but a repeat call with 3 does not animate.
			if (numerator > ui_numerator_text_.Value)
			{
				countup_anim_.SetTrigger (UNIQUE_TRIGGER);
				countup_anim_.enabled = true;
			}

			ui_numerator_text_.Value = numerator;
			ui_denominator_text_.Value = denominator;
		}

		private void ClearEvent()
		{
			gameObject.SetActive(false);
		}
		
		private void FailureEvent()
		{
			gameObject.SetActive(false);
		}

		private void RestartEvent()
		{
			gameObject.SetActive(true);
		}
	}
}
