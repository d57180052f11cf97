// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent; listeners run on Invoke).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>
	/// An event with no argument; Invoke runs the listeners the scene or prefab file sets (kept by a copy
	/// made with Instantiate, pointing at the copy's own objects), then those the code added (not copied).
	/// </summary>
	[Serializable]
	public class UnityEvent
	{
		private List<UnityAction> persistent_ = new List<UnityAction>();
		[NonSerialized] private List<UnityAction> listeners_ = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners_.Add(call);
		}

		// Stand-in call (not an engine API): a listener as the scene or prefab file sets it.
		public void AddPersistentListener(UnityAction call)
		{
			persistent_.Add(call);
		}

		public void Invoke()
		{
			// a copy, so a listener may add listeners while the event runs
			foreach (var call in persistent_.ToArray())
			{
				call();
			}
			foreach (var call in listeners_.ToArray())
			{
				call();
			}
		}
	}

	/// <summary>
	/// An event with one argument.
	/// </summary>
	[Serializable]
	public abstract class UnityEvent<T0>
	{
		private List<UnityAction<T0>> persistent_ = new List<UnityAction<T0>>();
		[NonSerialized] private List<UnityAction<T0>> listeners_ = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners_.Add(call);
		}

		// Stand-in call (not an engine API): a listener as the scene or prefab file sets it.
		public void AddPersistentListener(UnityAction<T0> call)
		{
			persistent_.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (var call in persistent_.ToArray())
			{
				call(arg0);
			}
			foreach (var call in listeners_.ToArray())
			{
				call(arg0);
			}
		}
	}
}
