// Stand-in for the Unity engine: AudioClip, AudioSource and AudioReverbFilter (no sound is made; a source plays for its clip's length in unscaled time).
namespace UnityEngine
{
	public enum AudioReverbPreset
	{
		Off = 0,
		Generic = 1,
		PaddedCell = 2,
		Room = 3,
		Bathroom = 4,
		Livingroom = 5,
		Stoneroom = 6,
		Auditorium = 7,
		Concerthall = 8,
		Cave = 9,
		Arena = 10,
		Hangar = 11,
		CarpetedHallway = 12,
		Hallway = 13,
		StoneCorridor = 14,
		Alley = 15,
		Forest = 16,
		City = 17,
		Mountains = 18,
		Quarry = 19,
		Plain = 20,
		ParkingLot = 21,
		SewerPipe = 22,
		Underwater = 23,
		Drugged = 24,
		Dizzy = 25,
		Psychotic = 26,
		User = 27
	}

	/// <summary>
	/// A sound's length (a placeholder clip is 0 seconds long).
	/// </summary>
	public sealed class AudioClip : Object
	{
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			var clip = new AudioClip();
			clip.name = name;
			clip.length = frequency > 0 ? (float)lengthSamples / frequency : 0.0f;
			return clip;
		}
	}

	/// <summary>
	/// Plays its clip: it is playing from Play until the clip's length (scaled by pitch) has
	/// passed in unscaled time, or for ever when looping; PlayOneShot sounds count as playing too.
	/// </summary>
	public sealed class AudioSource : Behaviour
	{
		[SerializeField] private float volume_ = 1.0f;
		[SerializeField] private float pitch_ = 1.0f;
		[SerializeField] private int priority_ = 128;

		[System.NonSerialized] private bool playing_;
		[System.NonSerialized] private bool paused_;
		[System.NonSerialized] private float played_;
		[System.NonSerialized] private float started_;
		[System.NonSerialized] private float one_shot_end_ = -1.0f;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }

		public float volume
		{
			get { return volume_; }
			set { volume_ = Mathf.Clamp01(value); }
		}

		public float pitch
		{
			get { return pitch_; }
			set { pitch_ = value; }
		}

		public int priority
		{
			get { return priority_; }
			set { priority_ = Mathf.Clamp(value, 0, 256); }
		}

		public bool isPlaying
		{
			get
			{
				if (one_shot_end_ > Time.unscaledTime)
				{
					return true;
				}
				if (!playing_ || paused_)
				{
					return false;
				}
				if (loop)
				{
					return true;
				}
				float length = clip == null ? 0.0f : clip.length;
				float rate = Mathf.Abs(pitch_);
				if (rate == 0.0f)
				{
					return true;
				}
				if (played_ + (Time.unscaledTime - started_) * rate >= length)
				{
					playing_ = false;
				}
				return playing_;
			}
		}

		public void Play()
		{
			playing_ = true;
			paused_ = false;
			played_ = 0.0f;
			started_ = Time.unscaledTime;
		}

		public void Stop()
		{
			playing_ = false;
			paused_ = false;
			one_shot_end_ = -1.0f;
		}

		public void Pause()
		{
			if (playing_ && !paused_)
			{
				played_ += (Time.unscaledTime - started_) * Mathf.Abs(pitch_);
				paused_ = true;
			}
		}

		public void UnPause()
		{
			if (paused_)
			{
				paused_ = false;
				started_ = Time.unscaledTime;
			}
		}

		/// <summary>
		/// Plays the clip once beside the source's own clip.
		/// </summary>
		public void PlayOneShot(AudioClip clip)
		{
			if (clip == null)
			{
				return;
			}
			float rate = Mathf.Abs(pitch_);
			float end = rate == 0.0f ? float.MaxValue : Time.unscaledTime + clip.length / rate;
			one_shot_end_ = Mathf.Max(one_shot_end_, end);
		}
	}

	public sealed class AudioReverbFilter : Behaviour
	{
		[SerializeField] private AudioReverbPreset reverb_preset_ = AudioReverbPreset.User;

		public AudioReverbPreset reverbPreset
		{
			get { return reverb_preset_; }
			set { reverb_preset_ = value; }
		}
	}
}
