// Stand-in for the Unity engine: ScriptableObject, a data object that lives outside the scene.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			var obj = (T)Activator.CreateInstance(typeof(T), true);
			obj.name = typeof(T).Name;
			return obj;
		}
	}
}
