/*
 * Shows the player's diamond count and eases it toward the diamonds left after the chosen boost
 * items are paid for in diamonds. UseBoostItem refuses a choice whose diamond total would exceed
 * the saved diamonds; otherwise it stores the new total. Update subtracts that total from the
 * saved count each frame to get the target. When the object is re-enabled, OnEnable snaps the
 * display straight to the saved count rather than animating from the value it had when disabled.
 */
using UnityEngine;


namespace app {
//----------------------------------------------------------------------------------

public class DiamondUI : MonoBehaviour {

	//----------------------------------------

	private NumberText	number_text_ = null;
	private int			disp_diamond_ = -1;
	private int			old_disp_diamond_ = -1;
	private int			aim_diamond_ = -1;
	private int			total_boost_price_ = 0;
	private bool[]		use_boost_item_ = new bool[ (int)BoostItemID.NUM ];

	// 使用可能なダイヤの数.
	public int UsableDiamondNum {
		get { return aim_diamond_; }
	}

	//----------------------------------------

	// ブーストアイテムのダイヤ総コストを計算する.
	public int CalcTotalBoostPrice()
	{
		int total_price = 0;
		for( int i=0; i<(int)BoostItemID.NUM; ++i )
		{
			PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo( GameParameter.BOOST_ITEM_PRICE_LABELS[i] );
			// Only diamond-priced items add to the total.
			if( price_info.IsDiamond && use_boost_item_[i] ) {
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

		// 使用ダイヤの総額が、現在の所持ダイヤを超えてないかチェック.
		int total_boost_price = CalcTotalBoostPrice();
		// Turning an item on that pushes the total past the saved diamonds is undone, and the
		// state still in force is returned. CanUseBoostItem compares against aim_diamond_, which
		// already has the chosen items subtracted.
		if( SaveDataManager.instance_.GetDiamond() < total_boost_price ) {
			// 増やした場合はアウト.
			use_boost_item_[ (int)boost_item_id ] = prev_use;
			return( prev_use );
		}

		// 総使用額を更新.
		total_boost_price_ = total_boost_price;
		aim_diamond_ = ( SaveDataManager.instance_.GetDiamond() - total_boost_price_ );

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

		// ダイヤじゃなければ.
		if( !price_info.IsDiamond ) {
			// 使用する事は出来ない.
			return( false );
		}

		// 値段以下のダイヤを持っていなければ.
		if( price_info.Value > UsableDiamondNum ) {
			// 使用する事は出来ない.
			return( false );
		}

		return( true );
	}

	//----------------------------------------

	void ApplyDiamond( int disp_num ) {
		number_text_.Value = disp_num;
		old_disp_diamond_ = disp_num;
	}

	//----------------------------------------------------------------
	void Start() {

		// ノード探す.
		number_text_ = this.GetComponentInChildren< NumberText >();

		// 値を設定.
		aim_diamond_ = disp_diamond_ = SaveDataManager.instance_.GetDiamond();
		ApplyDiamond( disp_diamond_ );
	}

	//----------------------------------------------------------------
	void OnEnable() {
		// コンポーネント取得前に呼ばれそうなので、防いでおく.
		if( number_text_ != null ) {
			// On first activation Unity calls OnEnable before Start, while number_text_ is still
			// null, so Start does the snap then. The target set here ignores chosen boosts until
			// the next Update recomputes it.
			aim_diamond_ = disp_diamond_ = SaveDataManager.instance_.GetDiamond();
			ApplyDiamond( disp_diamond_ );
		}
	}

	//----------------------------------------------------------------
	// ちょっとずつ加算・減算させるようにして、綺麗に見せる！
	void Update() {

		// 目的の値を計算する.
		aim_diamond_ = ( SaveDataManager.instance_.GetDiamond() - total_boost_price_ );

		// 加算が必要なら加算する.
		if( aim_diamond_ != disp_diamond_ ) {

			// 差分.
			int diff = ( aim_diamond_ - disp_diamond_ );
			// Each step is a fifth of the gap, rounded away from zero, so it moves at least 1. A
			// gap of 50 steps by 10, and a gap of -4 steps by floor(-0.8) = -1.
			if( diff < 0 ) {
				// 切り捨てる.
				diff = Mathf.FloorToInt( diff * 0.2f );
			} else {
				// 切り上げる.
				diff = Mathf.CeilToInt( diff * 0.2f );
			}

			disp_diamond_ += diff;
		}

		// 表示更新が必要なら表示する.
		if( old_disp_diamond_ != disp_diamond_ ) {
			ApplyDiamond( disp_diamond_ );
		}
	}
}

//----------------------------------------------------------------------------------

} // namespace app {
