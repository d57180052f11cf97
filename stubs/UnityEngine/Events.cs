// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent; listeners run on Invoke).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>
	/// An event with no argument; Invoke runs the listeners in the order they were added. A copy
	/// of its object (Instantiate) starts with none, as code-added listeners are not copied.
	/// </summary>
	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] private List<UnityAction> listeners_ = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners_.Add(call);
		}

		public void Invoke()
		{
			// a copy, so a listener may add listeners while the event runs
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
		[NonSerialized] private List<UnityAction<T0>> listeners_ = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners_.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (var call in listeners_.ToArray())
			{
				call(arg0);
			}
		}
	}
}
