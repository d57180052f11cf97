using UnityEngine;

namespace app
{
	/// <summary>
	/// System values the save data holds.
	/// </summary>
	public static class SystemData
	{
		/// <summary>The save data's Language byte (a SystemLanguage).</summary>
		public static class Language
		{
			public const byte KOREAN = (byte)SystemLanguage.Korean;
		}
	}
}
