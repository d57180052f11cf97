// Stand-in for the Unity engine: Resources (text data from src/Resources copied beside the program;
// prefabs only where the host or a test registers one; missing art is a blank placeholder) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] bytes_;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			bytes_ = Encoding.UTF8.GetBytes(text);
		}

		internal TextAsset(byte[] bytes)
		{
			bytes_ = bytes;
		}

		public byte[] bytes
		{
			get { return bytes_; }
		}

		public string text
		{
			get
			{
				using(var reader = new StreamReader(new MemoryStream(bytes_), Encoding.UTF8, true))
				{
					return reader.ReadToEnd();
				}
			}
		}

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		static readonly string[] TEXT_EXTENSIONS = { ".txt", ".json", ".bytes", ".csv", ".xml" };
		static readonly Dictionary<string, Object> registered_ = new Dictionary<string, Object>();

		// What a scene or asset would hold at a path (a prefab), handed in by the host or a test.
		public static void Register(string path, Object asset)
		{
			registered_[path] = asset;
		}

		public static void ClearRegistered()
		{
			registered_.Clear();
		}

		static string FilePath(string path)
		{
			var root = Path.Combine(AppContext.BaseDirectory, "Resources");
			return TEXT_EXTENSIONS.Select(ext => Path.Combine(root, path + ext)).FirstOrDefault(File.Exists);
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type type)
		{
			Object asset;
			if(registered_.TryGetValue(path, out asset) && type.IsInstanceOfType(asset))
			{
				return asset;
			}
			if(type.IsAssignableFrom(typeof(TextAsset)))
			{
				var file = FilePath(path);
				if(file != null)
				{
					return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
				}
				return null;
			}
			return Placeholder(path, type);
		}

		// A blank placeholder for art (sprites, textures, sounds, materials); prefabs are not made.
		static Object Placeholder(string path, Type type)
		{
			if(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				return null;
			}
			var ctor = type.GetConstructor(Type.EmptyTypes);
			if(ctor == null)
			{
				return null;
			}
			var asset = (Object)ctor.Invoke(null);
			asset.name = Path.GetFileName(path);
			return asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return registered_.Where(p => p.Key.StartsWith(path) && p.Value is T).Select(p => (T)p.Value).ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { isDone = true, progress = 1.0f };
		}
	}
}
