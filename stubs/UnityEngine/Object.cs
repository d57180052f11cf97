// Stand-in for the Unity engine: Object, with the engine's null rules, cloning and destroying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed_;
		static int next_id_ = 1;
		readonly int instance_id_ = next_id_++;

		public virtual string name { get; set; }

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed_;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if(an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			var o = other as Object;
			if(o == null && other != null && !(other is Object))
			{
				return false;
			}
			return this == o;
		}

		public override int GetHashCode()
		{
			return instance_id_;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// ---- Instantiate ----------------------------------------------------------

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Instantiate(original, position, rotation, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			var clone = Clone(original, parent, false);
			var t = TransformOf(clone);
			if(t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			Activate(clone);
			return clone;
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Instantiate(original, parent, false);
		}

		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
		{
			var clone = Clone(original, parent, worldPositionStays);
			Activate(clone);
			return clone;
		}

		public static Object Instantiate(Object original)
		{
			var clone = Clone(original, null, true);
			Activate(clone);
			return clone;
		}

		static Transform TransformOf(Object o)
		{
			if(o is GameObject)
			{
				return ((GameObject)o).transform;
			}
			if(o is Component)
			{
				return ((Component)o).transform;
			}
			return null;
		}

		static void Activate(Object clone)
		{
			var go = clone is GameObject ? (GameObject)clone : (clone is Component ? ((Component)clone).gameObject : null);
			if(go != null)
			{
				go.RefreshActive(false);
			}
		}

		static Object Clone(Object original, Transform parent, bool worldPositionStays)
		{
			if(IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			if(original is GameObject || original is Component)
			{
				var src_go = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
				var map = new Dictionary<Object, Object>();
				var root = CloneHierarchy(src_go, map);
				root.name = src_go.name + "(Clone)";
				foreach(var pair in map.ToArray())
				{
					if(pair.Key is Component && !(pair.Key is Transform))
					{
						CopySerialized(pair.Key, pair.Value, map);
					}
				}
				if(parent != null)
				{
					root.transform.SetParent(parent, worldPositionStays);
				}
				return original is GameObject ? root : map[original];
			}
			// Anything but a GameObject or Component gets only a shallow memberwise copy here, so
			// its arrays, lists and other referenced objects stay shared with the original,
			// whereas the engine copies such an object's serialized fields into a new instance of
			// its own.
			var copy = (Object)original.MemberwiseCloneObject();
			copy.destroyed_ = false;
			copy.name = original.name + "(Clone)";
			return copy;
		}

		internal object MemberwiseCloneObject()
		{
			var copy = (Object)MemberwiseClone();
			typeof(Object).GetField("instance_id_", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, next_id_++);
			return copy;
		}

		static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, true);
			go.layer = src.layer;
			go.tag = src.tag;
			go.active_self_ = src.active_self_;
			map[src] = go;
			src.transform.CopyLocalTo(go.transform);
			map[src.transform] = go.transform;
			foreach(var c in src.components_)
			{
				if(c is Transform)
				{
					continue;
				}
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.Attach(go);
				go.components_.Add(nc);
				map[c] = nc;
			}
			foreach(var child in src.transform.children_.ToArray())
			{
				var cgo = CloneHierarchy(child.gameObject, map);
				cgo.transform.SetParentRaw(go.transform);
			}
			return go;
		}

		// Copies what the engine would serialize: public or [SerializeField] fields of the scripts, and every
		// field of the engine's own components; references inside the copied hierarchy point at the copies.
		static void CopySerialized(Object from, Object to, Dictionary<Object, Object> map)
		{
			var b = from as Behaviour;
			if(b != null)
			{
				((Behaviour)to).enabled = b.enabled;
			}
			CopyFields(from, to, map);
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for(var type = from.GetType(); type != null && type != typeof(object); type = type.BaseType)
			{
				if(type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component) || type == typeof(Object) || type == typeof(Transform))
				{
					break;
				}
				bool engine_type = type.Namespace != null && type.Namespace.StartsWith("UnityEngine");
				foreach(var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true) || engine_type;
					if(!serialized || f.IsDefined(typeof(NonSerializedAttribute), false) || (f.IsInitOnly && !engine_type))
					{
						continue;
					}
					f.SetValue(to, DeepCopy(f.GetValue(from), map));
				}
			}
		}

		static object DeepCopy(object v, Dictionary<Object, Object> map)
		{
			if(v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
			{
				return v;
			}
			if(v is Object)
			{
				Object mapped;
				return map.TryGetValue((Object)v, out mapped) ? mapped : v;
			}
			// A delegate in a copied field is kept, rebound to the copy of its target when that
			// target lies inside the cloned hierarchy, whereas the engine does not serialize
			// delegates, so its clone keeps whatever its constructor set.
			if(v is Delegate)
			{
				var d = (Delegate)v;
				Object target;
				if(d.Target is Object && map.TryGetValue((Object)d.Target, out target))
				{
					return Delegate.CreateDelegate(d.GetType(), target, d.Method);
				}
				return v;
			}
			var type = v.GetType();
			if(type.IsArray)
			{
				var arr = (Array)((Array)v).Clone();
				for(int i = 0; i < arr.Length; ++i)
				{
					arr.SetValue(DeepCopy(arr.GetValue(i), map), i);
				}
				return arr;
			}
			if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach(var e in (IList)v)
				{
					list.Add(DeepCopy(e, map));
				}
				return list;
			}
			if(type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false))
			{
				return v;
			}
			var copy = Activator.CreateInstance(type, true);
			CopyFields(v, copy, map);
			return copy;
		}

		// ---- Destroy --------------------------------------------------------------

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0.0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if(IsNull(obj))
			{
				return;
			}
			Engine.QueueDestroy(obj, t);
		}

		internal virtual void DestroyNow()
		{
			destroyed_ = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var t = TransformOf(target);
			if(t != null)
			{
				SceneManagement.SceneManager.MoveToDontDestroy(t.root.gameObject);
			}
		}

		// ---- Find -----------------------------------------------------------------

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach(var go in Engine.AllGameObjects())
			{
				if(!go.activeInHierarchy)
				{
					continue;
				}
				if(type.IsAssignableFrom(typeof(GameObject)))
				{
					found.Add(go);
				}
				foreach(var c in go.components_)
				{
					if(type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			return found.ToArray();
		}
	}
}
