using System;
using UnityEngine;

namespace app
{
	/// <summary>
	/// A countdown in frames: each Update takes frames x step off time_count. It runs from
	/// construction or Restart; on reaching zero it stops there (is_zero stays true, is_now_zero only
	/// for the Update that got there). A disabled timer does not move. Time.timeScale does not slow
	/// it (a hit stop at timeScale 0 still counts down).
	/// </summary>
	[Serializable]
	public class Timer
	{
		public float time_max;
		public float time_count;
		[SerializeField] float step_ = 1.0f;
		/// <summary>
		/// True: Update counts the frames it is handed as they are (one call, one step). False: the
		/// frames are also corrected by the real length of the frame, so a slow frame counts more.
		/// </summary>
		public bool nocalc_time_frame;

		bool is_active_;
		bool is_now_zero_;
		bool is_enable_ = true;

		public Timer() : this(0.0f, 1.0f)
		{
		}

		public Timer(float max) : this(max, 1.0f)
		{
		}

		public Timer(float max, float step)
		{
			step_ = step;
			Restart(max);
		}

		public bool is_zero { get { return time_count <= 0.0f; } }
		/// <summary>True only right after the Update in which the count reached zero.</summary>
		public bool is_now_zero { get { return is_now_zero_; } }
		/// <summary>Counting down (started and not yet at zero).</summary>
		public bool is_active { get { return is_active_ && !is_zero; } }
		public bool is_enable { get { return is_enable_; } }

		/// <summary>One game frame (Util.update_frame).</summary>
		public void Update()
		{
			Update(Util.update_frame);
		}

		public void Update(float frames)
		{
			is_now_zero_ = false;
			if (!is_enable_ || !is_active)
			{
				return;
			}
			if (!nocalc_time_frame)
			{
				frames *= FrameTimeRate();
			}
			time_count -= frames * step_;
			if (time_count <= 0.0f)
			{
				time_count = 0.0f;
				is_active_ = false;
				is_now_zero_ = true;
			}
		}

		/// <summary>Refills to time_max and starts counting.</summary>
		public void Restart()
		{
			time_count = time_max;
			is_active_ = time_count > 0.0f;
			is_now_zero_ = false;
		}

		public void Restart(float max)
		{
			time_max = max;
			Restart();
		}

		/// <summary>Goes to zero and stops.</summary>
		public void End()
		{
			time_count = 0.0f;
			is_active_ = false;
			is_now_zero_ = false;
		}

		public void SetEnable(bool enable)
		{
			is_enable_ = enable;
		}

		/// <summary>Rest of the count, 1 when full down to 0 at zero.</summary>
		public float GetCountRatio()
		{
			if (time_max <= 0.0f)
			{
				return 0.0f;
			}
			return Mathf.Clamp01(time_count / time_max);
		}

		/// <summary>Part of the count gone, 0 when full up to 1 at zero.</summary>
		public float GetCountRatioMinus()
		{
			if (time_max <= 0.0f)
			{
				return 1.0f;
			}
			return 1.0f - GetCountRatio();
		}

		// Real length of this frame in game frames: 1 for a frame on time (within 1%, so exact
		// counts stay exact) and before the first frame, 2 for a frame that took twice as long.
		static float FrameTimeRate()
		{
			float rate = Time.unscaledDeltaTime * Util.fps;
			if (rate <= 0.0f || Mathf.Abs(rate - 1.0f) < 0.01f)
			{
				return 1.0f;
			}
			return rate;
		}
	}
}
