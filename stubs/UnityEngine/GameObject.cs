// Stand-in for the Unity engine: GameObject, its components and its active state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components_ = new List<Component>();
		internal bool active_self_ = true;
		internal bool active_in_hierarchy_;
		internal Scene scene_;
		Transform transform_;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
			RefreshActive(false);
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach(var type in components)
			{
				AddComponentRaw(type);
			}
			RefreshActive(false);
		}

		internal GameObject(string name, bool clone)
		{
			this.name = name;
			tag = "Untagged";
			transform_ = new Transform();
			transform_.Attach(this);
			components_.Add(transform_);
			scene_ = SceneManager.SceneForNewObject();
			Engine.Register(this);
		}

		public Transform transform
		{
			get { return transform_; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Takes any int here, while Unity accepts only layers 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get; set; }

		/// <summary>
		/// Takes any string here, while Unity throws when the tag is not defined in the project's
		/// tag list.
		/// </summary>
		public string tag { get; set; }

		public Scene scene
		{
			get { return transform_.root.gameObject.scene_; }
		}

		public bool CompareTag(string t)
		{
			return tag == t;
		}

		public bool activeSelf
		{
			get { return active_self_; }
		}

		public bool activeInHierarchy
		{
			get { return active_self_ && (transform_.parent == null || transform_.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if(active_self_ == value)
			{
				return;
			}
			active_self_ = value;
			RefreshActive(true);
		}

		// Sends Awake/OnEnable/OnDisable to this object and its children whose active state changed.
		internal void RefreshActive(bool recursive_from_change)
		{
			if(destroyed_ || Engine.Building)
			{
				return;
			}
			bool now = activeInHierarchy;
			if(now != active_in_hierarchy_)
			{
				active_in_hierarchy_ = now;
				foreach(var c in components_.ToArray())
				{
					var b = c as MonoBehaviour;
					if(b == null)
					{
						continue;
					}
					if(now)
					{
						b.OnBecameActive();
					}
					else
					{
						b.OnBecameInactive();
					}
				}
			}
			foreach(var child in transform_.children_.ToArray())
			{
				child.gameObject.RefreshActive(recursive_from_change);
			}
		}

		// ---- Components -----------------------------------------------------------

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			var c = AddComponentRaw(type);
			var b = c as MonoBehaviour;
			if(b != null && active_in_hierarchy_ && !Engine.Building)
			{
				b.OnBecameActive();
			}
			return c;
		}

		internal Component AddComponentRaw(Type type)
		{
			foreach(RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach(var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if(rt != null && GetComponent(rt) == null)
					{
						AddComponentRaw(rt);
					}
				}
			}
			if(type == typeof(Transform) || type == typeof(RectTransform))
			{
				if(type == typeof(RectTransform) && !(transform_ is RectTransform))
				{
					var rt = new RectTransform();
					transform_.ReplaceWith(rt);
					components_[components_.IndexOf(transform_)] = rt;
					transform_ = rt;
				}
				return transform_;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			components_.Add(c);
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			components_.Remove(c);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach(var c in components_)
			{
				if(!c.destroyed_ && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			return components_.FirstOrDefault(c => !c.destroyed_ && c.GetType().Name == type);
		}

		public T[] GetComponents<T>()
		{
			return components_.Where(c => !c.destroyed_ && c is T).Cast<T>().ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponents<T>());
		}

		public Component[] GetComponents(Type type)
		{
			return components_.Where(c => !c.destroyed_ && type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentsInChildren(type, false).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if(!includeInactive && !activeInHierarchy)
			{
				return;
			}
			found.AddRange(GetComponents(type));
			foreach(var child in transform_.children_)
			{
				child.gameObject.CollectInChildren(type, includeInactive, found);
			}
		}

		/// <summary>
		/// Walks every parent whether active or not, as GetComponentsInParent below does too, while
		/// Unity by default skips components on inactive objects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for(var t = transform_; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent(typeof(T));
				if(c != null)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInParent<T>()
		{
			var found = new List<T>();
			for(var t = transform_; t != null; t = t.parent)
			{
				found.AddRange(t.gameObject.GetComponents<T>());
			}
			return found.ToArray();
		}

		public void SendMessage(string method_name)
		{
			SendMessage(method_name, null);
		}

		public void SendMessage(string method_name, object value)
		{
			foreach(var c in components_.ToArray())
			{
				var b = c as MonoBehaviour;
				if(b != null)
				{
					b.CallMessage(method_name, value);
				}
			}
		}

		public static GameObject Find(string name)
		{
			if(name.Contains("/"))
			{
				var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach(var go in Engine.AllGameObjects())
				{
					if(go.transform.parent == null && go.name == parts[0] && go.activeInHierarchy)
					{
						var t = go.transform.Find(parts[1]);
						if(t != null && t.gameObject.activeInHierarchy)
						{
							return t.gameObject;
						}
					}
				}
				return null;
			}
			return Engine.AllGameObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}

		internal override void DestroyNow()
		{
			if(destroyed_)
			{
				return;
			}
			foreach(var child in transform_.children_.ToArray())
			{
				child.gameObject.DestroyNow();
			}
			if(active_in_hierarchy_)
			{
				active_in_hierarchy_ = false;
				foreach(var c in components_.ToArray())
				{
					var b = c as MonoBehaviour;
					if(b != null)
					{
						b.OnBecameInactive();
					}
				}
			}
			foreach(var c in components_.ToArray())
			{
				c.DestroyNow();
			}
			if(transform_.parent != null)
			{
				transform_.parent.children_.Remove(transform_);
			}
			base.DestroyNow();
			Engine.Unregister(this);
		}
	}
}
