// Stand-in for the Unity engine: the frame loop (a stand-in call for the host and the tests, not an engine API).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public float time;
			public float repeat;
		}

		static readonly List<GameObject> objects_ = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours_ = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines_ = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes_ = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroys_ = new List<KeyValuePair<Object, float>>();
		static readonly List<Action> later_ = new List<Action>();

		// Frame steps that other parts of the stand-in add (the Animator's step).
		public static event Action FrameSteps;

		// While a scene is being built its objects get no messages; they get them when it is done.
		internal static bool Building { get; set; }

		internal static void Register(GameObject go)
		{
			objects_.Add(go);
		}

		internal static void Unregister(GameObject go)
		{
			objects_.Remove(go);
		}

		internal static IEnumerable<GameObject> AllGameObjects()
		{
			return objects_.Where(go => !go.destroyed_).ToArray();
		}

		internal static void AddBehaviour(MonoBehaviour b)
		{
			behaviours_.Add(b);
		}

		internal static void AddCoroutine(Coroutine c)
		{
			coroutines_.Add(c);
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
		{
			invokes_.Add(new InvokeEntry { target = target, method = method, time = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			invokes_.RemoveAll(e => e.target == (object)target && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return invokes_.Any(e => e.target == (object)target && e.method == method);
		}

		// An answer that an outside service (a stand-in) gives on the next frame, as the SDKs call back later.
		internal static void Later(Action action)
		{
			lock(later_)
			{
				later_.Add(action);
			}
		}

		static void RunLater()
		{
			Action[] actions;
			lock(later_)
			{
				actions = later_.ToArray();
				later_.Clear();
			}
			foreach(var action in actions)
			{
				try
				{
					action();
				}
				catch(Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			destroys_.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		// The main thread's task scheduler: a script's task continuations (ContinueWith) are queued here and
		// run in the frame loop, on the main thread, as the engine's synchronization context does.
		sealed class MainThreadScheduler : TaskScheduler
		{
			readonly Queue<Task> queue_ = new Queue<Task>();

			protected override void QueueTask(Task task)
			{
				lock(queue_)
				{
					queue_.Enqueue(task);
				}
			}

			protected override bool TryExecuteTaskInline(Task task, bool task_was_previously_queued)
			{
				return !task_was_previously_queued && TryExecuteTask(task);
			}

			protected override IEnumerable<Task> GetScheduledTasks()
			{
				lock(queue_)
				{
					return queue_.ToArray();
				}
			}

			public void Run(Action action)
			{
				var task = new Task(action);
				task.RunSynchronously(this);
				if(task.IsFaulted)
				{
					Debug.LogException(task.Exception.InnerException);
				}
				Drain();
			}

			public void Drain()
			{
				while(true)
				{
					Task next;
					lock(queue_)
					{
						if(queue_.Count == 0)
						{
							return;
						}
						next = queue_.Dequeue();
					}
					TryExecuteTask(next);
				}
			}
		}

		static readonly MainThreadScheduler scheduler_ = new MainThreadScheduler();

		// Runs one frame: pending scene loads, Start, FixedUpdate, Update, coroutines, Invoke, animators,
		// LateUpdate, end-of-frame coroutines, deferred destroys. Time moves by 1/60 s times timeScale.
		public static void RunFrame()
		{
			scheduler_.Run(FrameBody);
		}

		// Runs code from outside the frame loop (a test's call) as the main thread does, so the task
		// continuations it starts run in the frame loop.
		public static void Run(Action action)
		{
			scheduler_.Run(action);
		}

		static void FrameBody()
		{
			Time.Advance();
			SceneManager.ProcessPending();
			RunStarts();
			Send("FixedUpdate");
			Send("Update");
			RunCoroutines(false);
			RunInvokes();
			RunLater();
			if(FrameSteps != null)
			{
				FrameSteps();
			}
			RunStarts();
			Send("LateUpdate");
			RunCoroutines(true);
			RunDestroys();
		}

		// Runs frames until the condition holds or the count runs out; true when it held.
		public static bool RunUntil(Func<bool> condition, int max_frames)
		{
			for(int i = 0; i < max_frames; ++i)
			{
				if(condition())
				{
					return true;
				}
				RunFrame();
			}
			return condition();
		}

		public static void RunFrames(int count)
		{
			for(int i = 0; i < count; ++i)
			{
				RunFrame();
			}
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			behaviours_.RemoveAll(b => b.destroyed_);
			return behaviours_.ToArray();
		}

		// A script starts before its first frame's updates; one destroyed before then (at this frame's end) never
		// starts, as with the engine.
		static void RunStarts()
		{
			foreach(var b in Live())
			{
				if(!b.started_ && !b.destroyed_ && b.isActiveAndEnabled && !Going(b))
				{
					b.started_ = true;
					b.CallMessage("Start");
				}
			}
		}

		static bool Going(MonoBehaviour b)
		{
			for(var t = b.transform; t != null; t = t.parent)
			{
				if(destroys_.Exists(d => d.Value <= Time.time && (d.Key == t.gameObject || d.Key == b)))
				{
					return true;
				}
			}
			return false;
		}

		static void Send(string message)
		{
			foreach(var b in Live())
			{
				if(b.started_ && !b.destroyed_ && b.isActiveAndEnabled)
				{
					b.CallMessage(message);
				}
			}
		}

		static void RunCoroutines(bool end_of_frame)
		{
			coroutines_.RemoveAll(c => c.done_);
			foreach(var c in coroutines_.ToArray())
			{
				if(c.Ready(end_of_frame))
				{
					c.Advance();
				}
			}
		}

		static void RunInvokes()
		{
			foreach(var e in invokes_.ToArray())
			{
				if(e.time > Time.time || !invokes_.Contains(e))
				{
					continue;
				}
				if(e.repeat > 0.0f)
				{
					e.time += e.repeat;
				}
				else
				{
					invokes_.Remove(e);
				}
				if(!e.target.destroyed_ && e.target.isActiveAndEnabled)
				{
					e.target.CallMessage(e.method);
				}
			}
		}

		static void RunDestroys()
		{
			foreach(var pair in destroys_.ToArray())
			{
				if(pair.Value <= Time.time)
				{
					destroys_.Remove(pair);
					pair.Key.DestroyNow();
				}
			}
		}

		// Sends a message to every live script, as the engine does for OnApplicationPause and the like.
		public static void Broadcast(string message, object arg = null)
		{
			foreach(var b in Live())
			{
				if(b.isActiveAndEnabled)
				{
					b.CallMessage(message, arg);
				}
			}
		}

		// Destroys every object (the last made first, so a scene loaded later goes before the set-up that
		// it uses, as at the engine's quit) and clears the frame loop, the scenes and the clock.
		public static void Reset()
		{
			Building = false;
			foreach(var go in objects_.ToArray().Reverse())
			{
				if(go.transform.parent == null)
				{
					go.DestroyNow();
				}
			}
			objects_.Clear();
			behaviours_.Clear();
			coroutines_.Clear();
			invokes_.Clear();
			destroys_.Clear();
			later_.Clear();
			SceneManager.Reset();
			Time.Reset();
			Input.Reset();
		}
	}
}
