/*
 * Keeps the player's save record in one instance that is reached through static members:
 * CreateInstance builds it and calls Load, and DestroyInstance saves it and drops it. Load moves
 * any save found at the old location into place, decodes the file (falling back to the backup,
 * then to a default record), runs version migrations and applies the language and player settings.
 * Save reloads the diamond balances from disk, encrypts the JSON in two layers with a four-byte
 * seed appended, writes it and copies it to the backup. Update advances the stamina, stage-unlock
 * and parts timers by elapsed wall-clock time. Diamond changes go through SaveDiamond and are
 * logged to a separate file, which also serves for receipt checks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using System;

namespace app
{
/// <summary>
/// Instance state is reached through static members that read instance_, and many of them return
/// early or give defaults while it is null, so CreateInstance must run first.
/// </summary>
internal class SaveDataManager {
	// 体力回復時間
	private static readonly TimeSpan LIFE_CHARGE_TIME = new TimeSpan(0, 30, 0);
	// ステージ解放進行時間
	private static readonly TimeSpan STAGE_UNLOCK_PROGRESS_TIME = new TimeSpan(1, 0, 0, 0);
	/// <summary>
	/// Number of timed steps in a stage unlock. GetUnlockStageProgress clamps to it, and it is the
	/// denominator of the progress text, e.g. "2/3".
	/// </summary>
	private const int STAGE_UNLOCK_PROGRESS_MAX = 3;
	// Tutorial flag numbers by meaning: PC_RESCUE is the rescue tutorial's flag, set once it was shown
	public static class SAVE_TUTORIAL_FLAG {
		public const int PC_RESCUE = (int)Tutorials.Rescue;
	}

	/// <summary>
	/// Every current save file sits in this directory. CheckStorageEmpty and SaveDataSetup create
	/// it when it is missing.
	/// </summary>
	public static readonly string BASE_PATH = "/data/data/jp.co.torlatia.golondia/files/8f167df1e4a0a496";
	/// <summary>
	/// Saves found here are moved into BASE_PATH by SaveDataSetup, but only when the stored device
	/// ids match.
	/// </summary>
	public static readonly string OLD_BASE_PATH = "/data/data/jp.co.torlatia.golondia/files";
	/// <summary>
	/// Starts at tick 0, and CreateInstance adds PartsOpenDeleteDays days to it, so it holds a span
	/// counted from DateTime's minimum rather than a calendar date.
	/// </summary>
	public static DateTime OpenPartsDeleteDateTime = new DateTime(0);

	#region "セーブデータファイル名"
	private static readonly string SAVE_NAME = "94be7e5ba801cc42.bin";
	private static readonly string SAVE_BACKUP_NAME = "10f42ac3d038a8a3.bin";

	private static readonly string OLD_SAVE_PATH = OLD_BASE_PATH + "/" + SAVE_NAME;
	private static readonly string OLD_SAVE_BACKUP_PATH = OLD_BASE_PATH + "/" + SAVE_BACKUP_NAME;
	#endregion
	/// <summary>
	/// Zero-filled buffer that CheckStorageEmpty writes as a probe file. Its 100000 bytes are the
	/// free space required before any save.
	/// </summary>
	private static readonly byte[] write_bytes_ = new byte[100000];
	private static readonly string DUMMY_PATH = BASE_PATH + "/" + "78a9d71dc0be35da.bin";
	private static readonly string SAVE_PATH = BASE_PATH + "/" + SAVE_NAME;						// セーブデータパス
	private static readonly string SAVE_BACKUP_PATH = BASE_PATH + "/" + SAVE_BACKUP_NAME;			// バックアップセーブデータパス
	public static readonly string TIMESTAMP_SAVE_PATH = BASE_PATH + "/" + "7b538dd5a4500f1f.bin";
	private static readonly string DIAMOND_LOG_PATH = BASE_PATH + "/" + "a0bd545a02b8f274.bin";// ダイヤモンドログY
	/// <summary>
	/// Shared formatter for the countdown and progress strings. Each user sets Length to 0 before
	/// appending.
	/// </summary>
	private static StringBuilder sb_ = new StringBuilder();

	//---------------------------------------------------------------
	//ダイヤモンドログYデータ
	private static DiamondLog diamond_log_ = new DiamondLog();

	/// <summary>
	/// Display texts rebuilt by TimeUpdate and StartUnlockStage. Both stay null until one of these
	/// has run.
	/// </summary>
	private string stageunlock_progress_str_;
	private string stageunlock_rest_time_str_;
	/// <summary>
	/// The live record. Reset replaces it, and so does Load, which passes this field itself as an
	/// out argument.
	/// </summary>
	private PlayDataParam save_data_ = new PlayDataParam();

	//---------------------------------------------------------------
	// インスタンス
	public static SaveDataManager instance_ { get; set; }
	// 生成処理
	public static void CreateInstance() {
		// The null guard makes repeat calls do nothing, so the deletion span is added and the save
		// is loaded once per instance.
		if( instance_ == null ) {
			instance_ = new SaveDataManager();
			OpenPartsDeleteDateTime = OpenPartsDeleteDateTime.AddDays(PlayDataParam.PartsOpenDeleteDays());
			Load();
		}
	}

	// 破棄処理
	public static void DestroyInstance() {
		// Saving comes first because Save returns false once instance_ is null.
		Save();
		instance_ = null;
	}

	//---------------------------------------------------------------
	public SaveDataManager() {
	}

	// 保存データ参照
	public static PlayDataParam PlayData {
		get {
			return instance_ != null ? instance_.save_data_ : null;
		}
	}

	public static JsonData PlayDataJsonData {
		get {
			// Round-trips the record through JSON to build a separate JsonData tree. Needs
			// instance_ to be set.
			return LitJson.JsonMapper.ToObject<LitJson.JsonData>(LitJson.JsonMapper.ToJson(instance_.save_data_));
		}
	}

	public static string StageUnlockProgress {
		get {
			return instance_.stageunlock_progress_str_;
		}
	}
	public static string StageUnlockRestTime {
		get {
			return instance_.stageunlock_rest_time_str_;
		}
	}
	//---------------------------------------------------------------
	/// <summary>
	/// ストレージ容量不足チェック。空きなしだとtrue
	/// </summary>
	/// <returns></returns>
	public static bool CheckStorageEmpty(bool show_msg = true) {
		//ストレージ空き容量でない。ゲームを進めれなくする
		if( !System.IO.Directory.Exists(BASE_PATH) ) {
			System.IO.Directory.CreateDirectory(BASE_PATH);
		}
		// Returns true only when a 100000-byte file can be created, written and found again at
		// DUMMY_PATH, and the probe is deleted at once. An exception, or a missing file after the
		// write, logs a warning, shows the storage dialog if show_msg is set, and gives false,
		// which blocks Save.
		try {
			var sw = new BinaryWriter(File.Open(DUMMY_PATH, FileMode.Create));
			sw.Write(write_bytes_);
			sw.Close();

			if( File.Exists(DUMMY_PATH) ) {
				File.Delete(DUMMY_PATH);
			} else {
				Util.LogWarning("ストレージ容量が足りません。");
				if( show_msg ) {
					GameManager.GameCanvas_.ShowErrorMsg("MSG_UI_STORAGE_ERROR", "MSG_UI_ERROR_BUTTON_SAVE" , null);
				}
				return false;
			}
		} catch( System.Exception e ) {
			Util.LogWarning("ストレージ容量が足りません：" + e);
			if( show_msg ) {
				GameManager.GameCanvas_.ShowErrorMsg("MSG_UI_STORAGE_ERROR", "MSG_UI_ERROR_BUTTON_SAVE" , null);
			}
			return false;
		}
		return true;
	}//CheckStorageEmpty

	//---------------------------------------------------------------
	// 初期化
	public static void Reset() {
		if( instance_ == null ) {
			return;
		}

		// A fresh default record replaces the current one. The player and create-index settings
		// are then pushed from its defaults so the game parameters match it.
		instance_.save_data_ = new PlayDataParam();
		GameManager.GameParam.SetUsePlayer((PlayerID)PlayData.PlayCharaId);
		GameManager.GameParam.SetCharaCreateIndex(PlayData.PlayCreateCharaIdx);
		NetworkManager.RequestedTime_Clear(true);
	}

	// 保存
	public static bool Save(bool with_server = false, bool change_diamond = false) {
		if( instance_ == null ) {
			return false;
		}

		// Saving stops with false at the first failed gate: no instance, then CheckThrough, then
		// the storage probe.
		if( !GameManager.CheckThrough() ) {
			return false;
		}
		if( !CheckStorageEmpty() ) {
			return false;
		}
		
		// Stamping the current format version here is what ends the migrations in Load.
		PlayData.Version = PlayDataParam.GetVersion();
		// Unless the caller has just changed diamonds itself, both diamond balances are reloaded
		// from the file on disk. Balance edits made in memory outside SaveDiamond are therefore
		// replaced by the stored values. A failed reload aborts the save.
		if( !change_diamond ) {
			if( !instance_.UpdateDiamond() ) {
				return false;
			}
		}
		// The server upload is requested before the local write, with the record as it stands
		// after the diamond refresh.
		if( with_server ) {
			NetworkManager.PlayData_Save();
		}

		string json = LitJson.JsonMapper.ToJson(instance_.save_data_);
		
		// First layer: the UTF-16 JSON is encrypted with a key built from a fixed enemy name.
		byte[] json_bytes = Cryptography.Encrypt(System.Text.Encoding.Unicode.GetBytes(json), Cryptography.GenerageKey(EnemyID.moleA.ToString()), Cryptography.GenerageIV("genarate_0000"));
		// The last four bytes of the first layer, taken in reverse order, seed the key of the
		// second layer.
		byte[] key_bytes = new byte[]{ json_bytes[json_bytes.Length-1], json_bytes[json_bytes.Length-2], json_bytes[json_bytes.Length-3], json_bytes[json_bytes.Length-4] };
		// Mixing: (k0 shifted left by 8, plus k1) XOR 0xFF, times k2, times k3, then XOR the fixed
		// mask, all wrapping in 32 bits. For example, bytes 1,2,3,4 give 258 XOR 255 = 509, then
		// 509*3*4 = 6108 before the mask.
		uint key_registance_encrypt = unchecked(((((uint)key_bytes[0]<<8)+(uint)key_bytes[1])^0xFFu)*(uint)key_bytes[2]*(uint)key_bytes[3]^0x8F6AA048u);
		json_bytes = Cryptography.Encrypt(json_bytes, Cryptography.GenerageKey(key_registance_encrypt.ToString()), Cryptography.GenerageIV("genarate_0000"));
		// The seed bytes are appended in the order k0 to k3 after the second layer. LoadPlayData
		// reads them back from the tail in this same order before stripping them.
		byte[] new_json_bytes = new byte[json_bytes.Length+4];
		json_bytes.CopyTo(new_json_bytes, 0);
		new_json_bytes[new_json_bytes.Length-4] = key_bytes[0];
		new_json_bytes[new_json_bytes.Length-3] = key_bytes[1];
		new_json_bytes[new_json_bytes.Length-2] = key_bytes[2];
		new_json_bytes[new_json_bytes.Length-1] = key_bytes[3];
		
		// The backup is refreshed only after a successful write. A failed write leaves the backup
		// untouched and returns false.
		if( Cryptography.Save(SAVE_PATH, Util.GetStrRand(), new_json_bytes ) ) {
			if( File.Exists(SAVE_PATH) ) {
				File.Copy(SAVE_PATH, SAVE_BACKUP_PATH, true);
			}
		} else {
			return false;
		}

		return true;
	}//Save

	//---------------------------------------------------------------
	// 最後に保存されたデータの読み込み
	public static void Load() {

		if( instance_ == null ) {
			return;
		}

		// Setup runs first, so a save found only at the old location is moved in before reading.
		SaveDataSetup();

		// The field is the out argument, so it receives LoadPlayData's result, or the reset
		// default record when both the save and its backup fail.
		LoadPlayData(out instance_.save_data_);

		// Migration blocks are cumulative: a version-2 record runs the <=2, <=3 and <=4 blocks in
		// turn. At stage 10 that gives the speed flags, fever and wind, the character flag, and
		// the forced re-login. Version is not raised here, so the blocks run on every load until
		// Save stamps it.
		if( instance_.save_data_.Version < PlayDataParam.GetVersion() ) {//バージョンアップ対応
			if(instance_.save_data_.Version <= 1) {
				if(instance_.save_data_.CurrentStageIdx == 200) {
					instance_.save_data_.AddFlag(PlayDataParam.Flags.VERSION_ALLCLEAR);				// オールクリアバッチ受取
				}
				if(instance_.save_data_.CurrentStageIdx >= 30) {
					instance_.save_data_.AddFlag(PlayDataParam.Flags.VERSION_UNLOCK_CHARA);			// 隠しコマ1.11 解放バッチ受取
				}
			}
			if(instance_.save_data_.Version <= 2) {
				if(instance_.save_data_.CurrentStageIdx == 250) {
					instance_.save_data_.AddFlag(PlayDataParam.Flags.VERSION_ALLCLEAR);				// オールクリアバッチ受取
				}
				if(instance_.save_data_.CurrentStageIdx >= 1) {
					instance_.save_data_.AddBoostItemFlag(PlayDataParam.BoostItemFlags.SPEEDUP_OPEN);		// スピードアップ
					instance_.save_data_.AddBoostItemFlag(PlayDataParam.BoostItemFlags.SPEEDDOWN_OPEN);		// スピードダウン
				}
			}
			if(instance_.save_data_.Version <= 3) {
				if(instance_.save_data_.CurrentStageIdx >= 7) {
					instance_.save_data_.AddBoostItemFlag(PlayDataParam.BoostItemFlags.FERVERPLUS_OPEN);	// 熱の導線を伸ばせ
					instance_.save_data_.AddBoostItemFlag(PlayDataParam.BoostItemFlags.WIND_OPEN);	// 強風
				}
				instance_.save_data_.AddFlag(PlayDataParam.Flags.VERSION_UNLOCK_CHARA);				// 隠しコマ全部入り1.13 解放バッチ受取
			}
			if(instance_.save_data_.Version <= 4) {
				NetworkManager.invalid_session_token_flag_ = true;	//モンゴ系->RESTに切り替えのため、強制再ログインさせる。
				PlayData.DelFlag(PlayDataParam.Flags.FB_AUTO_LOGIN);	//FBのフラグ消す。
			}
		}

		// プレイヤー４のバズーカラバは常時解放
		instance_.save_data_.OpendPlayerPuck |= 0x2000;

		//パーツ拡張
		instance_.save_data_.ExpandParts();

		// The language, active player and create index come from the loaded record, and the whole
		// record is then logged as JSON.
		TextManager.SetLanguage((SystemLanguage)PlayData.Language);
		GameManager.GameParam.SetUsePlayer((PlayerID)PlayData.PlayCharaId);
		GameManager.GameParam.SetCharaCreateIndex(PlayData.PlayCreateCharaIdx);
		app.Util.Log(LitJson.JsonMapper.ToJson(PlayData));


		//DiamondLog
		DiamondLog_Load();
	}

	private static void SaveDataSetup() {
		if( !Directory.Exists(BASE_PATH) ) {
			Directory.CreateDirectory(BASE_PATH);
		}

		// An existing current save means there is nothing to migrate.
		if( File.Exists(SAVE_PATH) ) {
			return;
		}

		// 旧パスにセーブデータがあるかチェック
		if( File.Exists(OLD_SAVE_PATH) ) {
			// 旧パスからデータ読み込み
			PlayDataParam temp;
			// The old file is read without the id check. The old backup is still the fallback, as
			// in any LoadPlayData call.
			LoadPlayData(out temp, false, false, true);

			// ユニークIDチェック
			if( AIRPlugins.CheckUniqueIDs(temp.UniqueId, temp.Serial, temp.Iccid, temp.Imei, temp.Imsi) ) {
				// ファイル移動
				if( File.Exists(OLD_SAVE_PATH) ) {
					// Reached only when the ids stored in the old save match this device. Each
					// file is copied, then deleted. A mismatch instead resets the record and
					// leaves the old files in place.
					File.Copy(OLD_SAVE_PATH, SAVE_PATH);
					File.Delete(OLD_SAVE_PATH);
				}
				if( File.Exists(OLD_SAVE_BACKUP_PATH) ) {
					File.Copy(OLD_SAVE_BACKUP_PATH, SAVE_BACKUP_PATH);
					File.Delete(OLD_SAVE_BACKUP_PATH);
				}
			} else {
				// セーブデータチェックで引っかかったので、旧データは利用しない
				Reset();
			}
		}
	}

	/// <summary>
	/// Decodes one save file into out_data and returns false on any failure. The flags pick the
	/// backup or the old directory, and whether ids are checked. A missing, undecryptable or
	/// unparseable primary file is retried once from the backup. When the backup fails too, the
	/// record is reset and out_data becomes that fresh record.
	/// </summary>
	public static bool LoadPlayData(out PlayDataParam out_data, bool is_backup_save=false, bool check_unique=true, bool old_path=false) {

		bool error = false;
		// Set first, so the early CheckThrough return still hands back a non-null default record.
		out_data = new PlayDataParam();

		// 不正チェック
		if( !GameManager.CheckThrough() ) {
			Util.LogError("不正端末です");
			return false;
		}

		// バイナリ読み込み
		byte[] encoded = null;
		if( old_path ) {
			if( is_backup_save ) {
				encoded = Cryptography.LoadBytes(OLD_SAVE_BACKUP_PATH, Util.GetStrRand());
			} else {
				encoded = Cryptography.LoadBytes(OLD_SAVE_PATH, Util.GetStrRand());
			}
		} else {
			if( is_backup_save ) {
				encoded = Cryptography.LoadBytes(SAVE_BACKUP_PATH, Util.GetStrRand());
			} else {
				encoded = Cryptography.LoadBytes(SAVE_PATH, Util.GetStrRand());
			}
		}


		if( encoded == null ) {
			Util.LogWarning("save_data error. load backup save...");
			if( !is_backup_save ) {
				// Missing file: one retry with the backup, keeping the other options.
				return LoadPlayData(out out_data, true, check_unique, old_path);
			} else {
				// Both copies failed. Reset swaps a default record into the instance, and that
				// same object is returned.
				Reset();
				out_data = instance_.save_data_;
				return false;
			}
		}
		
		byte[] decoded = null;

		//シークレットキー（ランダム４バイトシークレットキーを追加して、気軽にカンニング防止）
		//１　４バイト分　のシークレットキーを読み込む
		byte[] readed_key_part = new byte[]{ encoded[encoded.Length-4], encoded[encoded.Length-3], encoded[encoded.Length-2], encoded[encoded.Length-1] };
		//２　本体から　４バイトを除く
		Array.Resize(ref encoded, encoded.Length-4);
		//３　４バイトシークレットキー分を算出する乱数キー計算
		uint key_encrypt = unchecked(((((uint)readed_key_part[0]<<8)+(uint)readed_key_part[1])^0xFFu)*(uint)readed_key_part[2]*(uint)readed_key_part[3]^0x8F6AA048u);
		//４　計算された乱数キーで複合化
		decoded = Cryptography.Decrypt( encoded, Cryptography.GenerageKey(key_encrypt.ToString()), Cryptography.GenerageIV("genarate_0000") );
		if( decoded == null ) {
			// A file whose outer layer reads but whose inner layer does not is broken too: retried from the backup.
			if( !is_backup_save ) {
				return LoadPlayData(out out_data, true, check_unique, old_path);
			}
			Reset();
			out_data = instance_.save_data_;
			return false;
		}

		//前提のデコード
		string json = System.Text.Encoding.Unicode.GetString(Cryptography.Decrypt
		(
			decoded, 
			Cryptography.GenerageKey(EnemyID.moleA.ToString()),
			Cryptography.GenerageIV("genarate_0000")
		) ?? new byte[0]);	// an unreadable innermost layer reads as no data (the backup is tried below)

		// Json形式 -> クラスへ
		if( json != string.Empty ) {
			try{
				app.Util.JsonTrim(ref json);	//お尻に\0の文字があって、エラーになるのを整形するため
				out_data = LitJson.JsonMapper.ToObject<PlayDataParam>(json);
			}catch( System.Exception e ){
				error = true;
				app.Util.LogWarning("JsonToObject error. load backup save...:" + e);
			}
		} else {
			error = true;
			app.Util.LogWarning("json data non. load backup save...");
		}

		// 破損or未読込であれば初期化
		if( error ) {
			// Parse failures follow the same rule: one retry, then the reset record. Here, though,
			// the method goes on to the id check instead of returning.
			if( !is_backup_save ) {
				return LoadPlayData(out out_data, true, check_unique, old_path);
			} else {
				Reset();
				out_data = instance_.save_data_;
			}
		}

		//セーブデータに登録されてるユニークが違っていたり、空だったら、検索して登録。IDを擬装工作されるのを防ぐため。
		if( check_unique ) {
			// Ids are checked when the record has a version or a stored id. A record with neither
			// only refreshes the cached ids.
			if( out_data.Version != 0 || (out_data.UniqueId != null && out_data.UniqueId != string.Empty) ) {
				// Colons are counted by removing them. An id with five or more loses its first 17
				// characters, so a 20-character id with five colons keeps its last 3.
				if( out_data.UniqueId.Length-out_data.UniqueId.Replace(":", string.Empty).Length >= 5 ) {
					out_data.UniqueId = out_data.UniqueId.Substring(17, out_data.UniqueId.Length - 17);
				}
				// A mismatch shows the save-data error and makes the result false, yet out_data
				// keeps the loaded record.
				if( !AIRPlugins.CheckUniqueIDs(out_data.UniqueId, out_data.Serial, out_data.Iccid, out_data.Imei, out_data.Imsi) ) {		// ユニークIDが違った
					GameManager.ErrorMsgSaveData();
					error = true;
				} else {
					out_data.ResetUniqueID();	//ユニークIDキャッシュ更新
				}
			} else {
				out_data.ResetUniqueID();	//ユニークIDキャッシュ更新
			}
		}

		if( out_data != null ) {
			// NullCheck runs on every record that reaches this point, including a reset one.
			out_data.NullCheck();
		}


		return !error;
	}

	public static void DiamondLog_Add(uint label, PriceManager.PriceInfo info, bool is_pay, string receipt_id, string receipt_data) {
		if( instance_ == null ) {
			return;
		}

		// Entries build up in memory only. DiamondLog_Save writes the whole log.
		diamond_log_.logs_.Add(new DiamondLogItem(label, info, is_pay, receipt_id, receipt_data));
		app.Util.Log("DiamondLog_Add=" + DiamondLog_GetJson());
	}

	public static void DiamondLog_Save() {
		if( instance_ == null ) {
			return;
		}

		//-----
		// セーブ
		string json = LitJson.JsonMapper.ToJson(diamond_log_);
		// Stored apart from the save record, as the JSON of the whole DiamondLog passed through
		// Cryptography.Save.
		Cryptography.Save(DIAMOND_LOG_PATH, Util.GetStrRand(), json);
		app.Util.Log("DiamondLog_Save=" + json);
	}

	private static void DiamondLog_Load() {
		if( instance_ == null ) {
			return;
		}

		//-----
		// バックアップロード
		string json = Cryptography.Load(DIAMOND_LOG_PATH, Util.GetStrRand());
		app.Util.Log("DiamondLog_Load=" + json);
		// An empty read, or JSON that fails to parse, leaves an empty entry list, so
		// IsConsumedReceipt then finds no receipts.
		if( json != string.Empty ) {
			try {
				diamond_log_ = LitJson.JsonMapper.ToObject<DiamondLog>(json);
				app.Util.Log("DiamondLog_Load:scuuess!!!");
			} catch {
				diamond_log_.logs_ = new List<DiamondLogItem>();
				app.Util.Log("DiamondLog_Load:exception...");
			}
		} else {
			diamond_log_.logs_ = new List<DiamondLogItem>();
			app.Util.Log("DiamondLog_Load:no Load...");
		}
		app.Util.Log("DiamondLog_Json=" + DiamondLog_GetJson());
	}

	public static string DiamondLog_GetJson() {
		if( instance_ == null ) {
			return string.Empty;
		}

		// Only the entry list is serialized, not the wrapper object.
		return LitJson.JsonMapper.ToJson(diamond_log_.logs_);
	}


	//---------------------------------------------------------------
	// 更新
	public static void Update() {

		if( instance_ == null ) {
			return;
		}
		// Stamina and unlock countdowns advance before the parts timers. Each keeps its own
		// last-processed tick in the record.
		instance_.TimeUpdate();
		instance_.TimeUpdateForce();
	}

	// 体力を参照
	public static int Life {
		get {
			return instance_ != null ? instance_.save_data_.Life : 0;
		}
	}

	// 今プレイ中のステージ参照
	public static int CurrentStageIdx {
		get {
			// Clamped so a record past the last stage still names a playable one: with StageNum N,
			// a stored N reads as N-1. IsAllStageCleared uses the raw value.
			return instance_ != null ? Mathf.Min(PlayData.CurrentStageIdx, GameManager.StageNum - 1) : 0;
		}
	}

	// 挑戦解放ステージの段階参照
	public static int UnlockStageLv {
		get {
			return instance_ != null ? PlayData.UnlockStageLv : 0;
		}
	}
	// チャレンジホール開放条件
	public static bool IsAllStageCleared {
		get {
			return instance_ != null? PlayData.CurrentStageIdx >= GameManager.StageNum : false;
		}
	}

	/// <summary>
	/// ログインボーナスが受け取れるかチェック
	/// </summary>
	/// <returns></returns>
	public static bool IsPlayableBonus() {
		// Needs the unlock flag and a known startup server time. A record that has never taken a
		// bonus qualifies at once.
		if(PlayData.IsFlag(PlayDataParam.Flags.UNLOCK_LOGIN_BONUS)) {			// ログインボーナス解放条件満たしたか
			if( NetworkManager.StartupServerTime != null ) {					// アプリ起動の時点のサーバー時間を参照するように変更
				if( PlayData.BonusPlayedTime != null ) {
					PlayDataParam reload_p;
					// The re-read only has to succeed. Its contents go unused, and the dates come
					// from the in-memory record.
					if( app.SaveDataManager.LoadPlayData(out reload_p) ) {
						DateTime now_t = (DateTime)NetworkManager.StartupServerTime;
						DateTime play_t = (DateTime)PlayData.BonusPlayedTime;

						
						// Calendar days are compared in local time: taken at 23:50 and started at
						// 00:10 the next day already qualifies.
						if(now_t.ToLocalTime().Date > play_t.ToLocalTime().Date) {		// ボーナス受取日 >= 最終ボーナス受取日
							return true;
						}
					}
				} else {
					return true;
				}
			}
		}

		return false;
	}


	public static void UpdateDairyPartsShop() {
		if(NetworkManager.StartupServerTime != null) {
			PlayDataParam save_p;
			if( LoadPlayData(out save_p) ) {
				DateTime now_t = (DateTime)NetworkManager.StartupServerTime;
				DateTime reset_t = new DateTime(PlayData.DairyPartsShopResetTime);
				// The shop is rebuilt once per local calendar day of the startup server time, and
				// only when the save re-reads successfully.
				if( now_t.ToLocalTime().Date > reset_t.ToLocalTime().Date ) {
					// Slot count is capped by both the array length and the number of closed
					// parts. Each slot is cleared, then random closed parts are drawn until one
					// not already in the array turns up.
					for( int i=Mathf.Min(PlayData.GetPartsSaveFlagCount(PlayDataParam.PartsSaveFlags.Close), PlayData.DairyPartsShopID.Length), j=0; j<i; j++) {
						PlayData.DairyPartsShopID[j] = PlayDataParam.PartsNewOpenInvalid();
						while(PlayData.DairyPartsShopID[j] == PlayDataParam.PartsNewOpenInvalid()) {
							CharaCreatePartsSharedInfo info = PlayData.SearchPartsSaveFlag_Random(PlayDataParam.PartsSaveFlags.Close);
							uint register_id = PlayDataParam.GeneratePartsOpenQueue(info.region, info.parts_index, info.color_index);
							if( Array.Exists(PlayData.DairyPartsShopID, s => s == register_id) ) {
								//既に登録済
							} else {
								PlayData.DairyPartsShopID[j] = register_id;
							}
						}
					}
					// Storing the server time's ticks, then saving, limits the roll to once per
					// day.
					PlayData.DairyPartsShopResetTime = ((DateTime)NetworkManager.StartupServerTime).Ticks;
					SaveDataManager.Save();
				}
			}
		}
	}
	
	
	//---------------------------------------------------------------
	// インスタンス
	private void TimeUpdateForce() {
		DateTime now = DateTime.Now;

		if(save_data_.TimerProcessedForceTick == 0) {	// 通常処理に任せる
			save_data_.TimerProcessedForceTick = now.Ticks;
		}
		// A stored tick later than now means the clock went back. The mark is pulled to now and
		// saved, so no negative elapsed time is applied.
		if(save_data_.TimerProcessedForceTick > now.Ticks) {	// ほどかな値の場合
			save_data_.TimerProcessedForceTick = now.Ticks;
			SaveDataManager.Save();
		}





		// Work waits until at least a second has built up. The mark is not moved, so shorter steps
		// add together.
		long tm = Util.TimeTickToMilliSeconds(now.Ticks - save_data_.TimerProcessedForceTick);
		if( tm < 1000 ) {
			return;
		}

		long sub_tick = now.Ticks - save_data_.TimerProcessedForceTick;

		//パーツ出現処理
		for( int i=0; i<save_data_.PartsOpenTimer.Length; i++ ) {
			if(save_data_.PartsOpenTimerID[i] == PlayDataParam.PartsNewOpenInvalid()) {	//ID
				continue;
			} else {
				//パーツ解放OKだったら、タイマー稼働
				if( sub_tick > 0 ) {
					// Each active slot (ID not the invalid marker) loses the elapsed ticks. Once
					// below zero, the queued part's region, index and color are read back and its
					// timer is ended.
					save_data_.PartsOpenTimer[i] -= sub_tick;

					//実態がなくなってたら拾わない
					if( save_data_.PartsOpenTimer[i] < 0 ) {
						//タイマー終了処理
						CharaCreatePartsSharedInfo reg_info;
						instance_.save_data_.GetPartsOpenQueueInfo(i, out reg_info, false);
						instance_.save_data_.EndPartsTimer(reg_info.region, reg_info.parts_index, reg_info.color_index);
					}
				}
			}
		}

		save_data_.TimerProcessedForceTick = now.Ticks;
	}
	
	private void TimeUpdate() {
		DateTime now = DateTime.Now;
			
		// 初回判定
		if( save_data_.TimerProcessedTick == 0 ) {
			// The first call only records the time, so time before it counts for nothing.
			save_data_.TimerProcessedTick = now.Ticks;
			return;
		}

		// Unlike TimeUpdateForce, a clock that went back just waits here until time passes the
		// stored mark again.
		if( save_data_.TimerProcessedTick >= now.Ticks ) {
			return;
		}
		long tm = Util.TimeTickToMilliSeconds(now.Ticks - save_data_.TimerProcessedTick);
		if( tm < 1000 ) {
			return;
		}

		// Elapsed time since the last processed tick. The mark moves only at the end, after both
		// counters are updated.
		TimeSpan update_time = new TimeSpan(now.Ticks - save_data_.TimerProcessedTick);



		// 体力箇所更新
		{
			if( PlayData.IsLifeMax() ) {
				save_data_.LifeRestTick = 0;		// すでに体力がフルなので、カウント減らす必要なし
			} else {
				if( save_data_.LifeRestTick > 0 ) {
					TimeSpan sub_life_charge_time = LIFE_CHARGE_TIME;
					TimeSpan sub_time = update_time;
					TimeSpan rest_time = new TimeSpan( save_data_.LifeRestTick );
					// LifeRestTick is the wait to the next life. Example: 10 minutes left and 45
					// elapsed. 10 < 45 gives a life and leaves 35 against a new 30-minute wait. 30
					// < 35 gives another and leaves 5. The wait becomes 30 - 5 = 25 minutes.
					// Reaching the maximum clears the wait.
					while( rest_time < sub_time && !PlayData.IsLifeMax() ) {
						sub_time -= rest_time;
						rest_time = sub_life_charge_time;
						PlayData.AddLife(1);
					}
					if( PlayData.IsLifeMax() ) {
						save_data_.LifeRestTick = 0;
					} else {
						rest_time -= sub_time;
						save_data_.LifeRestTick = rest_time.Ticks;
					}
				} else {
					// 体力1ピースへの回復時間を設定
					TimeSpan time = LIFE_CHARGE_TIME;
					// Not full and no wait running: a full 30-minute wait starts, and the elapsed
					// time is not used.
					save_data_.LifeRestTick = time.Ticks;
				}
			}
		}

		// ステージ解放進行箇所更新
		if( save_data_.UnlockStageRestTick > 0 ) {
			TimeSpan rest_time = new TimeSpan(save_data_.UnlockStageRestTick);
			// The 24-hour unlock wait is over. The text shows 24:00, or 0:00 once the final step
			// is complete.
			if( rest_time < update_time ) {
				save_data_.UnlockStageRestTick = 0;
				stageunlock_rest_time_str_ = "24:00";
				if( IsCompleteUnlockStage() ) {
					stageunlock_rest_time_str_ = " 0:00";
				}
			} else {
				rest_time -= update_time;
				save_data_.UnlockStageRestTick = rest_time.Ticks;
				sb_.Length = 0;
				int hour = rest_time.Hours;
				int minute = rest_time.Minutes;
				int second = rest_time.Seconds;
				// Minutes round up when seconds remain and carry into hours, so 23:59:30 left
				// shows 24 and 00.
				if( second > 0 ) {
					if( ++minute >= 60 ) {
						++hour;
						minute -= 60;
					}
				}
				// The separator blinks: odd seconds show a colon, even ones a space. Hours are
				// padded to two characters, so 3:04:05 left gives " 3:05".
				if( second%2 != 0 ) {
					sb_.AppendFormat( "{0,2}:{1:D2}", hour, minute );
				} else {
					sb_.AppendFormat( "{0,2} {1:D2}", hour, minute );
				}
				stageunlock_rest_time_str_ = sb_.ToString();
				
			}
		} else {
			stageunlock_rest_time_str_ = "24:00";
			if( IsCompleteUnlockStage() ) {
				stageunlock_rest_time_str_ = " 0:00";
			}
		}

		// Rebuilt on each processed step, e.g. "1/3" while step 2 is still waiting.
		sb_.Length = 0;
		sb_.AppendFormat( "{0}/{1}", GetUnlockStageProgress(), STAGE_UNLOCK_PROGRESS_MAX );
		stageunlock_progress_str_ = sb_.ToString();
		
		save_data_.TimerProcessedTick = now.Ticks;
	}
	
	// 体力回復可能時間チェック
	public bool CanHealLife(double time_sec) {
		TimeSpan chargbe_time = new TimeSpan( save_data_.LifeRestTick );
		double total_sec = chargbe_time.TotalSeconds + time_sec;	// 回復処理後の回復時間を設定
		// With more than 4 lives, a skip is refused when the wait plus the added seconds would
		// exceed 30 minutes less 10 seconds: 1200 s plus 600 gives 1800 > 1790, so false. At 4 or
		// fewer it returns true.
		if( Life > 4 ) {
			if( total_sec > LIFE_CHARGE_TIME.TotalSeconds - 10 ) {
				return false;
			}
		}
		return true;
	}
	
	
	// 体力回復
	public void SubLifeTime(double time_sec) {
		
		app.Util.Log("SubLifeTime_Sec:" + time_sec);

		TimeSpan chargbe_time = new TimeSpan( save_data_.LifeRestTick );
		double total_sec = chargbe_time.TotalSeconds - time_sec;	// 回復処理後の回復時間を設定
		// Going past the current wait grants one life and carries the excess into a new 30-minute
		// wait: 100 s left minus 250 gives -150, so one life and 1800 - 150 = 1650 s. Seconds are
		// truncated to whole numbers.
		if( total_sec < 0 ) {
			PlayData.AddLife(1);
			TimeSpan total_time = new TimeSpan(0, 0, (int)(LIFE_CHARGE_TIME.TotalSeconds + total_sec));
			save_data_.LifeRestTick = total_time.Ticks;
		} else {
			save_data_.LifeRestTick = new TimeSpan(0, 0, (int)(total_sec)).Ticks;
		}
	}
	
	public void SetLifeMax() {
		// TimeUpdate clears LifeRestTick once it sees a full record, but only when at least a
		// second has passed since its last run. Otherwise a later Update does it.
		PlayData.SetLifeMax();
		// 回復時間更新
		TimeUpdate();
	}
	
	public void StartUnlockStage(byte progress) {
		if( save_data_.UnlockStageRestTick > 0 ) {
			return;		// 進行中は進められない
		}
		
		// Records the step being waited for and starts its 24-hour wait, then refreshes the
		// progress text and saves.
		save_data_.UnlockStageProgress = progress;
		TimeSpan progress_time = STAGE_UNLOCK_PROGRESS_TIME;
		save_data_.UnlockStageRestTick = progress_time.Ticks;

		sb_.Length = 0;
		sb_.AppendFormat( "{0}/{1}", GetUnlockStageProgress(), STAGE_UNLOCK_PROGRESS_MAX );
		stageunlock_progress_str_ = sb_.ToString();

		Save();
	}

	public int GetUnlockStageProgress() {
		if( save_data_.UnlockStageRestTick > 0 ) {
			// A waiting step does not count yet: progress 2 shows as 1 until its wait ends,
			// clamped to 0..3.
			return Mathf.Clamp(save_data_.UnlockStageProgress-1, 0, STAGE_UNLOCK_PROGRESS_MAX);
		}
		return save_data_.UnlockStageProgress;
	}

	public bool IsCompleteUnlockStageProgress(byte progress) {
		// Complete means the stored step equals progress and its wait is over.
		if( save_data_.UnlockStageProgress != progress ) {
			return false;
		}
		if( save_data_.UnlockStageRestTick > 0 ) {
			return false;
		}
		return true;
	}
	public bool IsUnlockStageProgresing() {
		if( save_data_.UnlockStageRestTick > 0 ) {
			return true;
		}
		return false;
	}
	public bool IsCompleteUnlockStage() {
		return IsCompleteUnlockStageProgress(STAGE_UNLOCK_PROGRESS_MAX);
	}

	public void DoUnlockStage() {
		// The next level clears the step, friend count and wait, so a new cycle can start.
		save_data_.UnlockStageLv++;
		save_data_.UnlockStageProgress = 0;
		save_data_.UnlockStageFriends = 0;
		save_data_.UnlockStageRestTick = 0;
		NetworkManager.UnlockRequestedTime_Clear(true);
	}
	
	//------- タイムチャレンジ -------

	public void AddContinueTicket() {
	}

	public void ResumeContinueTicket() {
	}

	public bool CanUseContinueTicket() {
		return true;
	}

	public sbyte GetContinueTucketNum() {
		return save_data_.ContinueTicket;
	}


	//------- キャラメイク -------

	public int GetCharaCreateNum() {
		// Reads and additions are both capped at CHARA_CREATE_DATA_MAX. CanAddCharaCreateNum lets
		// callers check before the cap trims an addition.
		return Math.Min(save_data_.CharaCreateNum, CharaCreateDataManager.CHARA_CREATE_DATA_MAX);
	}
	public void AddCharaCreateNum(int num) {
		save_data_.CharaCreateNum = Math.Min(save_data_.CharaCreateNum+num, CharaCreateDataManager.CHARA_CREATE_DATA_MAX);
	}
	
	public bool CanAddCharaCreateNum(int num) {
		return save_data_.CharaCreateNum+num <= CharaCreateDataManager.CHARA_CREATE_DATA_MAX;
	}

	// チュートリアルを突破した場合
	public void SetTutorialFlag(int tutorial_no) {
		if( tutorial_no >= 32 ) {
			Util.LogError("32個以上チュートリアルのセーブデータフラグがありません");
		}
		// Numbers of 32 and above are logged, then wrapped by &31, so 33 sets bit 1. The reader
		// shifts without a mask, but C# uses only the low five bits of a shift count on uint, so
		// both look at the same bit.
		save_data_.TutorialFlag |= ((uint)1<<(tutorial_no&31));
	}
	
	public bool IsTutorialFlag(int tutorial_no) {
		return ((save_data_.TutorialFlag & ((uint)1<<tutorial_no)) == 0) ? false : true;
	}
	
	// ライバル出現を開示する
	public void UnlockPlayerPuck(PlayerID id) {
		if( (uint)id >= 32 ) {
			Util.LogError("32個以上プレイヤー開示のセーブデータフラグがありません");
		}
		// Same bit scheme as the tutorial flags, one bit per PlayerID.
		save_data_.OpendPlayerPuck |= ((uint)1<<((int)id&31));
	}
	// 解放されているか取得
	public bool IsUnlockPlayerPuck(PlayerID id) {
		return ((save_data_.OpendPlayerPuck & ((uint)1<<(int)id)) == 0 ) ? false : true;
	}

	// 使用(コマを譲る)許可
	public void UsablePlayerPuck(PlayerID id) {
		if( (uint)id >= 32 ) {
			Util.LogError("32個以上プレイヤー開示のセーブデータフラグがありません");
		}
		// A separate mask from OpendPlayerPuck, so a player can be shown without being usable.
		save_data_.UsablePlayerPuck |= ((uint)1<<((int)id&31));
	}
	// 解放されているか取得
	public bool IsUsablePlayerPuck(PlayerID id) {
		return ((save_data_.UsablePlayerPuck & ((uint)1<<(int)id)) == 0 ) ? false : true;
	}

	
	//------- 所持品 -------

	public int AddCoin(int add) {
		if( add < 0 ) {
			// A loss floors at zero: 5 coins minus 8 gives -3, which is stored as 0.
			int value = (int)PlayData.Coin + add;
			if( value <= 0 ) {
				PlayData.Coin = 0;
			} else {
				PlayData.Coin = (uint)value;
			}
		} else if( add > 0 ) {
			//通信ミスとかで、999が更に増えることがあるので注意
			PlayData.Coin = (uint)Mathf.Clamp(PlayData.Coin + add, 0, GameManager.CoinMax);
		}
		return (int)PlayData.Coin;
	}

	public int GetCoin() {
		return (int)Mathf.Clamp(PlayData.Coin, 0, GameManager.CoinMax);
	}

	// 領収書購入済みチェック
	public bool IsConsumedReceipt(string receipt_id) {
		// An empty receipt id counts as consumed, so nothing is granted for it.
		if( string.IsNullOrEmpty(receipt_id) ) {
			return true;
		}
		// The diamond log is the only receipt record, and it is searched linearly.
		for( int i=0; i<diamond_log_.logs_.Count; i++ ) {
			if( diamond_log_.logs_[i].receipt_id == receipt_id ) {
				app.Util.Log("IsConsumedReceipt:Consumed=" + receipt_id);
				return true;
			}
		}
		app.Util.Log("IsConsumedReceipt:NotConsumed=" + receipt_id);
		return false;
	}



	public bool AddDiamond(uint label, bool is_pay = false, string receipt_id = "", string receipt_data = "") {
		// Label 0 is rejected before any lookup.
		if( label == 0 ) {
			return false;
		}
		PriceManager.PriceInfo info = PriceManager.GetPriceInfoFromFile( label );

		int value = info.Value;
		if( !IsDiamondInfo(info, is_pay ) ) {
			return false;
		}

		// Calc 1 adds the price value. Any other Calc subtracts it.
		value = info.Calc == 1 ? info.value : -info.value;
		bool is_success = SaveDiamond(value, is_pay);
		// The log entry is added and written only after the balance change has been saved.
		if( is_success ) {
			DiamondLog_Add(label, info, is_pay, receipt_id, receipt_data);
			DiamondLog_Save();
		}
		return is_success;
	}


	/// <summary>
	/// ダイアモンド系の商品タグ達をセーブファイル等に加算する関数
	/// </summary>
	/// <param name="labels"></param>
	/// <param name="is_pay"></param>
	/// <param name="receipt_id"></param>
	/// <param name="receipt_data"></param>
	/// <returns></returns>
	public bool AddDiamond(uint[] labels, bool is_pay = false, string receipt_id = "", string receipt_data = "") {
		// All labels are checked and summed before anything changes, so one bad label rejects the
		// whole batch. Labels of +100 and -30 apply a single +70.
		if( labels.Length <= 0 ) {
			return false;
		}

		//事前にチェックしながら、まとめて計算しとく
		int sum = 0;
		List<PriceManager.PriceInfo> infos = new List<PriceManager.PriceInfo>();
		for( int i=0; i<labels.Length; i++ ) {
			if( labels[i] == 0 ) {
				return false;
			}
			
			PriceManager.PriceInfo info = PriceManager.GetPriceInfoFromFile( labels[i] );
			if( !IsDiamondInfo(info, is_pay) ) {
				return false;
			}
			
			sum += info.Calc == 1 ? info.Value : -info.Value;
			infos.Add(info);
		}

		// The combined amount goes through with is_pay false, so a positive sum lands in the free
		// balance, while each log entry records the caller's is_pay.
		bool is_success = SaveDiamond(sum, false);	//一括して２０５とかの警告回避
		if( is_success ) {
			for( int i=0; i<infos.Count; i++ ) {
				DiamondLog_Add(infos[i].GetLabel(), infos[i], is_pay, receipt_id, receipt_data);
			}
			DiamondLog_Save();
		}
		return is_success;
	}



	//
	public bool IsDiamondInfo(PriceManager.PriceInfo info, bool is_pay) {
		
		// is_pay is not consulted. Only the IsDiamond flag decides.
		if(!info.IsDiamond) {
			return false;
		}

		return true;
	}





	// ダイヤモンドを増減させます（減る場合はマイナス値、増える場合はプラス値）
	public bool AddDiamondCheck(uint label, bool is_pay = false) {
		// Check only. The sign from Calc picks the minus or plus check with check_only set, and a
		// zero value passes. The price comes from GetPriceInfo, not the file lookup that
		// AddDiamond uses.
		PriceManager.PriceInfo info = PriceManager.GetPriceInfo(label);

		int value = info.Calc == 1 ? info.Value : -info.Value;
		if( value < 0 ) {
			return SaveDiamondMinus(true, value);
		} else if( value > 0 ) {
			return SaveDiamondPlus(is_pay, true, value);
		}

		return true;
	}



	private bool SaveDiamond(int add, bool is_pay = false) {
		
		// Balances are first refreshed from disk, so the change applies to the stored amounts. The
		// result of the refresh is not checked here.
		UpdateDiamond();

		bool is_success = true;
		if( add < 0 ) {
			is_success = SaveDiamondMinus(false, add);
		} else if( add > 0 ) {
			is_success = SaveDiamondPlus(is_pay, false, add);
		}

		if( is_success ) {
			// Save(true, true) uploads and skips a second refresh, which would otherwise overwrite
			// the change just made.
			Save(true, true);
		}

		return is_success;
	}



	private bool UpdateDiamond() {
		// No save file yet means the in-memory balances stand.
		if( !File.Exists(SAVE_PATH) ) {
			return true;
		}

		PlayDataParam load_data;
		if( !LoadPlayData(out load_data) ) {
			Util.LogError("セーブできませんでした。");
			return false;
		}

		// Only the two balances are taken from disk. Everything else stays as it is in memory.
		save_data_.DiamondFree = load_data.DiamondFree;
		save_data_.DiamondPay = load_data.DiamondPay;

		return true;
	}
		


	//ダイヤモンドを減らせれるかチェックするのが主な用途だが、減算処理も簡易的にしてくれる
	private static bool SaveDiamondMinus(bool check_only, int add) {

		bool is_success = true;

		// The total decides success, and the free balance is spent first. Example: free 30, paid
		// 50, add -40. The total of 40 is fine, free goes to 0 and paid to 40. With check_only
		// nothing is written.
		int sum = (int)PlayData.Diamond + add;
		Util.Log("SaveDiamondMinus:" + PlayData.Diamond + " + " + add + " = " + sum);

		if( sum < 0 ) {
			Util.Log("SaveDiamondMinus:faild...");
			is_success = false;
		} else {
			int free = (int)PlayData.DiamondFree + add;
			if( free < 0 ) {
				if( !check_only ) {
					PlayData.DiamondFree = 0;
				}
				int _pay = (int)PlayData.DiamondPay + free;
				if( _pay < 0 ) {
					if( !check_only ) {
						PlayData.DiamondPay = 0;
					}

					is_success = false;
				} else {
					if( !check_only ) {
						PlayData.DiamondPay = (uint)_pay;
					}
				}
			} else {
				if( !check_only ) {
					PlayData.DiamondFree = (uint)free;
				}
			}
		}

		return is_success;
	}



	//ダイヤモンドを足してる計算っぽいけど、ダイヤモンドの値を調整する（依存率の把握大変だから、プランー案件になので、あんまり編集しない方がいい。）
	private bool SaveDiamondPlus(bool is_pay, bool check_only, int add) {


		bool is_success = true;

		// 所持最大値を超えた?
		int limit = GameManager.DiamondMax - GetDiamond();
		if( add > limit ) {
			add = limit;
			is_success = false;
		}

		//有料コマンドだった時の判定
		if( is_pay ) {
			// Each bucket is also capped alone at DiamondMax, whatever the other holds.
			int limit_pay = GameManager.DiamondMax - (int)PlayData.DiamondPay;	//有料購入可能値を算出
			add = Mathf.Min(add, limit_pay);
			if( add > limit_pay ) {
				add = limit_pay;
				is_success = false;
			}

			if( is_success && !check_only ) {
				PlayData.DiamondPay = (uint)(PlayData.DiamondPay + add);
			}
		} else {
			int limit_free = GameManager.DiamondMax - (int)PlayData.DiamondFree;//有料コマンド以外（無料コマンド）はどれだけ有料コマンドが入っててもMAX値まで購入可能（あんまりにもチートすぎるので、これでいいのかあんまり分からない。が、今のセーブデータ構造的に納得するしかないんじゃないかな）
			add = Mathf.Min(add, limit_free);
			if( add > limit_free ) {
				add = limit_free;
				is_success = false;
			}
			
			if( is_success && !check_only ) {
				PlayData.DiamondFree = (uint)(PlayData.DiamondFree + add);
			}
		}



		return is_success;
	}



	//購入前に加算できるかチェックができる
	public bool CanAddDiamond(int add, bool is_pay = false) {

		//無料コマンド＋有料コマンドが足りているかどうか
		int value = GetDiamond() + add;
		// Both the new total and the chosen bucket must stay in range. The bucket's ceiling is
		// DiamondMax minus the other bucket. With a max of 1000, free 300 and paid 200, adding 400
		// paid gives a total of 900 and paid 600 against a limit of 700, so true.
		if( value < 0 || value > GameManager.DiamondMax ) {	//オーバーチェック
			return false;
		}

		//有料コマンドまでオーバーしないかどうか
		int limit, next;
		if( is_pay ) {
			limit = GameManager.DiamondMax - GetDiamondFree();
			next = GetDiamondPay() + add;
		} else {
			limit = GameManager.DiamondMax - GetDiamondPay();
			next = GetDiamondFree() + add;
		}

		if( next<0 || next>limit ) {	//オーバーチェック
			return false;
		}

		return true;
	}

	public int GetDiamond() {
		// Reads are clamped to 0..DiamondMax even when the stored sum is larger.
		return (int)Mathf.Clamp( PlayData.DiamondFree + PlayData.DiamondPay, 0, GameManager.DiamondMax );
	}

	public int GetDiamondFree() {
		return (int)Mathf.Clamp( PlayData.DiamondFree, 0, GameManager.DiamondMax );
	}

	public int GetDiamondPay() {
		return (int)Mathf.Clamp( PlayData.DiamondPay, 0, GameManager.DiamondMax );
	}

	//------- レビューを書く -------
	public void ReviewEnd() {
		// -1 marks the review as done. AddReviewCount and ClearReviewCount leave it unchanged from
		// then on.
		save_data_.ReviewCount = -1;
	}
	// カウント加算。
	public void AddReviewCount(sbyte add) {
		if( save_data_.ReviewCount == -1 ) {
			return;
		}
		save_data_.ReviewCount += add;
	}
	
	public int GetReviewCount() {
		return save_data_.ReviewCount;
	}

	public void ClearReviewCount() {
		if( save_data_.ReviewCount == -1 ) {
			return;
		}
		save_data_.ReviewCount = 0;
	}

	//------- ストーリー-------
	public void SetStoryFlag(bool enable) {
		if( enable ) {
			save_data_.AddFlag(PlayDataParam.Flags.STORY);
		} else {
			save_data_.DelFlag(PlayDataParam.Flags.STORY);
		}
	}
	public bool GetStoryFlag() {
		return save_data_.IsFlag(PlayDataParam.Flags.STORY);
	}

	//------------------------
	// ゲームの開始、終了などによる更新 
	//------------------------
	public void StageStart(int stage_idx, GameParameter.PlayMode play_mode) {

		if( play_mode == GameParameter.PlayMode.LoginShot ) {	//ログインボーナスの場合は更新しない
			return;
		}

		//体力減らす
		PlayData.AddLife(-1);

		// A life is spent just before this. Stages above index 0 also unlock the login bonus.
		if( stage_idx > 0 ) {
			PlayData.AddFlag(PlayDataParam.Flags.UNLOCK_LOGIN_BONUS);
		}

		//広告カウント
		GeneralAds.AddAdGamePlayCount(1);


		//救出してくるゲーム中は、救出モードにしておく。強制停止したかどうかを判定しとくため
		if( GameManager.GameParam.RescueCharaData != null ) {	//レスキュー中は救出ログモードにする。失敗定義しとかないと、引継行動がややこしくなるから。
			RescueManager.RescueInfo.MainGamePlaying = true;
			RescueManager.Save();
		} else {
			// Outside a rescue the main record is saved. During a rescue only the rescue state is
			// saved, so the spent life waits for a later save.
			Save();
		}

	}

	// ゲームクリア時の更新
	public void StageClear(int stage_idx, int score, int rank, int coin, uint diamond_label, PlayerID unlock_player, GameParameter.PlayMode play_mode, CharaCreateDataParam rescue_chara_data) {

		if( play_mode != GameParameter.PlayMode.LoginShot ) { //ログインボーナスの場合は解放判定しない
			// ブーストアイテム解放判定
			if( stage_idx >= 0 ) {
				PlayData.AddFlag(PlayDataParam.Flags.UNLOCK_LOGIN_BONUS);
			}
			// Thresholds go by cleared index: clearing stage 6 opens life-up, score-up, speed,
			// fever and wind, but not the barricade pair, which needs 8.
			if( stage_idx >= 1 ) {
				PlayData.AddBoostItemFlag(PlayDataParam.BoostItemFlags.LIFEUP_OPEN);	// ライフアップ
				PlayData.AddBoostItemFlag(PlayDataParam.BoostItemFlags.SCOREUP_OPEN);	// スコアアップ
			}
			if( stage_idx >= 8 ) {
				PlayData.AddBoostItemFlag(PlayDataParam.BoostItemFlags.BARRICADE_OPEN);	// バリケード
				PlayData.AddBoostItemFlag(PlayDataParam.BoostItemFlags.CATCHABLEPACH_OPEN);	// パックオーライ！
			}
			if( stage_idx >= 0 ) {
				PlayData.AddBoostItemFlag(PlayDataParam.BoostItemFlags.SPEEDUP_OPEN);	// スピードアップ
				PlayData.AddBoostItemFlag(PlayDataParam.BoostItemFlags.SPEEDDOWN_OPEN);	// スピードダウン
			}
			if( stage_idx >= 6 ) {
				PlayData.AddBoostItemFlag(PlayDataParam.BoostItemFlags.FERVERPLUS_OPEN);	// 熱の導線を伸ばせ
				PlayData.AddBoostItemFlag(PlayDataParam.BoostItemFlags.WIND_OPEN);	// 強風
			}
		}


		// ハイスコア（ランキング）更新
		if( PlayData.SetHiScore(stage_idx, (uint)score) ) {
			// The rank is stored only when SetHiScore returns true.
			PlayData.SetRank(stage_idx, (uint)rank);
		}
		
		// 現在挑戦ステージ更新
		if( save_data_.CurrentStageIdx <= stage_idx ) {
			// Only clearing the furthest stage advances it, to stage_idx + 1, and sets NEXT_STAGE.
			// Replays leave it.
			save_data_.CurrentStageIdx = (ushort)(stage_idx + 1);
			save_data_.AddFlag(PlayDataParam.Flags.NEXT_STAGE);
		}

		// 勝利報酬
		AddCoin(coin);
		// A nonzero label saves the record at once through SaveDiamond, with an upload, before the
		// rewards below are applied.
		AddDiamond(diamond_label);
		PlayData.AddLife(1);	// 体力を回復
		
		// プレイヤーコマ解放
		if( unlock_player != PlayerID.None ) {
			UnlockPlayerPuck(unlock_player);
		}
		
		//ブタ達獲得済
		PlayData.SetScorePigFlag(stage_idx, true);
		PlayData.SetScoreCoinFlag(stage_idx, true);
		
		// レビューカウント
		AddReviewCount(1);

		// 救出バッジ獲得check
		if( rescue_chara_data != null ) {
			RescueManager.SuccessRescue();
		} else {
			RescueManager.AddClearStage((uint)stage_idx);
		}

		//地域ランキング
		NetworkManager.AreaRanking_Refresh();


		// セーブ
		bool with_server = save_data_.IsFlag(PlayDataParam.Flags.NEXT_STAGE) == false;
		// The upload is requested only when NEXT_STAGE is clear here. Advancing sets it just
		// above, so a clear that advances the stage saves locally only.
		Save(with_server);
	}

}


}
