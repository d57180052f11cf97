/*
 * Plays background music on one AudioSource and sound effects from a fixed pool of pooled
 * AudioSources, all reached through one static instance. CreateInstance must run before
 * Initialize, which builds the source objects, reads the sound table into per-tag AudioClipInfo
 * entries and applies the saved mute settings. Update must then be called regularly to advance BGM
 * fades and count down one-shot SE slots. Clips load lazily the first time a tag is looked up.
 * Mute state is a bitmask per category, and a requested BGM change waits for the current track to
 * fade out before PlayBGM starts the new one.
 */
using UnityEngine;
using System.Collections.Generic;

namespace app
{
	public class SoundManager
	{	// BGM.SEは同時に響ける数
		/// <summary>
		/// Size of the SE pool; every loop over se_sources_ is bounded by it, and PlaySE returns
		/// null when none of these slots is idle or can be taken over.
		/// </summary>
		public const int SE_MAX = 8;// BGMのaudio_group_indexname
		/// <summary>
		/// Offset added to BGM tags so SE and BGM entries share audio_clips_ without key clashes:
		/// SE tags keep their plain enum value, while BGMDef.Tag.M03_CLEAR (2) is stored under
		/// 65535 + 2 = 65537.
		/// </summary>
		private const int BGM_INDEX = ushort.MaxValue;// サウンドオブジェクト
		/// <summary>
		/// Created in Initialize; it carries the BGM AudioSource and is the parent of each SE
		/// slot's own object.
		/// </summary>
		private GameObject game_obj_ = null;
		// BGM再生用AudioSource
		private AudioSource bgm_source_ = null;
		// SEのAudioSourceプール
		private SEInfo[] se_sources_ = new SEInfo[SE_MAX];
		// オーディオクリップ一覧（BGM、SE）
		private Dictionary<int, AudioClipInfo> audio_clips_ = new Dictionary<int, AudioClipInfo>();
		// 再生中のBGM情報
		private AudioClipInfo now_bgm_ = null;
		// 各分類ごとの音声ミュートフラグ:BGM
		private uint bgm_mute_flags_ = 0;
		// 各分類ごとの音声ミュートフラグ:SE
		private uint se_mute_flags_ = 0;
		// リクエスト中のBGM
		private int request_bgm_ = -1;
		// フェードアウト用変数
		private PlayBGMState bgm_state_ = PlayBGMState.Default;
		// フェード中のタイマー
		private Timer bgm_state_timer_ = new Timer();
		// フェード中の現在の値
		private float fade_now_volume_ = 0;
		// フェード中のターゲット
		private float fade_target_volume_ = 0;


		/// <summary>
		/// インスタンスを取得(していないので生成)
		/// SoundManagerは独立させているので特殊な使い方になっています
		/// </summary>
		public static SoundManager instance_ { get; private set; }

		/// <summary>
		/// インスタンスを生成
		/// </summary>
		public static void CreateInstance()
		{
			// A second call keeps the existing instance, so its mute flags and registered clips
			// are not reset.
			if (instance_ == null)
			{
				instance_ = new SoundManager();
			}
		}

		/// <summary>
		/// インスタンスを削除
		/// </summary>
		public static void DestroyInstance()
		{
			// Only drops the static reference; the objects made in Initialize are not destroyed
			// here, and methods that check instance_ for null return early afterwards.
			instance_ = null;
		}

		/// <summary>
		/// BGMがミュートになっているかどうか
		/// </summary>
		public static bool isMuteBgm
		{
			get
			{
				// Any set bit mutes: with SaveMute (2) and GamePause (1) both set the flags are 3,
				// and clearing GamePause leaves 2, so BGM stays muted.
				return instance_.bgm_mute_flags_ != 0 ? true : false;
			}
		}

		/// <summary>
		/// BGMがセーブデータでミュートになっているかどうか
		/// </summary>
		public static bool isSaveMuteBgm
		{
			get
			{
				// Tests only the SaveMute bit, so the result does not depend on whether GamePause
				// is also set.
				return (instance_.bgm_mute_flags_ & (uint)MuteFlags.SaveMute) != 0 ? true : false;
			}
		}

		/// <summary>
		/// BGMがポーズでミュートになっているかどうか
		/// </summary>
		public static bool isPauseBgm
		{
			get
			{
				return (instance_.bgm_mute_flags_ & (uint)MuteFlags.GamePause) != 0 ? true : false;
			}
		}

		/// <summary>
		/// SEがミュートになっているかどうか
		/// </summary>
		public static bool isMuteSE
		{
			get
			{
				// This is the manager-wide copy of the SE flags; each pooled slot keeps its own
				// mute_flags_, and PlaySE consults the slot's copy.
				return instance_.se_mute_flags_ != 0 ? true : false;
			}
		}

		/// <summary>
		/// SEがセーブデータでミュートになっているかどうか
		/// </summary>
		public static bool isSaveMuteSE
		{
			get
			{
				return (instance_.se_mute_flags_ & (uint)MuteFlags.SaveMute) != 0 ? true : false;
			}
		}

		/// <summary>
		/// SEがポーズでミュートになっているかどうか
		/// </summary>
		public static bool isPauseSE
		{
			get
			{
				return (instance_.se_mute_flags_ & (uint)MuteFlags.GamePause) != 0 ? true : false;
			}
		}

		/// <summary>
		/// 指定のBGMをミュートにする
		/// </summary>
		/// <param name="flag">ミュートフラグ</param>
		/// <param name="enable">セットフラグ</param>
		public static void SetMuteBgm(MuteFlags flag, bool enable)
		{
			if (instance_ == null) return;
			// フラグをセットする
			if (enable) instance_.bgm_mute_flags_ |= (uint)flag;
			else instance_.bgm_mute_flags_ &= ~(uint)flag;

			// ボリュームを変更
			if (instance_.bgm_source_ == null) return;
			// Without a current track the flag is still recorded; PlayBGM reads isMuteBgm when it
			// starts the next track.
			if (instance_.now_bgm_ == null) return;
			if (isMuteBgm)
            {
				instance_.bgm_source_.volume = 0;
            }
			else
            {
				// Unmuting restores the table volume of the current clip, not any level a fade had
				// reached.
				instance_.bgm_source_.volume = instance_.now_bgm_.param_.volume_;
            }
		}

		/// <summary>
		/// 指定のSEをミュートにする
		/// </summary>
		/// <param name="flag">ミュートフラグ</param>
		/// <param name="enable">セットフラグ</param>
		public static void SetMuteSE(MuteFlags flag, bool enable)
		{
			if (instance_ == null) return;
			// フラグをセットする
			if (enable) instance_.se_mute_flags_ |= (uint)flag;
			else instance_.se_mute_flags_ &= ~(uint)flag;
			
			// Each slot receives the same flag so its own mute bits follow the manager's; slots
			// keep separate bits so PauseEnable can pause-mute only looping slots.
			for (int i = 0; i < SE_MAX; i++)
            {
				if (instance_.se_sources_[i] == null) continue;
				instance_.se_sources_[i].SetMute(flag, enable);
            }
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="parentobj">親オブジェクト</param>
		public static void Initialize(Transform parentobj)
		{
			// Requires CreateInstance to have run, because instance_ is used here without a null
			// check.
			instance_.game_obj_ = new GameObject("SoundManager");
			instance_.game_obj_.transform.SetParent(parentobj);

			// SE用の初期化
			for (int i = 0; i < SE_MAX; i++)
			{
				// Each SE slot gets its own child object, since SEInfo adds an AudioSource and a
				// reverb filter to the object it is given.
				GameObject obj = new GameObject("AudioSource");
				obj.transform.SetParent(instance_.game_obj_.transform);
				instance_.se_sources_[i] = new SEInfo(obj);
			}
			// BGM用の初期化
			instance_.bgm_source_ = instance_.game_obj_.AddComponent<AudioSource>();

			// Runs after the sources exist and before the saved mute is applied below; SetMuteSE
			// walks the slots, so they must already be created.
			instance_.LoadParam();

			instance_.bgm_state_timer_.nocalc_time_frame = true;
			// Ending the fade timer at start leaves nothing pending until FadeBGM restarts it.
			instance_.bgm_state_timer_.End();

			// セーブデータでのミュートを適用
			SoundManager.SetMuteBgm(MuteFlags.SaveMute, SaveDataManager.PlayData.IsFlag(PlayDataParam.Flags.MUTE_BGM));
			SoundManager.SetMuteSE(MuteFlags.SaveMute, SaveDataManager.PlayData.IsFlag(PlayDataParam.Flags.MUTE_SE));
		}

		/// <summary>
		/// テキストファイルから音データを読み込む
		/// </summary>
		private void LoadParam()
		{
			// Rows keyed by their first column; a repeated name makes Dictionary.Add throw.
			Dictionary<string, AudioParam> param_list = new Dictionary<string, AudioParam>();

			// パラメータファイルの属性はcsvと記述されていますが、ファイルパスからResourceManagerを使用した方法でロードしているのでcsvは無視されています
			// 																		  ↓
			string filepath = "Params/Sound/SoundParam";
			// Each line of the table is split on commas into name, type, volume, pitch, priority,
			// group, reverb and delay. For example the row SE_JUMP,SE,0.8,1,64,x,x,x gives type
			// SE, volume 0.8, pitch 1, priority 64, group -1 and no reverb or delay.
			TextAsset file = ResourceManager.Load(filepath, ResourceType.Params, ResourceManager.ResExt.bytes) as TextAsset;
			System.IO.StringReader sr = new System.IO.StringReader(file.text);
			Util.Log(file.text);
			while (sr.Peek() > -1)
			{
				string line = sr.ReadLine();
				string[] temp = line.Split(',');
				AudioParam param = new AudioParam();

				int i = 1;

				// Type is judged by the leading characters of the second column: a field starting
				// with SE is SE, one starting with BGM is BGM, anything else becomes Voice. A
				// one-character field beginning with S or B throws when its second character is
				// read.
				if (temp[i][0]== 'S' && temp[i][1] == 'E')
                {
					param.type_ = AudioType.SE;
                }
				else if (temp[i][0] == 'B' && temp[i][1] == 'G' && temp[i][2] == 'M')
                {
					param.type_ = AudioType.BGM;
                }
				else
                {
					param.type_ = AudioType.Voice;
                }
				i++;
				// Invariant culture makes a decimal point parse the same whatever the device
				// locale is.
				param.volume_ = float.Parse(temp[i++], System.Globalization.CultureInfo.InvariantCulture);
				param.pitch_ = float.Parse(temp[i++], System.Globalization.CultureInfo.InvariantCulture);
				param.priority_ = int.Parse(temp[i++]);

				string str = temp[i++];
                // An x as first character marks no group and becomes -1, which GetStopSEInfo
                // treats as ungrouped.
                if (str[0] != 'x')
                {
					param.audio_group_ = int.Parse(str);
                }
                else
                {
					param.audio_group_ = -1;
				}
				// Reverb and delay use the same x marker; any other first character means true.
				param.reverve_ = temp[i++][0] == 'x' ? false : true;
				param.delay_ = temp[i++][0] == 'x' ? false : true;

				param_list.Add(temp[0], param);
			}

			sr.Close();

			// SE
			int count = Util.EnumLen<SEDef.Tag>();
			// Tag values double as dictionary keys, and each enum name must match a row name. The
			// bound count - 1 leaves out index count - 1 of the enum.
			for (int i = 0; i < count - 1; i++)
			{
				string key = ((SEDef.Tag)i).ToString();
				// ファイル名が取得できなかった
				if (!param_list.ContainsKey(key))
				{
					Util.LogError("指定のSEは存在しません：" + key);
				}
				AddAudioClip(i, key, param_list[key]);
			}
			// BGM
			count = Util.EnumLen<BGMDef.Tag>();
			for (int i = 0; i < count - 1; i++)
			{
				string key = ((BGMDef.Tag)i).ToString();
				// ファイル名が取得できなかった
				if (!param_list.ContainsKey(key))
				{
					Util.LogError("指定のBGMは存在しません：" + key);
				}
				// BGM tags start again from 0, so the BGM_INDEX offset keeps their keys apart from
				// SE keys.
				AddAudioClip(i + BGM_INDEX, key, param_list[key]);
			}
		}

		/// <summary>
		/// リソースにリストにある音データをクリア
		/// </summary>
		public static void Release()
		{
			// Only BGM stops here; clips stay registered in audio_clips_ and SE slots keep
			// sounding.
			SoundManager.StopBGM();
			// リソースで管理しているのでデストロイはしない
		}

		/// <summary>
		/// Dictionaryに指定のAudioClipを登録する
		/// </summary>
		/// <param name="access_index"></param>
		/// <param name="filename"></param>
		/// <param name="param"></param>
		private static void AddAudioClip(int access_index, string filename, AudioParam param)
		{
			string dir_path = string.Empty;
			// The folder follows the row's type column, not the enum the tag belongs to: an SEDef
			// tag whose row says Voice resolves under Sounds/Voice/.
			if(param.type_ == AudioType.SE)
            {
				dir_path = "Sounds/SE/";
			}
			else if (param.type_ == AudioType.BGM)
			{
				dir_path = "Sounds/BGM/";
			}
			else if (param.type_ == AudioType.Voice)
			{
				dir_path = "Sounds/Voice/";
			}
			var path = dir_path + filename;
			// The access index is the dictionary key, so registering the same index twice throws.
			instance_.audio_clips_.Add(access_index, new AudioClipInfo(path, access_index, param));
		}

		/// <summary>
		/// 更新
		/// </summary>
		public static void Update()
		{
			if (instance_ == null) return;
			instance_.Update_();
		}

		/// <summary>
		/// 更新(非staticで)
		/// </summary>
		private void Update_()
		{
			// BGMの状態
			if (bgm_state_ == PlayBGMState.Fade)
			{
				// The timer is stepped by one per call, so the length given to FadeBGM counts
				// Update calls. Volume follows target - (target - start) * ratio: start 0.8,
				// target 0 and ratio 0.5 give 0.4; ratio 1 gives the start, 0 the target. The
				// write is skipped while muted so volume stays 0.
				bgm_state_timer_.Update(1);
				// 音声フェードアウト中
				if (!isMuteBgm && bgm_state_ == PlayBGMState.Fade)
					bgm_source_.volume = fade_target_volume_ - (fade_target_volume_ - fade_now_volume_) * bgm_state_timer_.GetCountRatio();

				// With no pending request the fade simply ends at the target volume and the track
				// keeps playing.
				if (bgm_state_timer_.is_zero)
				{
					// リクエストがあった
					if (request_bgm_ != -1)
					{
						if (bgm_state_timer_.is_zero)
						{
							// StopBGM clears now_bgm_, so the PlayBGM below cannot treat the
							// requested tag as already current and return early.
							SoundManager.StopBGM();
						}
						if (!bgm_source_.isPlaying)
						{
							// request_bgm_ holds the plain BGMDef.Tag value; PlayBGM adds
							// BGM_INDEX itself through LoadSound.
							SoundManager.PlayBGM((BGMDef.Tag)request_bgm_);
							request_bgm_ = -1;
						}
					}
					bgm_state_ = PlayBGMState.Default;
				}
			}

			// SEの状態
			for (int i = 0; i < SE_MAX; i++)
			{
				// 再生中かどうか
				if (!se_sources_[i].is_playing_) continue;
				// no-loop再生 ( 0f以下になったら停止 )
				if (se_sources_[i].play_frame_ != float.MaxValue)
				{
					// Looping slots hold float.MaxValue and are skipped above. One-shot slots
					// start at the clip length in seconds and lose Util.update_frame times the
					// unscaled frame time, so the countdown keeps running while Time.timeScale is
					// zero.
					se_sources_[i].play_frame_ -= Util.update_frame * Time.unscaledDeltaTime;
					// 再生終了
					if (se_sources_[i].play_frame_ <= 0.0f)
					{
						// Info情報を無効化
						se_sources_[i].is_playing_ = false;
						// Clearing the slot lets GetStopSEInfo pick it as idle; the AudioSource
						// itself is not stopped here.
						se_sources_[i].target_clip_ = null;
					}
				}
			}
		}

		/// <summary>
		/// 登録されているサウンドリストからデータをゲット
		/// 登録されていないor読み込みに失敗だった場合はnullを返す
		/// </summary>
		/// <param name="tag">Tag値</param>
		/// <returns>AudioClip,null</returns>
		public static AudioClipInfo LoadSound(BGMDef.Tag tag)
		{
			// 保存してあるサウンドリストから引いて無かったら読み込み
			return LoadSound((int)tag + BGM_INDEX);
		}

		/// <summary>
		/// 登録されているサウンドリストからデータをゲット
		/// 登録されていないor読み込みに失敗だった場合はnullを返す
		/// </summary>
		/// <param name="tag">Tag値</param>
		/// <returns>AudioClip,null</returns>
		public static AudioClipInfo LoadSound(SEDef.Tag tag)
		{
			// 保存してあるサウンドリストから引いて無かったら読み込み
			return LoadSound((int)tag);
		}

		/// <summary>
		/// サウンドリストからデータをゲット
		/// </summary>
		/// <param name="index">登録インデックス</param>
		/// <returns>AudioClip,null</returns>
		private static AudioClipInfo LoadSound(int index)
		{
			if (instance_ == null) return null;

			// 登録されていない
			if (!instance_.audio_clips_.ContainsKey(index)) return null;

			// Every tag registered by LoadParam has an entry from the start; only the clip inside
			// is loaded on demand.
			AudioClipInfo info = instance_.audio_clips_[index];

			if (info.clip_ == null)
			{
				// Loaded on first use and cached on the entry; for BGM, StopBGM clears it again so
				// the next play loads it anew.
				info.clip_ = ResourceManager.Load<AudioClip>(info.resource_name_, ResourceType.Sounds, ResourceManager.ResExt.wav);
			}

			return info;
		}

		/// <summary>
		/// SEを再生
		/// </summary>
		/// <param name="tag">SEのタグ</param>
		/// <param name="loop">true:ループ再生、false:ワンショット再生</param>
		/// <returns></returns>
		public static SEInfo PlaySE(SEDef.Tag tag, bool loop = false)
		{
			if (instance_ == null) return null;

			// 指定のタグから読み込む
			AudioClipInfo info = LoadSound(tag);
			if (info == null) return null;

			// 再生するinfoを取得　null = 再生できない
			SEInfo se_info = instance_.GetStopSEInfo(info);
			// null means no slot was idle and none could be taken from a sound of the same group.
			if (se_info == null) return null;

			// Marking the slot busy right away lets a further PlaySE in the same frame see it as
			// taken.
			se_info.target_clip_ = info;
			se_info.is_playing_ = true;

			// ミュートの場合はボリュームを0に
			if (se_info.IsMute)
				se_info.audio_source_.volume = 0;
			else
				se_info.audio_source_.volume = info.param_.volume_;
			// Pitch and priority come straight from the table row.
			se_info.audio_source_.pitch = info.param_.pitch_;
			se_info.audio_source_.priority = info.param_.priority_;

			// リバーブ
			if(info.param_.reverve_)
            {
				// The filter is only toggled when its state differs from what the row asks for.
				if(!se_info.reverb_filter_.enabled)
					se_info.reverb_filter_.enabled = true;
			}
            else
            { 
				if (se_info.reverb_filter_.enabled)
					se_info.reverb_filter_.enabled = false;
			}

			// ループ再生
			if (loop)
			{
				// float.MaxValue marks a looping slot, which Update_ never counts down; it stays
				// busy until StopSE frees it.
				se_info.play_frame_ = float.MaxValue;
				se_info.audio_source_.clip = info.clip_;
				se_info.audio_source_.loop = true;
				se_info.audio_source_.Play();
			}
			else
			{	// ワンショット再生
				// PlayOneShot does not assign audio_source_.clip, so the slot's busy time is
				// tracked only through play_frame_, starting at the clip length in seconds.
				se_info.play_frame_ = info.clip_.length;
				se_info.audio_source_.PlayOneShot(info.clip_);
			}
			// Callers keep this slot to stop a looping sound later through StopSE.
			return se_info;
		}

		/// <summary>
		/// 再生停止ができるSEInfoを優先度順で返す
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public SEInfo GetStopSEInfo(AudioClipInfo info)
		{
			// Scans all slots; idle slots are remembered, and the last idle one found is returned
			// when nothing refuses the request.
			SEInfo ret = null;
			for (int i = 0; i < SE_MAX; i++)
			{
				// Info情報が停止中
				if (!se_sources_[i].is_playing_)
				{
					ret = se_sources_[i];
				}
				else
				{
					// 再生中のものと同じAudioClipなのでスルー
					if (se_sources_[i].target_clip_.param_ == info.param_)
					{
						// A copy of the same sound whose remaining time still equals the full clip
						// length has not been counted down yet, so it started this same frame and
						// the duplicate is refused; looping copies hold float.MaxValue and never
						// match.
						if (se_sources_[i].play_frame_ == info.clip_.length)
						{
							return null;
						}
					}
					// 同じグループ
					else if (se_sources_[i].target_clip_.param_.audio_group_ != -1 && info.param_.audio_group_ != -1 && 
						se_sources_[i].target_clip_.param_.audio_group_ == info.param_.audio_group_)
					{
						// 優先度が低い場合は再生・停止しない
						if (se_sources_[i].target_clip_.param_.priority_ < info.param_.priority_)
						{
							// Lower priority numbers win, 0 being highest: a playing sound at 3
							// blocks a new one at 5, while a new one at 2 or 3 stops it and takes
							// its slot, so equal priority replaces.
							return null;
						}
                        else
						{
							// 自身より優先度が低く同グループが再生中だったので停止
							StopSE(se_sources_[i]);
							// The stopped slot becomes the candidate, though an idle slot later in
							// the scan overwrites it.
							ret = se_sources_[i];
						}
					}
				}
			}
			// null = すべて新しいInfoを返す
			return ret;
		}

		/// <summary>
		/// BGMを再生する
		/// </summary>
		/// <param name="tag">BGM名前（列挙体）</param>
		/// <param name="is_loop">ループ再生するか</param>
		/// <param name="overwrite">同じタグでも再スタートさせるかどうか</param>
		public static bool PlayBGM(BGMDef.Tag tag, bool is_loop = true, bool overwrite = false)
		{
			if (instance_ == null) return false;

			// 指定のタグから読み込む
			AudioClipInfo info = LoadSound(tag);
			if (info == null) return false;

			// A repeat request for the current track reports success without restarting it.
			if (instance_.now_bgm_ == info && !overwrite) return true;

			SoundManager.StopBGM();
			// Fetched again because StopBGM nulls clip_ on the current entry; when overwrite
			// restarts the same track this reloads its clip.
			info = LoadSound(tag);

			if(isMuteBgm)
            {
				instance_.bgm_source_.volume = 0;
            }
			else
            {
				instance_.bgm_source_.volume = info.param_.volume_;
            }

			instance_.bgm_source_.clip = info.clip_;
			instance_.bgm_source_.loop = is_loop;
			instance_.bgm_source_.Play();
			// now_bgm_ is what SetMuteBgm, StopBGM, PauseBGM and RequestBGM check before acting.
			instance_.now_bgm_ = info;

			return true;
		}

		/// <summary>
		/// SEを停止
		/// </summary>
		/// <param name="info"></param>
		public static void StopSE(SEInfo info)
		{
			if (instance_ == null) return;
			if (info == null) return;
			// The Unity object test is false for a missing or destroyed AudioSource.
			if (info.audio_source_)
			{
				info.audio_source_.Stop();
			}
			// Zeroing the time and clearing the busy flag frees the slot for GetStopSEInfo.
			info.play_frame_ = 0.0f;
			info.is_playing_ = false;
			info.target_clip_ = null;
		}

		/// <summary>
		/// 全ての音声を停止
		/// </summary>
		public static void StopAll()
		{
			StopBGM();
			StopSE();
		}

		/// <summary>
		/// SEを停止
		/// </summary>
		public static void StopSE()
		{
			if (instance_ == null) return;
			for (int i = 0; i < SE_MAX; i++)
			{
				if (instance_.se_sources_[i] == null) continue;
				if (instance_.se_sources_[i].audio_source_ == null) continue;
				StopSE(instance_.se_sources_[i]);
			}
		}

		/// <summary>
		/// BGMを停止
		/// </summary>
		public static void StopBGM()
		{
			if (instance_ == null) return;
			if (instance_.bgm_source_ == null) return;
			if (instance_.now_bgm_ == null) return;

			instance_.bgm_source_.Stop();
			// Dropping the clip reference means the next PlayBGM of this track loads it again
			// through LoadSound.
			instance_.now_bgm_.clip_ = null;
			instance_.now_bgm_ = null;
		}

		/// <summary>
		/// BGMをポーズする
		/// </summary>
		public static void PauseBGM()
		{
			if (instance_ == null) return;
			if (instance_.bgm_source_ == null) return;
			if (instance_.now_bgm_ == null) return;
			// Pausing and the GamePause mute bit go together, so a set bit means the track is
			// already paused.
			if (isPauseBgm) return;

			instance_.bgm_source_.Pause();
			SetMuteBgm(SoundManager.MuteFlags.GamePause, true);
		}

		/// <summary>
		/// BGMをポーズから再生復帰
		/// </summary>
		public static void UnPauseBGM()
		{
			if (instance_ == null) return;
			if (instance_.bgm_source_ == null) return;
			if (instance_.now_bgm_ == null) return;
			// Only resumes when the GamePause bit is set, so UnPauseBGM without a matching
			// PauseBGM does nothing.
			if (!isPauseBgm) return;

			instance_.bgm_source_.UnPause();
			SetMuteBgm(SoundManager.MuteFlags.GamePause, false);
		}

		/// <summary>
		/// BGMをリクエストしてから、現在のBGMを指定時間フェードアウトしてからBGMを呼び出す
		/// </summary>
		/// <param name="tag">次のBGM名</param>
		/// <param name="fadeout_frame">フェードアウト時間</param>
		public static void RequestBGM(BGMDef.Tag tag, int fadeout_frame)
		{
			if (instance_ == null) return;
			// 指定のBGMID
			int id = (int)tag;
			// 再生中のBGMがある場合
			if (instance_.now_bgm_ != null)
			{
				// Fades to zero volume; Update_ starts the requested track once the timer reaches
				// zero. A newer request overwrites an older pending one.
				SoundManager.FadeBGM(fadeout_frame,0);
				// リクエストが来ていても上書き更新
				instance_.request_bgm_ = id;
			}
			else
			{
				// With nothing current the track starts at once, looping, and no fade takes place.
				SoundManager.PlayBGM(tag);
			}
		}

		/// <summary>
		/// BGM予約リクエストをキャンセル
		/// </summary>
		public static void StopRequestBGM()
		{
			// Clearing the request first means Update_ will not start a new track.
			instance_.request_bgm_ = -1;
			// Cancelling resets the volume to 1 instead of the clip's own volume, or to 0 while
			// muted.
			instance_.bgm_source_.volume = isMuteBgm ? 0 : 1;
			instance_.bgm_state_ = PlayBGMState.Default;
			// Ending the timer and leaving Fade stops Update_ from changing the volume further.
			instance_.bgm_state_timer_.End();
		}

		/// <summary>
		/// BGMをフェードアウトさせる
		/// </summary>
		/// <param name="fadein_frame">フェードアウトさせる時間</param>
		/// <param name="target_volume">目標のボリューム</param>
		public static void FadeBGM(int fadein_frame, float target_volume)
		{
			// The length is in timer steps, one per Update call.
			instance_.bgm_state_timer_.time_max = fadein_frame;
			instance_.bgm_state_timer_.Restart();
			instance_.bgm_state_ = PlayBGMState.Fade;
			// The start is whatever volume the source has now, so a fade begun during another fade
			// continues from the partial level.
			instance_.fade_now_volume_ = instance_.bgm_source_.volume;
			instance_.fade_target_volume_ = target_volume;
		}

		/// <summary>
		/// BGMを再生しているかどうか
		/// </summary>
		/// <returns></returns>
		public static bool IsPlayingBGM()
		{
			return instance_.bgm_source_.isPlaying;
		}

		/// <summary>
		/// SEを再生しているかどうか
		/// </summary>
		/// <param name="se"></param>
		/// <returns></returns>
		public static bool IsPlayingSE(SEDef.Tag se)
		{
			// Indexes audio_clips_ directly with the SE value, so an unregistered tag throws
			// KeyNotFoundException instead of returning false.
			var clip_info = instance_.audio_clips_[(int)se];

			// AudioParam objects are compared by reference; each tag has its own from its row, so
			// only slots playing this tag match.
			for (int i = 0; i < SE_MAX; i++)
			{
				// 再生中かどうか
				if (!instance_.se_sources_[i].is_playing_) continue;
				// 再生中・かつ一致
				if (instance_.se_sources_[i].target_clip_.param_ == clip_info.param_)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// ゲームがPause状態になった時、鳴り続けている音をターゲットにしてActiveを変更する
		/// </summary>
		/// <param name="enable"></param>
		public static void PauseEnable(bool enable)
		{
			if (instance_ == null) return;
			for (int i = 0; i < SE_MAX; i++)
			{
				if (instance_.se_sources_[i] == null) continue;
				if (instance_.se_sources_[i].audio_source_ == null) continue;
				// Only slots that are looping and actually playing get the GamePause bit, so
				// one-shot effects finish unmuted.
				if (instance_.se_sources_[i].audio_source_.loop != true) continue;
				if (instance_.se_sources_[i].audio_source_.isPlaying != true) continue;
				instance_.se_sources_[i].SetMute(MuteFlags.GamePause, enable);
			}
		}

		/// <summary>
		/// 埋め込むAudioClipと関連データをまとめたクラス
		/// </summary>
		public class AudioParam
		{
			/// <summary>種別</summary>
			public AudioType type_ = AudioType.SE;
			/// <summary>ボリューム</summary>
			public float volume_ = 1.0f;
			/// <summary>ピッチ</summary>
			public float pitch_ = 1.0f;
			/// <summary>優先度(0が一番高い、1～256まで)</summary>
			public int priority_ = 1;
			/// <summary>
			/// グループのインデックス番号
			/// そのグループでは一番優先度が高いもののみ鳴らせる
			/// Fade・ループ中に優先度が高いサウンドが鳴った場合は再生を停止する
			/// -1は指定可能
			/// </summary>
			public int audio_group_ = 0;
			/// <summary>
			/// リバーブがかかるかどうか
			/// </summary>
			public bool reverve_ = false;
			/// <summary>ディレイ再生</summary>
			public bool delay_ = false;
		};

		/// <summary>
		/// 音声TAGとAudioClipとプライオリティをまとめたクラス
		/// </summary>
		public class AudioClipInfo
		{
			public AudioClipInfo(string resource_name, int index, AudioParam param)
			{
				resource_name_ = resource_name;
				index_ = index;
				param_ = param;
			}

			/// <summary>リソースの名前</summary>
			public string resource_name_;
			/// <summary>遅延読み込み用の属性</summary>
			public AudioClip clip_;
			/// <summary>リファレンス用</summary>
			public int index_ = 0;
			/// <summary>DATA</summary>
			public AudioParam param_ = null;
		};

		/// <summary>
		/// 扱うSEのデータを管理
		/// </summary>
		public class SEInfo
		{
			/// <summary>
			/// The reverb filter starts disabled; PlaySE turns it on or off per sound from the
			/// row's reverb column.
			/// </summary>
			public SEInfo(GameObject ins)
			{
				gameobj_ins_ = ins;
				audio_source_ = gameobj_ins_.AddComponent<AudioSource>();
				reverb_filter_ = gameobj_ins_.AddComponent<AudioReverbFilter>();
				reverb_filter_.reverbPreset = AudioReverbPreset.Arena;
				reverb_filter_.enabled = false;
			}
			/// <summary>SEのインスタンス</summary>
			public GameObject gameobj_ins_ = null;
			/// <summary>実際に音を放出するコンポーネント</summary>
			public AudioSource audio_source_ = null;

			public AudioReverbFilter reverb_filter_ = null;
			/// <summary>アタッチされているAudioClip</summary>
			public AudioClipInfo target_clip_ = null;
			/// <summary>再生中かどうか</summary>
			public bool is_playing_ = false;
			/// <summary>再生フレーム(No-loop再生、ループは上限がない</summary>
			public float play_frame_ = 0.0f;
			/// <summary>
			/// SEミュートフラグ
			/// </summary>
			public uint mute_flags_ = 0;

			/// <summary>
			/// SEがミュートになっているかどうか
			/// </summary>
			public bool IsMute
            {
				get { return mute_flags_ != 0; }
            }

			/// <summary>
			/// 指定のSEをミュートにする
			/// </summary>
			public void SetMute(MuteFlags flag, bool enable)
			{
				// プールされているので自分が持つステータスが優先される
				// フラグをセット
				if (enable) mute_flags_ |= (uint)flag;
				else mute_flags_ &= ~(uint)flag;

				if (audio_source_ == null) return;

				if (IsMute)
                {
					audio_source_.volume = 0;
				}
				else
				{
					// An idle slot has no clip to take a volume from; PlaySE sets the volume when
					// it next starts a sound.
					if(target_clip_ == null)
                    {
						return;
                    }
					audio_source_.volume = target_clip_.param_.volume_;
				}
			}
		};

		/// <summary>
		/// 音声ミュートフラグ
		/// </summary>
		public enum MuteFlags : uint
		{
            /// <summary>
            /// ゲームポーズによるミュート
            /// </summary>
            GamePause = 1 << 0,
			/// <summary>
			/// セーブデータによるミュート
			/// </summary>
			SaveMute = 1 << 1
		}

		/// <summary>
		/// 登録されているサウンドの種別をまとめた列挙体
		/// </summary>
		public enum AudioType
		{
			SE,
			BGM,
			Voice
		};

		/// <summary>
		/// Fade is set by FadeBGM and returns to Default when the timer reaches zero in Update_ or
		/// when StopRequestBGM runs.
		/// </summary>
		private enum PlayBGMState
		{
			/// <summary>フェードアウト無し</summary>
			Default,
			/// <summary>フェードアウトさせる</summary>
			Fade,
		};
	};

    /// <summary>
    /// SoundManager offsets these values by BGM_INDEX, and each name must match the first column of
    /// a sound table row.
    /// </summary>
    public class BGMDef
    {
        /// <summary>
        /// 使用時の参照用BGM-id
        /// </summary>
        public enum Tag
        {
            M01_TITLE,
			M02_PLAYGAME1,
			M03_CLEAR,
			M04_NOTCLEAR,
			M05_FEVER,
			M06_DEMO,
			Max
        };
    }
    /// <summary>
    /// These values are used directly as audio_clips_ keys, and each name, including those whose
    /// rows are typed Voice, must match the first column of a table row.
    /// </summary>
    public class SEDef
    {
        /// <summary>
        /// 使用時の参照用SE-id
        /// </summary>
        public enum Tag
        {
            SE_ACCARROW,
			SE_BIG_BOUND,
			SE_FTIME_EXTENTION,
            SE_BLOCKHIT1,
            SE_BOMB,
            SE_BOUND1B,
            SE_BOUND2,
            SE_BUMPERHIT1,
            SE_CLAW1,
            SE_CLAW2,
            SE_COINGET3,
            SE_CRITICALSMASH1,
            SE_EGGBIRTH,
            SE_ENMHIT_CMBEFX1,
            SE_ENMHIT_CMBEFX2,
            SE_ENMHIT_CMBEFX3,
            SE_ENMHIT_CMBEFX4,
            SE_ENMHIT_CMBEFX5,
            SE_ENMHIT_CMBEFX6,
            SE_ENMHIT_CMBEFX7,
            SE_ENMHIT_CMBEFX8,
            SE_ENMHIT_CMBEFX9,
            SE_ENMHIT_CMBEFX10,
			SE_ENMMALLET_DOWN,
			SE_FLICK1,
            SE_FRUITSAPPEAR_LP,
            SE_GETFRUITS,
            SE_HEARTGET,
            SE_ITEMPOP,
			SE_JUMP,
            SE_LOST,
            SE_MOGURAMOVE_LP,
            SE_MOGURA_IN,
            SE_MOGURA_OUT,
            SE_OIWAI1,
            SE_PIGHIT,
            SE_POW,
            SE_POWERDOWN,
            SE_POWERUP,
            SE_RESTART,
            SE_RETREAT_LP,
            SE_SMASH,
			SE_TIMEGAINGET,
			SE_TORIKAGOHIT1,
            SE_TURNARROW,
            SE_UI_BOUGHTITEM,
            SE_UI_CTD,
            SE_UI_GETSTAR,
            SE_UI_TAP,
            SE_UI_TIMEOVER,
            SE_UI_UNLOCK,
            SE_UI_USEITEM,
            SE_UI_WINERASE,
            SE_UI_WINPOP,
            VCE_SYS_001,
            VCE_SYS_002,
            VCE_SYS_003,
            VCE_SYS_005,
            VCE_SYS_006,
            VCE_SYS_007,
            VCE_SYS_008,
            SE_BALLONBLAM,
            SE_BLOCKHIT2,
			SE_PIGBANK_LP,
            SE_DIAMONDGET,
            SE_FLYAWAY,
            SE_GATTCHA,
            VCE_SYS_009,
            VCE_SYS_010,
            SE_RSC_DRUMROLL1_LP,
            SE_RSC_JINGLE,
            SE_RSC_PICTUREGETMIX,
            SE_RSC_POKASUKA1_LP,
            SE_BB_SHOCKWAVE,
			Max
        };
    }
}
