// Stand-in for the Unity engine: Component and Behaviour.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		GameObject game_object_;

		internal virtual void Attach(GameObject go)
		{
			game_object_ = go;
		}

		// A component's name is its GameObject's.
		public override string name
		{
			get { return game_object_ == null ? base.name : game_object_.name; }
			set
			{
				if(game_object_ == null)
				{
					base.name = value;
				}
				else
				{
					game_object_.name = value;
				}
			}
		}

		public GameObject gameObject
		{
			get { return game_object_; }
		}

		public Transform transform
		{
			get { return game_object_.transform; }
		}

		public string tag
		{
			get { return game_object_.tag; }
			set { game_object_.tag = value; }
		}

		public bool CompareTag(string t)
		{
			return game_object_.CompareTag(t);
		}

		public T GetComponent<T>()
		{
			return game_object_.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return game_object_.GetComponent(type);
		}

		public Component GetComponent(string type)
		{
			return game_object_.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return game_object_.GetComponents<T>();
		}

		public void GetComponents<T>(System.Collections.Generic.List<T> results)
		{
			game_object_.GetComponents(results);
		}

		public T GetComponentInChildren<T>()
		{
			return game_object_.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return game_object_.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return game_object_.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return game_object_.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return game_object_.GetComponentInParent<T>();
		}

		public T[] GetComponentsInParent<T>()
		{
			return game_object_.GetComponentsInParent<T>();
		}

		public void SendMessage(string method_name)
		{
			game_object_.SendMessage(method_name);
		}

		public void SendMessage(string method_name, object value)
		{
			game_object_.SendMessage(method_name, value);
		}

		internal override void DestroyNow()
		{
			if(destroyed_)
			{
				return;
			}
			var b = this as MonoBehaviour;
			if(b != null)
			{
				b.OnDestroyed();
			}
			base.DestroyNow();
			if(!(this is Transform) && game_object_ != null)
			{
				game_object_.RemoveComponent(this);
			}
		}
	}

	public class Behaviour : Component
	{
		bool enabled_ = true;

		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if(enabled_ == value)
				{
					return;
				}
				enabled_ = value;
				var b = this as MonoBehaviour;
				if(b != null)
				{
					b.OnEnabledChanged();
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabled_ && gameObject.activeInHierarchy; }
		}
	}
}
