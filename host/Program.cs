using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace host
{
	// The start: gives the scene table its scenes, creates the boot scene's object with app.DummyScene
	// and runs the frame loop for a number of frames (the first argument, 600 by default), then quits as
	// the engine does (OnApplicationQuit, then every object destroyed: the game saves in OnDestroy).
	public static class Program
	{
		public static void Main(string[] args)
		{
			int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
			Scenes.Register();
			new GameObject("DummyScene").AddComponent<app.DummyScene>();
			for(int i = 0; i < frames && !Application.isQuitting; ++i)
			{
				Engine.RunFrame();
			}
			string game_scene = app.GameManager.instance_ != null ? app.GameManager.NowScene.ToString() : "none";
			Console.WriteLine("[host] stopped after " + Time.frameCount + " frames; scene: " + SceneManager.GetActiveScene().name + "; game scene: " + game_scene);
			Engine.Run(() =>
			{
				Engine.Broadcast("OnApplicationQuit");
				Engine.Reset();
			});
		}
	}
}
