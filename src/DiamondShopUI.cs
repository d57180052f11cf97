/*
 * Diamond purchase panel. Opening starts the in-app billing service and closing stops it. The list
 * shows only when the version info allows currency sales and no forced close is set; otherwise a
 * closed message appears. Start builds one row per diamond pack, priced from the store's market
 * items when they exist and from the local price table when they don't. Refresh updates every row
 * and the Japanese-only notes, and Update calls it again whenever the saved diamond count changes.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using UnityEngine.UI;
using System.Collections.Generic;

namespace app {
//----------------------------------------------------------------------------------

public class DiamondShopUI : UiBehaviour {

	//----------------------------------------

	[SerializeField] private RectTransform			shop_list_node_prefab_ = null;
	[SerializeField] private RectTransform			shop_list_node_parent_ = null;
	[SerializeField] private RectTransform			base_window_ = null;
	[SerializeField] private RectTransform			closed_message_ = null;
	[SerializeField] private Button					text_low01_ = null;
	[SerializeField] private Button					text_low02_ = null;
	
	private uint									diamond_num_old_ = 0;

	private List< ShopItemNode > shop_item_nodes = new List<ShopItemNode>();


	//----------------------------------------
	public override void Open()
	{
		GameStoreManager.StartIABService();
		base.Open();

		bool is_close = true;
		// Both conditions must hold for the shop to open; if either fails, the closed message is
		// shown.
		if( Network.VersionInfo.CheckOpenCurrency() && !GameManager.DiamondShopCloseForce ) { is_close = false; }

		base_window_.gameObject.SetActive( !is_close );
		closed_message_.gameObject.SetActive( is_close );

		Refresh();
	}

	public override void Close()
	{
		base.Close();

		GameStoreManager.StopIABService();
	}

	/// <summary>
	/// Rows are appended without clearing the list or the parent, so each further call adds another
	/// full set.
	/// </summary>
	public void SetupItemList()
	{
		// アイテム一覧はストアから持ってくる.

		if( GameStoreManager.MarketItems != null )
		{
			Util.Log("DiamondShopUI::SetupItemList()/Exist MarketItems!!!");

			for (int i = 0; i < GameStoreAssets.CurrencypackDiamonds.Count; ++i)
			{
				GameStoreAssets.CurrencyPack iap = GameStoreAssets.CurrencypackDiamonds[i];
				string pid = iap.productId;

				// Packs the store did not return are left out, so there can be fewer rows than
				// entries in the pack table.
				if( !GameStoreManager.MarketItems.ContainsKey(pid) ) { continue; }

				GameStoreManager.MarketItem market_item = GameStoreManager.MarketItems[pid];

				RectTransform node_rt = (RectTransform)GameObject.Instantiate(shop_list_node_prefab_);
				node_rt.name = iap.itemId;
				node_rt.SetParent(shop_list_node_parent_, false);

				ShopItemNode shop_node = node_rt.GetComponent<ShopItemNode>();

				shop_node.item_id_ = iap.itemId;
				shop_node.item_num_.Value = iap.num;
				shop_node.price_.text = market_item.priceAndCurrency.ToString();

				// ボーナス分を表示させる？
				int bonus_num = GameStoreAssets.CurrencypackBonus[ shop_node.item_id_ ];
				// A bonus of 0 or less hides both the bonus label and the bonus number.
				shop_node.bonus_text_.gameObject.SetActive( bonus_num > 0 );
				shop_node.bonus_number_.gameObject.SetActive( bonus_num > 0 );
				shop_node.bonus_number_.Value = bonus_num;

				shop_item_nodes.Add( shop_node );
			}

		}else
		{
			// テスト用.

			Util.Log("DiamondShopUI::SetupItemList()/Not exist MarketItems...");

			// テスト用.
			foreach( var iap in GameStoreAssets.CurrencypackDiamonds )
			{
				RectTransform node_rt = (RectTransform)GameObject.Instantiate(shop_list_node_prefab_);
				node_rt.name = iap.itemId;
				node_rt.SetParent(shop_list_node_parent_, false);

				ShopItemNode shop_node = node_rt.GetComponent<ShopItemNode>();

				shop_node.item_id_ = iap.itemId;
				shop_node.item_num_.Value = iap.num;
				// Without store data, the price is the local table value shown with a yen sign.
				shop_node.price_.text = "￥" + iap.price.ToString();

				// ボーナス分を表示させる？
				int bonus_num = GameStoreAssets.CurrencypackBonus[ shop_node.item_id_ ];
				shop_node.bonus_text_.gameObject.SetActive( bonus_num > 0 );
				shop_node.bonus_number_.gameObject.SetActive( bonus_num > 0 );
				shop_node.bonus_number_.Value = bonus_num;

				shop_item_nodes.Add( shop_node );
			}
		}
	}


	public void Refresh()
	{
		foreach( ShopItemNode node in shop_item_nodes ) {
			node.Refresh();
		}

		// Recording the count here lets Update detect the next change.
		diamond_num_old_ = SaveDataManager.PlayData.Diamond;

		// 日本語の場合のみ
		if( TextManager.GetLanguage() == SystemLanguage.Japanese )
		{
			text_low01_.gameObject.SetActive( true );
			text_low02_.gameObject.SetActive( true );
		}else
		{
			text_low01_.gameObject.SetActive( false );
			text_low02_.gameObject.SetActive( false );
		}
	}

	//----------------------------------------
	void Start() {

		// ショップアイテムを生成.
		SetupItemList();

		// 値を設定.
		Refresh();
	}

	//----------------------------------------
	void Update() {
		// 表示更新が必要なら表示する.
		if( diamond_num_old_ != SaveDataManager.PlayData.Diamond ) {
			// Refresh runs only on frames where the saved diamond count differs from the last one
			// recorded.
			Refresh();
		}
	}
}
//----------------------------------------------------------------------------------

} // namespace app {
