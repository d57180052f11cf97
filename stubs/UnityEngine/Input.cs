// Stand-in for the Unity engine: Input (touches, mouse, keys), fed by the host or a test through SetTouches, SetMouse and SetKey.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	// Only the keys the scripts ask for, with the engine's values.
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		LeftAlt = 308,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	// A state set between frames is what the next frame reads; the Down/Up answers and the touch
	// phases hold for that one frame, after which a finger still down reads as Stationary and an
	// ended one is gone.
	public static class Input
	{
		class Button
		{
			public bool held;
			public int frame = int.MinValue;
			public bool was_held;
		}

		static Touch[] touches_ = new Touch[0];
		static int touches_frame_ = int.MinValue;
		static Vector3 mouse_position_;
		static readonly Button[] mouse_ = { new Button(), new Button(), new Button() };
		static readonly Dictionary<KeyCode, Button> keys_ = new Dictionary<KeyCode, Button>();

		// As in the engine, the first touch also works mouse button 0 and the mouse position.
		public static bool simulateMouseWithTouches { get; set; } = true;

		// The frame that reads a state set now.
		static int NextFrame
		{
			get { return Time.frameCount + 1; }
		}

		static bool IsFresh(int frame)
		{
			return Time.frameCount == frame;
		}

		// Stand-in call: the touches of the next frame, phases as given.
		public static void SetTouches(params Touch[] touches)
		{
			touches_ = touches != null ? (Touch[])touches.Clone() : new Touch[0];
			touches_frame_ = NextFrame;
		}

		// Stand-in call: the mouse position and buttons (0 left, 1 right, 2 middle) from the next frame.
		public static void SetMouse(Vector3 position, bool left, bool right = false, bool middle = false)
		{
			mouse_position_ = position;
			SetButton(mouse_[0], left);
			SetButton(mouse_[1], right);
			SetButton(mouse_[2], middle);
		}

		// Stand-in call: a key held or released from the next frame.
		public static void SetKey(KeyCode key, bool held)
		{
			Button b;
			if(!keys_.TryGetValue(key, out b))
			{
				b = new Button();
				keys_.Add(key, b);
			}
			SetButton(b, held);
		}

		// Stand-in call: no touch, no button, no key.
		public static void Reset()
		{
			touches_ = new Touch[0];
			touches_frame_ = int.MinValue;
			mouse_position_ = Vector3.zero;
			foreach(var b in mouse_)
			{
				b.held = false;
				b.was_held = false;
				b.frame = int.MinValue;
			}
			keys_.Clear();
		}

		static void SetButton(Button b, bool held)
		{
			// The change is measured against the state the current frame reads.
			if(Time.frameCount >= b.frame)
			{
				b.was_held = b.held;
			}
			b.held = held;
			b.frame = NextFrame;
		}

		static bool ButtonHeld(Button b)
		{
			if(Time.frameCount < b.frame)
			{
				return b.was_held;
			}
			return b.held;
		}

		static bool ButtonDown(Button b)
		{
			return IsFresh(b.frame) && b.held && !b.was_held;
		}

		static bool ButtonUp(Button b)
		{
			return IsFresh(b.frame) && !b.held && b.was_held;
		}

		// The touches this frame reads: as set on their frame, later the fingers left down, unmoved.
		static Touch[] CurrentTouches()
		{
			if(Time.frameCount < touches_frame_)
			{
				return new Touch[0];
			}
			if(IsFresh(touches_frame_))
			{
				return touches_;
			}
			var list = new List<Touch>();
			foreach(var t in touches_)
			{
				if(t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
				{
					continue;
				}
				var still = t;
				still.phase = TouchPhase.Stationary;
				still.deltaPosition = Vector2.zero;
				list.Add(still);
			}
			return list.ToArray();
		}

		public static int touchCount
		{
			get { return CurrentTouches().Length; }
		}

		public static Touch GetTouch(int index)
		{
			return CurrentTouches()[index];
		}

		static bool TouchAsMouse(out Touch touch)
		{
			var touches = CurrentTouches();
			touch = touches.Length > 0 ? touches[0] : default(Touch);
			return simulateMouseWithTouches && touches.Length > 0;
		}

		public static Vector3 mousePosition
		{
			get
			{
				Touch t;
				if(TouchAsMouse(out t))
				{
					return new Vector3(t.position.x, t.position.y, 0.0f);
				}
				return mouse_position_;
			}
		}

		public static bool GetMouseButton(int button)
		{
			Touch t;
			if(button == 0 && TouchAsMouse(out t) && t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
			{
				return true;
			}
			return button >= 0 && button < mouse_.Length && ButtonHeld(mouse_[button]);
		}

		public static bool GetMouseButtonDown(int button)
		{
			Touch t;
			if(button == 0 && TouchAsMouse(out t) && t.phase == TouchPhase.Began)
			{
				return true;
			}
			return button >= 0 && button < mouse_.Length && ButtonDown(mouse_[button]);
		}

		public static bool GetMouseButtonUp(int button)
		{
			Touch t;
			if(button == 0 && TouchAsMouse(out t) && (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled))
			{
				return true;
			}
			return button >= 0 && button < mouse_.Length && ButtonUp(mouse_[button]);
		}

		public static bool GetKey(KeyCode key)
		{
			Button b;
			return keys_.TryGetValue(key, out b) && ButtonHeld(b);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			Button b;
			return keys_.TryGetValue(key, out b) && ButtonDown(b);
		}
	}
}
