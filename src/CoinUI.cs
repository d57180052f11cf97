/*
 * Shows the player's coin count and eases it toward the coins left after the chosen boost items
 * are paid for in coins. UseBoostItem and CalcTotalBoostPrice keep use_boost_item_ and
 * total_boost_price_ in step, and refuse a choice that would cost more than the saved coins.
 * Update subtracts that total from the saved coins each frame and moves the shown number toward
 * the result. Start must run first, since it finds the NumberText that ApplyCoin writes to.
 */
using UnityEngine;


namespace app {
//----------------------------------------------------------------------------------

public class CoinUI : MonoBehaviour {

	//----------------------------------------

	private NumberText	number_text_ = null;
	/// <summary>
	/// disp_coin_ is the value being animated, old_disp_coin_ is the last value written to the
	/// text, and aim_coin_ is the target; all three stay at -1 until Start sets them.
	/// </summary>
	private int			disp_coin_ = -1;
	private int			old_disp_coin_ = -1;
	private int			aim_coin_ = -1;
	private int			total_boost_price_ = 0;
	private bool[]		use_boost_item_ = new bool[ (int)BoostItemID.NUM ];

	// 使用可能なコインの数.
	public int UsableCoinNum {
		// Once Start or UseBoostItem has set it, this is saved coins minus the coin total of the
		// chosen boosts, so CanUseBoostItem's price check already counts earlier choices. It is -1
		// before then.
		get { return aim_coin_; }
	}


	//----------------------------------------

	void ApplyCoin( int disp_num ) {
		number_text_.Value = disp_num;
		old_disp_coin_ = disp_num;
	}

	//----------------------------------------

	// ブーストアイテムのコイン総コストを計算する.
	public int CalcTotalBoostPrice()
	{
		int total_price = 0;
		for( int i=0; i<(int)BoostItemID.NUM; ++i )
		{
			PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo( GameParameter.BOOST_ITEM_PRICE_LABELS[i] );
			if( price_info.IsCoin && use_boost_item_[i] ) {
				total_price += price_info.Value;
			}
		}

		return( total_price );
	}

	// ブーストアイテムを使うかどうかを切り替える.
	public bool UseBoostItem( BoostItemID boost_item_id, bool use )
	{
		// ブーストアイテムを使うかどうかを切り替える.
		bool prev_use = use_boost_item_[ (int)boost_item_id ];
		use_boost_item_[ (int)boost_item_id ] = use;

		// 使用コインの総額が、現在の所持コインを超えてないかチェック.
		int total_boost_price = CalcTotalBoostPrice();
		// The flag is set before the check, so turning an item on that pushes the total past the
		// saved coins is undone. The caller then gets back the state that stays in force.
		if( SaveDataManager.instance_.GetCoin() < total_boost_price ) {
			// 増やした場合はアウト.
			use_boost_item_[ (int)boost_item_id ] = prev_use;
			return( prev_use );
		}

		// 総使用額を更新.
		total_boost_price_ = total_boost_price;
		aim_coin_ = ( SaveDataManager.instance_.GetCoin() - total_boost_price_ );

		return( use );
	}

	// ブーストアイテムを使用するかどうか.
	public bool IsUseBoostItem( BoostItemID boost_item_id )
	{
		return( use_boost_item_[ (int)boost_item_id ] );
	}

	// ブーストアイテムを使用可能かどうか.
	public bool CanUseBoostItem( BoostItemID boost_item_id )
	{
		// 価格取得.
		PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(
			GameParameter.BOOST_ITEM_PRICE_LABELS[ (int)boost_item_id ]
		);

		// コインじゃなければ.
		if( !price_info.IsCoin ) {
			// 使用する事は出来ない.
			return( false );
		}

		// 値段以下のコインを持っていなければ.
		if( price_info.Value > UsableCoinNum ) {
			// 使用する事は出来ない.
			return( false );
		}

		return( true );
	}


	//----------------------------------------------------------------
	void Start() {

		// ノード探す.
		number_text_ = this.GetComponentInChildren< NumberText >();

		// 値を設定.
		aim_coin_ = disp_coin_ = SaveDataManager.instance_.GetCoin();
		ApplyCoin( disp_coin_ );
	}

	//----------------------------------------------------------------
	// ちょっとずつ加算・減算させるようにして、綺麗に見せる！
	void Update() {

		// 目的の値を計算する.
		aim_coin_ = ( SaveDataManager.instance_.GetCoin() - total_boost_price_ );

		// 加算が必要なら加算する.
		if( aim_coin_ != disp_coin_ ) {

			// 差分.
			int diff = ( aim_coin_ - disp_coin_ );
			// Each step is a fifth of the gap, rounded away from zero, so it moves at least 1 and
			// the count always arrives. Going from 0 toward 100 it shows 20, 36, 49 and so on; a
			// gap of -3 steps by floor(-0.6) = -1.
			if( diff < 0 ) {
				// 切り捨てる.
				diff = Mathf.FloorToInt( diff * 0.2f );
			} else {
				// 切り上げる.
				diff = Mathf.CeilToInt( diff * 0.2f );
			}

			disp_coin_ += diff;
		}

		// 表示更新が必要なら表示する.
		if( old_disp_coin_ != disp_coin_ ) {
			ApplyCoin( disp_coin_ );
		}

	}
}

//----------------------------------------------------------------------------------

} // namespace app {
