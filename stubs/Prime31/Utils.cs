// Stand-in for Prime31's plug-in helpers: Utils.logObject, writing an object (a list item by item) to the log.
using System.Collections;
using System.Text;
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj)
		{
			Debug.Log(Describe(obj));
		}

		static string Describe(object obj)
		{
			if(obj == null)
			{
				return "null";
			}
			if(obj is string)
			{
				return (string)obj;
			}
			var map = obj as IDictionary;
			if(map != null)
			{
				var text = new StringBuilder("{");
				foreach(DictionaryEntry entry in map)
				{
					text.Append(text.Length > 1 ? ", " : " ").Append(entry.Key).Append(": ").Append(Describe(entry.Value));
				}
				return text.Append(" }").ToString();
			}
			var list = obj as IEnumerable;
			if(list != null)
			{
				var text = new StringBuilder("[");
				foreach(var item in list)
				{
					text.Append(text.Length > 1 ? ", " : " ").Append(Describe(item));
				}
				return text.Append(" ]").ToString();
			}
			return obj.ToString();
		}
	}
}
