// Stand-in for the Unity engine: ParticleSystem (no particles are made; it plays for its duration in game time, or for ever when looping).
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[SerializeField] private float duration_ = 5.0f;
		[SerializeField] private bool loop_ = true;

		[System.NonSerialized] private bool playing_;
		[System.NonSerialized] private bool paused_;
		[System.NonSerialized] private float started_;
		[System.NonSerialized] private float simulated_;

		/// <summary>
		/// The system's values as its prefab would hold them.
		/// </summary>
		public float duration
		{
			get { return duration_; }
			set { duration_ = value; }
		}

		public bool loop
		{
			get { return loop_; }
			set { loop_ = value; }
		}

		public bool isPlaying
		{
			get
			{
				if (playing_ && !loop_ && simulated_ + (Time.time - started_) >= duration_)
				{
					playing_ = false;
				}
				return playing_;
			}
		}

		/// <summary>
		/// Starts this system and the ones below it.
		/// </summary>
		public void Play()
		{
			foreach (var system in GetComponentsInChildren<ParticleSystem>())
			{
				system.PlayOne();
			}
		}

		private void PlayOne()
		{
			if (isPlaying)
			{
				return;
			}
			if (!paused_)
			{
				simulated_ = 0.0f;
			}
			// a paused system goes on from where it stopped
			playing_ = true;
			paused_ = false;
			started_ = Time.time;
		}

		/// <summary>
		/// Stops this system and the ones below it.
		/// </summary>
		public void Stop()
		{
			foreach (var system in GetComponentsInChildren<ParticleSystem>())
			{
				system.playing_ = false;
				system.paused_ = false;
			}
		}

		/// <summary>
		/// Removes the living particles; this stand-in makes none, so there is nothing to remove.
		/// </summary>
		public void Clear()
		{
		}

		/// <summary>
		/// Runs the system `t` seconds further (from the start when `restart`) and pauses it there,
		/// with the systems below it when `withChildren`.
		/// </summary>
		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (var system in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
			{
				system.playing_ = false;
				system.paused_ = true;
				system.simulated_ = restart ? t : system.simulated_ + t;
			}
		}
	}
}
