// Stand-in for the Unity engine: UnityEngine.UI Selectable, Button, Toggle, Slider, Scrollbar (values and their events).
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Selectable : UnityEngine.EventSystems.UIBehaviour
	{
		[SerializeField] private bool interactable_ = true;

		public bool interactable
		{
			get { return interactable_; }
			set { interactable_ = value; }
		}

		/// <summary>
		/// The Animator on this object, which plays its transitions.
		/// </summary>
		public Animator animator
		{
			get { return GetComponent<Animator>(); }
		}
	}

	public class Button : Selectable
	{
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] private ButtonClickedEvent on_click_ = new ButtonClickedEvent();

		/// <summary>
		/// A click (onClick.Invoke by the host or a test) runs its listeners.
		/// </summary>
		public ButtonClickedEvent onClick
		{
			get { return on_click_; }
			set { on_click_ = value; }
		}
	}

	public class Toggle : Selectable
	{
		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField] private bool is_on_;
		public ToggleEvent onValueChanged = new ToggleEvent();

		/// <summary>
		/// Setting a new value sends it to the listeners, as the engine does.
		/// </summary>
		public bool isOn
		{
			get { return is_on_; }
			set
			{
				if (is_on_ == value)
				{
					return;
				}
				is_on_ = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Slider : Selectable
	{
		[System.Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] private float min_value_ = 0.0f;
		[SerializeField] private float max_value_ = 1.0f;
		[SerializeField] private float value_;
		public SliderEvent onValueChanged = new SliderEvent();

		public float minValue
		{
			get { return min_value_; }
			set { min_value_ = value; Set(value_); }
		}

		public float maxValue
		{
			get { return max_value_; }
			set { max_value_ = value; Set(value_); }
		}

		/// <summary>
		/// Kept between minValue and maxValue; a change is sent to the listeners.
		/// </summary>
		public float value
		{
			get { return value_; }
			set { Set(value); }
		}

		private void Set(float input)
		{
			float v = Mathf.Clamp(input, min_value_, max_value_);
			if (v == value_)
			{
				return;
			}
			value_ = v;
			onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
		[System.Serializable]
		public class ScrollEvent : UnityEvent<float>
		{
		}

		[SerializeField] private float value_;
		public ScrollEvent onValueChanged = new ScrollEvent();

		/// <summary>
		/// Scroll position in 0..1; a change is sent to the listeners.
		/// </summary>
		public float value
		{
			get { return value_; }
			set
			{
				float v = Mathf.Clamp01(value);
				if (v == value_)
				{
					return;
				}
				value_ = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}
