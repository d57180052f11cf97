/*
 * Records one diamond change. The constructor gives the label's price a sign twice, once from the
 * PriceInfo passed in and once from PriceManager's table. It also stores both diamond balances and
 * the local and UTC times at that moment. DiamondLog keeps these entries in a list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace app
{
	public class DiamondLogItem
	{
		public DateTime date = new DateTime();
		public DateTime date_utc = new DateTime();						// UTC 時刻
		public UInt32 label = 0x00;										// LABEL_IDを流用
		public Int32 value_memory = 0;									// 差分値を格納（メモリ・プラスマイナス付き、「Calcの値」は捨てる）
		public Int32 value_file = 0;									// 差分値を格納（ファイル・プラスマイナス付き、「Calcの値」は捨てる）
		public bool pay = false;										// 課金用であれば true
		public UInt32 diamond_free = 0;									// この瞬間の無償ダイヤの値、記録
		public UInt32 diamond_pay = 0;									// この瞬間の有償ダイヤの値、記録
		public string receipt_id = null;								// レシートIDがある奴ははじく（巻き戻し対応）
		public string receipt_data = null;                              // レシートデータ

		public DiamondLogItem(
			UInt32 label,
			PriceManager.PriceInfo info_file,
			Boolean pay,
			string receipt_id,
			string receipt_data
		)
		{
			PriceManager.PriceInfo info_mem = PriceManager.GetPriceInfo(label);
			this.date = DateTime.Now;
			this.date_utc = DateTime.Now.ToUniversalTime();
			this.label = label;
			if (info_file != null)
			{
				// A Calc of 1 keeps the value positive and any other Calc negates it, so value 50
				// with Calc 2 stores -50; a null info leaves 0.
				this.value_file = (info_file.Calc == 1) ? info_file.value : -info_file.value;
			}
			if (info_mem != null)
			{
				this.value_memory = (info_mem.Calc == 1) ? info_mem.value : -info_mem.value;
			}
			this.pay = pay;
			this.receipt_id = receipt_id;
			this.receipt_data = receipt_data;
			this.diamond_free = SaveDataManager.PlayData.DiamondFree;
			this.diamond_pay = SaveDataManager.PlayData.DiamondPay;
		}

		/// <summary>
		/// Leaves every field at its default.
		/// </summary>
		public DiamondLogItem()
		{
		}
	};

	public class DiamondLog
	{
		public List<DiamondLogItem> logs_ = new List<DiamondLogItem>();
	}
}
