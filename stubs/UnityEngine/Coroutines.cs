// Stand-in for the Unity engine: coroutines and what they wait for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds_;

		public WaitForSeconds(float seconds)
		{
			seconds_ = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal System.Action complete_action_;

		public bool isDone { get; internal set; }

		public float progress { get; internal set; }

		public bool allowSceneActivation { get; set; } = true;

		public int priority { get; set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner_;
		internal readonly IEnumerator root_;
		internal string method_name_;
		readonly Stack<IEnumerator> stack_ = new Stack<IEnumerator>();
		object wait_;
		int wait_frame_;
		float wait_until_;
		internal bool done_;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			owner_ = owner;
			root_ = routine;
			stack_.Push(routine);
		}

		internal void Stop()
		{
			done_ = true;
			owner_.coroutines_.Remove(this);
		}

		internal bool WaitsForEndOfFrame
		{
			get { return wait_ is WaitForEndOfFrame; }
		}

		// True when what the coroutine waits for is over.
		internal bool Ready(bool end_of_frame)
		{
			if(done_)
			{
				return false;
			}
			if(wait_ is WaitForEndOfFrame)
			{
				return end_of_frame;
			}
			if(end_of_frame)
			{
				return false;
			}
			// WaitForFixedUpdate counts here as a one-frame wait, resumed in the pass after
			// Update, while Unity resumes it after the next physics step, which may come several
			// times in a frame or not at all.
			if(wait_ == null || wait_ is WaitForFixedUpdate)
			{
				return Time.frameCount > wait_frame_;
			}
			if(wait_ is WaitForSeconds)
			{
				return Time.time >= wait_until_;
			}
			if(wait_ is Coroutine)
			{
				return ((Coroutine)wait_).done_;
			}
			if(wait_ is AsyncOperation)
			{
				return ((AsyncOperation)wait_).isDone;
			}
			// Any other yielded object with a bool isDone property is polled until it is true;
			// Unity makes no such check and resumes after one frame.
			var prop = wait_.GetType().GetProperty("isDone");
			if(prop != null && prop.PropertyType == typeof(bool))
			{
				return (bool)prop.GetValue(wait_);
			}
			return Time.frameCount > wait_frame_;
		}

		// Runs the coroutine up to its next yield.
		internal void Advance()
		{
			while(!done_)
			{
				var top = stack_.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch(System.Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if(done_)
				{
					return;
				}
				if(!more)
				{
					stack_.Pop();
					if(stack_.Count == 0)
					{
						Stop();
						return;
					}
					continue;
				}
				var y = top.Current;
				if(y is IEnumerator)
				{
					stack_.Push((IEnumerator)y);
					continue;
				}
				wait_ = y;
				wait_frame_ = Time.frameCount;
				if(y is WaitForSeconds)
				{
					wait_until_ = Time.time + ((WaitForSeconds)y).seconds_;
				}
				return;
			}
		}
	}
}
