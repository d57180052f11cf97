using UnityEngine;

namespace host
{
	public static partial class Scenes
	{
		static void BuildCharaCreate(GameObject root, Component script)
		{
		}

		static void RegisterCharaCreatePrefabs()
		{
		}
	}
}
