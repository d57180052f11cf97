// Stand-in for the Unity engine: AssetBundle (the names of its assets) and Caching (the engine's download cache; this stand-in keeps none).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		private List<string> asset_names_;

		/// <summary>
		/// A bundle holding assets of these paths (built by the host or a test, not an engine API).
		/// </summary>
		public AssetBundle(params string[] asset_names)
		{
			asset_names_ = new List<string>(asset_names);
		}

		public string[] GetAllAssetNames()
		{
			return asset_names_.ToArray();
		}
	}

	/// <summary>
	/// The engine's cache of downloaded bundles. Nothing downloads into it here, so it is always
	/// ready and empty.
	/// </summary>
	public static class Caching
	{
		public static bool ready { get { return true; } }
		public static bool enabled { get { return true; } }

		public static bool CleanCache()
		{
			// nothing is cached, so nothing to delete
			return true;
		}
	}
}
