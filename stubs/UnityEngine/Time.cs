// Stand-in for the Unity engine: Time, moved by the frame loop (a fixed 1/60 s a frame, scaled by timeScale).
namespace UnityEngine
{
	public static class Time
	{
		public const float FRAME = 1.0f / 60.0f;

		public static float timeScale { get; set; } = 1.0f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float fixedDeltaTime { get; set; } = FRAME;
		public static int frameCount { get; private set; }

		internal static void Advance()
		{
			++frameCount;
			unscaledDeltaTime = FRAME;
			deltaTime = FRAME * timeScale;
			time += deltaTime;
			unscaledTime += FRAME;
			// Counts frames rather than real time, unlike Unity's realtimeSinceStartup, which
			// reads the wall clock.
			realtimeSinceStartup += FRAME;
		}

		internal static void Reset()
		{
			timeScale = 1.0f;
			time = 0.0f;
			deltaTime = 0.0f;
			unscaledTime = 0.0f;
			unscaledDeltaTime = 0.0f;
			realtimeSinceStartup = 0.0f;
			frameCount = 0;
		}
	}
}
