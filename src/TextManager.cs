using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace app
{
	/// <summary>
	/// The game's texts by label, one table per language (Japanese, and English for every other
	/// language), read from Resources "Params/Text/Text_JP" and "Params/Text/Text_EN" (a JSON object
	/// of label: text). A label that the table lacks comes back as itself.
	/// </summary>
	public class TextManager
	{
		const string TEXT_PATH_JP = "Params/Text/Text_JP";
		const string TEXT_PATH_EN = "Params/Text/Text_EN";

		static TextManager instance_;

		SystemLanguage language_ = SystemLanguage.English;
		Dictionary<string, string> texts_ = new Dictionary<string, string>();
		// Tables already read, by language.
		readonly Dictionary<SystemLanguage, Dictionary<string, string>> tables_ = new Dictionary<SystemLanguage, Dictionary<string, string>>();

		public static void CreateInstance()
		{
			if (instance_ == null)
			{
				instance_ = new TextManager();
			}
		}

		public static void DestroyInstance()
		{
			instance_ = null;
		}

		public static void Initialize(SystemLanguage language)
		{
			CreateInstance();
			instance_.tables_.Clear();
			SetLanguage(language);
		}

		/// <summary>Japanese shows the Japanese table; any other language the English one.</summary>
		public static void SetLanguage(SystemLanguage language)
		{
			CreateInstance();
			instance_.language_ = language == SystemLanguage.Japanese ? SystemLanguage.Japanese : SystemLanguage.English;
			instance_.texts_ = instance_.GetTable(instance_.language_);
		}

		/// <summary>The language whose table is shown (Japanese or English).</summary>
		public static SystemLanguage GetLanguage()
		{
			return instance_ == null ? SystemLanguage.English : instance_.language_;
		}

		public static string GetText(string label)
		{
			if (label == null)
			{
				return string.Empty;
			}
			string text;
			if (instance_ != null && instance_.texts_.TryGetValue(label, out text))
			{
				return text;
			}
			return label;
		}

		Dictionary<string, string> GetTable(SystemLanguage language)
		{
			Dictionary<string, string> table;
			if (tables_.TryGetValue(language, out table))
			{
				return table;
			}
			table = new Dictionary<string, string>();
			string path = language == SystemLanguage.Japanese ? TEXT_PATH_JP : TEXT_PATH_EN;
			TextAsset asset = Resources.Load<TextAsset>(path);
			if (asset == null)
			{
				Util.LogError("TextManager: no text table " + path);
			}
			else
			{
				JsonData json = JsonMapper.ToObject(asset.text);
				foreach (string key in json.Keys)
				{
					table[key] = (string)json[key];
				}
			}
			tables_[language] = table;
			return table;
		}
	}
}
