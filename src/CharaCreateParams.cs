/*
 * Holds character-creation data in a single instance reached through static members, so
 * CreateInstance must run before Initialize or any getter. Initialize loads from Resources the
 * preview head models, a flat name table, per-region part limits and per-region advance records,
 * per-language name groups, and a material. A name is addressed by a packed 32-bit ID: language in
 * the top byte, group index in the next byte, and position within the group in the low 16 bits.
 * IDToIndex and GetCharaName unpack that ID and use words_info_ to find an entry in Names, while
 * IndexToID searches the other way. The static NewOpenParts list lives outside the instance, and
 * its Add methods refuse entries that Equal one already present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace app
{
	//--------------------------------------------------
	//.キャラクター作成パラメータ
	//--------------------------------------------------
	public class CharaCreateParams
	{
		//.デフォルト名
		public const string default_name = "？？？";

		//--------------------------------------------------
		//.シングルトンインスタンス設定
		//--------------------------------------------------
		static CharaCreateParams instance_ { get; set; }
		/// <summary>
		/// Creates the instance only when none exists, so repeated calls keep data already loaded;
		/// most static getters dereference instance_ without a null check.
		/// </summary>
		public static void CreateInstance()
		{
			if ( instance_ == null )
			{
				instance_ = new CharaCreateParams();
			}
		}

		/// <summary>
		/// After this IsNull is true, and getters such as Names or GetPartsCountMax throw; the
		/// static NewOpenParts list is left as it is.
		/// </summary>
		public static void DestroyInstance()
		{
			instance_ = null;
		}

		public static bool IsNull
		{
			get { return ( instance_ == null ); }
		}


		//--------------------------------------------------
		//.名前
		//--------------------------------------------------
		//.文字列の文節情報
		public class NameWordsInfo
		{
			//.言語の文節リスト
			public ushort[] head_words_length;			//.各文節の名前数
			public char[] head_words;					//.各文節の頭文字
			/// <summary>
			/// Indexed [group][position]; each value is an index into Names, and the inner length
			/// for each group equals head_words_length of that group.
			/// </summary>
			public uint[][] parts_index;				//.文節のパーツコード
		}

		//.名前言語種類
		public enum NameLanguage : uint
		{
			/// <summary>
			/// Max is the language count and sizes words_info_; NAME_LANGUAGE_TITLES lists one
			/// title per language in this same order.
			/// </summary>
			Hiragana = 0, Katakana, Alphabet, Max,
		};

		//.名前コード
		public enum NameFormatMask : uint
		{
			/// <summary>
			/// Used with NameFormatShift by GetLanguageMask, GetWordMask and GetNameMask to split
			/// an ID, and by GenerateName to build one.
			/// </summary>
			LanguageMask 	= 0xff000000,	//.言語マスク
			WordMask		= 0x00ff0000,	//.文節マスク
			NameMask 		= 0x0000ffff,	//.名前マスク
		}

		//.名前シフト文字コード
		public enum NameFormatShift : int
		{
			LanguageShift	= 24,			//.言語シフト(ID)
			WordShift		= 16,			//.文節シフト(ID)
		}
		
		//.言語
		public static readonly string[] NAME_LANGUAGE_TITLES =
		{
			"あ", "ア", "a",
		};

		//.名前
		private string[] names_ = null;
		/// <summary>
		/// Flat table split from CharaCreateName; null until Initialize finds that asset, and null
		/// again after Release.
		/// </summary>
		public static string[] Names
		{
			get { return instance_.names_; }
		}

		//.パーツ毎の装着可能数
		private int[] parts_count_max_ = null;
		/// <summary>
		/// The array is allocated before the PartsCount asset is checked, so every region reads 0
		/// when that asset is missing.
		/// </summary>
		public static int GetPartsCountMax( CharaCreatePartsRegion region )
		{
			return instance_.parts_count_max_[(int)region];
		}
		/// <summary>
		/// Read from the Int32 that follows the per-region counts in PartsCount.
		/// </summary>
		public static int HeadPartsMax{ get ; private set ; }

		//.パーツ高度情報
		private CharaCreatePartsAdvanceParams[] parts_adv_params_ = new CharaCreatePartsAdvanceParams[(int)CharaCreatePartsRegion.Max];
		public static CharaCreatePartsAdvanceParams GetPartsAdvanceParam( CharaCreatePartsRegion region )
		{
			return instance_.parts_adv_params_[(int)region];
		}

		public static NameWordsInfo GetWordsInfo( NameLanguage language )
		{
			return instance_.words_info_[(int)language];
		}

		//.文節リスト
		private NameWordsInfo[] words_info_ = null;

		/// <summary>
		/// Largest group count over all languages, set in Initialize.
		/// </summary>
		private int max_words_length_;
		public static int MaxWordsLength { get { return instance_.max_words_length_; } }

		/// <summary>
		/// Largest number of names in any single group of any language, set in Initialize.
		/// </summary>
		private int max_names_length_;
		public static int MaxNamesLength { get { return instance_.max_names_length_; } }

		private Material puck_base_material_ = null;
		public static Material PuckBaseMaterial { get { return instance_.puck_base_material_; } }
		
		private GameObject dummy_head_res_ = null;
		public static GameObject DummyHeadRes { get{ return instance_.dummy_head_res_; } }

		private GameObject dummy_head_hair_parts_res_ = null;
		public static GameObject DummyHeadHairPartsRes { get { return instance_.dummy_head_hair_parts_res_; } }


		//--------------------------------------------------
		//.NEWで入ったパーツリスト
		//--------------------------------------------------
		public static List<CharaCreatePartsSharedInfo> NewOpenParts = new List<CharaCreatePartsSharedInfo>();


		//--------------------------------------------------
		//.生成
		//--------------------------------------------------
		public static void Initialize()
		{
			// Returns without loading anything if CreateInstance has not run.
			if ( instance_ == null )
			{
				return;
			}

			//.モデルのロード
            instance_.dummy_head_res_ = Resources.Load<GameObject>( "char/create/common/char_create_head" );

			instance_.dummy_head_hair_parts_res_ = Resources.Load<GameObject>( "char/create/common/char_create_head_hair_parts" );

			//.名称情報ロード
			string path = "Params/CharaCreate/CharaCreateName";
			TextAsset textAsset = Resources.Load<TextAsset>( path );

			if ( textAsset )
			{
				const char SEPARATOR = ',';
				const char NEWLINE = '\n';

				// Commas and newlines are both separators, so the result is one flat array with no
				// row structure; GetCharaNameForIndex and IDToIndex index straight into it.
				instance_.names_ = textAsset.text.Split( new char[] { SEPARATOR, NEWLINE } );
			}
			
			//.パーツ情報
			instance_.parts_count_max_ = new int[(int)CharaCreatePartsRegion.Max];

			path = "Params/CharaCreate/PartsCount";
			textAsset = Resources.Load<TextAsset>( path );
			// PartsCount holds Int32 values in BitConverter order: one per region in enum order,
			// then HeadPartsMax. With three regions, for example, bytes 0-11 hold the counts and
			// bytes 12-15 hold HeadPartsMax.
			if ( textAsset )
			{
				const int INT_SIZE = 4;

				int index = 0;
				for ( int i = 0; i < (int)CharaCreatePartsRegion.Max; ++i )
				{
					instance_.parts_count_max_[i] = BitConverter.ToInt32( textAsset.bytes, index );
					index += INT_SIZE;
				}

				HeadPartsMax = BitConverter.ToInt32( textAsset.bytes, index );
			}

			TextAsset text_asset = null;
			byte[] data = null;

			string foldername = "Params/CharaCreate/";
			for ( int i = 0; i < (int)CharaCreatePartsRegion.Max; ++i )
			{
				// The path comes from the lowercased enum name, so a region named Head would load
				// Parts_head.
				path = foldername + "Parts_" + ( (CharaCreatePartsRegion)i ).ToString().ToLower();
				text_asset = Resources.Load( path ) as TextAsset;
				// No null check here: every region's asset must exist, or this line throws.
				data = text_asset.bytes;

				instance_.parts_adv_params_[i] = new CharaCreatePartsAdvanceParams();
				// The first Int32 is the record count, and it sizes the param array.
				instance_.parts_adv_params_[i].length = BitConverter.ToInt32( data, 0 );
				instance_.parts_adv_params_[i].param = new CharaCreatePartsAdvanceParams.Params[instance_.parts_adv_params_[i].length];

				const int INT_SIZE = 4;
				int each_index = 0;
				// Each record is a parent-node byte, a colour-variation byte, a body-type count
				// byte, then that many body-type bytes. Example: bytes 2,5,2,1,3 starting at j=4
				// give parent 2, 5 colours and types [1,3]; j ends at 8, and the loop's ++j moves
				// to 9. A count of 0 leaves exclusive_body_types unassigned.
				for ( int j = INT_SIZE; j < data.Length; ++j )
				{
					instance_.parts_adv_params_[i].param[each_index].parent_node = (CharaCreatePartsParentNodes)data[j]; ++j;
					instance_.parts_adv_params_[i].param[each_index].color_veriation_count = data[j]; ++j;

					if ( data[j] != 0 )
					{
						instance_.parts_adv_params_[i].param[each_index].exclusive_body_types = new CharaCreatePartsParam.BodyType[data[j]];
						for ( int k = 0; k < instance_.parts_adv_params_[i].param[each_index].exclusive_body_types.Length; ++k )
						{
							++j;
							instance_.parts_adv_params_[i].param[each_index].exclusive_body_types[k] = (CharaCreatePartsParam.BodyType)data[j];
						}
					}

					// The data must hold no more records than the header count, or the param write
					// goes past the array.
					++each_index;
				}
			}

			//.名称情報
			path = "Params/CharaCreate/CharaCreateNameParam";
			// Per language, in enum order: a UInt16 group count, then for each group a 4-byte
			// character, a UInt16 name count, and that many UInt32 indices into Names.
			text_asset = Resources.Load( path ) as TextAsset;
			data = text_asset.bytes;

			int index_name = 0;
			int length = (int)NameLanguage.Max;

			instance_.words_info_ = new NameWordsInfo[length];
			for ( int i = 0; i < length; ++i )
			{
				//.文節数
				int element_length = BitConverter.ToUInt16( data, index_name );
				index_name += 2;

				//.文節情報作成
				instance_.words_info_[i] = new NameWordsInfo();
				instance_.words_info_[i].head_words = new char[element_length];
				instance_.words_info_[i].head_words_length = new ushort[element_length];
				instance_.words_info_[i].parts_index = new uint[element_length][];
				
				if ( instance_.words_info_[i].head_words_length.Length > instance_.max_words_length_ )
				{
					instance_.max_words_length_ = instance_.words_info_[i].head_words_length.Length;
				}

				for ( int j = 0; j < element_length; ++j )
				{
					//.文字列
					string element = System.Text.Encoding.Unicode.GetString( BitConverter.GetBytes( BitConverter.ToUInt32( data, index_name ) ) );
					instance_.words_info_[i].head_words[j] = element[0];
					index_name += 4;

					//.パーツ数
					instance_.words_info_[i].head_words_length[j] = BitConverter.ToUInt16( data, index_name );
					index_name += 2;

					//.パーツインデックス
					instance_.words_info_[i].parts_index[j] = new uint[(int)instance_.words_info_[i].head_words_length[j]];
					for ( int k = 0; k < instance_.words_info_[i].head_words_length[j]; ++k )
					{
						instance_.words_info_[i].parts_index[j][k] = BitConverter.ToUInt32( data, index_name );
						index_name += 4;
					}
				
					if ( instance_.max_names_length_ < instance_.words_info_[i].head_words_length[j] )
					{
						instance_.max_names_length_ = instance_.words_info_[i].head_words_length[j];
					}
				}
			}

			// Loaded last, so an exception in any earlier parse leaves this material null.
			instance_.puck_base_material_ = Resources.Load<Material>( "char/create/common/PuckBaseMaterial" );
		}


		/// <summary>
		/// Clears only names_; loaded models, parts data and words_info_ stay. With Names null,
		/// FindName and IDToIndex fail and both name getters return default_name.
		/// </summary>
		public static void Release()
		{
			if ( instance_ == null )
			{
				return;
			}

			instance_.names_ = null;
		}


		//--------------------------------------------------
		//.キャラクター名を取得
		//--------------------------------------------------
		public static string GetCharaName( uint id )
		{
			NameLanguage language;
			int word_index;
			int index;
			// Unpacks the ID; any part that fails the lookup makes the overload below return
			// default_name.
			CharaCreateParams.CharaNameIDToIndex( id, out language, out word_index, out index );

			return CharaCreateParams.GetCharaName( language, word_index, index );
		}

		public static string GetCharaNameForIndex( uint index )
		{
			// Reads Names directly by flat index, without going through words_info_.
			if ( Names == null ||
				 index >= Names.Length )
			{
				return CharaCreateParams.default_name;
			}

			return Names[index];
		}

		//--------------------------------------------------
		//.インデックスからIDへ
		//--------------------------------------------------
		public static uint IndexToID( uint index )
		{
			// Throws if no instance exists.
			return instance_.IndexToID_( index );
		}

		public uint IndexToID_( uint index )
		{
			// A return of 0 also means "no match", but 0 is also a valid ID (language 0, group 0,
			// position 0), so callers cannot tell the two apart.
			if ( words_info_ == null )
			{
				return 0;
			}

			for ( int i = 0; i < words_info_.Length; ++i )
			{
				if ( words_info_[i].parts_index == null )
				{
					continue;
				}
				for ( int j = 0; j < words_info_[i].parts_index.Length; ++j )
				{
					if ( words_info_[i].parts_index[j] == null )
					{
						continue;
					}
					for ( int k = 0; k < words_info_[i].parts_index[j].Length; ++k )
					{
						if ( words_info_[i].parts_index[j][k] == index )
						{
							// The first match wins, searched by language, then group, then
							// position. Example: Names index 42 stored at Katakana (1), group 3,
							// position 5 returns 0x01030005.
							return GenerateName( (NameLanguage)(uint)i, j, k );
						}
					}
				}
			}
			return 0;
		}

		//--------------------------------------------------
		//.IDからインデックスへ
		//--------------------------------------------------
		public static bool FindName( NameLanguage language, int word, int name )
		{
			// Performs the same checks as IDToIndex but returns a bool. The language must be below
			// Max, and word and name must not be negative; neither is checked here.
			if ( instance_ == null )
			{
				return false;
			}

			if ( Names == null )
			{
				return false;
			}

			//.言語
			NameWordsInfo word_info = instance_.words_info_[(int)language];

			if ( word_info == null ||
				 word_info.parts_index.Length <= word ||
				 word_info.parts_index[word] == null )
			{
				return false;
			}

			uint[] parts_index = word_info.parts_index[word];
			if ( parts_index == null ||								//.パーツなし
				 parts_index.Length <= name ||						//.名前数を超えている
				 parts_index[name] >= Names.Length )				//.インデックスを超えている
			{
				return false;
			}

			return true;
		}
		

		public static uint IDToIndex( uint id )
		{
			// Example: 0x02050007 unpacks to language 2, word 5, name 7.
			return IDToIndex(
				GetLanguageMask( id ),
				GetWordMask( id ),
				GetNameMask( id ) );
		}

		public static uint IDToIndex( NameLanguage language, int word, int name )
		{
			// uint.MaxValue is the single sentinel for every failure, and GetCharaName checks for
			// it.
			if ( instance_ == null )
			{
				return uint.MaxValue;
			}

			if ( Names == null )
			{
				return uint.MaxValue;
			}

			//.言語
			NameWordsInfo word_info = instance_.words_info_[(int)language];

			if ( word_info == null ||
				 word_info.parts_index.Length <= word ||
				 word_info.parts_index[word] == null )
			{
				return uint.MaxValue;
			}

			uint[] parts_index = word_info.parts_index[word];
			if ( parts_index == null ||								//.パーツなし
				 parts_index.Length <= name ||						//.名前数を超えている
				 parts_index[name] >= Names.Length )				//.インデックスを超えている
			{
				return uint.MaxValue;
			}

			return parts_index[name];
		}

		public static string GetCharaName( NameLanguage language, int word, int name )
		{
			uint index = IDToIndex( language, word, name );

			if ( index == uint.MaxValue )
			{
				return CharaCreateParams.default_name;
			}

			return Names[index];
		}

		public static void CharaNameIDToIndex( uint id, out NameLanguage language, out int word, out int name )
		{
			language 	= GetLanguageMask( id );
			word 		= GetWordMask( id );
			name 		= GetNameMask( id );
		}

		public static NameLanguage GetLanguageMask( uint id )
		{
			// Shifting the masked top byte right by 24 yields the language number; a value of Max
			// or above is not a defined language.
			return (NameLanguage)( ( id & (uint)NameFormatMask.LanguageMask ) >> (int)NameFormatShift.LanguageShift );
		}

		public static int GetWordMask( uint id )
		{
			return (int)( ( id & (uint)NameFormatMask.WordMask ) >> (int)NameFormatShift.WordShift );
		}

		public static int GetNameMask( uint id )
		{
			return (int)( id & (uint)NameFormatMask.NameMask );
		}

		public static uint GenerateName( NameLanguage language, int word_index, int index )
		{
			uint language_mask	= (uint)language << (int)NameFormatShift.LanguageShift;
			// word_index must be 0-255 and index 0-65535 for the ID to unpack back to the same
			// values. Larger values spill into the higher fields, and a negative index makes
			// Convert.ToUInt32 throw OverflowException. Example: (Katakana, 3, 5) gives
			// 0x01030005.
			uint word_mask		= (uint)( word_index << (int)NameFormatShift.WordShift );
			uint name_mask		= Convert.ToUInt32( index );

			return language_mask | word_mask | name_mask;
		}

		/// <summary>
		/// Inclusive lower character code for the language; MaxLanguageWord gives the exclusive
		/// upper bound.
		/// </summary>
		public static int MinLanguageWord( NameLanguage language )
		{
			switch ( language )
			{
				case NameLanguage.Alphabet:	return 97;		//. 97	- 小文字 a
				case NameLanguage.Hiragana:	return 12354;	//.12354- ひらがな あ
				case NameLanguage.Katakana:	return 12450;	//.12450- カタカナ ア
				default: return -1;
			}
		}

		public static int MaxLanguageWord( NameLanguage language )
		{
			switch ( language )
			{
				case NameLanguage.Alphabet:	return 123;		//.123 	- 小文字 z の次
				case NameLanguage.Hiragana:	return 12436;	//.12436- ひらがな ん の次
				case NameLanguage.Katakana:	return 12532;	//.12532- カタカナ ン の次
				default: return -1;
			}
		}

		/// <summary>
		/// Alphabet gives 123-97 = 26, and Hiragana and Katakana each give 82; an undefined
		/// language gives -1 - -1 = 0.
		/// </summary>
		public static int LanguageWordCount( NameLanguage language )
		{
			return MaxLanguageWord( language ) - MinLanguageWord( language );
		}

		public static int GetNameCountMax()
		{
			// Example: 301 entries give (301-1)/3 = 100. This throws when names_ is null.
			return ( instance_.names_.Length - 1 ) / 3;
		}

		public static void AddNewOpenParts( CharaCreatePartsSharedInfo info )
		{
			// Duplicates are found with Equal rather than by reference, and the entry added first
			// is kept.
			if( NewOpenParts.Find( ( CharaCreatePartsSharedInfo s ) => s.Equal( info ) ) != null )	//.すでにNEWリストに入っている
			{
				return;
			}

			//.NEWリストへ加える
			NewOpenParts.Add( info );
		}

		public static void AddNewOpenParts( CharaCreatePartsRegion region, int parts_index,  int color_index )
		{
			if( NewOpenParts.Find( ( CharaCreatePartsSharedInfo s ) 
				=> s.Equal( region, parts_index, color_index ) ) != null )	//.すでにNEWリストに入っている
			{
				return;
			}

			//.NEWリストへ加える
			NewOpenParts.Add( new CharaCreatePartsSharedInfo( region, parts_index, color_index ) );
		}

		public static void RemoveNewOpenParts( CharaCreatePartsSharedInfo info )
		{
			// Removes every matching entry, not just the first.
			NewOpenParts.RemoveAll( ( CharaCreatePartsSharedInfo s ) 
				=> s.Equal( info ) );
		}

		public static void RemoveNewOpenParts( CharaCreatePartsRegion region, int parts_index,  int color_index = 0 )
		{
			CharaCreatePartsSharedInfo info = new CharaCreatePartsSharedInfo( region, parts_index, color_index );
			NewOpenParts.RemoveAll( ( CharaCreatePartsSharedInfo s ) 
				=> s.Equal( info ) );
		}

		public static CharaCreatePartsSharedInfo FindNewOpenParts( CharaCreatePartsSharedInfo info )
		{
			return FindNewOpenParts( info.region, info.parts_index, info.color_index );
		}

		public static CharaCreatePartsSharedInfo FindNewOpenParts( CharaCreatePartsRegion region, int parts_index, int color_index = 0 )
		{
			// Returns null when nothing matches; color_index defaults to 0 in both this method and
			// RemoveNewOpenParts.
			return NewOpenParts.Find( ( CharaCreatePartsSharedInfo s ) => s.Equal( region, parts_index, color_index ) );
		}
	}
}
