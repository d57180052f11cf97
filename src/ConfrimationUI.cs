/*
 * Runs a confirmation dialog with decide and cancel buttons. Setup subscribes callbacks and sets
 * labels, Open resets the result flags and plays a sound, and OnDecide or OnCancel record the
 * choice, invoke the matching event and close. Closing without a choice counts as a cancel. When
 * event_auto_release_ is set, both events are cleared after closing so that handlers from one use
 * do not fire on the next.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
	public class ConfrimationUI : UiBehaviour
	{
		public delegate void DecidedEvent(ConfrimationUI confrim_ui);
		public delegate void CanceledEvent(ConfrimationUI confrim_ui);

		public Image back_ground_;
		public LabeledText message_text_;
		public LabeledText button_text_;
		public LabeledText button2_text_;
		public Image image_;

		public event DecidedEvent decided_event_;
		public event CanceledEvent canceled_event_;

		public bool event_auto_release_;

		public bool Decided { get; private set; }
		public bool Canceled { get; private set; }
		public GameObject TemporaryGameObject { get; set; }

		public bool IsPlaySE = true;

		public override void Open()
		{
			base.Open();

			Decided = false;
			Canceled = false;
			
			if(IsPlaySE)
			{
				SoundManager.PlaySE(SEDef.Tag.SE_UI_TIMEOVER, false);
			}
		}
		
		public void Open(DecidedEvent dec_ev, CanceledEvent cancel_ev
		                                 , string message_label, string yes_label = null, string no_label = null, bool event_auto_release = true, bool hide_background = false)
		{
			// Setup runs first, so the object is active and the labels are set before Open resets
			// the flags and plays the sound.
			Setup(dec_ev, cancel_ev, message_label, yes_label, no_label, event_auto_release);
			Open();
			if (back_ground_ != null)
			{
				back_ground_.enabled = !hide_background;
			}
		}
		
		public void Setup(DecidedEvent dec_ev, CanceledEvent cancel_ev
						, string message_label, string yes_label, string no_label, bool event_auto_release)
		{
            // Handlers are added with +=, so calling Setup again before Release or an auto-release
            // leaves the earlier handlers subscribed alongside the new ones.
            if (dec_ev != null)
            {
                decided_event_ += dec_ev;
            }
            if (cancel_ev != null)
            {
                canceled_event_ += cancel_ev;
            }

			if(message_label != null && message_text_ != null) {
				message_text_.SetLabel(message_label);
			}
			if(yes_label != null && button_text_ != null) {
				button_text_.SetLabel(yes_label);
			}
			if(no_label != null && button2_text_ != null) {
				button2_text_.SetLabel(no_label);
			}

			event_auto_release_ = event_auto_release;

			gameObject.SetActive(true);
		}

		public void Release()
		{
			decided_event_ = null;
			canceled_event_ = null;
		}
		

		public override void Close()
		{
			// A dialog closed directly, without a button, still reports a cancellation, and it
			// reports it once.
			if(!Decided && !Canceled) {
				Cancel();
			}

			base.Close();

			if(event_auto_release_) {
				if (decided_event_ != null) {
					decided_event_ = null;
				}
				if (canceled_event_ != null) {
					canceled_event_ = null;
				}
			}
		}

		public void OnDecide()
		{
			// The flags are set before the callback, so handlers see Decided as true, and the
			// Close that follows skips the implicit cancel.
			Decided = true;
			Canceled = false;
			
			if (decided_event_ != null) {
				decided_event_(this);
			}

			Close();
		}
		
		public void OnCancel()
		{
			Cancel();

			Close();
		}

		private void Cancel()
		{
			Decided = false;
			Canceled = true;

			if (canceled_event_ != null) {
				canceled_event_(this);
			}
		}


		// Use this for initialization
		void Start()
    {
    }
	}
}
