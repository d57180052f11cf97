// Stand-in for the Unity engine: MonoBehaviour, its messages (found by reflection) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken_;
		internal bool started_;
		internal readonly List<Coroutine> coroutines_ = new List<Coroutine>();

		static readonly Dictionary<string, MethodInfo> methods_ = new Dictionary<string, MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo m;
			if(methods_.TryGetValue(key, out m))
			{
				return m;
			}
			for(var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
					.OrderBy(x => x.GetParameters().Length).FirstOrDefault();
				if(m != null)
				{
					break;
				}
			}
			methods_[key] = m;
			return m;
		}

		internal bool HasMessage(string name)
		{
			return FindMethod(GetType(), name) != null;
		}

		// Calls a message if this script has it; an exception is logged and the engine goes on.
		internal object CallMessage(string name, object arg = null)
		{
			var m = FindMethod(GetType(), name);
			if(m == null)
			{
				return null;
			}
			try
			{
				var ret = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg });
				if(ret is IEnumerator && gameObject.activeInHierarchy)
				{
					StartCoroutine((IEnumerator)ret);
				}
				return ret;
			}
			catch(TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return null;
		}

		internal void OnBecameActive()
		{
			if(!awoken_)
			{
				awoken_ = true;
				Engine.AddBehaviour(this);
				CallMessage("Awake");
			}
			if(enabled && !destroyed_)
			{
				CallMessage("OnEnable");
			}
		}

		internal void OnBecameInactive()
		{
			if(awoken_ && enabled)
			{
				CallMessage("OnDisable");
			}
			StopAllCoroutines();
		}

		internal void OnEnabledChanged()
		{
			if(gameObject == null || !gameObject.active_in_hierarchy_ || !awoken_)
			{
				return;
			}
			CallMessage(enabled ? "OnEnable" : "OnDisable");
		}

		internal void OnDestroyed()
		{
			if(awoken_)
			{
				CallMessage("OnDestroy");
			}
			StopAllCoroutines();
			CancelInvoke();
		}

		// ---- Coroutines -----------------------------------------------------------

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if(routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if(!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			coroutines_.Add(c);
			Engine.AddCoroutine(c);
			c.Advance();
			return c;
		}

		public Coroutine StartCoroutine(string method_name)
		{
			return StartCoroutine(method_name, null);
		}

		public Coroutine StartCoroutine(string method_name, object value)
		{
			var m = FindMethod(GetType(), method_name);
			if(m == null)
			{
				Debug.LogError("Coroutine '" + method_name + "' couldn't be started!");
				return null;
			}
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			var c = StartCoroutine(routine);
			if(c != null)
			{
				c.method_name_ = method_name;
			}
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if(routine != null)
			{
				routine.Stop();
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach(var c in coroutines_.ToArray())
			{
				if(c.root_ == routine)
				{
					c.Stop();
				}
			}
		}

		public void StopCoroutine(string method_name)
		{
			foreach(var c in coroutines_.ToArray())
			{
				if(c.method_name_ == method_name)
				{
					c.Stop();
				}
			}
		}

		public void StopAllCoroutines()
		{
			foreach(var c in coroutines_.ToArray())
			{
				c.Stop();
			}
		}

		// ---- Invoke ---------------------------------------------------------------

		public void Invoke(string method_name, float time)
		{
			Engine.AddInvoke(this, method_name, time, -1.0f);
		}

		public void CancelInvoke()
		{
			Engine.CancelInvoke(this, null);
		}

		public void CancelInvoke(string method_name)
		{
			Engine.CancelInvoke(this, method_name);
		}

		public bool IsInvoking(string method_name)
		{
			return Engine.IsInvoking(this, method_name);
		}
	}
}
