/*
 * Alternates two timers, a wait and a hide, and raises an event as each one runs out.
 * wait_end_event_ fires when waiting ends and the hide timer restarts; hide_end_event_ fires when
 * hiding ends and the wait timer restarts. reverse_ decides which timer runs first, and Initialize
 * ends the other one. Nothing ticks while the entity is in a non-active state or the component is
 * disabled.
 */
using UnityEngine;

namespace app.main
{
	public class ActionHide : Action 
	{
		public delegate void WaitEndEvent();
		public delegate void HideEndEvent();

		public event WaitEndEvent wait_end_event_;
		public event HideEndEvent hide_end_event_;

		[SerializeField]
		[Tooltip("隠れてる時間と待機時間を反転")]
		public bool reverse_ = false;

		[SerializeField]
		[Tooltip("待機時間")]
		public Timer wait_timer_ = new Timer(60,1);

		[SerializeField]
		[Tooltip("隠れてる時間")]
		public Timer hide_timer_ = new Timer(60,1);


		public override void AwakeAbs()
		{

		}

		public override void Initialize()
		{
			if(reverse_ == false)
			{
				wait_timer_.Restart();
				hide_timer_.End();
			}
			else
			{
				wait_timer_.End();
				hide_timer_.Restart();
			}
		}

		private void Update()
		{
			if (ent_ref_.EntityIns.IsNonActiveState()) { return; }

			if(wait_timer_.is_active)
			{
				wait_timer_.Update(Util.update_frame);

				if(wait_timer_.is_zero)
				{
					hide_timer_.Restart();
	
					if(wait_end_event_ != null)
					{
						wait_end_event_();
					}
				}
			}

			if(hide_timer_.is_active)
			{
				hide_timer_.Update( Util.update_frame );

				if(hide_timer_.is_zero)
				{
					wait_timer_.Restart();

					if(hide_end_event_ != null)
					{
						hide_end_event_();
					}
				}
			}
		}
	}
}
