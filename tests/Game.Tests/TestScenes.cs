using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using app;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests
{
	// What the test files share: serialized fields read and set as a scene file does (host's), the save data
	// and files.
	static class TestScenes
	{
		public static T Field<T>(object o, string name) => host.Scenes.Field<T>(o, name);

		public static T Set<T>(T target, params object[] fields) => host.Scenes.Set(target, fields);

		public static GameObject Go(string name, Transform parent, params Type[] types) => host.Scenes.Go(name, parent, types);

		public static T Add<T>(string name, Transform parent, params Type[] more) where T : Component => host.Scenes.Add<T>(name, parent, more);

		// ---- the save (SaveDataManager) ----

		public static PlayDataParam PlayData
		{
			get { return SaveDataManager.PlayData; }
		}

		// The play data as the save file holds it.
		public static PlayDataParam Saved()
		{
			PlayDataParam data;
			SaveDataManager.LoadPlayData(out data, false, true, false);
			return data;
		}

		// Saves the play data with its diamonds, as a purchase does.
		public static void SaveGame()
		{
			SaveDataManager.Save(false, true);
		}

		// No save files: all that the game writes beside its save, and at the old save's place.
		public static void DeleteSaves()
		{
			foreach(var dir in new[] { SaveDataManager.BASE_PATH, SaveDataManager.OLD_BASE_PATH })
			{
				if(Directory.Exists(dir))
				{
					foreach(var file in Directory.GetFiles(dir))
					{
						File.Delete(file);
					}
				}
			}
		}
	}
}
