// Stand-in for the Unity engine: scenes and SceneManager over a scene table that the host or a test fills
// (each scene name with the code that builds its objects, as the scene file would hold them).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1,
	}

	internal sealed class SceneData
	{
		public string name;
		public bool loaded;
	}

	public struct Scene
	{
		internal SceneData data_;

		internal Scene(SceneData data)
		{
			data_ = data;
		}

		public string name
		{
			get { return data_ == null ? null : data_.name; }
		}

		public bool isLoaded
		{
			get { return data_ != null && data_.loaded; }
		}

		public GameObject[] GetRootGameObjects()
		{
			var self = data_;
			return Engine.AllGameObjects().Where(go => go.transform.parent == null && go.scene_.data_ == self).ToArray();
		}

		public static bool operator ==(Scene a, Scene b)
		{
			return a.data_ == b.data_;
		}

		public static bool operator !=(Scene a, Scene b)
		{
			return a.data_ != b.data_;
		}

		public override bool Equals(object other)
		{
			return other is Scene && this == (Scene)other;
		}

		public override int GetHashCode()
		{
			return data_ == null ? 0 : data_.GetHashCode();
		}
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> table_ = new Dictionary<string, Action>();
		static readonly List<SceneData> loaded_ = new List<SceneData>();
		static readonly List<Action> pending_ = new List<Action>();
		static SceneData active_;
		static SceneData building_;
		static SceneData dont_destroy_;

		// The scene table: the name the code loads and what builds that scene's objects.
		public static void AddScene(string name, Action build)
		{
			table_[name] = build;
		}

		public static void ClearScenes()
		{
			table_.Clear();
		}

		internal static void Reset()
		{
			loaded_.Clear();
			pending_.Clear();
			active_ = null;
			building_ = null;
			dont_destroy_ = null;
		}

		internal static Scene SceneForNewObject()
		{
			if(building_ != null)
			{
				return new Scene(building_);
			}
			if(active_ == null)
			{
				active_ = new SceneData { name = "", loaded = true };
				loaded_.Add(active_);
			}
			return new Scene(active_);
		}

		internal static void MoveToDontDestroy(GameObject root)
		{
			if(dont_destroy_ == null)
			{
				dont_destroy_ = new SceneData { name = "DontDestroyOnLoad", loaded = true };
			}
			root.scene_ = new Scene(dont_destroy_);
		}

		internal static void DetachRoot(GameObject go)
		{
		}

		public static Scene GetActiveScene()
		{
			return SceneForNewObject();
		}

		public static bool SetActiveScene(Scene scene)
		{
			if(scene.data_ == null || !scene.data_.loaded)
			{
				return false;
			}
			active_ = scene.data_;
			return true;
		}

		public static Scene GetSceneByName(string name)
		{
			return new Scene(loaded_.FirstOrDefault(s => s.name == name));
		}

		// Loads on the next frame, as the engine does.
		public static void LoadScene(string name)
		{
			LoadScene(name, LoadSceneMode.Single);
		}

		public static void LoadScene(string name, LoadSceneMode mode)
		{
			pending_.Add(() => Load(name, mode));
		}

		// Loads over a later frame; the operation is done once the scene's objects are awake.
		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			pending_.Add(() =>
			{
				op.progress = 0.9f;
				pending_.Add(() =>
				{
					Load(name, mode);
					op.progress = 1.0f;
					op.isDone = true;
				});
			});
			return op;
		}

		public static AsyncOperation LoadSceneAsync(string name)
		{
			return LoadSceneAsync(name, LoadSceneMode.Single);
		}

		public static bool UnloadScene(string name)
		{
			var data = loaded_.FirstOrDefault(s => s.name == name);
			if(data == null)
			{
				return false;
			}
			Unload(data);
			return true;
		}

		static void Unload(SceneData data)
		{
			foreach(var go in new Scene(data).GetRootGameObjects())
			{
				go.DestroyNow();
			}
			data.loaded = false;
			loaded_.Remove(data);
			if(active_ == data)
			{
				active_ = loaded_.FirstOrDefault();
			}
		}

		internal static void ProcessPending()
		{
			var actions = pending_.ToArray();
			pending_.Clear();
			foreach(var a in actions)
			{
				a();
			}
		}

		/// <summary>
		/// Unity raises SceneManager.sceneLoaded after a load, and sceneUnloaded for each scene it
		/// drops; this stub raises no such events.
		/// </summary>
		static void Load(string name, LoadSceneMode mode)
		{
			Action build;
			if(!table_.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			if(mode == LoadSceneMode.Single)
			{
				foreach(var s in loaded_.ToArray())
				{
					Unload(s);
				}
			}
			var data = new SceneData { name = name, loaded = true };
			loaded_.Add(data);
			if(mode == LoadSceneMode.Single || active_ == null)
			{
				active_ = data;
			}
			// Unity writes no log line when a scene loads; this message comes only from the stub.
			Debug.Log("[SceneManager] load " + name + " (" + mode + ")");
			var before = new HashSet<GameObject>(Engine.AllGameObjects());
			building_ = data;
			Engine.Building = true;
			try
			{
				build();
			}
			finally
			{
				Engine.Building = false;
				building_ = null;
			}
			foreach(var go in Engine.AllGameObjects().Where(g => !before.Contains(g) && g.transform.parent == null))
			{
				go.RefreshActive(false);
			}
		}
	}
}
