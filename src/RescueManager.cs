/*
 * Keeps one rescue character in static state. RescueInfo holds its stage, its timers and the
 * current character, while a standby queue holds the candidates, with id and preset histories that
 * stop recent ones coming back. CreateInstance loads the encrypted save, and Update then moves two
 * countdowns along: the appear wait runs while no rescue is present or its stay has run out, and
 * the stay runs while one is present. AppearRescue moves the queue head into RescueInfo, and
 * Success, Failure or Finish clear it and start the appear wait again, saving each time. Most
 * public methods do nothing while instance_ is null.
 */
using UnityEngine;
using LitJson;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using app.main;

namespace app
{
	/// <summary>
	/// 救援マネージャー.
	/// </summary>
	class RescueManager
	{
		/// <summary>
		/// 救援が有効化されるステージ.
		/// </summary>
		public const int RESCUE_ENABLE_STAGE_IDX = 6;
		/// <summary>
		/// 救援キャラ出現までに必要なステージクリア数.
		/// </summary>
		public const int APPEAR_STAGE_NUM = 0;
		/// <summary>
		/// 大舞台の救助キャラストックの上限数.
		/// </summary>
		private const int STANDBY_NUM = 8;
		/// <summary>
		/// 最近の救助キャラストック.
		/// </summary>
		private const int STANDBY_HISTORY_NUM = 16;
		/// <summary>
		/// 最近の保存された救助キャラのプリセット.
		/// </summary>
		private const int STANDBY_PRESET_HISTORY_NUM = 16;

		/// <summary>
		/// 次の救援出現までの時間.
		/// </summary>
		private static readonly TimeSpan REST_RESCUE_TIME = new TimeSpan(24, 0, 0);
		/// <summary>
		/// 救援が現れている時間.
		/// </summary>
		private static readonly TimeSpan REST_APPEAR_TIME = new TimeSpan(3, 0, 0);
		/// <summary>
		/// Buffers reused when formatting the countdowns; the string fields keep the last text made
		/// by ApplyTimeString or the timer updates, and the text properties return it as it is.
		/// </summary>
		static StringBuilder rest_appear_time_sb_ = new StringBuilder();
		static StringBuilder rest_rescue_time_sb_ = new StringBuilder();
		static string rest_appear_time_str_;
		static string rest_rescue_time_str_;

		/// <summary>
		/// Only marks that the manager exists; all rescue data lives in static members, and Save,
		/// Load, Update and the appear and finish checks return early while this is null.
		/// </summary>
		static public RescueManager instance_
		{
			get;
			set;
		}

		/// <summary>
		/// Load is called only after the instance is set, since Load returns at once while
		/// instance_ is null; a second call keeps the current state and does not reload.
		/// </summary>
		static public void CreateInstance()
		{
			if (instance_ == null)
			{
				instance_ = new RescueManager();
				Load();
			}
		}

		/// <summary>
		/// Drops only the instance; the static rescue data stays in memory, but saving, loading and
		/// timer updates stop until CreateInstance runs again.
		/// </summary>
		static public void DestroyInstance()
		{
			instance_ = null;
		}

		/// <summary>
		/// 救出情報.
		/// </summary>
		static public RescueInfoParam RescueInfo
		{
			get;
			private set;
		}

		/// <summary>
		/// 救出キャラのデータ.
		/// </summary>
		static public CharaCreateDataParam RescueCharaData
		{
			get
			{
				// Null when no rescue is present; HasRescue tests exactly this field.
				return RescueInfo.RescueCharaData;
			}
		}
		/// <summary>
		/// 救出キャラのデータ.
		/// </summary>
		static private List<CharaCreateDataParam> RescueCharaDataStandbyQueue
		{
			// Candidates waiting to become the rescue; InitializeRescue takes them from index 0,
			// and both add paths keep the count at most STANDBY_NUM (8).
			get;
			set;
		}

		/// <summary>
		/// 救出キャラのデータ.
		/// </summary>
		static private List<string> RescueCharaDataStandbyHistory
		{
			// Parse ids queued recently, oldest first, at most STANDBY_HISTORY_NUM (16);
			// AddRescueCharaDataStandbyQueue refuses any id listed here.
			get;
			set;
		}
		/// <summary>
		/// 救出キャラのデータ.
		/// </summary>
		static private List<int> RescueCharaDataStandbyPresetHistory
		{
			// Preset indexes queued recently, at most 16; ToCompleteRescueCharaDataStandbyQueue
			// skips these when it refills the queue.
			get;
			set;
		}

		/// <summary>
		/// 次の救出キャラの出現ステージはこのステージIdx.
		/// </summary>
		static public int WillRescueStageIdx = -1;

		/// <summary>
		/// 救出が有効かどうか.
		/// </summary>
		static public bool CanActiveRescue
		{
			get
			{
				// True from stage index 6 on; this is separate from IsActiveRescue, which the
				// timers and the appear check use.
				return (SaveDataManager.PlayData.CurrentStageIdx >= RESCUE_ENABLE_STAGE_IDX);
			}
		}

		/// <summary>
		/// 救出が有効かどうか.
		/// </summary>
		static public bool IsActiveRescue
		{
			get
			{
				// Depends on a tutorial flag, not on stage progress; both timer updates and
				// CanRescueAppear check it.
				return SaveDataManager.instance_.IsTutorialFlag(SaveDataManager.SAVE_TUTORIAL_FLAG.PC_RESCUE);
			}
		}

		/// <summary>
		/// 救出キャラがいるかどうか.
		/// </summary>
		static public bool HasRescue
		{
			get
			{
				return (RescueInfo.RescueCharaData != null);
			}
		}

		/// <summary>
		/// 救出リクエストがあるかどうか.
		/// </summary>
		static public bool HasRescueRequest
		{
			get
			{
				return RescueInfo.HasRescueRequest;
			}
		}

		/// <summary>
		/// 救援が出現するまでの時間があるかどうか.
		/// </summary>
		static public bool HasRestAppareTime
		{
			get
			{
				// RestAppearTick counts down in DateTime ticks (100 ns each); any positive amount
				// left blocks an appearance that is not forced.
				return (RescueInfo.RestAppearTick > 0);
			}
		}
		/// <summary>
		/// 救出が出現するまでの時間の残りステージがあるかどうか.
		/// </summary>
		static public bool HasRestAppareStage
		{
			get
			{
				return (RescueInfo.AppearClearStageIdxes.Count < 0);
			}
		}

		/// <summary>
		/// 救援がいなくなるまでの時間があるかどうか.
		/// </summary>
		static public bool HasRescueTime
		{
			get
			{
				// While this is positive, CanRescueFinish refuses to finish the rescue.
				return (RescueInfo.RestRescueTick > 0);
			}
		}
		static public bool IsRescueStageIdx(int stage_idx)
		{
			return (RescueInfo.RescueStageIdx == stage_idx);
		}

		/// <summary>
		/// 救援が出現する条件のステージ数.
		/// </summary>
		static public int AppareStageCount
		{
			get
			{
				return RescueInfo.AppearClearStageIdxes.Count;
			}
		}

		/// <summary>
		/// 救出の出現するまでのステージ数取得用.
		/// </summary>
		static public int AppareStageNum
		{
			get
			{
				return APPEAR_STAGE_NUM;
			}
		}

		/// <summary>
		/// 救出するステージIdx.
		/// </summary>
		static public int RescueStageIdx
		{
			get
			{
				return RescueInfo.RescueStageIdx;
			}
		}

		/// <summary>
		/// 救援出現までのまでの文字列.
		/// </summary>
		static public string RestAppearTimeText
		{
			get
			{
				return rest_appear_time_str_;
			}
		}

		/// <summary>
		/// 救援がいなくなるまでの文字列.
		/// </summary>
		static public string RestRescueTimeText
		{
			get
			{
				return rest_rescue_time_str_;
			}
		}

		/// <summary>
		/// 救援出現までの時間.
		/// </summary>
		static public DateTime RestAppearTime
		{
			get;
			private set;
		}

		/// <summary>
		/// 救援がいなくなるまでの時間.
		/// </summary>
		static public DateTime RestRescueTime
		{
			get;
			private set;
		}

		/// <summary>
		/// 救出キャラの画像.
		/// </summary>
		static public Sprite RescueCharaSprite
		{
			get;
			private set;
		}

		/// <summary>
		/// 時間表記の反映.
		/// </summary>
		static private void ApplyTimeString()
		{
			// Rebuilds both countdown strings from the tick counts; Reset and Load call it so the
			// text matches the timers they set.
			rest_rescue_time_str_ = Util.ToHourMinuteSecondString(new TimeSpan(RescueInfo.RestRescueTick), rest_rescue_time_sb_);
			rest_appear_time_str_ = Util.ToHourMinuteSecondString(new TimeSpan(RescueInfo.RestAppearTick), rest_appear_time_sb_);
		}

		static public void Reset()
		{
			// Replaces every part of the state with empty defaults; Load calls this before
			// parsing, so a part missing from the file keeps these defaults.
			RescueInfo = new RescueInfoParam();
			RescueCharaDataStandbyQueue = new List<CharaCreateDataParam>();
			RescueCharaDataStandbyHistory = new List<string>();
			RescueCharaDataStandbyPresetHistory = new List<int>();
			ApplyTimeString();
			RestAppearTime = new DateTime();
			RestRescueTime = new DateTime();
		}

		/// <summary>
		/// 保存.
		/// </summary>
		static public bool Save()
		{
			// Returns false and writes nothing when there is no instance or when
			// CheckStorageEmpty(true) returns false.
			if (instance_ == null)
			{
				return false;
			}
			if (SaveDataManager.CheckStorageEmpty(true) == false)
			{
				return false;
			}


			JsonData json = new JsonData();
			// Each part is turned into its own JSON string and stored as a string value, so Load
			// parses twice: the outer object first, then each part's string.
			json["RescueInfo"] = LitJson.JsonMapper.ToJson(RescueInfo);
			json["RescueCharaDataStandbyQueue"] = LitJson.JsonMapper.ToJson(RescueCharaDataStandbyQueue);
			json["RescueCharaDataStandbyHistory"] = LitJson.JsonMapper.ToJson(RescueCharaDataStandbyHistory);
			json["RescueCharaDataStandbyPresetHistory"] = LitJson.JsonMapper.ToJson(RescueCharaDataStandbyPresetHistory);
			// Load builds the same path from the same fixed key, so the file name must change in
			// both places together.
			string path = SaveDataManager.BASE_PATH + "/" + Util.StringToUInt32("RescueDatas") + ".bin";
			string json_str = LitJson.JsonMapper.ToJson(json);
			Util.Log("RescueDatas Save=" + json_str);
			// Load passes the same Util.GetStrRand() argument, so the two calls must stay in step
			// for the file to read back.
			Cryptography.Save(path, Util.GetStrRand(), json_str);
			SaveDataManager.Save(false, false);
			return true;
		}

		/// <summary>
		/// 読み込み.
		/// </summary>
		static public void Load()
		{
			if (instance_ == null)
			{
				return;
			}

			string path = SaveDataManager.BASE_PATH + "/" + Util.StringToUInt32("RescueDatas") + ".bin";
			string json_str = Cryptography.Load(
				path
				, Util.GetStrRand()
			);
			// When Cryptography.Load gives an empty string, the Reset defaults stay and only the
			// checks below run.
			Reset();
			if (json_str != string.Empty)
			{
				Util.Log("RescueDatas Load=" + json_str);
				JsonData json = LitJson.JsonMapper.ToObject<JsonData>(json_str);
				if(json.HasKey("RescueInfo") == true)
				{
					// Each key is checked on its own, so a file lacking one part still restores
					// the others.
					RescueInfo = LitJson.JsonMapper.ToObject<RescueInfoParam>(json["RescueInfo"].ToString());
					ApplyTimeString();
				}
				if (json.HasKey("RescueCharaDataStandbyQueue") == true)
				{
					RescueCharaDataStandbyQueue = LitJson.JsonMapper.ToObject<List<CharaCreateDataParam>>(json["RescueCharaDataStandbyQueue"].ToString());
				}
				if (json.HasKey("RescueCharaDataStandbyHistory") == true)
				{
					RescueCharaDataStandbyHistory = LitJson.JsonMapper.ToObject<List<string>>(json["RescueCharaDataStandbyHistory"].ToString());
				}
				if (json.HasKey("RescueCharaDataStandbyPresetHistory") == true)
				{
					RescueCharaDataStandbyPresetHistory = LitJson.JsonMapper.ToObject<List<int>>(json["RescueCharaDataStandbyPresetHistory"].ToString());
				}
			}

			// The sprite is not saved, so it is rebuilt from the loaded character data.
			if (HasRescue == true)
			{
				LoadRescueCharaSprete();
			}

			if(RescueInfo.MainGamePlaying == true)
			{//ゲーム中に強制終了をして、起動した際はミスしたとみなす
				// FailureRescue goes through FinalizeRescue, which saves, so the cleared state is
				// written at once.
				FailureRescue();
			}
		}

		/// <summary>
		/// 更新.
		/// </summary>
		static public void Update()
		{
			if (instance_ == null)
			{
				return;
			}

			// Both updates run on every call; each keeps its own processed tick and acts only once
			// a full second has passed since that tick.
			TimeUpdate();
			TimeUpdateForce();
		}

		/// <summary>
		/// 時間経過により救援情報の更新.
		/// </summary>
		static private void TimeUpdate()
		{
			// The first call only stores the time; later calls measure the time passed since it.
			DateTime now = DateTime.Now;
			if (RescueInfo.TimerProcessedTick == 0)
			{
				RescueInfo.TimerProcessedTick = now.Ticks;
				return;
			}
			// When the clock is at or behind the stored tick, nothing is done and the tick is not
			// moved back, so counting resumes only once the clock passes it again.
			if (RescueInfo.TimerProcessedTick >= now.Ticks)
			{

				return;
			}
			long deltaTimeMSec = Util.TimeTickToMilliSeconds(now.Ticks - RescueInfo.TimerProcessedTick);
			// Under one second the stored tick stays as it is, so short frames add up to a whole
			// second rather than being lost.
			if (deltaTimeMSec < 1000)
			{
				return;
			}
			long deltaTimeTick = now.Ticks - RescueInfo.TimerProcessedTick;

			if (IsActiveRescue == true)//救援情報が有効
			{
				//救援出現までの時間経過
				bool willAppareRescue = false;
				if (HasRescue == true)//救援がいる
				{
					if (RescueInfo.RestRescueTick <= 0)
					{//救援終了は強制更新で取る
						willAppareRescue = true;
					}
				}

				if (HasRescue == false || willAppareRescue == true)//救援がいない　または　(残りいる時間がない＝出現させることが出来る)
				{
					long appearTick = RescueInfo.RestAppearTick;
					if (RescueInfo.RestAppearTick > 0)
					{
						// Clamps at zero: with 2 s left and a 5 s delta the remainder becomes 0,
						// not -3 s.
						if (appearTick < deltaTimeTick)
						{
							RescueInfo.RestAppearTick = 0;
							appearTick = RescueInfo.RestAppearTick;
							rest_appear_time_str_ = Util.ToHourMinuteSecondString(appearTick, rest_appear_time_sb_);
						}
						else
						{
							// The assignment inside the call stores the reduced tick and formats
							// it in the same step.
							rest_appear_time_str_ = Util.ToHourMinuteSecondString(RescueInfo.RestAppearTick = (appearTick - deltaTimeTick), rest_appear_time_sb_);
						}
					}
				}

				// Holds a length of time as DateTime ticks, not a clock time; for the three-hour
				// wait its Hour, Minute and Second read as the time left.
				RestAppearTime = new DateTime(RescueInfo.RestAppearTick);
			}

			// Updated even while the rescue is inactive, so time spent inactive is never counted
			// later.
			RescueInfo.TimerProcessedTick = now.Ticks;
		}

		static private void TimeUpdateForce()
		{
			DateTime now = DateTime.Now;
			// Unlike TimeUpdate, the first call stores the time and carries on; the delta is then
			// zero and the one-second check returns.
			if (RescueInfo.TimerProcessedForceTick == 0)
			{
				RescueInfo.TimerProcessedForceTick = now.Ticks;
			}
			// When the clock has moved backwards, the stored tick resets to now and the state is
			// saved, so the jump adds no time.
			if (RescueInfo.TimerProcessedForceTick > now.Ticks)
			{
				RescueInfo.TimerProcessedForceTick = now.Ticks;
				Save();
			}
			long deltaTimeMSec = Util.TimeTickToMilliSeconds(now.Ticks - RescueInfo.TimerProcessedForceTick);
			// As in TimeUpdate, under one second the stored tick is kept so short frames add up.
			if (deltaTimeMSec < 1000)
			{
				return;
			}
			long deltaTimeTick = now.Ticks - RescueInfo.TimerProcessedForceTick;

			
			if (IsActiveRescue == true)//救援情報が有効
			{
				//救援出現までの時間経過
				//救援がいなくなるまでの張本
				if (HasRescue == true)//救援がいる
				{
					long rescueTick = RescueInfo.RestRescueTick;
					if (RescueInfo.RestRescueTick > 0)
					{
						// The stay runs out within this delta and the overshoot comes off the
						// three-hour appear wait: with 10 s left and a 70 s delta, the wait
						// becomes REST_APPEAR_TIME minus 60 s.
						if (rescueTick < deltaTimeTick)
						{
							RescueInfo.RestAppearTick = REST_APPEAR_TIME.Ticks - (deltaTimeTick - rescueTick);
							// An overshoot longer than three hours clamps the appear wait at 0.
							if (RescueInfo.RestAppearTick < 0)
							{
								RescueInfo.RestAppearTick = 0;
								TimeSpan time_span = new TimeSpan(RescueInfo.RestAppearTick);
								rest_appear_time_str_ = Util.ToHourMinuteSecondString(time_span, rest_appear_time_sb_);
							}

							// The rescue is not cleared here: HasRescue stays true with no time
							// left, TimeUpdate then counts the appear wait down, and
							// CanRescueFinish starts returning true.
							RescueInfo.RestRescueTick = 0;
							rescueTick = RescueInfo.RestRescueTick;
							rest_rescue_time_str_ = Util.ToHourMinuteSecondString(rescueTick, rest_rescue_time_sb_);
						}
						else
						{
							long restTick = rescueTick - deltaTimeTick;
							RescueInfo.RestRescueTick = restTick;
							rest_rescue_time_str_ = Util.ToHourMinuteSecondString(restTick, rest_rescue_time_sb_);
						}
					}
				}

				// Same duration-as-DateTime form as RestAppearTime.
				RestRescueTime = new DateTime(RescueInfo.RestRescueTick);
			}

			// Moved on even while inactive, for the same reason as in TimeUpdate.
			RescueInfo.TimerProcessedForceTick = now.Ticks;
		}

		/// <summary>
		/// 救出キャラが出現できるかどうか.
		/// </summary>
		/// <returns><c>true</c>, if appear was caned, <c>false</c> otherwise.</returns>
		/// <param name="force">If set to <c>true</c> force.</param>
		static public bool CanRescueAppear(bool force = false)
		{
			// The rescue must be active and absent; when force is false, any appear time left or a
			// pending clear-stage condition also blocks it, and force skips only those two waits.
			if (instance_ == null)
			{
				return false;
			}
			//救出が有効か
			if (IsActiveRescue == false)
			{
				return false;
			}

			if (HasRescue == true)
			{
				return false;
			}

			if (force == false)
			{
				if (HasRestAppareTime == true)
				{
					return false;
				}
				if (HasRestAppareStage == true)
				{
					return false;
				}
			}


			return true;
		}

		/// <summary>
		/// 救出キャラが救出できるかどうか.
		/// </summary>
		/// <returns><c>true</c>, if appear was caned, <c>false</c> otherwise.</returns>
		static public bool CanRescueFinish()
		{
			// Finishing needs a present rescue whose stay has reached zero, which happens on the
			// expiry path of TimeUpdateForce.
			if (instance_ == null)
			{
				return false;
			}

			if (HasRescue == false)
			{
				return false;
			}

			if (HasRescueTime == true)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// 救出キャラの初期化.
		/// </summary>
		static private void InitializeRescue()
		{
			Util.Log("InitializeRescue.");

			// With an empty queue nothing changes, and HasRescue stays false.
			if(RescueCharaDataStandbyQueue.Count <= 0)
			{
				return;
			}

			// Uses a stage already chosen by ComputeRescueStageIdx if one is pending, and computes
			// one otherwise.
			if (WillRescueStageIdx < 0)
			{
				ComputeRescueStageIdx();
			}
			RescueInfo.HasRescueRequest = false;
			RescueInfo.RescueStageIdx = WillRescueStageIdx;
			// Starts the 24-hour stay and stops the appear wait, so only TimeUpdateForce runs a
			// countdown from here.
			RescueInfo.RestRescueTick = REST_RESCUE_TIME.Ticks;
			RescueInfo.RestAppearTick = 0;
			RescueInfo.AppearClearStageIdxes.Clear();
			// Takes and removes the queue head, so each queued character becomes the rescue at
			// most once.
			RescueInfo.RescueCharaData = RescueCharaDataStandbyQueue[0];
			RescueCharaDataStandbyQueue.RemoveAt(0);
			Util.Log("RescueCharaDataStandbyQueue=" + RescueCharaDataStandbyQueue.Count + ":" + LitJson.JsonMapper.ToJson(RescueCharaDataStandbyQueue));

			LoadRescueCharaSprete();
			// Clears the pending stage so the next rescue computes a new one, then saves the new
			// rescue.
			WillRescueStageIdx = -1;
			Save();
		}

		/// <summary>
		/// 救出キャラの作成画面をキャプチャして画像化.
		/// </summary>
		static private void LoadRescueCharaSprete()
		{
			// Called only once RescueCharaData is set, from Load when HasRescue is true and from
			// InitializeRescue.
			CharaCreateDataParam cc_data = RescueCharaData;
			string id = cc_data.ParseId;
			// A character with no parse id is matched to a preset by Param equality, and its cache
			// key becomes pre_ plus the four-digit index, so preset 3 gives pre_0003.
			if (string.IsNullOrEmpty(id) == true)
			{
				if (CharaCreateDataManager.GetPresetDataNum() == 0)
				{
					return;
				}

				int preset_index = -1;
				for (int i = 0; i < CharaCreateDataManager.GetPresetDataNum(); ++i)
				{
					if (CharaCreateDataManager.GetPresetData(i).Param == null)
					{
						continue;
					}
					if (CharaCreateDataManager.GetPresetData(i).Param.Equal(cc_data.Param) == true)
					{
						preset_index = i;
						break;
					}
				}
				// With no matching preset, the method returns before touching RescueCharaSprite.
				if (preset_index == -1)
				{
					return;
				}
				id = "pre_" + preset_index.ToString("D4");
			}
			// A cached icon is reused; otherwise the character is captured at 256 pixels and
			// cached under the same path for next time.
			Texture2D texture2d = CharaCreateUtil.LoadCacheTexture2D(CharaCreateUtil.GetDownloadCharaIconCachePath(id));
			if (texture2d == null)
			{
				Util.Log("RescueSprite/" + id + ":Cache Not Found...");
				texture2d = CharaCreateUtil.CaptureCreateChara(cc_data.Param, 256, CharaCreateUtil.CameraClearType.SolidColorAlpha);
				if (texture2d)
				{
					CharaCreateUtil.CacheTexture2D(CharaCreateUtil.GetDownloadCharaIconCachePath(id), texture2d);
					Util.Log("RescueSprite/" + id + ":Cache Created!!!");
				}
				else
				{
					Util.Log("RescueSprite/" + id + ":Cache Not Created...");
				}
			}
			else
			{
				Util.Log("RescueSprite/" + id + ":Cache Exist!!!");
			}
			// Cleared first, so a failed capture leaves null rather than the previous character's
			// sprite.
			RescueCharaSprite = null;
			if (texture2d)
			{
				// The 256 by 256 rect matches the capture size given to CaptureCreateChara, and
				// the pivot is the bottom-left corner.
				RescueCharaSprite = Sprite.Create(texture2d, new Rect(0, 0, 256, 256), new Vector2(0, 0));
				Util.Log("RescueSprite:Try Create!!!");
			}
			if (RescueCharaSprite != null)
			{
				Util.Log("RescueSprite:Created!!!");
			}
			else
			{
				Util.Log("RescueSprite:Not Created...");
			}
		}

		/// <summary>
		/// 救出キャラの終了処理.
		/// </summary>
		static private void FinalizeRescue()
		{
			// Reads RescueCharaData, so callers check HasRescue first; then it clears every rescue
			// field, starts the three-hour appear wait again and saves.
			string id = RescueInfo.RescueCharaData.ParseId;
			CharaCreateUtil.DeleteCharaCreateDownloadCache(id);

			RescueCharaSprite = null;
			RescueInfo.RescueCharaData = null;
			RescueInfo.HasRescueRequest = false;
			RescueInfo.RestRescueTick = 0;
			RescueInfo.RescueStageIdx = -1;
			RescueInfo.RestAppearTick = REST_APPEAR_TIME.Ticks;
			RescueInfo.AppearClearStageIdxes.Clear();
			// Clearing this flag stops the next Load from treating a restart as a forced exit
			// during play.
			RescueInfo.MainGamePlaying = false;
			GameManager.GameParam.SetRescueCharaData(null);
			Save();
		}

		/// <summary>
		/// 救出キャラの出現.
		/// </summary>
		/// <returns><c>true</c>, if rescue was appeared, <c>false</c> otherwise.</returns>
		/// <param name="force">If set to <c>true</c> force.</param>
		static public bool AppearRescue(bool force = false)
		{
			Util.Log("AppearRescue.");
			if (CanRescueAppear(force) == false)
			{
				return false;
			}

			InitializeRescue();
			Util.Log("Rescue:Appear/force=" + force + " StageIdx=" + RescueInfo.RescueStageIdx);

			return true;
		}

		/// <summary>
		/// 救出キャラの出現リクエスト.
		/// </summary>
		static public void RequestAppearRescue()
		{
			Util.Log("Rescue:RequestAppear");
			// Only sets the flag; it is written at the next Save and cleared when a rescue starts
			// or ends.
			RescueInfo.HasRescueRequest = true;
			return;
		}

		/// <summary>
		/// 救出キャラの救出.
		/// </summary>
		/// <returns><c>true</c>, if rescue was finished, <c>false</c> otherwise.</returns>
		static public bool FinishRescue()
		{
			// Unlike SuccessRescue and FailureRescue, finishing also needs the stay time to have
			// run out.
			if (CanRescueFinish() == false)
			{
				return false;
			}

			Util.Log("Rescue:Finish");
			FinalizeRescue();
			return true;
		}

		/// <summary>
		/// 救出キャラの成功.
		/// </summary>
		/// <returns><c>true</c>, if rescue was successed, <c>false</c> otherwise.</returns>
		static public bool SuccessRescue()
		{
			if (instance_ == null)
			{
				return false;
			}

			// Success ends a present rescue whatever stay time is left.
			if (HasRescue == false)
			{
				return false;
			}

			Util.Log("Rescue:Success");
			FinalizeRescue();
			RescueInfo.RestAppearTick = REST_APPEAR_TIME.Ticks;
			return true;
		}

		/// <summary>
		/// 救出キャラの失敗.
		/// </summary>
		/// <returns><c>true</c>, if rescue was failured, <c>false</c> otherwise.</returns>
		static public bool FailureRescue()
		{
			if (instance_ == null)
			{
				return false;
			}

			// Failure ends a present rescue whatever stay time is left.
			if (HasRescue == false)
			{
				return false;
			}

			Util.Log("Rescue:Failure");
			FinalizeRescue();
			return true;
		}

		/// <summary>
		/// 救出キャラの出現ステージの算出.
		/// </summary>
		/// <returns><c>true</c>, if appear stage was computed, <c>false</c> otherwise.</returns>
		static public int ComputeRescueStageIdx()
		{
			if (instance_ == null)
			{
				return -1;
			}

			// Stage 0 is never picked by either random search below.
			int[] exclude_set = new int[]{	//除外ステージ.
				0,
			};

			// Before stage 10 the rescue simply uses the current stage, with no search.
			if (SaveDataManager.CurrentStageIdx < 10)
			{
				WillRescueStageIdx = SaveDataManager.CurrentStageIdx;
				return WillRescueStageIdx;
			}

			// With UnlockStageLv 1 and PlayData.CurrentStageIdx 57: unlock is 100, min is 58 and
			// max is min(100, 60), which is 60, so stages 58 and 59 are tried, each kept only if
			// its rule is EnemyDestroy.
			int unlock_stage_idx = (SaveDataManager.UnlockStageLv + 1) * 50;
			int stage_min = Math.Min(SaveDataManager.PlayData.CurrentStageIdx + 1, GameManager.StageNum);
			//最大 : 次のレベルをクリアしたら登場できるステージ から 未クリアのステージ＋２ の範囲から探す。
			int stage_max = Math.Min(unlock_stage_idx, stage_min + 2);
			stage_max = Math.Min(stage_max, GameManager.StageNum);
			//すべてのステージ内の出現可能ステージを検索
			List<int> over_stage_array = new List<int>();
			Util.Log("ComputeRescueStageIdx:over_stage(idx)[" + stage_min + "-" + (stage_max - 1) + "]");
			for (int index = stage_min; index < stage_max; ++index)
			{
				//除外ステージ.
				if ( Array.IndexOf(exclude_set, index) >= 0 )
				{
					continue;
				}
				MainStageParam.RuleType rule = GameManager.instance_.GetStageParamRule((uint)index);
				if (rule != MainStageParam.RuleType.EnemyDestroy)
				{
					continue;
				}
				over_stage_array.Add(index);
				Util.Log("ComputeRescueStageIdx:over_stage_add(idx)=" + index);
			}
			//出現場所の決定
			if (over_stage_array.Count > 0)
			{//未解禁のステージがあるなら
				// An even pick among the candidates; with int arguments Random.Range leaves out
				// the upper bound.
				int over_stage_pos = UnityEngine.Random.Range(0, over_stage_array.Count);
				WillRescueStageIdx = over_stage_array[over_stage_pos];
				Util.Log("ComputeRescueStageIdx:over_stage(idx)=" + WillRescueStageIdx);
			}
			else
			{
				// With no candidate ahead, a cleared stage below PlayData.CurrentStageIdx - 1 is
				// drawn instead; a bound of 0 or less, or above StageNum, is replaced by a random
				// bound.
				int stage_max_pos = SaveDataManager.PlayData.CurrentStageIdx - 1;
				if(stage_max_pos <= 0 || stage_max_pos > GameManager.StageNum)
				{
					stage_max_pos = UnityEngine.Random.Range(0, GameManager.StageNum);
				}
				WillRescueStageIdx = -1;
				int count = 0;
				while (WillRescueStageIdx < 0)
				{
					//ユーザーのステージ内にある解放済みステージを選択
					int unlocked_stage = UnityEngine.Random.Range(0, stage_max_pos);
					// After 1000 draws with no EnemyDestroy stage found, stage 11 is used.
					if ( (++count) > 1000)
					{
						WillRescueStageIdx = 11;
						Util.Log("ComputeRescueStageIdx:unlocked_idx(over_cnt)=" + WillRescueStageIdx);
						break;
					}
					//除外ステージ.
					if ( Array.IndexOf(exclude_set, unlocked_stage) >= 0 )
					{
						continue;
					}
					MainStageParam.RuleType rule = GameManager.instance_.GetStageParamRule((uint)unlocked_stage);
					//ルールのチェック
					if (rule == MainStageParam.RuleType.EnemyDestroy)
					{//ノーマルステージ
						WillRescueStageIdx = unlocked_stage;
						Util.Log("ComputeRescueStageIdx:unlocked_idx=" + WillRescueStageIdx);
						break;
					}
				}
			}

			return WillRescueStageIdx;
		}

		/// <summary>
		/// 出現条件のステージクリアを追加.
		/// </summary>
		static public bool AddClearStage(uint clear_stage_idx)
		{
			// Counts only while no rescue is present and HasRestAppareStage is true; each index is
			// stored once, so clearing the same stage again returns false.
			if (instance_ == null)
			{
				return false;
			}

			//救援キャラがいたらなにもしない
			if (HasRescue == true)
			{
				return false;
			}
			//出現条件に必要なステージ数でなければ何もしない
			if (HasRestAppareStage == false)
			{
				return false;
			}

			if (RescueInfo.AppearClearStageIdxes.Contains(clear_stage_idx) == false)
			{
				RescueInfo.AppearClearStageIdxes.Add(clear_stage_idx);
				Util.Log("Rescue:AddClearStage=" + clear_stage_idx);

				return true;
			}
			return false;
		}

		/// <summary>
		/// ストック（待機キュー）に救出キャラデータを追加.
		/// </summary>
		/// <param name="add_list">待機キューに追加したいキャラクリエイト情報の配列.</param>
		/// <param name="list_clear">true で本来の待機キューを初期化後に add_list を追加.</param>
		/// <param name="is_from_friend">Whether add_list holds friends' slots; the queue takes both alike (a slot's FriendId tells).</param>
		static public void AddRescueCharaDataStandbyQueue(List<CharaCreateDataParam> add_list, bool list_clear = false, bool is_from_friend = false)
		{
			// list_clear empties only the queue; the history still blocks recently queued ids.
			if(list_clear == true)	//キューの初期化.
			{
				RescueCharaDataStandbyQueue.Clear();
			}
			// Each candidate is checked in order, and a return inside the lambda only skips that
			// item: it is skipped when the queue is full, its id is already in the history or the
			// queue, its Param is missing or empty, or it matches one of the player's own
			// characters.
			add_list.ForEach
			(
				(CharaCreateDataParam c) =>
				{
					if (IsFullRescueCharaDataStandbyQueue() == true)	//待機キューあふれたら追加やめて次へ.
					{
						return;
					}

					if (RescueCharaDataStandbyHistory.Contains(c.ParseId) == true)	//最近のヒットしてたら次へ.
					{
						return;
					}

					if (RescueCharaDataStandbyQueue.Find
						(
							delegate(CharaCreateDataParam cc)
							{
								return cc.ParseId == c.ParseId;
							}
						) != null)	//待機キューにあったら次へ.
					{
						return;
					}

					if ((c.Param == null) || (c.Param.IsNull() == true))	//params が null などは次へ.
					{
						return;
					}

					for (int i = 0; i < CharaCreateDataManager.GetMyDataNum(); ++i)
					{
						CharaCreateDataParam my = CharaCreateDataManager.GetMyData(i);
						if (my == null)
						{
							continue;
						}
						if (c.ParseId == my.ParseId)
						{
							return;
						}
					}

					RescueCharaDataStandbyQueue.Add(c);	//キューに追加.
					// An accepted id goes into the history, so it is refused until 16 later
					// history entries push it out.
					AddRescueCharaDataStandbyHistory(c.ParseId);	//直近ヒスト追加.
				}
			);
		}

		/// <summary>
		/// ストック（待機キュー）がダウンロード不能な状態で対応組み込みセーブデータがあるならそこから補充.
		/// </summary>
		/// <param name="preset_list">プリセットデータのリスト.</param>
		static public void ToCompleteRescueCharaDataStandbyQueue(List<CharaCreateDataParam> preset_list)
		{
			// The refill runs only when the queue has room; the shuffle below runs either way.
			if (IsFullRescueCharaDataStandbyQueue() == false)	//キューあふれるまで.
			{
				//未取得プリセットデータ.
				List<int> not_got_presets = new List<int>();
				// The candidates are the preset indexes not in the recent preset history.
				for (int preset_index = 0; preset_index < preset_list.Count; ++preset_index)
				{//3週してからは最近ヒストだけでストックがキューあふれずに永遠ループしてしまうので、ストンコ補充用の半ランダム抽出
					if (RescueCharaDataStandbyPresetHistory.Contains(preset_index) == true)
					{
						continue;
					}
					//既に1週以上して取得済みになっている以外のプリセットを、未取得プリセットに追加
					not_got_presets.Add(preset_index);
				}

				//1週目なら既に1週分(8)以上はストックに追加されているので、その回数分以上の取得済みプリセットを作る
				List<int> got = new List<int>();
				// The surplus beyond the free room in the queue is drawn at random into got, so only
				// as many presets as the queue can hold remain to be added.
				int try_got_presets_num = Math.Max(0, not_got_presets.Count - (STANDBY_NUM - RescueCharaDataStandbyQueue.Count));
				// With 10 candidates and 3 queued there is room for 5, so 5 are drawn into got and
				// left out, and the other 5 are queued.
				for (int i = 0; i < try_got_presets_num; ++i)
				{
					int got_idx = UnityEngine.Random.Range(0, not_got_presets.Count);
					got.Add(not_got_presets[got_idx]);
					not_got_presets.RemoveAt(got_idx);
				}

				// When every preset is in the history, preset 0 is queued anyway, so a refill with
				// room always adds at least one.
				if (not_got_presets.Count <= 0)
				{//プリセットそのものが少なく、上記のランダム出現でストックに達していないなら、1個追加しておく
					not_got_presets.Add(0);
				}

				//未取得プリセットをストックに追加する
				not_got_presets.ForEach(delegate(int i)
				{
					// A queued preset goes into the preset history, which also adds one entry to
					// the id history.
					RescueCharaDataStandbyQueue.Add(preset_list[i]);	//キューに追加.
					AddRescueCharaDataStandbyPresetHistory(i);	//プリセットのインデックスを直近ヒスト追加.
				});
			}

			//キューをランダムに入れ替える
			List<CharaCreateDataParam> add_list = new List<CharaCreateDataParam>();
			// Moves entries at random into a new list until the old one is empty, so
			// InitializeRescue takes them from the front in random order.
			while(RescueCharaDataStandbyQueue.Count > 0)
			{
				int out_index = UnityEngine.Random.Range(0, RescueCharaDataStandbyQueue.Count);
				add_list.Add(RescueCharaDataStandbyQueue[out_index]);
				RescueCharaDataStandbyQueue.RemoveAt(out_index);
			}

			RescueCharaDataStandbyQueue = add_list;

			Util.Log("RescueCharaDataStandbyQueue=" + RescueCharaDataStandbyQueue.Count + ":" + LitJson.JsonMapper.ToJson(RescueCharaDataStandbyQueue));
		}

		static private void AddRescueCharaDataStandbyHistory(string id)
		{
			// Appends and then drops the oldest entry, keeping at most 16 in the order they came.
			RescueCharaDataStandbyHistory.Add(id);

			if (RescueCharaDataStandbyHistory.Count > STANDBY_HISTORY_NUM)
			{
				RescueCharaDataStandbyHistory.RemoveAt(0);
			}
		}

		static private void AddRescueCharaDataStandbyPresetHistory(int preset_index)
		{
			RescueCharaDataStandbyPresetHistory.Add(preset_index);

			if (RescueCharaDataStandbyPresetHistory.Count > STANDBY_PRESET_HISTORY_NUM)
			{
				RescueCharaDataStandbyPresetHistory.RemoveAt(0);
			}

			// Every preset addition also moves the id history on by one entry, so queued ids age
			// out sooner.
			AddRescueCharaDataStandbyHistory(string.Empty);
		}

		/// <summary>
		/// 待機キューが溢れているかどうか.
		/// </summary>
		static public bool IsFullRescueCharaDataStandbyQueue()
		{
			// Full at STANDBY_NUM (8) or more.
			if (RescueCharaDataStandbyQueue.Count < STANDBY_NUM)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// 待機キューが空かどうか.
		/// </summary>
		static public bool IsEmptyRescueCharaDataStandbyQueue()
		{
			if (RescueCharaDataStandbyQueue.Count > 0)
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// 待機キューの更新中かどうか.
		/// </summary>
		static bool RefreshingRescueCharaDataStandbyQueue = false;

		/// <summary>
		/// 待機キューの更新.
		/// </summary>
		static public void RefreshRescueCharaDataStandbyQueue()
		{
			// Stops a second load from starting while one is running; the flag is cleared only
			// when LoadRescueCharaCreateData calls the callback, and it is not saved.
			if (RefreshingRescueCharaDataStandbyQueue == true)
			{
				return;
			}
			RefreshingRescueCharaDataStandbyQueue = true;
			CharaCreateDataManager.LoadRescueCharaCreateData(delegate()
			{
				RefreshingRescueCharaDataStandbyQueue = false;
			});
		}
	}
}
