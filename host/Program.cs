using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace host
{
	// The start: gives the scene table its scenes, creates the boot scene's object with app.DummyScene
	// and runs the frame loop for a number of frames (the first argument, 600 by default).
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
			Console.WriteLine("[host] stopped after " + Time.frameCount + " frames; scene: " + SceneManager.GetActiveScene().name);
		}
	}
}
