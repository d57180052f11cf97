using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using app;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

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

		// The network's static state as a new process starts with it (no login, no server time, no version dialog).
		public static void NewProcess()
		{
			const BindingFlags ANY = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			typeof(NetworkManager).GetProperty("LoggedIn").SetValue(null, false);
			typeof(NetworkManager).GetProperty("Logining").SetValue(null, false);
			typeof(NetworkManager).GetField("servertime_", ANY).SetValue(null, null);
			typeof(NetworkManager).GetField("servertime_making_", ANY).SetValue(null, false);
			typeof(VersionChecker).GetField("dialog_open_", ANY).SetValue(null, false);
			VersionChecker.SetEnable(true);
		}

		// ---- a player's taps ----

		// A tap on a shown button or toggle the scene holds (a toggle flips): its listeners run, then `frames`.
		public static void Tap(Selectable target, int frames = 1)
		{
			Assert.True(target.isActiveAndEnabled && target.interactable, host.Scenes.PathOf(target.transform) + " can't be tapped");
			host.Scenes.Tap(target);
			Engine.RunFrames(frames);
		}

		// The back key pressed and let go.
		public static void PressBack()
		{
			Input.SetKey(KeyCode.Escape, true);
			Engine.RunFrame();
			Input.SetKey(KeyCode.Escape, false);
			Engine.RunFrames(2);
		}

		// A tap on the one shown button or toggle whose path ends with `path`, as a player names it.
		public static void Tap(string path, int frames = 1)
		{
			Tap(Assert.Single(host.Scenes.Tappable(path)), frames);
		}

		// A tap on the button or toggle of a script's field.
		public static void Tap(object ui, string field, int frames = 1)
		{
			Tap(Field<Component>(ui, field).GetComponent<Selectable>(), frames);
		}

		// A dialog's decide button (its first), then `frames`.
		public static void Decide(ConfrimationUI dialog, int frames = 3)
		{
			Assert.True(dialog.Enable);
			Tap(dialog.transform.Find("Button").GetComponent<Button>(), frames);
		}

		// ---- the stage select ----

		// The program from the start on a save prepared once the set-up has read it (the introductions seen, then
		// `prepare`), changed to the stage select; a few frames on.
		public static StageSelectScene StageSelect(Action<PlayDataParam> prepare = null)
		{
			DeleteSaves();
			StageSelectScene.ResetLastPlayStage();
			Assert.True(host.Scenes.BootTo(SceneTags.StageSelect, () =>
			{
				IntroductionsSeen();
				if(prepare != null)
				{
					prepare(PlayData);
				}
				SaveGame();
			}));
			Engine.RunFrames(5);
			return StageSelectScene.instance_;
		}

		// The character-create and rescue introductions seen (the map prompts neither), the next rescue an hour away.
		public static void IntroductionsSeen()
		{
			PlayData.TutorialFlag |= (1u << (int)Tutorials.CharaCreate) | (1u << (int)Tutorials.Rescue);
			var rescue = typeof(GameManager).Assembly.GetType("app.RescueManager").GetProperty("RescueInfo").GetValue(null);
			rescue.GetType().GetProperty("RestAppearTick").SetValue(rescue, TimeSpan.FromHours(1).Ticks);
		}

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
