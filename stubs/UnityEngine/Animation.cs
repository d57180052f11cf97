// Stand-in for the Unity engine: AnimationClip and AnimationEvent (the Animator sends a clip's events as its state plays), Animation and AnimationState (values only, no pose is played).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A clip: its name, length in seconds and the events set on it.
	/// </summary>
	public sealed class AnimationClip : Object
	{
		private List<AnimationEvent> events_ = new List<AnimationEvent>();

		public float length { get; set; }

		public AnimationClip()
		{
			length = 1.0f;
		}

		public AnimationEvent[] events
		{
			get { return events_.ToArray(); }
			set { events_ = new List<AnimationEvent>(value ?? new AnimationEvent[0]); }
		}

		public void AddEvent(AnimationEvent evt)
		{
			events_.Add(evt);
		}
	}

	public sealed class AnimationEvent
	{
		public string functionName { get; set; }
		public float time { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
	}

	/// <summary>
	/// The playing values of one clip inside an Animation.
	/// </summary>
	public sealed class AnimationState
	{
		public AnimationClip clip { get; private set; }
		public string name { get; private set; }
		public float speed { get; set; }

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
			speed = 1.0f;
		}
	}

	/// <summary>
	/// The legacy animation component: its clips by name.
	/// </summary>
	public sealed class Animation : Behaviour
	{
		private List<AnimationState> states_ = new List<AnimationState>();

		public void AddClip(AnimationClip clip, string newName)
		{
			states_.RemoveAll(s => s.name == newName);
			states_.Add(new AnimationState(clip, newName));
		}

		/// <summary>
		/// The state of the clip with that name, or null when the component has none.
		/// </summary>
		public AnimationState this[string name]
		{
			get { return states_.Find(s => s.name == name); }
		}
	}
}
