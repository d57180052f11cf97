using System;
using app;
using UnityEngine;
using UnityEngine.UI;

namespace host
{
	// The prefabs and art the code loads through Resources, as the project's asset folders hold them: plain
	// objects under an inactive holder kept across scene loads (a prefab gets no messages), blank art.
	public static partial class Scenes
	{
		static Transform prefabs_;

		static void RegisterPrefabs()
		{
			var holder = new GameObject("Prefabs");
			holder.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(holder);
			prefabs_ = holder.transform;
			RegisterNumberArt();
			RegisterStageSelectPrefabs();
			RegisterMainGamePrefabs();
			RegisterCharaCreatePrefabs();
		}

		// The digit image prefab and digit sprites that NumberText loads.
		static void RegisterNumberArt()
		{
			Resources.Register(NumberSprites.IMAGE_PREFAB_PATH, Go("NumberTextImage", prefabs_, typeof(Image)).transform);
			foreach(NumberTextDef.Type type in Enum.GetValues(typeof(NumberTextDef.Type)))
			{
				for(int i = 0; i < 10; ++i)
				{
					Resources.Register(NumberSprites.SPRITE_ROOT + type + "/" + i, Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.zero));
				}
			}
		}

		// A UI object (RectTransform) under the parent, with these components.
		public static GameObject Go(string name, Transform parent, params Type[] types)
		{
			var go = new GameObject(name);
			go.AddComponent<RectTransform>();
			go.transform.SetParent(parent, false);
			foreach(var t in types)
			{
				go.AddComponent(t);
			}
			return go;
		}

		public static T Add<T>(string name, Transform parent, params Type[] more) where T : Component
		{
			var go = Go(name, parent, more);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		// Sets serialized fields (name, value pairs), as the scene or prefab file does.
		public static T Set<T>(T target, params object[] fields)
		{
			for(int i = 0; i < fields.Length; i += 2)
			{
				SetField(target, (string)fields[i], fields[i + 1]);
			}
			return target;
		}
	}
}
