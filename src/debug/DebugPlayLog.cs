/*
 * Writes a text log of one play session under Application.temporaryCachePath/log. Initialize
 * registers InitializeEvent and EventEndScene with MainGameScene and opens the first file. Each
 * scene initialization opens a new file if none is open. Scene end writes the stage summary,
 * counters, boost items and per-wave results, then closes the file. A non-null sw_ means a file is
 * open; Write does nothing otherwise.
 */
using System;
using System.IO;
using UnityEngine;
using app.main;

namespace app.debug
{
	/// <summary>
	/// プレイのログを保存
	/// </summary>
	public class DebugPlayLog
	{
		StreamWriter sw_;

		public void Initialize()
		{
			app.main.MainGameScene.AddInitializeEvent(InitializeEvent);
			app.main.MainGameScene.AddEndSceneEvent(EventEndScene);

			CreateFile();
		}

		public void CreateFile()
		{
			// At most one file is open at a time; a second call keeps the current one.
			if (sw_ != null)
			{
				return;
			}

			string path = Application.temporaryCachePath + "/log";

			if(!File.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			// The name is a yyyy_MM_dd_HHmmss timestamp, then __login or __ plus the stage, then
			// .log; stage 12 ends in __12.log.
			path = path + "/play_log_" + DateTime.Now.ToString("yyyy_MM_dd_HHmmss");
			if (GameManager.GameParam.play_mode_ == GameParameter.PlayMode.LoginShot)
			{
				path += "__login";
			}
			else
			{
				path += "__" + GameManager.GameParam.play_stage_;
			}
			path += ".log";

			sw_ = new StreamWriter(path);
		}

		public void Release()
		{
			Save();
		}

		public void Write(string str)
		{
			if(sw_ == null)
			{
				return;
			}

			sw_.WriteLine(str);
		}

		public void Save()
		{
			if (sw_ != null)
			{
				sw_.Close();

				sw_ = null;
			}
		}

		private void InitializeEvent()
		{
			CreateFile();
		}

		private void EventEndScene()
		{
			if(sw_ == null)
			{
				return;
			}

			if (GameManager.GameParam == null)
			{
				return;
			}

			if (GameManager.GameParam.play_mode_ == GameParameter.PlayMode.LoginShot)
			{
				Write("■ログインショットモード");
			}

			Write("ステージ番号\t\t：" + app.GameManager.GameParam.play_stage_);
			Write("ステージ名\t\t：" + app.main.MainGameScene.StageParam.name);
			Write("ルール\t\t\t：" + app.main.MainGameScene.StageParam.Rule.ToString());
			Write("目標スコア\t\t：" + app.main.MainGameScene.StageParam.score_1_ + ", " + app.main.MainGameScene.StageParam.score_2_ + ", " + app.main.MainGameScene.StageParam.score_3_);
			Write("現在のスコア\t\t：" + app.main.MainGameScene.Score.score);
			Write("目標達成した？\t：" + !app.main.MainGameScene.IsFailure());
			Write("");

			Write("現在の状態\t\t：" + app.main.MainGameScene.NowState.ToString());
			Write("フィーバー回数\t：" + app.main.MainGameScene.Rule.fever_counter_);
			Write("敵を倒した数\t\t：" + app.main.MainGameScene.Rule.destroy_enemy_counter_);
			Write("敵を逃がした数\t：" + app.main.MainGameScene.Rule.escape_enemy_counter_);

			Write("");

			Write("パックを返した回数：" + app.main.MainGameScene.Rule.ppuck_shot_counter_);
			Write("打ち返した回数（アルマジロ含む）：" + app.main.MainGameScene.Rule.shot_counter_);
			Write("クリティカル回数\t：" + app.main.MainGameScene.Rule.critical_counter_);

			Write("");

			Write("タッチした回数\t：" + app.main.MainGameScene.Rule.touch_counter_);

			Write("フリックした回数\t：" + app.main.MainGameScene.Rule.touch_counter_);

			Write("ジャンプした回数\t：" + app.main.MainGameScene.Rule.jump_counter_);

			Write("");

			Write("■ブーストアイテム使用状況");
			for (int i = 0; i < (int)BoostItemID.NUM; ++i)
			{
				// Bit i of boost_item_bits_ marks item i as used; bits 5 (binary 101) print items
				// 0 and 2 as True.
				Write(((BoostItemID)i).ToString() + "：" + ((MainGameScene.Rule.boost_item_bits_ & (1 << i)) != 0));
			}

			Write("");

			Write("■各ウェーブ情報");
			// Walks the list from the end, so with Count 3, entry 2 is labeled Wave1 and entry 0
			// is labeled Wave3.
			for (int i = MainGameScene.Rule.EndWaveParams.Count - 1; i >= 0; --i)
			{
				app.main.MainRule.EndWaveParam end_param = MainGameScene.Rule.EndWaveParams[i];
				Write("--Wave" + (MainGameScene.Rule.EndWaveParams.Count - i));
				Write("ランク：" + end_param.end_rank_.ToString());
				// Integer division: a clear_time_ of 125 prints 2.
				Write("クリアタイム：" + (int)end_param.clear_time_ / 60 + "秒");
				Write("打ち返し回数：" + end_param.flic_count_);
				Write("");
			}

			// Closing here drops later Write calls until the next initialization event reopens a
			// file.
			Save();
		}
	}
}
