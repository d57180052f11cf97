/*
 * Holds a rescue-request state record: check-timer ticks, remaining tick counts, which cleared
 * stages have produced requests, the current request's stage and the rescued character's data.
 * LitJson is imported, and every member is a public get/set property.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace app
{
	internal class RescueInfoParam
	{
		/// <summary>
		/// Starts with an empty stage list instead of null, and with RescueStageIdx at -1, which no
		/// list index can equal.
		/// </summary>
		public RescueInfoParam()
		{
			AppearClearStageIdxes = new List<uint>();
			RescueStageIdx = -1;
		}
		
		
		// データチェックタイマーを処理した時刻(UTC)
		public long TimerProcessedTick { get; set; }
		// データチェックタイマーを処理した時刻(UTC)。次回からはこの時刻をもとに処理をする
		public long TimerProcessedForceTick { get; set; }

		// 次の救助依頼出現までの残り時間
		public long RestAppearTick { get; set; }

		// クリアしたことによって出現した救助依頼があるクリアステージ
		public List<uint> AppearClearStageIdxes { get; set; }

		// 現在、依頼が出現しているか
		public bool HasRescueRequest { get; set; }
		// 現在の救助依頼を受けてから終了までの残り時間
		public long RestRescueTick { get; set; }
		// 現在依頼が出現しているクリアステージ
		public int RescueStageIdx { get; set; }
		// 現在MainGameシーンで表示しているか
		public bool MainGamePlaying { get; set; }
		
		public CharaCreateDataParam RescueCharaData { get; set; }
	}
}
