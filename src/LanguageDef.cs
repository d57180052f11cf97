using UnityEngine;

namespace app
{
	/// <summary>
	/// Language values as the save data's Language byte holds them (a SystemLanguage).
	/// </summary>
	public static class LanguageDef
	{
		public static class LanguageType
		{
			public const byte JP = (byte)SystemLanguage.Japanese;
		}
	}
}
