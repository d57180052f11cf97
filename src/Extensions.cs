using LitJson;

namespace app
{
	/// <summary>
	/// Extension methods used across the game.
	/// </summary>
	public static class Extensions
	{
		public static bool IsNullOrEmpty(this string str)
		{
			return string.IsNullOrEmpty(str);
		}

		/// <summary>True when the JSON is an object holding the key (false for null or any other JSON).</summary>
		public static bool HasKey(this JsonData data, string key)
		{
			return data != null && data.IsObject && data.ContainsKey(key);
		}
	}
}
