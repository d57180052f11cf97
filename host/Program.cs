using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace host
{
	// The start: gives the scene table its scenes, creates the boot scene's object with app.DummyScene
	// and runs the frame loop for a number of frames (the first argument, 600 by default), then quits as
	// the engine does (OnApplicationQuit, then every object destroyed: the game saves in OnDestroy).
	// With "--play [file]" the frames follow a player's input instead, a command a line from the file or
	// from standard input (see Play).
	public static class Program
	{
		public static void Main(string[] args)
		{
			Scenes.Register();
			new GameObject("DummyScene").AddComponent<app.DummyScene>();
			if(args.Length > 0 && args[0] == "--play")
			{
				var input = args.Length > 1 ? new StreamReader(args[1]) : Console.In;
				for(string line; (line = input.ReadLine()) != null && !Application.isQuitting;)
				{
					Play(line.Trim());
				}
			}
			else
			{
				int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
				Frames(frames);
			}
			string game_scene = app.GameManager.instance_ != null ? app.GameManager.NowScene.ToString() : "none";
			Console.WriteLine("[host] stopped after " + Time.frameCount + " frames; scene: " + SceneManager.GetActiveScene().name + "; game scene: " + game_scene);
			Engine.Run(() =>
			{
				Engine.Broadcast("OnApplicationQuit");
				Engine.Reset();
			});
		}

		static void Frames(int count)
		{
			for(int i = 0; i < count && !Application.isQuitting; ++i)
			{
				Engine.RunFrame();
			}
		}

		// A player's command:
		//   frames N             runs N frames
		//   until SCENE [N]      runs until the game shows that scene (SceneTags name), at most N frames (600)
		//   tap PATH [N]         taps the shown button or toggle whose object path ends with PATH (the Nth from 0
		//                        of those, in the order they were made, when several have that path)
		//   drag X1 Y1 X2 Y2     a finger drags on the screen (pixels) from one point to the other and lifts
		//   fingers N            N fingers touch the screen for a frame and lift the next (three: the debug menu)
		//   key KEY              presses a key for a frame (Escape: the back key)
		//   open SCENE           opens a scene beside the shown ones, as the editor does with one no code loads
		//                        (DebugMenu, AssetDownload, AssetUpload)
		//   look                 prints the buttons, toggles and fields that can be tapped, the texts and numbers
		//                        shown and the time scale when the game has stopped time
		// "#" starts a comment.
		static void Play(string line)
		{
			var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if(words.Length == 0 || words[0].StartsWith("#"))
			{
				return;
			}
			Console.WriteLine("[player] " + line);
			switch(words[0])
			{
			case "frames":
				Frames(int.Parse(words[1]));
				break;
			case "until":
				var tag = (app.SceneTags)Enum.Parse(typeof(app.SceneTags), words[1]);
				if(!Scenes.RunUntilScene(tag, words.Length > 2 ? int.Parse(words[2]) : 600))
				{
					Console.WriteLine("[player] " + words[1] + " not reached");
				}
				break;
			case "tap":
				Tap(line.Substring(line.IndexOf(' ') + 1).Trim());
				break;
			case "drag":
				var p = words.Skip(1).Select(float.Parse).ToArray();
				Drag(new Vector2(p[0], p[1]), new Vector2(p[2], p[3]));
				break;
			case "fingers":
				var fingers = Enumerable.Range(0, int.Parse(words[1])).Select(i => new Touch { fingerId = i, position = new Vector2(100 * (i + 1), 100), phase = TouchPhase.Began }).ToArray();
				Input.SetTouches(fingers);
				Engine.RunFrame();
				Input.SetTouches(fingers.Select(t => { t.phase = TouchPhase.Ended; return t; }).ToArray());
				Engine.RunFrame();
				Input.SetTouches();
				Engine.RunFrame();
				break;
			case "open":
				SceneManager.LoadScene(words[1], LoadSceneMode.Additive);
				Frames(2);
				break;
			case "key":
				var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]);
				Input.SetKey(key, true);
				Engine.RunFrame();
				Input.SetKey(key, false);
				Engine.RunFrame();
				break;
			case "look":
				Look();
				break;
			default:
				Console.WriteLine("[player] unknown command");
				break;
			}
		}

		static void Tap(string path)
		{
			int index = -1;
			var words = path.Split(' ');
			if(words.Length == 2 && int.TryParse(words[1], out index))
			{
				path = words[0];
			}
			var target = Scenes.Tappable(path);
			if(index < 0 ? target.Length != 1 : index >= target.Length)
			{
				Console.WriteLine("[player] " + (target.Length == 0 ? "nothing to tap at " : "more than one object at ") + path);
				return;
			}
			Scenes.Tap(target[Math.Max(index, 0)]);
			Engine.RunFrame();
		}

		// A finger down, moved over 3 frames, held a frame and lifted.
		static void Drag(Vector2 from, Vector2 to)
		{
			const int STEPS = 3;
			var last = from;
			Input.SetTouches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began });
			Engine.RunFrame();
			for(int i = 1; i <= STEPS; ++i)
			{
				var pos = Vector2.Lerp(from, to, (float)i / STEPS);
				Input.SetTouches(new Touch { fingerId = 0, position = pos, deltaPosition = pos - last, phase = TouchPhase.Moved });
				last = pos;
				Engine.RunFrame();
			}
			Input.SetTouches(new Touch { fingerId = 0, position = to, phase = TouchPhase.Ended });
			Engine.RunFrame();
			Input.SetTouches();
			Engine.RunFrame();
		}

		static void Look()
		{
			foreach(var s in Scenes.Tappable("").Where(s => s is Button || s is Toggle || s is InputField))
			{
				var toggle = s as Toggle;
				var field = s as InputField;
				Console.WriteLine("  [" + (toggle != null ? (toggle.isOn ? "x" : " ") : field != null ? "field \"" + field.text + "\"" : "button") + "] " + Scenes.PathOf(s.transform));
			}
			foreach(var text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)))
			{
				Console.WriteLine("  \"" + text.text.Replace("\n", " ") + "\" " + Scenes.PathOf(text.transform));
			}
			foreach(var number in UnityEngine.Object.FindObjectsOfType<app.NumberText>().Where(n => n.isActiveAndEnabled))
			{
				Console.WriteLine("  " + number.Value + " " + Scenes.PathOf(number.transform));
			}
			if(Time.timeScale != 1.0f)
			{
				Console.WriteLine("  time scale " + Time.timeScale);
			}
		}
	}
}
