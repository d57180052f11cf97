using UnityEngine;

namespace host
{
	public static partial class Scenes
	{
		static void BuildMainGame(GameObject root, Component script)
		{
		}

		static void RegisterMainGamePrefabs()
		{
		}
	}
}
