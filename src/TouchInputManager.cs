using System.Collections.Generic;
using UnityEngine;

namespace app
{
	/// <summary>
	/// Reads the engine's touches (the mouse when no finger is down) once a frame, through the static
	/// Update, and hands one touch's down, drag, up and flick to the registered ITouchInput handlers.
	/// The touch goes to the handler with the highest prio_ (equal ones in registration order) that
	/// is not paused and whose IsTouchInputProcess accepts it; each later event of that touch goes to
	/// the same handler, and only while it still is not paused and still accepts.
	/// </summary>
	public class TouchInputManager : MonoBehaviour
	{
		public static TouchInputManager instance_ { get; private set; }

		/// <summary>Registered handlers, highest prio_ first.</summary>
		List<ITouchInput> inputs_ = new List<ITouchInput>();

		/// <summary>The handler that took the current touch (null: nobody).</summary>
		ITouchInput target_ = null;

		TouchInfo info_ = new TouchInfo();

		bool touching_ = false;

		/// <summary>Finger of the current touch; -1 is the mouse.</summary>
		int finger_id_ = -1;

		Vector3 start_pos_ = Vector3.zero;
		Vector3 last_pos_ = Vector3.zero;

		public static void CreateInstance()
		{
			if (instance_ == null)
			{
				GameObject obj = new GameObject("TouchInputManager");
				DontDestroyOnLoad(obj);
				instance_ = obj.AddComponent<TouchInputManager>();
			}
		}

		public static void DestroyInstance()
		{
			if (instance_ != null)
			{
				Destroy(instance_.gameObject);
			}
			instance_ = null;
		}

		/// <summary>
		/// No handler and no touch in progress.
		/// </summary>
		public void Initialize()
		{
			inputs_.Clear();
			target_ = null;
			touching_ = false;
			finger_id_ = -1;
		}

		public void RegisterTouchInput(ITouchInput input)
		{
			if (input == null || inputs_.Contains(input))
			{
				return;
			}
			// Goes after every handler of the same or a higher priority.
			int index = inputs_.FindIndex(s => s.prio_ < input.prio_);
			if (index < 0)
			{
				inputs_.Add(input);
			}
			else
			{
				inputs_.Insert(index, input);
			}
		}

		public void UnregisterTouchInput(ITouchInput input)
		{
			inputs_.Remove(input);
			if (target_ == input)
			{
				target_ = null;
			}
		}

		/// <summary>
		/// Called once a frame (GameManager.Update).
		/// </summary>
		public static void Update()
		{
			if (instance_ == null)
			{
				return;
			}
			instance_.UpdateTouch();
		}

		void UpdateTouch()
		{
			if (!touching_)
			{
				if (Input.touchCount > 0)
				{
					for (int i = 0; i < Input.touchCount; ++i)
					{
						Touch touch = Input.GetTouch(i);
						if (touch.phase == TouchPhase.Began)
						{
							Down(touch.fingerId, ToVector3(touch.position));
							break;
						}
					}
				}
				else if (Input.GetMouseButtonDown(0))
				{
					Down(-1, Input.mousePosition);
				}
				return;
			}

			if (finger_id_ >= 0)
			{
				for (int i = 0; i < Input.touchCount; ++i)
				{
					Touch touch = Input.GetTouch(i);
					if (touch.fingerId != finger_id_)
					{
						continue;
					}
					if (touch.phase == TouchPhase.Ended)
					{
						Up(ToVector3(touch.position), true);
					}
					else if (touch.phase == TouchPhase.Canceled)
					{
						Up(ToVector3(touch.position), false);
					}
					else
					{
						Move(ToVector3(touch.position));
					}
					return;
				}
				// The finger is gone without an end: the touch ends where it was last seen.
				Up(last_pos_, false);
			}
			else
			{
				Vector3 pos = Input.mousePosition;
				if (Input.GetMouseButton(0))
				{
					Move(pos);
				}
				else
				{
					Up(pos, true);
				}
			}
		}

		static Vector3 ToVector3(Vector2 pos)
		{
			return new Vector3(pos.x, pos.y, 0f);
		}

		bool Accepts(ITouchInput input)
		{
			return input != null && !input.IsPause && input.IsTouchInputProcess(info_);
		}

		void Down(int finger_id, Vector3 pos)
		{
			touching_ = true;
			finger_id_ = finger_id;
			start_pos_ = pos;
			last_pos_ = pos;
			info_.delta_pos_ = Vector3.zero;
			info_.drag_vec_ = Vector3.zero;

			target_ = null;
			foreach (ITouchInput input in inputs_)
			{
				if (Accepts(input))
				{
					target_ = input;
					break;
				}
			}
			if (target_ != null)
			{
				target_.OnDown(info_);
			}
		}

		void Move(Vector3 pos)
		{
			Vector3 delta = pos - last_pos_;
			if (delta.x == 0f && delta.y == 0f)
			{
				return;
			}
			info_.delta_pos_ = delta;
			info_.drag_vec_ = pos - start_pos_;
			last_pos_ = pos;
			if (Accepts(target_))
			{
				target_.OnDrag(info_);
			}
		}

		/// <summary>
		/// A released touch that moved is also a flick; a canceled one is not.
		/// </summary>
		void Up(Vector3 pos, bool released)
		{
			info_.delta_pos_ = pos - last_pos_;
			info_.drag_vec_ = pos - start_pos_;
			last_pos_ = pos;
			ITouchInput target = target_;
			target_ = null;
			touching_ = false;
			finger_id_ = -1;
			if (!Accepts(target))
			{
				return;
			}
			target.OnUp(info_);
			bool moved = info_.drag_vec_.x != 0f || info_.drag_vec_.y != 0f;
			if (released && moved && Accepts(target))
			{
				target.OnFlick(info_);
			}
		}
	}
}
