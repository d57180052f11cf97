/*
 * Shows a scene-transition image driven by an Animator on the same object. PlayChangeSceneStart
 * and PlayChangeSceneEnd fire start or end triggers, and EndMotion notifies end_motion_event_
 * subscribers before hiding the image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
	public class ChangeSceneUI : MonoBehaviour
	{
		public delegate void EndChangeSceneEvent();
		
		public event EndChangeSceneEvent end_motion_event_;
		
		
		private Image image_;
		private Animator animator_;
		
		
		static readonly int START_TRIGGER = Animator.StringToHash("ChangeSceneStartTrigger");
		static readonly int END_TRIGGER = Animator.StringToHash("ChangeSceneEndTrigger");

		void Awake()
		{
			image_ = GetComponent<Image>();
			animator_ = GetComponent<Animator>();
			// The image stays hidden until a transition is requested.
			image_.enabled = false;
		}

		public void PlayChangeSceneStart()
		{
			if(animator_)
			{
				image_.enabled = true;
				animator_.SetTrigger(START_TRIGGER);
				animator_.enabled = true;
			}
			else
			{
				// Without an Animator no motion can run, so subscribers are notified at once
				// instead.
				if (end_motion_event_ != null) {
					end_motion_event_();
				}
			}
		}
		
		public void PlayChangeSceneEnd()
		{
			if (animator_) {
				image_.enabled = true;
				animator_.SetTrigger(END_TRIGGER);
				animator_.enabled = true;
			}
		}

		public void EndMotion()
		{
			if (end_motion_event_ != null)
			{
				end_motion_event_();
			}
			image_.enabled = false;
		}
		
		public void EndSceneEndMotion()
		{
			image_.enabled = false;
		}
		
	}
}
