/*
 * Lets the player pick Japanese or English, applying the choice at once to the save data,
 * TextManager and every LabeledText under this object. Close saves only when the language differs
 * from the one read at Open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace app
{
	/// <summary>
	/// 言語UI.
	/// </summary>
	public class LanguageUI : UiBehaviour
	{
		[SerializeField]
		private Image			check_japanese_ = null;
		[SerializeField]
		private Image			check_english_ = null;
		[SerializeField]
		private LabeledText		caption_text_ = null;

		/// <summary>
		/// Filled in Start; until then Applay changes no check image.
		/// </summary>
		private Dictionary<SystemLanguage, Image>	check_imgs = new Dictionary<SystemLanguage, Image>();
		private SystemLanguage			old_language_ = SystemLanguage.Japanese;
		private LabeledText[]			labeled_texts_ = null;

		public override void Open()
		{
			base.Open();

			// Collected on each Open so Applay can refresh every child label.
			labeled_texts_ = GetComponentsInChildren<LabeledText>();
			old_language_ = (SystemLanguage)SaveDataManager.PlayData.Language;
			Applay(old_language_);
		}

		public override void Close()
		{
			base.Close();

			// Applay has already written the new language into PlayData, so old_language_ from
			// Open is the only record of a change; nothing is saved if the player ends on the
			// starting language.
			if (SaveDataManager.instance_ != null && old_language_ != (SystemLanguage)SaveDataManager.PlayData.Language) {
				// 言語を変更した.
				TextManager.SetLanguage((SystemLanguage)SaveDataManager.PlayData.Language);
				SaveDataManager.Save(false, false);
			}
		}

		private void Applay(SystemLanguage language)
		{
			foreach (SystemLanguage lang in check_imgs.Keys) {
				if (lang == language) {
					check_imgs[lang].enabled = true;
				} else {
					check_imgs[lang].enabled = false;
				}
			}

			SaveDataManager.PlayData.Language = (byte)language;
			TextManager.SetLanguage((SystemLanguage)SaveDataManager.PlayData.Language);
			foreach (LabeledText labeled_text in labeled_texts_) {
				labeled_text.Refresh();
			}
		}

		public void OnSelectLanguage(string language)
		{
			// Any value other than "Japanese" selects English.
			SystemLanguage selected = SystemLanguage.English;
			if (language == "Japanese") {
				selected = SystemLanguage.Japanese;
			}
			Applay(selected);
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start ()
		{
			check_imgs[SystemLanguage.Japanese] = check_japanese_;
			check_imgs[SystemLanguage.English] = check_english_;

			old_language_ = (SystemLanguage)SaveDataManager.PlayData.Language;
			SystemLanguage language = (SystemLanguage)SaveDataManager.PlayData.Language;
			Applay(language);
		}
	}
}
