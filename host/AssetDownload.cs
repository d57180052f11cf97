using UnityEngine;

namespace host
{
	public static partial class Scenes
	{
		static void BuildAssetDownload(GameObject root, Component script)
		{
		}

		static void RegisterAssetDownloadPrefabs()
		{
		}
	}
}
