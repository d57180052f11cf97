/**
 *  キャラメイクのデータ類
 */

using System;
using System.IO;
using System.Text;

namespace app {
	//パーツ情報
	[Serializable]
	public class CharaCreatePartsParam {

		//ボディの名前
		private static readonly string[] BODY_NAMES = new string[]{
			"人間",
			"豚",
			"猫",
			"ひよこ",
		};
		//パーツのタブからリソースパスの名前に
		private static readonly string[] TABS_PATH_NAME = new string[]{
            CharaCreatePartsRegion.Body.ToString().ToLower(),
			CharaCreatePartsRegion.Hair.ToString().ToLower(),
			CharaCreatePartsRegion.Hair_Front.ToString().ToLower(),
			CharaCreatePartsRegion.Hair_Parts.ToString().ToLower(),//Hair_Parts関連、3,20
			CharaCreatePartsRegion.Eye.ToString().ToLower(),
			CharaCreatePartsRegion.EyeBrow.ToString().ToLower(),
			CharaCreatePartsRegion.Nose.ToString().ToLower(),
			CharaCreatePartsRegion.Mouth.ToString().ToLower(),
			CharaCreatePartsRegion.Clothes.ToString().ToLower(),
			CharaCreatePartsRegion.Decoration1.ToString().ToLower(),
			CharaCreatePartsRegion.Decoration2.ToString().ToLower(),
            CharaCreatePartsRegion.Decoration3.ToString().ToLower(),
            CharaCreatePartsRegion.Decoration4.ToString().ToLower(),
			CharaCreatePartsRegion.Decoration0.ToString().ToLower(),
		};
		//パーツのタブから所属するリージョンID
		private static readonly CharaCreatePartsRegion[] TABS_TO_REGION = new CharaCreatePartsRegion[]{
			CharaCreatePartsRegion.Body,
			CharaCreatePartsRegion.Hair,
			CharaCreatePartsRegion.Hair_Front,
			CharaCreatePartsRegion.Hair_Parts,//Hair_Parts関連、3,20
			CharaCreatePartsRegion.Eye,
			CharaCreatePartsRegion.EyeBrow,
			CharaCreatePartsRegion.Nose,
			CharaCreatePartsRegion.Mouth,
			CharaCreatePartsRegion.Clothes,
			CharaCreatePartsRegion.Decoration1,
			CharaCreatePartsRegion.Decoration2,
			CharaCreatePartsRegion.Decoration3,
            CharaCreatePartsRegion.Decoration4,
			CharaCreatePartsRegion.Decoration0,
		};
		//指定のリージョンの値段label
		private static readonly uint[] REGION_TO_PRICELABEL_COIN = new uint[]{
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_BODY_COM,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_HAIR_COM,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_HAIR_FRONT_COM,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_HAIR_PARTS_COM,//Hair_Parts関連、3,20
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_EYE_COM,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_EYEBROW_COM,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_NOSE_COM,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_MOUTH_COM,
			0u,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_DECORATION1_COM,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_DECORATION2_COM,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_DECORATION3_COM,
            PriceLabelDef.PRICE_CHARA_CREATE_PARTS_DECORATION4_COM,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_DECORATION0_COM,
		};
		//指定のリージョンの値段label
		private static readonly uint[] REGION_TO_PRICELABEL_DIAMOND = new uint[]{
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_BODY_COM_DIA,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_HAIR_COM_DIA,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_HAIR_FRONT_COM_DIA,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_HAIR_PARTS_COM_DIA,//Hair_Parts関連、3,20
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_EYE_COM_DIA,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_EYEBROW_COM_DIA,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_NOSE_COM_DIA,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_MOUTH_COM_DIA,
			0u,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_DECORATION1_COM_DIA,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_DECORATION2_COM_DIA,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_DECORATION3_COM_DIA,
            PriceLabelDef.PRICE_CHARA_CREATE_PARTS_DECORATION4_COM_DIA,
			PriceLabelDef.PRICE_CHARA_CREATE_PARTS_DECORATION0_COM_DIA,
		};

		//ボディの種類
		public enum BodyType {
			/// <summary>
			/// GetBodyName indexes BODY_NAMES by this value, so both must keep the same order; Max
			/// serves as a count and unset value, and passing it to GetBodyName throws
			/// IndexOutOfRangeException.
			/// </summary>
			Human = 0,
			Pig,
			Cat,
			Bird,

			Max,
		}

		/// <summary>
		/// NowVersion gives 0, and LoadBinary reads the part records only when the stored version
		/// is 0.
		/// </summary>
		public ushort version = NowVersion();//データのバージョン
		/// <summary>
		/// Written and read as the second 16-bit header field.
		/// </summary>
		public ushort head_type;//どのボディかのタイプ
		/// <summary>
		/// Clear sets this from the save data language when save data exists; otherwise it keeps
		/// its current value.
		/// </summary>
		public uint name_index;//名前のインデックス

		//パーツデータ
		[Serializable]
		public class PartsParam {
			//パーツユニークフラグ
			public enum UniqueFlags {
				/// <summary>
				/// Bit 0 of unique_flags; SetFlag and IsEnableFlag mask with it.
				/// </summary>
				REVERSE_SCALE		= ( 1<<0 ),//スケールパラメータscale_indexがマイナス方向に伸びる。初期値0)
			};

			/// <summary>
			/// -1 means the tab is empty: ChangeParts then destroys whatever the slot held, and
			/// IsNull treats -1 in the first record as no data.
			/// </summary>
			public short	parts_index	= -1;//どのパーツを使うか、-1の場合はパーツを使わない
			/// <summary>
			/// Each of these fields is serialized as a single byte, so the sbyte values stay within
			/// -128 to 127.
			/// </summary>
			public byte		unique_flags;//リバースフラグ
			public sbyte	rotate_index;//回転、プラス方向にも伸びる
			public sbyte	x_index;//左右ずらしパラメータ、プラスで伸びる、奇数で1。
			public sbyte	y_index;//上下ずらしパラメータ、プラスで伸びる、奇数で1、
			public sbyte	color_index;//色のパラメータ、プラスで伸びる
			public sbyte	scale_index;//スケールのパラメータ、プラスで伸びる

			//set/get
			public void		SetFlag( UniqueFlags flag, bool enable ) {
				if( enable ) {
					unique_flags |= ( byte )flag;
				} else {
					// Clears only the given bit: with flags 0b11, clearing REVERSE_SCALE ANDs with
					// 0xFE and leaves 0b10.
					unique_flags &= ( byte )~flag;
				}
			}
			//フラグチェック
			public bool		IsEnableFlag( UniqueFlags flag ) {
				return ( unique_flags & ( byte )flag ) != 0;
			}
		};

		/// <summary>
		/// The constructor's Clear fills every slot, so a new object never holds null records.
		/// </summary>
		public PartsParam[] parts = new PartsParam[ ( int )CharaCreatePartsTabs.Max ];//パーツ全体

		//============================================================
		//初期化
		//============================================================
		//コンストラクタ
		public CharaCreatePartsParam() {
			// The field initializer has already sized parts, so Clear can fill it here.
			Clear();
		}

		//============================================================
		//static
		//============================================================
		//ボディの名前
		public static string GetBodyName( BodyType type ) {
			return BODY_NAMES[( int )type];
		}
		//パーツのタブから、パスに使われる名前に
		public static string GetTabsPathName( CharaCreatePartsTabs region ) {
			// Indexing is direct with no bounds check; a value past the table throws
			// IndexOutOfRangeException.
			return TABS_PATH_NAME[ ( int )region ];
		}
		//パーツのタブから所属するリージョンID
		public static CharaCreatePartsRegion GetTabsToRegion( CharaCreatePartsTabs tab ) {
			return TABS_TO_REGION[ ( int )tab ];
		}
		//指定のリージョンの値段label
		public static uint GetRegionToPriceLabelCoin( CharaCreatePartsRegion region ) {
			// The price tables are indexed by the region value, and the entry in the Clothes
			// position holds 0u in both tables.
			return REGION_TO_PRICELABEL_COIN[( int )region];
		}
		//指定のリージョンの値段label
		public static uint GetRegionToPriceLabelDiamond( CharaCreatePartsRegion region ) {
			return REGION_TO_PRICELABEL_DIAMOND[( int )region];
		}
		//データのバージョン
		public static ushort NowVersion() {
			return ( ushort )0;
		}

		//============================================================
		//更新
		//============================================================
		public bool IsNull() {
			// An empty array counts as empty data, as does a first record whose parts_index is -1.
			if( parts == null ) {
				return true;
			}
			if( parts.Length <= 0 ) {
				return true;
			}
			//パーツの種類で判断できそうなので１つめのパーツ(ボディ)で判断
			if( parts[0].parts_index == -1 ) {
				return true;
			}
			return false;
		}

		//全体の設定から指定のタブのパラメータを取り出す
		public PartsParam GetPartsParam( CharaCreatePartsTabs region ) {
			// Returns the stored record itself, so changes made through it change this parameter
			// set.
			return parts[ ( int )region ];
		}

		//バイナリサイズを取るためだけの関数(ヘッダ8バイト + パーツ8バイト×14)
		public static int ToBytesSize() {
			// 120 bytes is an 8-byte header (2 + 2 + 4) plus 14 records of 8 bytes (2 for
			// parts_index and 1 for each of the six byte fields); ToBinary writes into an array of
			// exactly this size.
			return 120;
		}

		//クローンを作る
		public CharaCreatePartsParam Clone() {
			// The constructor already builds a fresh parts array; it is replaced here whenever
			// this object has parts.
			CharaCreatePartsParam param = new CharaCreatePartsParam();
			param.version = version;
			param.head_type = head_type;
			param.name_index = name_index;
			if( parts != null ) {
				param.parts = new PartsParam[ parts.Length ];
				for( int i=0; i<param.parts.Length; i++ ) {
					// Each record is copied field by field into a new object, so edits to the
					// clone leave the original unchanged.
					param.parts[i] = new PartsParam();
					param.parts[i].parts_index = parts[i].parts_index;
					param.parts[i].unique_flags = parts[i].unique_flags;
					param.parts[i].rotate_index = parts[i].rotate_index;
					param.parts[i].x_index = parts[i].x_index;
					param.parts[i].y_index = parts[i].y_index;
					param.parts[i].color_index = parts[i].color_index;
					param.parts[i].scale_index = parts[i].scale_index;
				}
			}
			return param;
		}

		//クリア
		public void Clear() {
			// Resets only the part records, each to parts_index -1; version and head_type are
			// kept.
			for( int i=0; i<parts.Length; ++i ) {
				parts[i] = new PartsParam();
			}
			if( SaveDataManager.instance_ != null && SaveDataManager.PlayData != null ) {
				if( SaveDataManager.PlayData.Language == SystemData.Language.KOREAN ) {
					name_index = 0;
				} else {
					name_index = 2;
				}
			}
		}

		//============================================================
		//汎用関数
		//============================================================
		//バイナリ化する
		public byte[] ToBinary() {
			// The MemoryStream wraps the fixed 120-byte array, so the header and all
			// CharaCreatePartsTabs.Max records must fit in it.
			byte[] binary = new byte[ ToBytesSize() ];
			MemoryStream ms = new MemoryStream( binary );
			BinaryWriter writer = new BinaryWriter( ms );
			// Layout, little-endian as BinaryWriter always writes: version, head_type, name_index,
			// then per record parts_index, unique_flags, rotate, color, scale, x, y. Color and
			// scale come before x and y, which differs from the declaration order, and LoadBinary
			// reads in this same order.
			writer.Write( version );
			writer.Write( head_type );
			writer.Write( name_index );
			for( int i=0; i<( int )CharaCreatePartsTabs.Max; ++i ) {
				writer.Write( parts[i].parts_index );
				writer.Write( parts[i].unique_flags );
				writer.Write( parts[i].rotate_index );
				writer.Write( parts[i].color_index );
				writer.Write( parts[i].scale_index );
				writer.Write( parts[i].x_index );
				writer.Write( parts[i].y_index );
			}
			// Closing the stream does not affect the binary array, which already holds the written
			// bytes.
			writer.Close();
			ms.Close();
			return binary;
		}

		//バイナリ(文字列化 文字列操作で扱える)
		public string ToStringBinary() {
			byte[] binary = ToBinary();
			StringBuilder builder = new StringBuilder( new string( ' ', binary.Length ) );
			for( int i=0; i<binary.Length; i++ ) {
				// Each byte becomes a char from 0 to 255, so the string has exactly one char per
				// byte.
				builder[i] = ( char )binary[i];
			}
			return builder.ToString();
		}

		//(文字列化バイナリを元に)バイナリからパラメータを作る
		public void LoadStringBinary( string binary ) {
			byte[] bin = new byte[binary.Length];
			for( int i=0; i<binary.Length; i++ ) {
				// The reverse of ToStringBinary; a char above 255 keeps only its low 8 bits.
				bin[i] = ( byte )binary[i];
			}
			LoadBinary( bin );
		}

		//バイナリからパラメータを作る
		public void LoadBinary( byte[] bytes ) {
			if( bytes == null ) {
				return;
			}
			MemoryStream ms = new MemoryStream( bytes );
			BinaryReader reader = new BinaryReader( ms );
			// The header is always read. A stream shorter than what is read here throws
			// EndOfStreamException.
			version = reader.ReadUInt16();
			head_type = reader.ReadUInt16();
			name_index = reader.ReadUInt32();
			// For any version other than 0, the existing part records are left unchanged.
			if( version == 0 ) {
				if( parts == null ) {
					parts = new PartsParam[ ( int )CharaCreatePartsTabs.Max ];
				}
				for( int i=0; i<( int )CharaCreatePartsTabs.Max; ++i ) {
					if( parts[i] == null ) {
						parts[i] = new PartsParam();
					}
					parts[i].parts_index = reader.ReadInt16();
					parts[i].unique_flags = reader.ReadByte();
					parts[i].rotate_index = reader.ReadSByte();
					parts[i].color_index = reader.ReadSByte();
					parts[i].scale_index = reader.ReadSByte();
					parts[i].x_index = reader.ReadSByte();
					parts[i].y_index = reader.ReadSByte();
				}
			}
			reader.Close();
			ms.Close();

			//拡張性を加味し、パーツタブ数と同じ数になるようにする
			this.Expand();
		}

		//バイナリ情報を、現在のパーツ数と同じ数のパーツ情報になるよう拡張する
		public void Expand() {
			// Only pads; an array longer than CharaCreatePartsTabs.Max is kept as it is.
			if( parts == null ) {
				return;
			}
			//足りない場合は拡張する
			if( parts.Length < ( int )CharaCreatePartsTabs.Max ) {
				//不足している数
				int diff_count = ( int )CharaCreatePartsTabs.Max - parts.Length;
				//現在の数
				var current = parts;
				//拡張する
				parts = new PartsParam[( int )CharaCreatePartsTabs.Max];
				// The old records keep their slots. With 12 records and a Max of 14, diff_count is
				// 2, and slots 13 and 12 receive new empty records.
				current.CopyTo( parts, 0 );
				//末尾に追加していく
				for( int i=0; i<diff_count; i++ ) {
					parts[( parts.Length - 1 - i )] = new PartsParam();
				}
			}
		}

		//パーツを等価かどうかチェック
		public bool	Equal( CharaCreatePartsParam param ) {
			// Only the part records are compared; version, head_type and name_index are ignored.
			if( param == null ) return false;
			if( parts == null ) return false;
			if( param.parts == null ) return false;
			if( param.parts.Length != parts.Length ) return false;
			for( int i=0; i<param.parts.Length; i++ ) {
				if( parts[i].color_index != param.parts[i].color_index ) return false;
				if( parts[i].parts_index != param.parts[i].parts_index ) return false;
				if( parts[i].rotate_index != param.parts[i].rotate_index ) return false;
				if( parts[i].scale_index != param.parts[i].scale_index ) return false;
				if( parts[i].unique_flags != param.parts[i].unique_flags ) return false;
				if( parts[i].x_index != param.parts[i].x_index ) return false;
				if( parts[i].y_index != param.parts[i].y_index ) return false;
			}
			return true;
		}
	}
}
