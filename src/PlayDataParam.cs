/*
 * Holds one player's saved game state and the rules for reading, changing, saving and merging it.
 * Per-stage results are packed into single uint words of Score: high score, rank and three flags.
 * Character-creation parts are tracked as paired open and bought bit bytes per region, with fixed
 * slot arrays that queue timed openings and shop entries by a packed id. ToParseObject and
 * FromParseObject move fields to and from Parse objects, flattening the jagged parts array into
 * length-prefixed bytes, while Merge folds a server copy into the local instance field by field.
 * The timer and shop id arrays must exist before ClearOpenParts runs, because marking initial
 * parts as bought clears matching slots in both.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace app
{
    /// <summary>
    /// プレイデータパラメータ
    /// </summary>
    public class PlayDataParam
    {
        /// <summary>スコア等で使うマスク</summary>
        private readonly uint SCORE_MASK = app.Util.CalcMask(SCORE_BIT, SCORE_SHIFT);

        /// <summary>ランキング等で使うマスク</summary>
        private readonly uint RANK_MASK = app.Util.CalcMask(RANK_BIT, RANK_SHIFT);

        /// <summary>ビッグコイン使用フラグのマスク</summary>
        private readonly uint SCORE_PIG_FLAG_MASK = app.Util.CalcMask(SCORE_PIG_FLAG_BIT, SCORE_PIG_FLAG_SHIFT);

        /// <summary>コイン２倍使用フラグのマスク</summary>
        private readonly uint SCORE_COIN_FLAG_MASK = app.Util.CalcMask(SCORE_COIN_FLAG_BIT, SCORE_COIN_FLAG_SHIFT);

        /// <summary>ランク3ボーナス判定フラグのマスク</summary>
        private readonly uint RANK3_BONUS_MASK = app.Util.CalcMask(RANK3_BONUS_BIT, RANK3_BONUS_SHIFT);
        
        /// <summary>
        /// Single-bit values kept together in Flag. A combined mask can be passed, and IsFlag then
        /// reports true when any of its bits is set. Merge ORs Flag from both copies except
        /// NEXT_STAGE, which comes from the winning copy.
        /// </summary>
        public enum Flags
        {
            POLICY = ( 1 << 0 ),
            STORY = ( 1 << 1 ),
            NEXT_STAGE = ( 1 << 2 ),
            UNLOCK_LOGIN_BONUS = ( 1 << 3 ),
            TODAY_LOGIN_BONUS = ( 1 << 4 ),
            FB_AUTO_LOGIN = ( 1 << 5 ),
            OPEN_DIAMOND_SHOP = ( 1 << 6 ),
            MUTE_BGM = ( 1 << 7 ),
            MUTE_SE = ( 1 << 8 ),
            VERSION_ALLCLEAR = ( 1 << 9 ),
            VERSION_UNLOCK_CHARA = ( 1 << 10 ),
        }

        /// <summary>
        /// Bits kept in BoostItemFlag, with each boost using an OPEN and an OPENED bit side by
        /// side. Merge ORs both copies, so a bit set on either side survives.
        /// </summary>
        public enum BoostItemFlags
        {
            LIFEUP_OPEN = ( 1 << 0 ),
            LIFEUP_OPENED = ( 1 << 1 ),
            BARRICADE_OPEN = ( 1 << 2 ),
            BARRICADE_OPENED = ( 1 << 3 ),
            SCOREUP_OPEN = ( 1 << 4 ),
            SCOREUP_OPENED = ( 1 << 5 ),
            CATCHABLEPACH_OPEN = ( 1 << 6 ),
            CATCHABLEPACH_OPENED = ( 1 << 7 ),

            SPEEDUP_OPEN = ( 1 << 8 ),
            SPEEDUP_OPENED = ( 1 << 9 ),
            SPEEDDOWN_OPEN = ( 1 << 10 ),
            SPEEDDOWN_OPENED = ( 1 << 11 ),
            FERVERPLUS_OPEN   = ( 1 << 12 ),
            FERVERPLUS_OPENED = ( 1 << 13 ),
            WIND_OPEN = ( 1 << 14 ),
            WIND_OPENED = ( 1 << 15 ),
        }

        /// <summary>
        /// Not bit values: each member names a state used as a command by SetPartsFlag and as a
        /// test by IsPartsFlag. Close and NotBuy test true when the bit is clear, and OpenNotBuy
        /// when only the open bit is set.
        /// </summary>
        public enum PartsSaveFlags
        {
            Close = 0, // 非開放
            Open, // 開放
            NotBuy, // 非購入
            Buy, // 開放、購入
            OpenNotBuy, // 開放、非購入
        }

        /// <summary>
        /// AddLife clamps to this bound, IsLifeMax tests equality with it, and the default
        /// constructor starts Life here.
        /// </summary>
        private const int       LIFE_MAX = 5; // 最大スタミナ
        /// <summary>
        /// Class names passed to new Parse.ParseObject by the To...Object builders and returned by
        /// the Get...ClassName methods.
        /// </summary>
        private const string    PLAYDATA_CLASS_NAME = "PlayData"; // Parseクラス名
        private const string    USERSUPPORT_CLASS_NAME = "UserSupport"; // Parseクラス名(サポート用)
        private const string 	TIMESTAMP_CLASS_NAME = "TimeStamp"; //Parseクラス名
        /// <summary>
        /// Bit layout of each Score word from these constants: bits 0–19 high score, 27 rank-3
        /// bonus, 28 coin flag, 29 pig flag, 30–31 rank (0–3), leaving bits 20–26 unused. For
        /// example, score 5000 with rank 2 and the pig flag set is 0x80000000 | 0x20000000 | 0x1388
        /// = 0xA0001388.
        /// </summary>
        private const int		SCORE_BIT = 20; // スコアビット数(20bit は 1,048,575)
        private const int		SCORE_SHIFT = 0; // スコアシフト数
        private const int		RANK_BIT = 2; // ランクビット数
        private const int		RANK_SHIFT = 30; // ランクシフト数
        private const int		SCORE_PIG_FLAG_BIT = 1; // ビッグコインフラグビット数
        private const int		SCORE_PIG_FLAG_SHIFT = 29; // ビッグコインフラグシフト数
        private const int		SCORE_COIN_FLAG_BIT = 1; // コイン２倍使用フラグビット数
        private const int		SCORE_COIN_FLAG_SHIFT = 28; // コイン２倍使用フラグ
        private const int		RANK3_BONUS_BIT = 1; // ランク3ボーナス判定フラグのビット数
        private const int		RANK3_BONUS_SHIFT = 27; // ランク3ボーナス判定フラグのシフト数

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PlayDataParam()
        {
            // The readonly mask fields already get these values from their initializers, which the
            // Parse constructor relies on, so both construction paths end with the same masks.
            this.SCORE_MASK = Util.CalcMask( SCORE_BIT, SCORE_SHIFT );
            this.RANK_MASK = Util.CalcMask( RANK_BIT, RANK_SHIFT );
            this.SCORE_PIG_FLAG_MASK = Util.CalcMask( SCORE_PIG_FLAG_BIT, SCORE_PIG_FLAG_SHIFT );
            this.SCORE_COIN_FLAG_MASK = Util.CalcMask( SCORE_COIN_FLAG_BIT, SCORE_COIN_FLAG_SHIFT );
            this.RANK3_BONUS_MASK = Util.CalcMask( RANK3_BONUS_BIT, RANK3_BONUS_SHIFT );
            // A fresh save takes GetVersion. When loading, FromParseObject replaces it with the
            // stored number.
            Version = GetVersion();
            Life = (ushort)LIFE_MAX;
            OpendPlayerPuck = ( 1U << 0 ) | ( 1U << 13 ); // 耳付きプルートとフレイムプルートは開放状態で初期化
            UsablePlayerPuck = 1U; // 使用可能なのはフレイムプルートだけ
            PlayCharaId = 0; // フレイムプルート
            // Starting balances for a new player. DiamondPay keeps its default of 0.
            DiamondFree = 5U;
            Coin = 100U;
            // Stores the Unity SystemLanguage enum value cast to a byte.
            Language = (byte)Application.systemLanguage;
            // Starts with one stage word. The score, rank and flag setters grow Score on demand
            // through ExpandScore.
            Score = new uint[ 1 ]{ 0U };
            // Both timer arrays have PartsNewOpenMax slots matched by index: PartsOpenTimerID[i]
            // holds a packed part id and PartsOpenTimer[i] its deadline ticks.
            PartsOpenTimer = new long[PlayDataParam.PartsNewOpenMax()];
            PartsOpenTimerID = new uint[PlayDataParam.PartsNewOpenMax()];
            DairyPartsShopID = new uint[PlayDataParam.DairyPartsNewOpenMax()];
            // Filled with the invalid marker before ClearOpenParts, because its Buy calls run
            // EndPartsTimer over these arrays.
            for( int i = 0; i < PartsOpenTimerID.Length; ++i )
            {
                PartsOpenTimerID[i] = PartsNewOpenInvalid();
            }
            for( int i = 0; i < DairyPartsShopID.Length; ++i )
            {
                DairyPartsShopID[i] = PartsNewOpenInvalid();
            }
            // Must come after the three slot arrays are allocated, since SetPartsFlag with Buy
            // reaches EndPartsTimer.
            ClearOpenParts();
            // Starts empty. Merge and FromParseObject add to this list instead of replacing it.
            AreaCompletedPages = new List<ushort>();
            CharaCreateNum = 1;
           
            // Fills the five device fields now; the Parse constructor does not, so loaded
            // instances keep them null until this is called.
            ResetUniqueID();
        }

        /// <summary>
        /// Parse用コンストラクタ
        /// </summary>
        /// <param name="parseobj">Parseオブジェクト</param>
        public PlayDataParam( Parse.ParseObject parseobj )
        {
            // Allocates the same containers as the default constructor but sets no balances, life
            // or version, so a key missing from the Parse object leaves that field at its type
            // default, e.g. Life 0 and Coin 0.
            Score = new uint[ 1 ]{ 0 };
            PartsOpenTimer = new long[PlayDataParam.PartsNewOpenMax()];
            PartsOpenTimerID = new uint[PlayDataParam.PartsNewOpenMax()];
            DairyPartsShopID = new uint[PlayDataParam.DairyPartsNewOpenMax()];
            // Runs before the id arrays hold the invalid marker, so its EndPartsTimer calls
            // compare against zeros. Any slot they touch is reset by the loops below anyway.
            ClearOpenParts();
            // Timer and shop slots start as PartsNewOpenInvalid so they read as free; 0 would be
            // a valid packed id (region 0, color 0, part 0).
            for( int i = 0; i < PartsOpenTimerID.Length; ++i )
            {
                PartsOpenTimerID[i] = PartsNewOpenInvalid();
            }
            
            for( int i = 0; i < DairyPartsShopID.Length; ++i )
            {
                DairyPartsShopID[i] = PartsNewOpenInvalid();
            }

            AreaCompletedPages = new List<ushort>();
            
            // Called last so stored values replace the defaults set above. Device id fields are
            // not read from the object and stay null here.
            FromParseObject( parseobj );
        }
		
		/// <summary>
		/// Written into Version by the default constructor and saved by ToParseObject. Merge
		/// neither compares nor merges Version.
		/// </summary>
		public static byte GetVersion() { return 5; }

        public static sbyte ContinueTicketMax() { return 5; } 
        /// <summary>
        /// Slot count for PartsOpenTimerID and PartsOpenTimer, while DairyPartsNewOpenMax sizes
        /// DairyPartsShopID. Changing either changes the allocations in both constructors and in
        /// NullCheck.
        /// </summary>
        public static int PartsNewOpenMax(){ return 56; }
		public static int DairyPartsNewOpenMax(){ return 3; }
        
        /// <summary>
        /// All derived from the 168-hour base: 168 * 60 = 10080 minutes, 168 / 24 = 7 days, 7 / 7 =
        /// 1 week. Integer division truncates if the hour count stops dividing evenly.
        /// </summary>
        public static int PartsOpenDeleteMinutes() { return PartsOpenDeleteHour() * 60; }
        public static int PartsOpenDeleteHour() { return 168; }
        public static int PartsOpenDeleteDays() { return PartsOpenDeleteHour() / 24; }
        public static int PartsOpenDeleteWeek() { return PartsOpenDeleteDays() / 7; }
		/// <summary>
		/// Marks an empty timer or shop slot. GeneratePartsOpenQueue sets bit 31 only for region
		/// values of 128 or more, so regions must stay below that to keep ids distinct from this
		/// marker.
		/// </summary>
		public static uint PartsNewOpenInvalid() { return (1U << 31); }
		
		///
		///ユニークIDをプレイデータに登録(Load時にセットしてしまうと不正回避できてしまうので)課金防止に備えて追加修正
		///
		public void ResetUniqueID()
		{
            // Each value is whatever AIRPlugins returns when called. They reach the server only
            // through ToUserSupportObject and are not read back by FromParseObject.
            UniqueId = AIRPlugins.GetUniqueID();
            Serial = AIRPlugins.GetSerial();
            Imei = AIRPlugins.GetIMEI();
            Imsi = AIRPlugins.GetIMSI();
            Iccid = AIRPlugins.GetICCID();

		}

        /// <summary>
        /// 各配列についてnullチェック
        /// </summary>
        public void NullCheck()
        {
            // Rebuilds each missing array with the same defaults the constructors use. Arrays that
            // exist are kept as they are, whatever their size.
            if( PartsOpenTimer == null ) PartsOpenTimer = new long[PlayDataParam.PartsNewOpenMax()];
            if( PartsOpenTimerID == null )
            {
                PartsOpenTimerID = new uint[PlayDataParam.PartsNewOpenMax()];

                for( int i = 0; i < PartsOpenTimerID.Length; ++i )
                {
                    PartsOpenTimerID[i] = PlayDataParam.PartsNewOpenInvalid();
                }
            }
			if( DairyPartsShopID == null )
            {
                DairyPartsShopID = new uint[PlayDataParam.DairyPartsNewOpenMax()];

                for( int i = 0; i < DairyPartsShopID.Length; ++i )
                {
                    DairyPartsShopID[i] = PlayDataParam.PartsNewOpenInvalid();
                }
            }
            // Last, because ClearOpenParts marks the initial parts as bought, which reaches
            // EndPartsTimer, which reads PartsOpenTimerID and DairyPartsShopID.
            if( OpenPartsBytes == null ) ClearOpenParts();
        }

        /// <summary>
        /// パーツ開放フラグクリア
        /// </summary>
        public void ClearOpenParts()
        {
            // 領域確保
            int region_max = (int)CharaCreatePartsRegion.Max;
            // Replaces every existing flag; nothing from the previous OpenPartsBytes is kept.
            OpenPartsBytes = new byte[region_max][];
            for( int j = 0; j < OpenPartsBytes.Length; ++j )
            {
                // Region sizes are read from CharaCreateParams, so its data decides how many parts
                // each region can flag.
                CharaCreatePartsAdvanceParams create_param = CharaCreateParams.GetPartsAdvanceParam( (CharaCreatePartsRegion)j );
                // A region with 10 parts gets 20 bytes, the open byte of part n at index n*2 and
                // its bought byte at n*2+1.
                OpenPartsBytes[j] = new byte[create_param.param.Length * 2]; // 1つ目は開放用。2つ目は購入済完了用。
                Array.Clear( OpenPartsBytes[j], 0, OpenPartsBytes[j].Length );
            }
            
            // 初期パーツ開放セット
            int init_list_max = CharaCreateInitOpenPartsList.List.Length;
            var init_list = CharaCreateInitOpenPartsList.List;
            // Each listed entry is marked for colors 0 to color_num - 1. An entry with color_num 3
            // sets bits 0x80, 0x40 and 0x20 in both its open and bought bytes.
            for( int j = 0; j < init_list_max; ++j )
            {
                for (int k = 0; k < init_list[j].color_num; ++k)
                {
                    this.SetPartsFlag( PlayDataParam.PartsSaveFlags.Buy, (CharaCreatePartsRegion)init_list[j].region, init_list[j].parts_index, k ); // 購入扱いすることによって 開放も入る
                }
            }
        }

        /// <summary>
        /// パーツ開放フラグをバイト列に変換する
        /// </summary>
        /// <returns>変換したバイト列</returns>
        public static byte[] OpenPartsBytesToByteArray( byte[][] bytes )
        {
            // A null jagged array gives null, which ToParseObject then stores under OpenParts.
            if( bytes == null )
            {
                return null;
            }

            // Each region takes a two-byte length prefix plus its bytes, so regions of 4 and 6
            // bytes give 2 + 4 + 2 + 6 = 14 bytes.
            int byte_len = 0;
            for( int i = 0; i < bytes.Length; ++i )
            {
                byte_len += sizeof(ushort); // 各配列のバイト数
                byte_len += bytes[i].Length; // 配列本体のバイト数
            }

            int total_byte_len = 0;
            var result = new byte[byte_len];
            for( int i = 0; i < bytes.Length; ++i )
            {
                // BitConverter writes the prefix in the machine's byte order, and
                // ByteArrayToOpenPartsBytes reads it the same way. The ushort cast limits one
                // region to 65535 bytes.
                BitConverter.GetBytes( (ushort)bytes[i].Length ).CopyTo( result, total_byte_len );
                total_byte_len += sizeof(ushort);

                bytes[i].CopyTo( result, total_byte_len );
                total_byte_len += bytes[i].Length;
            }

            return result;
        }

        /// <summary>
        /// バイト列をパーツ開放フラグに変換する
        /// </summary>
        /// <returns>変換したパーツ開放フラグ</returns>
        public static byte[][] ByteArrayToOpenPartsBytes( byte[] bytes )
        {
            // Null in gives null out.
            if( bytes == null )
            {
                return null;
            }

            List<byte[]> result = new List<byte[]>();
            // Reads a prefix, then that many payload bytes, until the input is used up. The
            // 14-byte example above comes back as two regions of 4 and 6 bytes.
            for( int i = 0; i < bytes.Length; )
            {
                ushort byte_len = BitConverter.ToUInt16( bytes, i );
                i += sizeof(ushort);

                byte[] part_bytes = new byte[byte_len];
                for( int j = 0; j < byte_len; ++j )
                {
                    part_bytes[j] = bytes[i];
                    ++i;
                }

                result.Add( part_bytes );
            }

            // Empty input yields one region holding a single zero byte rather than an empty array.
            if( result.Count <= 0 )
            {
                result.Add( new byte[1] );
            }

            return result.ToArray();
        }

        /// <summary>ユーザID</summary>
        public string Id { get; set; }

        /// <summary>UniqueID</summary>
        public string UniqueId { get; set; }
        /// <summary>Serial</summary>
        public string Serial { get; set; }
        /// <summary>Imei</summary>
        public string Imei { get; set; }
        /// <summary>Imsi</summary>
        public string Imsi { get; set; }
        /// <summary>Iccid</summary>
        public string Iccid { get; set; }

        ///<summary>パーツ開放フラグ</summary>
        public byte[][] OpenPartsBytes { get; set; }

        /// <summary>スタミナ</summary>
        public ushort Life { get; set; }

        /// <summary>進行中のステージインデックス</summary>
        public ushort CurrentStageIdx { get; set; }
        /// <summary>ステージ解放方法：レベル</summary>
        public byte UnlockStageLv { get; set; }
        /// <summary>ステージ解放方法：進捗度</summary>
        public byte UnlockStageProgress { get; set; }
        /// <summary>ステージ解放方法：友達</summary>
        public byte UnlockStageFriends { get; set; }

        /// <summary>使用キャラクタ制御用</summary>
        public byte PlayCharaId { get; set; }
        /// <summary>
        /// Saved and loaded like PlayCharaId, but Merge keeps this instance's value.
        /// </summary>
        public byte PlayCreateCharaIdx { get; set; }

        /// <summary>バージョン情報</summary>
        public byte Version { get; set; }

        /// <summary>レビューを促した回数</summary>
        public sbyte ReviewCount { get; set; }

        /// <summary>コンティニューチケットの所持数</summary>
        public sbyte ContinueTicket { get; set; }

        /// <summary>チュートリアルフラグ</summary>
        public uint TutorialFlag { get; set; }

        /// <summary>開放プルート</summary>
        public uint OpendPlayerPuck { get; set; }
        /// <summary>使用可能プルート</summary>
        public uint UsablePlayerPuck { get; set; }

        /// <summary>「残り時間を確認した」時点での日時</summary>
        public long TimerProcessedTick { get; set; }
        
        /// <summary>「残り時間を確認した」時点での日時(スマホ設定変更対応版)</summary>
        public long TimerProcessedForceTick { get; set; }

        /// <summary>スタミナが戻るまでの残時間</summary>
        public long LifeRestTick { get; set; }

        /// <summary>ステージ解放ルートの残時間</summary>
        public long UnlockStageRestTick { get; set; }

        /// <summary>フラグ</summary>
        public uint Flag { get; set; }

        /// <summary>ブーストアイテムのフラグ</summary>
        public uint BoostItemFlag { get; set; }

        /// <summary>ダイヤ（無償）の数</summary>
        public uint DiamondFree { get; set; }
        /// <summary>ダイヤ（有償）の数</summary>
        public uint DiamondPay { get; set; }
        /// <summary>ダイヤの数</summary>
        public uint Diamond { get{ return DiamondFree + DiamondPay; } }
        /// <summary>コインの数</summary>
        public uint Coin { get; set; }

        /// <summary>変更している言語</summary>
        public byte Language { get; set; }
        /// <summary>ボーナス獲得判定時の日時と前回ボーナスを得た日時</summary>
        public DateTime? BonusPlayedTime { get; set; }
	
        /// <summary>自動見切り時間</summary>
        public long DairyPartsShopResetTime { get; set; }

		/// <summary>自動見切り商品</summary>
		public uint[] DairyPartsShopID { get; set; }
	
        /// <summary>パーツ新規開放連動しているシリアル</summary>
		public uint[] PartsOpenTimerID { get; set; }
        /// <summary>パーツ新規開放で経過確認している日時</summary>
        public long[] PartsOpenTimer { get; set; }
		
        /// <summary>スコア配列</summary>
        public uint[] Score { get; set; }

        /// <summary>
        /// Merge adds each missing page number once, keeping the local order and appending new
        /// server pages after it.
        /// </summary>
        public List<ushort> AreaCompletedPages { get; set; }

        /// <summary>
        /// Starts at 1 in the default constructor. It is saved and loaded, but Merge keeps this
        /// instance's value.
        /// </summary>
        public int CharaCreateNum { get; set; }

        /// <summary>
        /// ParseClassName取得
        /// </summary>
        /// <returns>ParseClassName</returns>
        public static string GetParseClassName() { return PLAYDATA_CLASS_NAME; }
        public static string GetUserSupportClassName() { return USERSUPPORT_CLASS_NAME; }
        public static string GetTimeStampClassName() { return TIMESTAMP_CLASS_NAME; }

        /// <summary>
        /// プレイデータパラメータをサーバ用データに変換
        /// </summary>
        /// <returns>変換したサーバ用データ</returns>
        public Parse.ParseObject ToParseObject()
        {
            // Builds a PlayData object whose ACL lets anyone read it but only the current Parse
            // user write it, then fills in the fields.
            Parse.ParseObject parseobj = new Parse.ParseObject( PLAYDATA_CLASS_NAME );
            Parse.ParseACL acl = new Parse.ParseACL( Parse.ParseUser.CurrentUser );
            acl.PublicReadAccess = true;
            acl.PublicWriteAccess = false;
            acl.SetWriteAccess( Parse.ParseUser.CurrentUser, true );
            acl.SetReadAccess( Parse.ParseUser.CurrentUser, true );
            parseobj.ACL = acl;
            return ToParseObject( parseobj );
        }

        /// <summary>
        /// Builds a UserSupport object carrying the support fields plus the full play data.
        /// </summary>
        public Parse.ParseObject ToUserSupportObject()
        {
            Parse.ParseObject parseobj = new Parse.ParseObject( USERSUPPORT_CLASS_NAME );
            return ToUserSupportObject( parseobj );
        }
		
		/// <summary>
		/// Builds a TimeStamp class object and fills it through ToUserSupportObject, so it carries
		/// the same fields as a UserSupport object.
		/// </summary>
		public Parse.ParseObject ToTimeStampObject()
		{
            Parse.ParseObject parseobj = new Parse.ParseObject( TIMESTAMP_CLASS_NAME );
            return ToUserSupportObject( parseobj );
		}

        /// <summary>
        /// プレイデータパラメータをサーバ用データに変換
        /// </summary>
        /// <param name="parseobj">Parseオブジェクト</param>
        /// <returns>変換したサーバ用データ</returns>
        public Parse.ParseObject ToParseObject( Parse.ParseObject parseobj )
        {
            // Writes the play fields that FromParseObject reads back. DiamondPay and the device
            // ids are added only by ToUserSupportObject. The timer, shop slot, ContinueTicket and
            // DairyPartsShopResetTime fields are not written here.
            parseobj["Id"] = Id;
            parseobj["Life"] = Life;
            parseobj["CurrentStageIdx"] = CurrentStageIdx;
            parseobj["UnlockStageLv"] = UnlockStageLv;
            parseobj["UnlockStageProgress"] = UnlockStageProgress;
            parseobj["UnlockStageFriends"] = UnlockStageFriends;
            parseobj["PlayCharaId"] = PlayCharaId;
            parseobj["PlayCreateCharaIdx"] = PlayCreateCharaIdx;
            parseobj["Version"] = Version;
            parseobj["ReviewCount"] = ReviewCount;
            parseobj["TutorialFlag"] = TutorialFlag;
            parseobj["OpendPlayerPuck"] = OpendPlayerPuck;
            parseobj["UsablePlayerPuck"] = UsablePlayerPuck;
            parseobj["TimerProcessedTick"] = TimerProcessedTick;
            parseobj["TimerProcessedForceTick"] = TimerProcessedForceTick;
            parseobj["LifeRestTick"] = LifeRestTick;
            parseobj["UnlockStageRestTick"] = UnlockStageRestTick;
            parseobj["Flag"] = Flag;
            parseobj["BoostItemFlag"] = BoostItemFlag;
            parseobj["DiamondFree"] = DiamondFree;
            parseobj["Coin"] = Coin;
            parseobj["Language"] = Language;
            // May be null. FromParseObject reads it back as DateTime?.
            parseobj["BonusPlayedTime"] = BonusPlayedTime;
            parseobj["Score"] = Score;
            parseobj["OpenParts"] = OpenPartsBytesToByteArray( OpenPartsBytes );
            parseobj["AreaCompletedPages"] = AreaCompletedPages;
            parseobj["CharaCreateNum"] = CharaCreateNum;
            return parseobj;
        }
		
		public Parse.ParseObject ToTimeStampObject(Parse.ParseObject parseobj )
		{
            return ToUserSupportObject( parseobj );
		}
        public Parse.ParseObject ToUserSupportObject(Parse.ParseObject parseobj )
        {
            // One DateTime.Now is used for both timestamps, so the local and UTC values describe
            // the same instant.
            DateTime time_now = DateTime.Now;
            parseobj["Platfrom"] = Application.platform.ToString();
            parseobj["NowTime"] = time_now;
            parseobj["NowTimeUTC"] = time_now.ToUniversalTime();
            parseobj["DiamondPay"] = DiamondPay;
            // DiamondLog comes as JSON from SaveDataManager, not from this instance.
            parseobj["DiamondLog"] = SaveDataManager.DiamondLog_GetJson();
            parseobj["UniqueId"] = UniqueId;
            parseobj["Serial"] = Serial;
            parseobj["Imei"] = Imei;
            parseobj["Imsi"] = Imsi;
            parseobj["Iccid"] = Iccid;

            // Adds the play fields to the same object, so a support record holds everything a
            // PlayData record does. This overload sets no ACL.
            return ToParseObject( parseobj );
        }
        
        /// <summary>
        /// サーバ用データをプレイデータパラメータに変換
        /// </summary>
        /// <param name="parseobj">Parseオブジェクト</param>
        public void FromParseObject( Parse.ParseObject parseobj )
        {
            // Each key is applied only if present, so a save without a key keeps whatever that
            // field already held.
            if( parseobj.ContainsKey( "Id" ) ) Id = parseobj.Get< string >( "Id" );
            if( parseobj.ContainsKey( "Life" ) ) Life = parseobj.Get< ushort >( "Life" );
            if( parseobj.ContainsKey( "CurrentStageIdx" ) ) CurrentStageIdx = parseobj.Get< ushort >( "CurrentStageIdx" );
            if( parseobj.ContainsKey( "UnlockStageLv" ) ) UnlockStageLv = parseobj.Get< byte >( "UnlockStageLv" );
            if( parseobj.ContainsKey( "UnlockStageProgress" ) ) UnlockStageProgress = parseobj.Get< byte >( "UnlockStageProgress" );
            if( parseobj.ContainsKey( "UnlockStageFriends" ) ) UnlockStageFriends = parseobj.Get< byte >( "UnlockStageFriends" );
            if( parseobj.ContainsKey( "PlayCharaId" ) ) PlayCharaId = parseobj.Get< byte >( "PlayCharaId" );
            if( parseobj.ContainsKey( "PlayCreateCharaIdx" ) ) PlayCreateCharaIdx = parseobj.Get< byte >( "PlayCreateCharaIdx" );
            if( parseobj.ContainsKey( "Version" ) ) Version = parseobj.Get< byte >( "Version" );
            if( parseobj.ContainsKey( "ReviewCount" ) ) ReviewCount = parseobj.Get< sbyte >( "ReviewCount" );
            if( parseobj.ContainsKey( "TutorialFlag" ) ) TutorialFlag = parseobj.Get< uint >( "TutorialFlag" );
            if( parseobj.ContainsKey( "OpendPlayerPuck" ) ) OpendPlayerPuck = parseobj.Get< uint >( "OpendPlayerPuck" );
            if( parseobj.ContainsKey( "UsablePlayerPuck" ) ) UsablePlayerPuck = parseobj.Get< uint >( "UsablePlayerPuck" );
            if( parseobj.ContainsKey( "TimerProcessedTick" ) ) TimerProcessedTick = parseobj.Get< long >( "TimerProcessedTick" );
            if( parseobj.ContainsKey( "TimerProcessedForceTick" ) ) TimerProcessedForceTick = parseobj.Get< long >( "TimerProcessedForceTick" );
            if( parseobj.ContainsKey( "LifeRestTick" ) ) LifeRestTick = parseobj.Get< long >( "LifeRestTick" );
            if( parseobj.ContainsKey( "UnlockStageRestTick" ) ) UnlockStageRestTick = parseobj.Get< long >( "UnlockStageRestTick" );
            if( parseobj.ContainsKey( "Flag" ) ) Flag = parseobj.Get< uint >( "Flag" );
            if( parseobj.ContainsKey( "BoostItemFlag" ) ) BoostItemFlag = parseobj.Get< uint >( "BoostItemFlag" );
            if( parseobj.ContainsKey( "DiamondFree" ) ) DiamondFree = parseobj.Get< uint >( "DiamondFree" );
            if( parseobj.ContainsKey( "Coin" ) ) Coin = parseobj.Get< uint >( "Coin" );
            if( parseobj.ContainsKey( "Language" ) ) Language = parseobj.Get< byte >( "Language" );
            if( parseobj.ContainsKey( "BonusPlayedTime" ) ) BonusPlayedTime = parseobj.Get< DateTime? >( "BonusPlayedTime" );
            if( parseobj.ContainsKey( "CharaCreateNum" ) ) CharaCreateNum = parseobj.Get< int >( "CharaCreateNum" );
            
            // Score is replaced wholesale with the stored length, and the existing words are not
            // merged here.
            if( parseobj.ContainsKey( "Score" ) )
            {
                IList<uint> list = parseobj.Get<IList<uint>>( "Score" );
                Score = new uint[list.Count];
                list.CopyTo(Score, 0);
            }

            if( parseobj.ContainsKey( "AreaCompletedPages" ) ) 
            {
                IList<ushort> list = parseobj.Get<IList<ushort>>( "AreaCompletedPages" );
                // Cleared first so loading twice does not duplicate pages.
                AreaCompletedPages.Clear();
                AreaCompletedPages.AddRange( list );
            }
            if( parseobj.ContainsKey( "OpenParts" ) )
            {
                // Stored as one flat byte list and rebuilt into per-region arrays whose sizes come
                // from the save. ExpandParts() grows them to the current CharaCreateParams sizes.
                IList<byte> list = parseobj.Get<IList<byte>>( "OpenParts" );
                byte[] byte_list = new byte[list.Count];
                list.CopyTo(byte_list, 0);
                OpenPartsBytes = ByteArrayToOpenPartsBytes( byte_list );
            }
        }
        
        /// <summary>
        /// プレイデータをマージ（フィールドごとに新しい方を採用）
        /// </summary>
        /// <param name="server_data">サーバーデータ</param>
        public void Merge( PlayDataParam server_data )
        {
            // より進んだデータを自分自身にする
            PlayDataParam my_data = this;
            // new_data ends up as the copy whose stage progress wins, and old_data as the other.
            // my_data stays this and server_data stays the argument throughout, since the
            // per-field merges below mix both.
            PlayDataParam new_data = my_data;
            PlayDataParam old_data = server_data;
            bool is_old_data = false;
            // A higher CurrentStageIdx wins outright. On a tie, the unlock route fields decide.
            if( new_data.CurrentStageIdx > old_data.CurrentStageIdx )
            {
                is_old_data = false;
            }
            else if( new_data.CurrentStageIdx < old_data.CurrentStageIdx )
            {
                is_old_data = true;
            }
            else
            {
                if( new_data.IsFlag( PlayDataParam.Flags.NEXT_STAGE ) ) // 開始してるかも
                {
                    is_old_data = false;
                }
                else if( old_data.IsFlag( PlayDataParam.Flags.NEXT_STAGE ) ) // 開始してるかも
                {
                    is_old_data = true;
                }

                // Tie-break order for equal stages: higher UnlockStageLv, then higher
                // UnlockStageProgress, then the rest-tick comparison.
                if( new_data.UnlockStageLv > old_data.UnlockStageLv ) //今は進化ルートが使われていないので使用時はしっかり確かめて改修
                {
                    is_old_data = false;
                }
                else if( new_data.UnlockStageLv < old_data.UnlockStageLv )
                {
                    is_old_data = true;
                }
                else if( new_data.UnlockStageProgress > old_data.UnlockStageProgress )
                {
                    is_old_data = false;
                }
                else if( new_data.UnlockStageProgress < old_data.UnlockStageProgress )
                {
                    is_old_data = true;
                }
                else
                {
                    // Both ticks become DateTime only to be compared. A smaller local
                    // UnlockStageRestTick keeps the local data, and an equal value goes to the
                    // server, so local 100 against server 100 picks the server.
                    DateTime my_time = new DateTime( new_data.UnlockStageRestTick );
                    DateTime new_time = new DateTime( old_data.UnlockStageRestTick );
                    if( my_time < new_time )
                    {
                        is_old_data = false;
                    }
                    else // 同じ or サーバーのほうが進んでる
                    {
                        is_old_data = true;
                    }
                }
            }

            if( is_old_data ) // メモリ上の値よりセーブ値の方が進んでいる場合
            {
                // 入れ替え
                new_data = server_data;
                old_data = my_data;
            }

            // NetworkManager.LoginCheck内で通信開始前にLoadを行いPlayDataParam.IdをNetworkManager.Me.UserIdに同期させている
            // NetworkManager.LoggedInがfalseの時はセーブデータから得たuserIDを用いておりマージの為にここで同期しなくてはならない
            // ↑'LoggedIn'ではない状況は「まだログイン処理を行っていない」「オフライン」→同期を行わなくてはならない
            // Idの同期も行うようにした
            if (NetworkManager.LoggedIn)
            {
                Id = NetworkManager.Me.UserId;
            } else {
				//NetworkManagerと同じIDをplaydataにも同期しておく
				Id = server_data.Id;
            }
			
            // Stage progress and unlock route fields all come from the winning copy, so they stay
            // consistent with each other.
            CurrentStageIdx = new_data.CurrentStageIdx;
            UnlockStageLv = new_data.UnlockStageLv;
            UnlockStageProgress = new_data.UnlockStageProgress;
            UnlockStageFriends = new_data.UnlockStageFriends;
            UnlockStageRestTick = new_data.UnlockStageRestTick;
            // Bit sets are ORed, so a tutorial bit or an opened or usable puck bit set in either
            // copy stays set.
            TutorialFlag = my_data.TutorialFlag | server_data.TutorialFlag;
            OpendPlayerPuck = my_data.OpendPlayerPuck | server_data.OpendPlayerPuck;
            UsablePlayerPuck = my_data.UsablePlayerPuck | server_data.UsablePlayerPuck;
            // Read before Flag is overwritten on the next line, because when new_data is this, a
            // later read would see the ORed value. NEXT_STAGE then follows the winner: a locally
            // set bit is cleared if the server copy wins without it.
            bool get_new_stage = new_data.IsFlag( PlayDataParam.Flags.NEXT_STAGE );
            Flag = my_data.Flag | server_data.Flag;
            if( get_new_stage ) AddFlag( PlayDataParam.Flags.NEXT_STAGE );
            else DelFlag( PlayDataParam.Flags.NEXT_STAGE );
            BoostItemFlag = my_data.BoostItemFlag | server_data.BoostItemFlag;
            
            // Keeps the later of the two times, or whichever one is set, and gives null only when
            // both are null.
            BonusPlayedTime = ( 
                                ( my_data.BonusPlayedTime != null && server_data.BonusPlayedTime == null ) ? my_data.BonusPlayedTime : 
                                ( my_data.BonusPlayedTime == null && server_data.BonusPlayedTime != null ) ? server_data.BonusPlayedTime : 
                                ( my_data.BonusPlayedTime != null && server_data.BonusPlayedTime != null ) ? ( my_data.BonusPlayedTime > server_data.BonusPlayedTime ? my_data.BonusPlayedTime : server_data.BonusPlayedTime ) : 
                                null ); // フィールドの値そのものにnull代入

            // Per stage, the copy with the higher score supplies the whole packed word, rank and
            // flags included. Local score 300 rank 2 against server 500 rank 1 yields the server
            // word with rank 1, and ties keep the local word.
            int max_stage = Mathf.Max( my_data.Score.Length, server_data.Score.Length );
            // Grows this.Score, which is my_data.Score, to max_stage entries. Stages past
            // server_data's length read as 0 there through GetHiScore, so the local word is kept.
            if( Score.Length < max_stage ) ExpandScore( max_stage - 1 );
            for( int i = 0; i < max_stage; ++i )
            {
                uint my_score = my_data.GetHiScore( i );
                uint server_score = server_data.GetHiScore( i );
                if( my_score < server_score )
                {
                    Score[i] = server_data.Score[i];
                }
                else
                {
                    Score[i] = my_data.Score[i];
                }
            }
            // With no server parts, the local flags are left untouched.
            if( server_data.OpenPartsBytes != null )
            {
                // Grows this instance's region arrays to at least the server's sizes, so the OR
                // below reaches every server byte within region_max.
                ExpandParts( server_data.OpenPartsBytes );
                int max_parts_region = Mathf.Min( my_data.OpenPartsBytes.Length, server_data.OpenPartsBytes.Length );
                for( int i = 0; i < max_parts_region; ++i )
                {
                    if( server_data.OpenPartsBytes[i] == null ) continue; // サーバが持ってないパーツならスキップ

                    int max_parts = Mathf.Min( my_data.OpenPartsBytes[i].Length, server_data.OpenPartsBytes[i].Length );
                    // Only whole pairs are merged, so an odd trailing byte is skipped. With 7
                    // common bytes, pairs 0 to 2 are merged.
                    int index_max = max_parts / 2; // パーツ数（"開放されている"と"記録した時点に開放している"分のフラグ）
                    for( int j = 0; j < index_max; ++j )
                    {
                        my_data.OpenPartsBytes[i][j*2] |= server_data.OpenPartsBytes[i][j*2]; // 開放は「or」を取る
                        my_data.OpenPartsBytes[i][j*2+1] |= server_data.OpenPartsBytes[i][j*2+1]; // 購入も「or」を取る
                    }
                }
            }

            // my_data is this, so the first loop finds every page already present. The second loop
            // appends missing server pages, giving the union without adding new duplicates.
            ushort[] pages = my_data.AreaCompletedPages.ToArray();
            for( int i = 0; i < pages.Length; ++i )
            {
                if( AreaCompletedPages.IndexOf( pages[i] ) >= 0 ) continue;

                AreaCompletedPages.Add( pages[i] );
            }

            pages = server_data.AreaCompletedPages.ToArray();
            for( int i = 0; i < pages.Length; ++i )
            {
                if( AreaCompletedPages.IndexOf( pages[i] ) >= 0 ) continue;

                AreaCompletedPages.Add( pages[i] );
            }
        }
		
        /// <summary>
        /// スコア配列サイズ拡張
        /// </summary>
        private void ExpandScore( int stage_idx )
        {   
            // Grows only, never shrinks. Array.Resize fills new words with 0, meaning score 0,
            // rank 0 and flags clear, and a length of 3 with stage_idx 5 becomes 6.
            if( stage_idx >= Score.Length )
            {
                uint[] score = Score;
                Array.Resize( ref score, stage_idx + 1 );
                Score = score;
            }
        }

        /// <summary>
        /// パーツ開放フラグ拡張
        /// </summary>
        public void ExpandParts( byte[][] new_data )
        {
            // Only logs and carries on.
            if( CharaCreateParams.IsNull )
            {
                Util.LogError( "CharaCreateParamsが初期化されていません。" );
            }

            int region_max = (int)CharaCreatePartsRegion.Max;
            // New outer slots are null until the loop below fills those that new_data covers.
            if( region_max > OpenPartsBytes.Length ) // 領域不足＝パーツ数変動
            {
                // 2次元配列は領域を拡張できないので、新規作成
                byte[][] parts_bytes = OpenPartsBytes;
                Array.Resize( ref parts_bytes, region_max );
                OpenPartsBytes = parts_bytes;
            }
            
            // Also grows the outer array to new_data's length so Merge can index server regions.
            // The inner loop only sizes regions below region_max.
            if( new_data.Length > OpenPartsBytes.Length )
            {
                byte[][] parts_bytes = OpenPartsBytes;
                Array.Resize( ref parts_bytes, new_data.Length );
                OpenPartsBytes = parts_bytes;
            }

            for( int i = 0; i < region_max; ++i )
            {
                if( i >= new_data.Length || new_data[i] == null ) continue;
                // A null local region starts empty so it can be resized to the incoming length.
                // Inner arrays only grow.
                if( OpenPartsBytes[i] == null ) OpenPartsBytes[i] = new byte[0];

                if( new_data[i].Length > OpenPartsBytes[i].Length )
                {
                    Array.Resize( ref OpenPartsBytes[i], new_data[i].Length );
                }
            }
        }

        /// <summary>
        /// パーツ開放フラグ拡張
        /// </summary>
        public void ExpandParts()
        {
            // Sizes regions from CharaCreateParams rather than from another save. Missing regions
            // are allocated and short ones grown, with existing flags kept in place.
            int region_max = (int)CharaCreatePartsRegion.Max;
            if( region_max > OpenPartsBytes.Length )
            {
                // 2次元配列は領域を拡張できないので、新規作成
                byte[][] parts_bytes = OpenPartsBytes;
                Array.Resize( ref parts_bytes, region_max );
                OpenPartsBytes = parts_bytes;
            }

            for( int j = 0; j < region_max; ++j )
            {
                CharaCreatePartsAdvanceParams create_param = CharaCreateParams.GetPartsAdvanceParam( (CharaCreatePartsRegion)j );

                if( OpenPartsBytes[j] == null )
                {
                    OpenPartsBytes[j] = new byte[create_param.param.Length * 2]; // 1つ目は開放用。2つ目は購入済完了用。
                }

                if( create_param.param.Length * 2 > OpenPartsBytes[j].Length )
                {
                    Array.Resize( ref OpenPartsBytes[j], create_param.param.Length * 2 );
                }
            }
        }
        
        /// <summary>
        /// フラグ追加
        /// </summary>
        public void AddFlag( PlayDataParam.Flags flags ) { Flag |= (uint)flags; }

        /// <summary>
        /// フラグ削除
        /// </summary>
        public void DelFlag( PlayDataParam.Flags flags ) { Flag &= ~(uint)flags; }

        /// <summary>
        /// フラグ取得
        /// </summary>
        public bool IsFlag( PlayDataParam.Flags flags ) { return ( ( Flag & (uint)flags ) != 0 ); }

        /// <summary>
        /// ブーストアイテムフラグ追加
        /// </summary>
        public void AddBoostItemFlag( PlayDataParam.BoostItemFlags boost_item_flags ) { BoostItemFlag |= (uint)boost_item_flags; }

        /// <summary>
        /// ブーストアイテムフラグ削除
        /// </summary>
        public void DelBoostItemFlag( PlayDataParam.BoostItemFlags boost_item_flags ) { BoostItemFlag &= ~(uint)boost_item_flags; }

        /// <summary>
        /// ブーストアイテムフラグ取得
        /// </summary>
        public bool IsBoostItemFlag( PlayDataParam.BoostItemFlags boost_item_flags ) { return ( ( BoostItemFlag & (uint)boost_item_flags ) != 0 ); }

        /// <summary>
        /// ライフが最大値か
        /// </summary>
        public bool IsLifeMax() { return ( Life == LIFE_MAX ); }

        /// <summary>
        /// ライフが最大値に設定する
        /// </summary>
        public void SetLifeMax() { Life = LIFE_MAX; }

        /// <summary>
        /// ライフの値を加算
        /// </summary>
        /// <param name="add">加算値</param>
        public void AddLife( int add )
        {
            // Adds in int before casting, so Life 1 with add -3 gives 0 instead of wrapping the
            // ushort, and Life 4 with add 3 gives 5.
            Life = (ushort)Mathf.Clamp( Life + add, 0, LIFE_MAX );
        }
        
        /// <summary>
        /// スコア取得
        /// </summary>
        /// <param name="stage_idx">ステージインデックス</param>
        /// <returns>指定ステージのスコア</returns>
        public uint GetHiScore( int stage_idx )
        {
            // A null Score or a stage past the end reads as 0, so callers can ask about stages
            // never played. Only the score bits are returned, without rank or flags.
            return ( Score != null && stage_idx < Score.Length ) ? Util.CalcBitValue( Score[stage_idx], SCORE_MASK, SCORE_SHIFT ) : 0;;
        }

        /// <summary>
        /// ハイスコアを設定する
        /// </summary>
        /// <param name="stage_idx">ステージインデックス</param>
        /// <param name="score">スコア</param>
        /// <returns>ハイスコアの更新成功</returns>
        public bool SetHiScore( int stage_idx, uint score )
        {
            if( Score != null )
            {
                // Grows Score first so a new stage index can be written. GetHiScore then reads 0
                // for it.
                ExpandScore( stage_idx );
                // Strictly higher only: a stored 500 with a new 500 or 400 returns false and
                // leaves the word alone. The masked overwrite keeps the rank and flag bits.
                if( GetHiScore( stage_idx ) < score )
                {
                    Score[stage_idx] = Util.OverwriteBitValue( Score[stage_idx], score, SCORE_MASK, SCORE_SHIFT );
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 累計ハイスコアを取得する
        /// </summary>
        public uint GetTotalHiScore()
        {
            // Sums the score field of every stage word in uint.
            uint total_score = 0;
            for( int i = 0; i < Score.Length; ++i )
            {
                total_score += GetHiScore( i );
            }

            return total_score;
        }

        /// <summary>
        /// ランク取得
        /// </summary>
        /// <param name="stage_idx">ステージインデックス</param>
        /// <returns>指定ステージのランク</returns>
        public uint GetRank( int stage_idx )
        {
            // Reads bits 30–31, so ranks range 0–3, and unknown stages give 0.
            return ( Score != null && stage_idx < Score.Length ) ? Util.CalcBitValue( Score[stage_idx], RANK_MASK, RANK_SHIFT ) : 0;
        }

        /// <summary>
        /// ランクを話し合いでリセットする
        /// </summary>
        public void ResetRank( int stage_idx, uint rank )
        {
            // Overwrites the rank even when it is lower, unlike SetRank. A stage outside Score is
            // left alone rather than grown.
            if( Score != null )
            {
                if( stage_idx < Score.Length )
                {
                    Score[stage_idx] = Util.OverwriteBitValue( Score[stage_idx], rank, RANK_MASK, RANK_SHIFT ); 
                }
            }
        }

        /// <summary>
        /// ランクを更新
        /// </summary>
        /// <param name="stage_idx">ステージインデックス</param>
        /// <param name="rank">ランク</param>
        /// <returns>ランクの更新成功</returns>
        public bool SetRank( int stage_idx, uint rank )
        {
            if( Score != null )
            {
                // Raises only: a stored rank 2 with a new rank 1 returns false. Values above 3 do
                // not fit the two rank bits.
                ExpandScore( stage_idx );
                if( GetRank( stage_idx ) < rank )
                {
                    Score[stage_idx] = Util.OverwriteBitValue( Score[stage_idx], rank, RANK_MASK, RANK_SHIFT );
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// ビッグコインフラグが立っている数を取得する
        /// </summary>
        /// <returns>ビッグコインフラグが立っている数</returns>
        public int GetScorePigFlagCount()
        {
            // Counts stages whose pig flag bit is set across the whole Score array.
            int count = 0;
            for( int i = 0; i < Score.Length; ++i )
            {
                if( IsScorePigFlag( i ) )
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// ビッグコインフラグを立てていたフラグを外す
        /// </summary>
        public void ClearScorePigFlags()
        {
            // Indexes stay within Score, so ExpandScore inside the setter grows nothing here.
            for( int i = 0; i < Score.Length; ++i )
            {
                SetScorePigFlag( i, false );
            }
        }

        /// <summary>
        /// ビッグコインフラグが立っているか判定する
        /// </summary>
        /// <param name="stage_idx">ステージインデックス</param>
        /// <returns>ビッグコインフラグが立っているか</returns>
        public bool IsScorePigFlag( int stage_idx )
        {
            return ( Score != null && stage_idx < Score.Length ) ? Util.CalcBitValue( Score[stage_idx], SCORE_PIG_FLAG_MASK, SCORE_PIG_FLAG_SHIFT ) != 0 : false;
        }

        /// <summary>
        /// ビッグコインフラグを立てる
        /// </summary>
        /// <param name="stage_idx">ステージインデックス</param>
        public void SetScorePigFlag( int stage_idx, bool enable )
        {
            // Grows Score for a new stage, then writes 1 or 0 into bit 29 without touching score
            // or rank.
            if( Score != null )
            {
                ExpandScore( stage_idx );
                Score[stage_idx] = Util.OverwriteBitValue( Score[stage_idx], (uint)(enable ? 1 : 0), SCORE_PIG_FLAG_MASK, SCORE_PIG_FLAG_SHIFT );
            }
        }

        /// <summary>
        /// コイン２倍フラグが立っている数を取得する
        /// </summary>
        /// <returns>コイン２倍フラグが立っている数</returns>
        public int GetScoreCoinFlagCount()
        {
            int count = 0;
            for( int i = 0; i < Score.Length; ++i )
            {
                if( IsScoreCoinFlag( i ) )
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// コイン２倍フラグを立てていたフラグを外す
        /// </summary>
        public void ClearScoreCoinFlags()
        {
            for( int i = 0; i < Score.Length; ++i )
            {
                SetScoreCoinFlag( i, false );
            }
        }

        /// <summary>
        /// コイン２倍フラグが立っているか判定する
        /// </summary>
        /// <param name="stage_idx">ステージインデックス</param>
        /// <returns>コイン２倍フラグが立っているか</returns>
        public bool IsScoreCoinFlag( int stage_idx )
        {
            return ( Score != null && stage_idx < Score.Length ) ? Util.CalcBitValue( Score[stage_idx], SCORE_COIN_FLAG_MASK, SCORE_COIN_FLAG_SHIFT ) != 0 : false;
        }

        /// <summary>
        /// コイン２倍フラグを立てる
        /// </summary>
        /// <param name="stage_idx">ステージインデックス</param>
        public void SetScoreCoinFlag( int stage_idx, bool enable )
        {
            if( Score != null )
            {
                ExpandScore( stage_idx );
                // Writes bit 28 only; the other fields of the word are kept.
                Score[stage_idx] = Util.OverwriteBitValue( Score[stage_idx], (uint)(enable ? 1 : 0), SCORE_COIN_FLAG_MASK, SCORE_COIN_FLAG_SHIFT );
            }
        }

        /// <summary>
        /// ランク3ボーナス判定フラグをクリア
        /// </summary>
        public void ClearRank3BonusFlag()
        {
            // Clears bit 27 on every existing stage word.
            for( int i = 0; i < Score.Length; ++i )
            {
                SetRank3BonusFlag( i, false );
            }
        }

        /// <summary>
        /// ランク3ボーナス判定フラグをオン
        /// </summary>
        public void AllRank3BonusFlag()
        {
            // Sets bit 27 on every existing stage word but adds none, so stages added later start
            // cleared.
            for( int i = 0; i < Score.Length; ++i )
            {
                SetRank3BonusFlag( i, true );
            }
        }

        /// <summary>
        /// ランク3ボーナス判定フラグの判定を取得する
        /// </summary>
        /// <param name="stage_idx">ステージインデックス</param>
        /// <returns>ランク3ボーナス判定フラグ</returns>
        public bool IsRank3BonusFlag( int stage_idx )
        {
            // An unknown stage or a null Score gives false.
            return ( Score != null && stage_idx < Score.Length ) ? Util.CalcBitValue( Score[stage_idx], RANK3_BONUS_MASK, RANK3_BONUS_SHIFT ) != 0 : false;
        }

        /// <summary>
        /// ランク3ボーナス判定フラグを立てる
        /// </summary>
        /// <param name="stage_idx">ステージインデックス</param>
        public void SetRank3BonusFlag( int stage_idx, bool enable )
        {
            if( Score != null )
            {
                ExpandScore( stage_idx );
                // Writes bit 27 only; score, rank and the other flags are kept.
                Score[stage_idx] = Util.OverwriteBitValue( Score[stage_idx], (uint)(enable ? 1 : 0), RANK3_BONUS_MASK, RANK3_BONUS_SHIFT );
            }
        }

        /// <summary>
        /// パーツ開放フラグを立てる
        /// </summary>
        /// <param name="flag">フラグ</param>
        /// <param name="info">キャラクリパーツ</param>
        public void SetPartsFlag( PlayDataParam.PartsSaveFlags flag, CharaCreatePartsSharedInfo info )
        {
            // A null info is ignored and nothing is reported, unlike the four-argument overload,
            // which returns whether anything changed.
            if( info == null ) return;

            SetPartsFlag( flag, info.region, info.parts_index, info.color_index );
        }

        /// <summary>
        /// パーツ開放フラグを立てる
        /// </summary>
        /// <param name="flag">フラグ</param>
        /// <param name="region">パーツ領域</param>
        /// <param name="parts_id">パーツID</param>
        /// <param name="color_variation">色</param>
        public bool SetPartsFlag( PlayDataParam.PartsSaveFlags flag, CharaCreatePartsRegion region, int parts_id, int color_variation )
        {
            // Rejects the Max sentinel and negative indexes before any array access. parts_id must
            // be within the region's part count, since that is not checked.
            if( region == CharaCreatePartsRegion.Max ) return false;
            if( parts_id <= -1 ) return false;
            if( color_variation <= -1 ) return false;
            // Colors map to bits 7 down to 0 of a byte, so only colors 0–7 have a bit.
            if( color_variation >= 8 ) Util.LogError( "セーブデータパーツ：アクセス違反" );

            // Each case acts only if IsPartsFlag says the part is not already in that state, so
            // the return value tells whether anything changed.
            switch( flag )
            {
            case PlayDataParam.PartsSaveFlags.Buy:
                // Buy is tested on the bought bit alone. Setting it also sets the open bit and
                // frees any timer or shop slot for this part and color.
                if( IsPartsFlag( PlayDataParam.PartsSaveFlags.Buy, region, parts_id, color_variation ) == false )
                {
                    OpenPartsBytes[(int)region][parts_id*2+1] |= (byte)(1 << (7 - color_variation)); // 購入フラグを立てる
                    OpenPartsBytes[(int)region][parts_id*2] |= (byte)(1 << (7 - color_variation)); // 開放フラグを立てる
                    EndPartsTimer( region, parts_id, color_variation );
                    return true;
                }
                break;

            case PlayDataParam.PartsSaveFlags.NotBuy:
                // NotBuy clears both bits, the same as Close, and also frees matching slots.
                if( IsPartsFlag( PlayDataParam.PartsSaveFlags.NotBuy, region, parts_id, color_variation ) == false )
                {
                    OpenPartsBytes[(int)region][parts_id*2] &= (byte)~(1 << (7 - color_variation)); // 開放フラグを消す
                    OpenPartsBytes[(int)region][parts_id*2+1] &= (byte)~(1 << (7 - color_variation)); // 購入フラグを消す
                    EndPartsTimer( region, parts_id, color_variation );
                    return true;
                }
                break;

            case PlayDataParam.PartsSaveFlags.Open:
                // Open sets only the open bit, leaves the bought bit as it was, and queues a timer
                // slot for this part.
                if( IsPartsFlag( PlayDataParam.PartsSaveFlags.Open, region, parts_id, color_variation ) == false )
                {
                    OpenPartsBytes[(int)region][parts_id*2] |= (byte)(1 << (7 - color_variation)); // 開放フラグを立てる
                    StartPartsTimer( region, parts_id, color_variation );
                    return true;
                }
                break;
            
            case PlayDataParam.PartsSaveFlags.Close:
                if( IsPartsFlag( PlayDataParam.PartsSaveFlags.Close, region, parts_id, color_variation ) == false )
                {
                    OpenPartsBytes[(int)region][parts_id*2] &= (byte)~(1 << (7 - color_variation)); // 開放フラグを消す
                    OpenPartsBytes[(int)region][parts_id*2+1] &= (byte)~(1 << (7 - color_variation)); // 購入フラグを消す
                    EndPartsTimer( region, parts_id, color_variation );
                    return true;
                }
                break;

            case PlayDataParam.PartsSaveFlags.OpenNotBuy:
                // Tests for open set and bought clear. Otherwise it forces that pair and queues a
                // timer slot, which StartPartsTimer skips if the part already has one.
                if( IsPartsFlag( PlayDataParam.PartsSaveFlags.OpenNotBuy, region, parts_id, color_variation ) == false )
                {
                    OpenPartsBytes[(int)region][parts_id*2] |= (byte)(1 << (7 - color_variation)); // 開放フラグを立てる
                    OpenPartsBytes[(int)region][parts_id*2+1] &= (byte)~(1 << (7 - color_variation)); // 購入フラグを消す
                    StartPartsTimer( region, parts_id, color_variation );
                    return true;
                }
                break;
            }

            return false;
        }

        /// <summary>
        /// Puts the part's packed id in the first free timer slot, with deadline ticks from
        /// SaveDataManager.OpenPartsDeleteDateTime. An id already queued is left alone, and if all
        /// slots are in use nothing is recorded.
        /// </summary>
        public void StartPartsTimer( CharaCreatePartsRegion region, int parts_id, int color_variation )
        {
            uint id = PlayDataParam.GeneratePartsOpenQueue( region, parts_id, color_variation );
            int free = Array.IndexOf( PartsOpenTimerID, id );
            if( free != -1 ) return;

            for( int i = 0; i < PartsOpenTimerID.Length; ++i )
            {
                if( PartsOpenTimerID[i] != PlayDataParam.PartsNewOpenInvalid() ) continue;

                PartsOpenTimerID[i] = id;
                PartsOpenTimer[i] = SaveDataManager.OpenPartsDeleteDateTime.Ticks;
                break;
            }
        }

        /// <summary>
        /// パーツ開放タイマーを終了する
        /// </summary>
        public void EndPartsTimer( CharaCreatePartsRegion region, int parts_id, int color_variation )
        {
            // Frees every slot holding this id in both the timer and the shop arrays and resets
            // the timer to -1. Nothing happens if the id is absent.
            uint id = PlayDataParam.GeneratePartsOpenQueue( region, parts_id, color_variation );
            
            for( int i = 0; i < PartsOpenTimerID.Length; ++i )
            {
                if( PartsOpenTimerID[i] != id ) continue;

                PartsOpenTimerID[i] = PlayDataParam.PartsNewOpenInvalid();
                PartsOpenTimer[i] = -1;
            }
            
            for( int i = 0; i < DairyPartsShopID.Length; ++i )
            {
                if( DairyPartsShopID[i] != id ) continue;

                DairyPartsShopID[i] = PlayDataParam.PartsNewOpenInvalid();
            }
        }

        /// <summary>
        /// Packs region into bits 24–31, color into 16–23 and parts_id into 0–15 by addition, so
        /// region 2, color 3, part 5 gives 0x02030005. A parts_id above 0xFFFF would carry into the
        /// color bits.
        /// </summary>
        public static uint GeneratePartsOpenQueue( CharaCreatePartsRegion region, int parts_id, int color_variation )
        {
            return ((uint)region << 24) + ((uint)color_variation << 16) + (uint)parts_id;
        }

        /// <summary>
        /// Decodes the id in one timer or shop slot. info starts as Max, -1, -1, and the method
        /// returns false for an index out of range or an empty slot.
        /// </summary>
        public bool GetPartsOpenQueueInfo( int index, out CharaCreatePartsSharedInfo info, bool is_dairy_shop )
        {
            info = new CharaCreatePartsSharedInfo();
            info.region = CharaCreatePartsRegion.Max;
            info.parts_index = -1;
            info.color_index = -1;

            uint id = PlayDataParam.PartsNewOpenInvalid();
            if( is_dairy_shop )
            {
                if( index < 0 || index >= DairyPartsShopID.Length ) return false;
                id = DairyPartsShopID[index];
            }
            else
            {
                if( index < 0 || index >= PartsOpenTimerID.Length ) return false;
                id = PartsOpenTimerID[index];
            }

            if( id == PlayDataParam.PartsNewOpenInvalid() ) return false;

            // Reverses GeneratePartsOpenQueue: 0x02030005 gives region 2, color 3, part 5.
            info.region = (CharaCreatePartsRegion)((id >> 24) & 0xFF);
            info.color_index = (byte)((id >> 16) & 0xFF);
            info.parts_index = (int)(id & 0xFFFF);
            return true;
        }

        /// <summary>
        /// Returns the first slot in the chosen array that holds the packed id, or -1.
        /// </summary>
        public int FindPartsOpenTimerIndex( CharaCreatePartsRegion region, int parts_id, int color_variation, bool is_dairy )
        {
            uint[] target = PartsOpenTimerID;
            if( is_dairy ) target = DairyPartsShopID;
            for( int i = 0; i < target.Length; ++i )
            {
                if( target[i] != PlayDataParam.GeneratePartsOpenQueue( region, parts_id, color_variation ) ) continue;

                return i;
            }

            return -1;
        }
        public int FindPartsOpenTimerIndex( CharaCreatePartsSharedInfo info, bool is_dairy )
        {
            return FindPartsOpenTimerIndex( info.region, info.parts_index, info.color_index, is_dairy );
        }

        /// <summary>
        /// パーツ開放フラグが立っているか判定する
        /// </summary>
        /// <returns>パーツ開放フラグが立っているか</returns>
        public bool IsPartsOpenFlag( CharaCreatePartsRegion region, int parts_id, int color_variation )
        {
            // No bounds checks: region must be below Max and parts_id within the region. Part 3,
            // color 2 reads byte 6 with mask 0x20.
            return ( OpenPartsBytes[(int)region][parts_id*2] & (1 << (7 - color_variation)) ) != 0;
        }

        /// <summary>
        /// パーツ購入フラグが立っているか判定する
        /// </summary>
        /// <returns>パーツ購入フラグが立っているか</returns>
        public bool IsPartsBuyFlag( CharaCreatePartsRegion region, int parts_id, int color_variation )
        {
            // Uses the same bit as IsPartsOpenFlag in the following byte, so part 3, color 2 reads
            // byte 7 with mask 0x20.
            return ( OpenPartsBytes[(int)region][parts_id*2+1] & (1 << (7 - color_variation)) ) != 0;
        }

        /// <summary>
        /// パーツ開放フラグが立っているか判定する
        /// </summary>
        /// <param name="flag">フラグ</param>
        /// <param name="info">キャラクリパーツ</param>
        /// <returns>パーツ開放フラグが立っているか</returns>
        public bool IsPartsFlag( PlayDataParam.PartsSaveFlags flag, CharaCreatePartsSharedInfo info )
        {
            // A null info counts as not matching.
            if( info == null ) return false;

            return IsPartsFlag( flag, info.region, info.parts_index, info.color_index );
        }

        /// <summary>
        /// パーツ開放フラグが立っているか判定する
        /// </summary>
        /// <param name="flag">フラグ</param>
        /// <param name="region">パーツ領域</param>
        /// <param name="parts_id">パーツID</param>
        /// <param name="color_variation">色</param>
        /// <returns>パーツ開放フラグが立っているか</returns>
        public bool IsPartsFlag( PlayDataParam.PartsSaveFlags flag, CharaCreatePartsRegion region, int parts_id, int color_variation )
        {
            // Values outside the listed cases fall through to false.
            switch( flag )
            {
            case PlayDataParam.PartsSaveFlags.Open:
                if( IsPartsOpenFlag( region, parts_id, color_variation ) ) return true;
                break;

            case PlayDataParam.PartsSaveFlags.Close:
                if( IsPartsOpenFlag( region, parts_id, color_variation ) == false ) return true;
                break;

            case PlayDataParam.PartsSaveFlags.Buy:
                if( IsPartsBuyFlag( region, parts_id, color_variation ) ) return true;
                break;

            case PlayDataParam.PartsSaveFlags.NotBuy:
                if( IsPartsBuyFlag( region, parts_id, color_variation ) == false ) return true;
                break;
            
            case PlayDataParam.PartsSaveFlags.OpenNotBuy:
                if( IsPartsOpenFlag( region, parts_id, color_variation ) && (IsPartsBuyFlag( region, parts_id, color_variation ) == false) ) return true;
                break;
            }

            return false;
        }

        /// <summary>
        /// Tests each color of the part against SaveDataManager.PlayData rather than this instance
        /// and returns true on the first color that matches flag. The color count comes from
        /// CharaCreateParams.
        /// </summary>
        public bool IsPartsBuyFlagIgnoreColorVariation(PlayDataParam.PartsSaveFlags flag, CharaCreatePartsRegion region, int parts_id )
        {
            CharaCreatePartsAdvanceParams create_param = CharaCreateParams.GetPartsAdvanceParam( region );
            for( int j = 0; j < create_param.param[parts_id].color_veriation_count; ++j )
            {
                if (SaveDataManager.PlayData.IsPartsFlag(flag, region, parts_id, j))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for a CharaCreatePartsBody on chara, then on its direct children in order, and
        /// uses the first one found. Returns null if none has one.
        /// </summary>
        public CharaCreatePartsSharedInfo FindOpenParts_Random( UnityEngine.GameObject chara, bool force_first_color )
        {
            CharaCreatePartsBody body = chara.GetComponent<CharaCreatePartsBody>();
            if( body ) return FindOpenParts_Random( body, force_first_color );

            for( int i = 0; i < chara.transform.childCount; ++i )
            {
                body = chara.transform.GetChild( i ).GetComponent<CharaCreatePartsBody>();
                if( body ) return FindOpenParts_Random( body, force_first_color );
            }

            return null;
        }

        /// <summary>
        /// オープンしてないパーツ情報を探す。ランダム
        /// </summary>
        public CharaCreatePartsSharedInfo FindOpenParts_Random( app.CharaCreatePartsBody parts, bool force_first_color )
        {
            // オープンしてない色違いパーツ
            List<CharaCreatePartsSharedInfo> list = new List<CharaCreatePartsSharedInfo>();
            // Child part index i is used as the region, so GetChildParts must return parts in
            // region order.
            CharaCreateParts[] child_parts = parts.GetChildParts();
            for( int i = 0; i < child_parts.Length; ++i )
            {
                if( child_parts[i] == null ) continue;
                if( child_parts[i].SharedInfo.parts_index == -1 ) continue;
                // This first pass checks only color 0 of each equipped part.
                if( this.IsPartsOpenFlag( (CharaCreatePartsRegion)i, child_parts[i].SharedInfo.parts_index, 0 ) == false ) // セーブ上ではオープンしてない
                {
                    list.Add( child_parts[i].SharedInfo );
                }
            }
            // UnityEngine.Random.Range with int bounds excludes the maximum, so any list entry can
            // be picked.
            if( list.Count != 0 ) return list[ UnityEngine.Random.Range(0, list.Count) ];

            if( force_first_color == false ) // 初期装甲を0番固定に変更したからほとんど使わない？
            {
                // オープンしてない通常色パーツ
                list.Clear();
                for( int i = 0; i < child_parts.Length; ++i )
                {
                    if( child_parts[i] == null ) continue;
                    if( child_parts[i].SharedInfo.parts_index == -1 ) continue;
                    // Adds the part once per unopened color, so parts with more unopened colors
                    // are more likely to be chosen. The returned info keeps the part's own color
                    // index.
                    for( int j = 0; j < child_parts[i].Property.color_variation_.Length; ++j )
                    {
                        if( this.IsPartsOpenFlag( (CharaCreatePartsRegion)i, child_parts[i].SharedInfo.parts_index, j ) == false )
                        {
                            list.Add( child_parts[i].SharedInfo );
                        }
                    }
                }
                if( list.Count != 0 ) return list[ UnityEngine.Random.Range(0, list.Count) ];
            }

            // オープンしてないパーツがないなら、購入しただけになっているパーツを返す
            var found = this.SearchPartsSaveFlag_Random( PlayDataParam.PartsSaveFlags.Close, force_first_color ? 0 : -1 );
            if( found != null ) return found;

            return null;
        }

        /// <summary>
        /// Visits each region once, starting at a random offset and wrapping, then each part the
        /// same way. Returns the first part and color whose state matches check_flag, or null if
        /// none does.
        /// </summary>
        public CharaCreatePartsSharedInfo SearchPartsSaveFlag_Random( PlayDataParam.PartsSaveFlags check_flag, int check_force_color = -1 )
        {
            int region_max = (int)CharaCreatePartsRegion.Max;
            int region_begin = UnityEngine.Random.Range( 0, region_max - 1 );
            for( int i = 0; i < region_max; ++i )
            {
                // Rotation example: with 5 regions and region_begin 3, the order is 3, 4, 0, 1, 2.
                int region = i + region_begin;
                if( region >= region_max ) region -= region_max;

                CharaCreatePartsAdvanceParams create_param = CharaCreateParams.GetPartsAdvanceParam( (CharaCreatePartsRegion)region );
                int parts_begin = UnityEngine.Random.Range( 0, create_param.param.Length - 1 );
                for( int j = 0; j < create_param.param.Length; ++j )
                {
                    int parts = j + parts_begin;
                    if( parts >= create_param.param.Length ) parts -= create_param.param.Length;

                    int color_begin = UnityEngine.Random.Range( 0, create_param.param[parts].color_veriation_count - 1 );
                    // With a forced color, only that color is tested and color_begin is not used.
                    if( check_force_color != -1 ) // 指定色だけ探したい
                    {
                        if( IsPartsFlag( check_flag, (CharaCreatePartsRegion)region, parts, check_force_color ) )
                        {
                            return new CharaCreatePartsSharedInfo( (CharaCreatePartsRegion)region, parts, check_force_color );
                        }
                    }
                    else // 色は確認したい
                    {
                        for( int k = 0; k < create_param.param[parts].color_veriation_count; ++k )
                        {
                            int color = k + color_begin;
                            if( color >= create_param.param[parts].color_veriation_count ) color -= create_param.param[parts].color_veriation_count;

                            if( IsPartsFlag( check_flag, (CharaCreatePartsRegion)region, parts, color ) )
                            {
                                return new CharaCreatePartsSharedInfo( (CharaCreatePartsRegion)region, parts, color );
                            }
                        }
                    }
                }
            }

            return null; // 再発生可能なパーツがない
        }

        /// <summary>
        /// Counts matching part and color pairs across all regions, or only check_force_color per
        /// part when it is not -1. Parts are counted from create_param.length, and colors from each
        /// param's count.
        /// </summary>
        public int GetPartsSaveFlagCount( PlayDataParam.PartsSaveFlags check_flag, int check_force_color = -1 )
        {
            int count = 0;
            for( int i = 0; i < (int)CharaCreatePartsRegion.Max; ++i )
            {
                CharaCreatePartsAdvanceParams create_param = CharaCreateParams.GetPartsAdvanceParam( (CharaCreatePartsRegion)i );
                for( int j = 0; j < create_param.length; ++j )
                {
                    if( check_force_color != -1 ) // 指定色だけ探したい
                    {
                        if( IsPartsFlag( check_flag, (CharaCreatePartsRegion)i, j, check_force_color ) )
                        {
                            ++count;
                        }
                    }
                    else // 色は確認したい
                    {
                        for( int k = 0; k < create_param.param[j].color_veriation_count; ++k )
                        {
                            if( IsPartsFlag( check_flag, (CharaCreatePartsRegion)i, j, k ) )
                            {
                                ++count;
                            }
                        }
                    }
                }
            }
            
            return count;
        }
    }
}
