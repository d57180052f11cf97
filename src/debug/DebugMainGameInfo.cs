using System.Text;
using UnityEngine;
using UnityEngine.UI;
using app.main;

namespace app.debug
{
	public class DebugMainGameInfo : UnityEngine.MonoBehaviour
	{
		#region 定数
		/// <summary>
		/// 表示メッセージの種類
		/// </summary>
		private enum DrawMessageKind
		{
			WaveRank,		// Wave評価
			FlicCount,		// 次の評価までに必要なフリック回数
			FeverDropPer,	// フィーバー発生率
			CoinFlag,		// コイン出現フラグ
			PigFlag,		// ブタ貯金箱フラグ

			StageClearScore1,
			StageClearScore2,
			StageClearScore3,

			Max
		}

		private static readonly string[] BASE_TEXT =
		{
			"現在のWave評価：",
			"次の評価まで：",
			"フィーバー出現率：",
			"コイン出現まで：",
			"豚貯金箱出現まで：",

			"目標スコア☆1：",
			"目標スコア☆2：",
			"目標スコア☆3：",
		};
		#endregion

		/// <summary>
		/// ウィンドウ背景パネル
		/// </summary>
		private UnityEngine.UI.Image base_panel_;
		/// <summary>
		/// テキスト表示
		/// </summary>
		[SerializeField] private UnityEngine.UI.Text draw_text_;

		private static readonly int KIND_MESSAGE_MAX = 32;
		private static readonly int STRING_BUILDER_MAX = KIND_MESSAGE_MAX * (int)DrawMessageKind.Max;
		private StringBuilder sb_ = new StringBuilder(string.Empty.PadRight(STRING_BUILDER_MAX, ' '), STRING_BUILDER_MAX);

		private int tmp_next_flic_count_ = -1;

		/// <summary>
		/// 開始処理.
		/// </summary>
		private void Awake()
		{
			base_panel_ = GetComponent<UnityEngine.UI.Image>();

			// 改行
			for (int i = KIND_MESSAGE_MAX; i <= STRING_BUILDER_MAX; i += KIND_MESSAGE_MAX)
			{
				sb_[i - 1] = '\n';
			}

			for (int i = 0; i < (int)DrawMessageKind.Max; ++i)
			{
				int buf_index = KIND_MESSAGE_MAX * i;
				StringToStringBuffer(BASE_TEXT[i], buf_index);
			}
		}

		/// <summary>
		/// 開始処理 part2
		/// </summary>
		void Start()
		{
			Initialize();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			for (int i = 0; i < (int)DrawMessageKind.Max; ++i)
			{
				ChangeText((DrawMessageKind)i);
			}

			MainGameScene.Rule.end_wave_event_ += EventEndWave;

			MainGameScene.AddInitializeEvent(EventEndWave);
		}

		private void EventEndWave()
		{
			ChangeText(DrawMessageKind.CoinFlag);
			ChangeText(DrawMessageKind.PigFlag);
			ChangeText(DrawMessageKind.WaveRank);
			ChangeText(DrawMessageKind.FlicCount);
			ChangeText(DrawMessageKind.FeverDropPer);
		}

		private void Update()
		{

#if true
			// 一応スタックされている分を現在のウェーブスコアから引いて複数様の時の処理に対応
			int wave_tmp = MainGameScene.Rule.ppuck_shot_counter_;
			if (MainGameScene.Rule.EndWaveParams.Count > 0)
			{
				wave_tmp -= MainGameScene.Rule.EndWaveParams[0].total_flic_count_;
			}

			if (tmp_next_flic_count_ != wave_tmp)
			{
				ChangeText(DrawMessageKind.WaveRank);
				ChangeText(DrawMessageKind.FlicCount);
			}
#endif
		}

		/// <summary>
		/// メッセージ変更
		/// </summary>
		/// <param name="kind">表示メッセージの種類</param>
		private void ChangeText(DrawMessageKind kind)
		{
			int start_buf = KIND_MESSAGE_MAX * (int)kind + BASE_TEXT[(int)kind].Length;
			string text = string.Empty;
			switch (kind)
			{
				case DrawMessageKind.CoinFlag:
					text = SaveDataManager.PlayData.GetScoreCoinFlagCount() + "/" + MainGameSettings.Rule.gimmick_coin_spawn_stage_count;
					break;
				case DrawMessageKind.PigFlag:
					text = SaveDataManager.PlayData.GetScorePigFlagCount() + "/" + MainGameSettings.Rule.gimmick_pig_spawn_stage_count;
					break;
				case DrawMessageKind.WaveRank:
					{
						var wave = MainGameScene.Rule.GetPlayWave();
						if (wave == null) { break; }
						int clear_flic_count = wave.ExcellentFlicCount;	// エクサレント評価のフリック回数

						// 一応スタックされている分を現在のウェーブスコアから引いて複数様の時の処理に対応
						int wave_tmp = MainGameScene.Rule.ppuck_shot_counter_;
						if (MainGameScene.Rule.EndWaveParams.Count > 0)
						{
							wave_tmp -= MainGameScene.Rule.EndWaveParams[MainGameScene.Rule.target_wave_ - 1].total_flic_count_;
						}

						if (wave_tmp <= clear_flic_count)
						{
							text = app.main.MainRule.EndWaveParam.EndRank.Excellent.ToString();
						}
						else if (wave_tmp <= clear_flic_count + MainGameSettings.Rule.wave_end_rank_great)
						{
							text = app.main.MainRule.EndWaveParam.EndRank.Great.ToString();
						}
						else if (wave_tmp <= clear_flic_count + MainGameSettings.Rule.wave_end_rank_good)
						{
							text = app.main.MainRule.EndWaveParam.EndRank.Nice.ToString();
						}
						else
						{
							text = string.Empty;
						}
					}
					break;
				case DrawMessageKind.FlicCount:
					{
						var wave = MainGameScene.Rule.GetPlayWave();
						if (wave == null) { break; }
						int clear_flic_count = wave.ExcellentFlicCount;	// エクサレント評価のフリック回数

						// 一応スタックされている分を現在のウェーブスコアから引いて複数様の時の処理に対応
						int wave_tmp = MainGameScene.Rule.ppuck_shot_counter_;
						if (MainGameScene.Rule.EndWaveParams.Count > 0)
						{
							wave_tmp -= MainGameScene.Rule.EndWaveParams[MainGameScene.Rule.target_wave_ - 1].total_flic_count_;
						}

						var tmp = clear_flic_count - wave_tmp;
						text = tmp.ToString();

						tmp_next_flic_count_ = wave_tmp;
					}
					break;
				case DrawMessageKind.FeverDropPer:
					{
						float per = MainGameScene.Rule.fever_rate_;
						int per_i = (int)(per * 100);
						text = per_i.ToString();
					}
					break;

				case DrawMessageKind.StageClearScore1: text = MainGameScene.StageParam.score_1_.ToString(); break;
				case DrawMessageKind.StageClearScore2: text = MainGameScene.StageParam.score_2_.ToString(); break;
				case DrawMessageKind.StageClearScore3: text = MainGameScene.StageParam.score_3_.ToString(); break;

			}
			StringToStringBuffer(text, start_buf);
			UpdateText();
		}

		/// <summary>
		/// テキスト更新
		/// </summary>
		private void UpdateText()
		{
			draw_text_.text = sb_.ToString();
		}

		/// <summary>
		/// StringをStringBufferに切り替えるよ！
		/// </summary>
		private void StringToStringBuffer(string text, int start_buf)
		{
			int text_length = text.Length;
			for (int i = 0; i < KIND_MESSAGE_MAX; ++i)
			{
				if (sb_[start_buf + i] == '\n')
				{
					break;
				}

				if (i < text_length)
				{
					sb_[start_buf + i] = text[i];
				}
				else
				{
					sb_[start_buf + i] = ' ';

				}
			}
		}
	}
}
