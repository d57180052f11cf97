/*
 * Lets the player choose a character name in three levels: language, head word, and a name within
 * that word. UICellItems tabs call back here after they build their cells and on each button
 * press, and those callbacks update selected_language_, selected_word_ and selected_name_.
 * ChangeName turns that triple into selected_id_, which OKButtonPressed converts back into the
 * scene's name index. When the language changes, ChangeLanguage finds the name in the new language
 * that matches the current one, and ChangeWord fills the name buttons for a word. While the screen
 * is enabled the character model is moved far away, and it is put back on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System;

namespace app
{
namespace create
{
	// キャラクタ名選択入場

	public class UICharaCreateNameSelect : MonoBehaviour
	{
		[SerializeField]
		UICellItems language_tab_;
		[SerializeField]
		UICellItems word_tab_;
		[SerializeField]
		UICellItems name_tab_;
		
		[SerializeField]
		Text selected_name_ui_;
		[SerializeField]
		Scrollbar word_tab_scroll_;
		[SerializeField]
		Scrollbar name_tab_scroll_;
		
		int selected_word_;
		int selected_name_;
		/// <summary>
		/// Only ChangeName sets this; ChangeLanguage reads it back to find the current name, and
		/// the OK button saves it.
		/// </summary>
		uint selected_id_;
		int selected_language_ = (int)CharaCreateParams.NameLanguage.Alphabet;
		/// <summary>
		/// Holds the model's position from OnEnable so OnDisable can restore it.
		/// </summary>
		Vector3 model_view_pos_ = Vector3.zero;

		// Use this for initialization
		void Awake()
		{
			selected_word_ = 0;
			selected_name_ = 0;
			
			language_tab_.on_button_event_ += CallbackLanguageButtonPressed;
			language_tab_.initialize_after_event_ += CallbackLanguageInitializeAfter;
			
			word_tab_.on_button_event_ += CallbackWordButtonPressed;
			word_tab_.initialize_after_event_ += CallbackWordInitializeAfter;
			
			name_tab_.on_button_event_ += CallbackNameButtonPressed;
			name_tab_.initialize_after_event_ += CallbackNameInitializeAfter;
			
			// The tabs get the maximum word and name counts; ChangeLanguage and ChangeWord later
			// hide the cells a language does not use.
			if( CharaCreateParams.IsNull == false )
			{
				word_tab_.ITEM_COUNT = CharaCreateParams.MaxWordsLength;
				name_tab_.ITEM_COUNT = CharaCreateParams.MaxNamesLength;
			}
		}
		
		// Use this for initialization
		void Start()
		{
			if( CharaCreateScene.instance_ != null
			 && CharaCreateScene.Param != null )
			{
				// The stored index is converted to an id and split into language, word and name.
				// ChangeName then sets selected_id_, which the ChangeLanguage call needs in order
				// to find the current name.
				uint id = CharaCreateParams.IndexToID(CharaCreateScene.Param.name_index);
				selected_language_ = (int)CharaCreateParams.GetLanguageMask(id);
				selected_word_ = CharaCreateParams.GetWordMask(id);
				selected_name_ = CharaCreateParams.GetNameMask(id);
				ChangeName((CharaCreateParams.NameLanguage)(uint)selected_language_,
					selected_word_,
					selected_name_
				);
				ChangeLanguage( CharaCreateParams.GetLanguageMask(id) );
			}
		}
		
		void OnEnable()
		{
			if( language_tab_ != null
			 && language_tab_.initialized_ )
			{
				// Before the language tab has initialized, CallbackWordInitializeAfter does this
				// refresh instead.
				ChangeLanguage( (CharaCreateParams.NameLanguage)(uint)selected_language_ );
			}
			
			// ボタンイベントの時にキャラモデルが隠れる問題の暫定対処
			model_view_pos_ = CharaCreateScene.ModelView.transform.position;
			// The model sits at (0, -1000, -1000) while this screen is enabled.
			CharaCreateScene.ModelView.transform.position = new Vector3(0,-1000,-1000);
		}
		void OnDisable()
		{
			CharaCreateScene.ModelView.transform.position = model_view_pos_;
		}
		
		/// OKボタンを押して、名前インデックスを決定する
		public void OKButtonPressed()
		{
			if( CharaCreateScene.Param != null )
			{
				CharaCreateScene.Param.name_index = CharaCreateParams.IDToIndex(selected_id_);
			}
			
			CharaCreateScene.StateMachine.ChangeStatePop();
		}
		
		public void CallbackLanguageInitializeAfter( UICellItems items, object obj )
		{
			// Cell i is labelled with title i and treated as language i. Any nested UICellItems it
			// has gets that language's word count and sends its presses to the word handler.
			for( int i=0; i<items.Items.Count; ++i )
			{
				Text language_title = items.Items[i].GetComponentInChildren<Text>();
				if( language_title )
				{
					language_title.text = CharaCreateParams.NAME_LANGUAGE_TITLES[i];
				}
				
				// 言語別UICellItems
				UICellItems language_cells = items.Items[i].GetComponent<UICellItems>();
				if( language_cells )
				{
					language_cells.ITEM_COUNT = CharaCreateParams.LanguageWordCount((CharaCreateParams.NameLanguage)(uint)i);
					language_cells.on_button_event_ += CallbackWordButtonPressed;
				}
			}
		}
		public void CallbackWordInitializeAfter( UICellItems items, object obj )
		{
			ChangeLanguage( (CharaCreateParams.NameLanguage)(uint)selected_language_ );
		}
		public void CallbackNameInitializeAfter( UICellItems items, object obj )
		{
			ChangeWord( (CharaCreateParams.NameLanguage)(uint)selected_language_, selected_word_ );
			selected_name_ui_.text = CharaCreateParams.GetCharaName((CharaCreateParams.NameLanguage)(uint)selected_language_, selected_word_, selected_name_);
		}
		
		public void CallbackLanguageButtonPressed( int index )
		{
			ChangeLanguage( (CharaCreateParams.NameLanguage)(uint)index );
		}
		
		public void CallbackWordButtonPressed( int index )
		{
			ChangeWord( (CharaCreateParams.NameLanguage)(uint)selected_language_, index );
		}
		
		public void CallbackNameButtonPressed( int index )
		{
			// A press that FindName rejects leaves the current name unchanged.
			if( CharaCreateParams.FindName((CharaCreateParams.NameLanguage)(uint)selected_language_, selected_word_, index ) == false )
			{
				return;
			}
			selected_name_ = index;
			
			ChangeName( (CharaCreateParams.NameLanguage)(uint)selected_language_, selected_word_, index );
		}
		
		
		public void ChangeName( CharaCreateParams.NameLanguage language, int word, int name )
		{
			// A -1 word or name, as left by a failed lookup, leaves the text and selected_id_ as
			// they were.
			if( word == -1 )
				return ;
			
			if( name == -1 )
				return ;
			
			selected_name_ui_.text = CharaCreateParams.GetCharaName(language, word, name);
			selected_id_ = CharaCreateParams.GenerateName(language,word,name);
		}
		
		
		// 漢字→ひらがなボタン
		private void ChangeLanguage(CharaCreateParams.NameLanguage language)
		{
			if( word_tab_ == null )
				return ;
			
			CharaCreateParams.NameWordsInfo newInfo = CharaCreateParams.GetWordsInfo(language);
			CharaCreateParams.NameWordsInfo oldInfo = CharaCreateParams.GetWordsInfo((CharaCreateParams.NameLanguage)(uint)selected_language_);
			
			// 文字選択を変更する場合、インデックスを確認する
			if( newInfo.parts_index.Length <= selected_word_ )
			{
				selected_word_ = 0;
				word_tab_scroll_.value = 0.0f;
			}
			
			if( newInfo.parts_index[selected_word_].Length <= selected_name_ )
			{
				selected_name_ = 0;
			}
				
			
			CharaCreateParams.NameLanguage seID_Language = CharaCreateParams.GetLanguageMask(selected_id_);
			int seID_Word = CharaCreateParams.GetWordMask(selected_id_);
			int seID_Name = CharaCreateParams.GetNameMask(selected_id_);
			if( seID_Word >= 0
			 && seID_Name >= 0
			 && oldInfo.parts_index.Length > seID_Word
			 && oldInfo.parts_index[seID_Word].Length > seID_Name
			)
			{
				// base_hosei shifts the stored entry value by the distance between scripts
				// (Hiragana to Katakana +1, to Alphabet +2, Katakana to Hiragana -1, and so on) so it
				// matches the corresponding entry in the target script. A switch to the same script gets
				// no shift.
				int base_hosei = 0;
				int base_multipler = 1;
				switch(seID_Language)
				{
				case CharaCreateParams.NameLanguage.Hiragana:
					if( language == CharaCreateParams.NameLanguage.Katakana )
					{
						base_hosei += base_multipler*1;
					}
					if( language == CharaCreateParams.NameLanguage.Alphabet )
					{
						base_hosei += base_multipler*2;
					}
					break;
				case CharaCreateParams.NameLanguage.Katakana:
					if( language == CharaCreateParams.NameLanguage.Hiragana )
					{
						base_hosei -= base_multipler*1;
					}
					if( language == CharaCreateParams.NameLanguage.Alphabet )
					{
						base_hosei += base_multipler*1;
					}
					break;
				case CharaCreateParams.NameLanguage.Alphabet:
					if( language == CharaCreateParams.NameLanguage.Hiragana )
					{
						base_hosei -= base_multipler*2;
					}
					if( language == CharaCreateParams.NameLanguage.Katakana )
					{
						base_hosei -= base_multipler*1;
					}
					break;
				}
				
				// The shifted value is searched for in the new language's table. For example, a
				// stored value of 40 in Hiragana becomes 42 when switching to Alphabet, and the
				// first word and name holding 42 are selected. If none holds it, both indices fall
				// back to 0.
				int old_index = (int)oldInfo.parts_index[seID_Word][seID_Name]+base_hosei;
				selected_word_ = -1;
				selected_name_ = -1;
				for( int w = 0; w < newInfo.parts_index.Length; ++w )
				{
					if( newInfo.parts_index[w] == null )
						continue;
					
					for( int n = 0; n < newInfo.parts_index[w].Length; ++n )
					{
						if( newInfo.parts_index[w][n] == old_index )
						{
							selected_word_ = w;
							selected_name_ = n;
							break;
						}
					}
					
					if( selected_word_ != -1
					 && selected_name_ != -1 )
					{
						break;
					}
				}
				if( selected_word_ == -1
				 || selected_name_ == -1 )
				{
					selected_word_ = 0;
					selected_name_ = 0;
				}
			
				ChangeName(language,selected_word_,selected_name_);
			}
			
			
			// 再設定
			for( int i=0; i<word_tab_.Items.Count; ++i )
			{
				Text text = word_tab_.Items[i].GetComponentInChildren<Text>(true);
				if( text )
				{
					if( newInfo.head_words_length.Length > i )
					{
						word_tab_.Items[i].gameObject.SetActive(true);
						text.text = Encoding.Unicode.GetString(BitConverter.GetBytes(newInfo.head_words[i]));
					}
					else
					{
						word_tab_.Items[i].gameObject.SetActive(false);
						text.text = string.Empty;
					}
				}
			}
			
			// This is updated only after oldInfo has been read above, so the mapping still sees
			// the previous language.
			selected_language_ = (int)language;
			ChangeWord((CharaCreateParams.NameLanguage)(uint)selected_language_,selected_word_);
		}
		
		private void ChangeWord(CharaCreateParams.NameLanguage language, int word_index )
		{
			if( name_tab_ == null )
				return ;
			
			if( name_tab_.Items == null )
				return ;
			
			CharaCreateParams.NameWordsInfo nameWords = CharaCreateParams.GetWordsInfo(language);
			// A name cell is shown while its position is below head_words_length for the word, and
			// its text comes from Names through parts_index. A null name list for the word stops
			// the loop and leaves the cells as they were.
			for( int i=0; i<name_tab_.Items.Count; ++i )
			{
				if( name_tab_.Items[i] == null )
					continue;
				
				if( nameWords.parts_index[word_index] == null )
					break;
				
				Text text = name_tab_.Items[i].GetComponentInChildren<Text>(true);
				if( text )
				{
					if( nameWords.head_words_length[word_index] > i )
					{
						name_tab_.Items[i].gameObject.SetActive(true);
			
						text.text = CharaCreateParams.Names[nameWords.parts_index[word_index][i]];
					}
					else
					{
						name_tab_.Items[i].gameObject.SetActive(false);
					}
				}
			}
			name_tab_scroll_.value = 1.0f;
			
			// The word is recorded here but selected_name_ is left alone, so the name chosen
			// before stays selected after a word change.
			selected_language_ = (int)language;
			selected_word_ = word_index;
		}
	}
}
}
