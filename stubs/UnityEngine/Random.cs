// Stand-in for the Unity engine: Random.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random random_ = new System.Random();

		public static void InitState(int seed)
		{
			random_ = new System.Random(seed);
		}

		public static float value
		{
			get { return (float)random_.NextDouble(); }
		}

		// Float range: min inclusive, max inclusive.
		public static float Range(float min, float max)
		{
			return min + (float)random_.NextDouble() * (max - min);
		}

		// Int range: min inclusive, max exclusive (min when they are equal).
		public static int Range(int min, int max)
		{
			return max <= min ? min : random_.Next(min, max);
		}
	}
}
