/*
 * Holds the state of one play that GameManager owns a single copy of: play mode, stage index,
 * boost item flags, chosen player and character indices, plus an ad rate and URL set that can be
 * replaced from JSON. Initialize resets mode, stage and boost flags, while the character choices
 * and external values keep theirs. BuyBoostItem reads the coin and diamond UIs of whichever scene
 * is open, turns the chosen boosts on in GameManager.GameParam, subtracts coins and passes the
 * matching diamond price labels to save data.
 */
using LitJson;
using app.main;

namespace app
{
	/// <summary>
	/// リトライしない場合でもクリアするまではなくならないゲーム情報
	/// </summary>
	public class GameParameter 
	{
		public enum PlayMode{
			Battle,
			/// <summary>
			/// Normal shares Battle's value 0, so a comparison with either name matches the same
			/// mode.
			/// </summary>
			Normal = Battle, // the name MainGameScene reads for Battle
			LoginShot,
			None,
		}
		public PlayMode play_mode_ { get; private set; }
		public void SetPlayMode(PlayMode mode){
			this.play_mode_ = mode;
		}

		/// <summary>
		/// プレイ中のステージID
		/// </summary>
		public int play_stage_ { get; private set; }
		public void SetPlayStage(int stage_id){
			this.play_stage_ = stage_id;
		}

		/// <summary>
		/// ブーストアイテムの使用状態
		/// </summary>
		bool[] use_boost_item_ = new bool[(int)BoostItemID.num];
		/// <summary>
		/// The array has one slot per BoostItemID below num; Initialize clears every slot to false.
		/// </summary>
		public void SetBoostItem(BoostItemID id, bool enable) { use_boost_item_[(int)id] = enable; }
		public bool IsEnableBoostItem(BoostItemID id) { return use_boost_item_[(int)id]; }

		/// <summary>
		/// Indexed by PlayerID cast to int, with the random-choice label as the last entry.
		/// </summary>
		public static readonly string[] CHARA_NAME_LABELS = {
			"MSG_UI_NAME_CHARA_00", "MSG_UI_NAME_CHARA_01", "MSG_UI_NAME_CHARA_02", "MSG_UI_NAME_CHARA_03", "MSG_UI_NAME_CHARA_04",
			"MSG_UI_NAME_CHARA_05", "MSG_UI_NAME_CHARA_06", "MSG_UI_NAME_CHARA_07", "MSG_UI_NAME_CHARA_08", "MSG_UI_NAME_CHARA_09",
			"MSG_UI_NAME_CHARA_10", "MSG_UI_NAME_CHARA_11", "MSG_UI_NAME_CHARA_12", "MSG_UI_NAME_CHARA_13", "MSG_UI_NAME_CHARA_RANDOM",
		};

		/// <summary>
		/// Indexed by BoostItemID cast to int in BuyBoostItem; an entry of 0 is skipped there.
		/// </summary>
		public static readonly uint[] BOOST_ITEM_PRICE_LABELS = {
			3020141977u, 1936165294u, 4181140576u, 4051558707u, 3753369798u, 703179803u, 1472026540u, 861872016u
		};

		/// <summary>
		/// 序盤バリケード除去のプレイ回数
		/// </summary>
		public bool IsEnableBeginnerBarricade(){ return play_stage_ <= GetBeginnerBarricadeIdx(); }
		/// <summary>
		/// With a threshold of 1, IsEnableBeginnerBarricade is true for play_stage_ -1, 0 and 1 and
		/// false from 2 upward.
		/// </summary>
		public int GetBeginnerBarricadeIdx(){ return 1; }

		/// <summary>
		/// 使用プレイヤー
		/// </summary>
		PlayerID use_player_;
		public PlayerID UsePlayer{ get{ return use_player_; } }
		public void SetUsePlayer(PlayerID id){ use_player_ = id; }

		/// <summary>
		/// -1 means no created character is selected; the edit index below uses the same
		/// convention.
		/// </summary>
		int use_chara_create_index_ = -1;
		public int UseCharaCreateIndex{ get{return use_chara_create_index_;} } 
		public void SetCharaCreateIndex(int index){
			use_chara_create_index_ = index;
		}
		int edit_chara_create_index_ = -1;
		public int EditCharaCreateIndex{ get{return edit_chara_create_index_;} } 
		public void SetEditCharaCreateIndex(int index){
			edit_chara_create_index_ = index;
		}
		CharaCreateDataParam rescue_chara_data_ = null;
		public CharaCreateDataParam RescueCharaData{ get{return rescue_chara_data_;} } 
		public void SetRescueCharaData(CharaCreateDataParam rescue_chara_data){
			rescue_chara_data_ = rescue_chara_data;
		}

		/// <summary>
		/// 外部変数で制御する
		/// </summary>
		public class ExtParamAds{
			/// <summary>
			/// Zero until SetExtAdRate supplies a rate.
			/// </summary>
			public float show_rate = 0f;
		}
		ExtParamAds ext_param_ads_ = new ExtParamAds();
		public class ExtParamURLs{
			public string OFFICIAL_SITE_URL = "http://jp.game-site.example/";
			public string OFFICIAL_SITE_URL_US = "http://www.game-site.example/";
			public string USER_SUPPORT_URL = "http://jp.game-site.example/support/";
			public string USER_SUPPORT_URL_US = "http://www.game-site.example/support/";
			public string OFFICIAL_FACEBOOK_URL = "https://www.facebook.com/example.game.jp";
			public string OFFICIAL_FACEBOOK_URL_US = "https://www.facebook.com/example.game";
			public string OFFICIAL_TWITTER_URL = "https://twitter.com/example_game";
			public string COMPANY_URL = "https://www.developer.example/";
			public string USER_SUPPORT_MAIL = "support@game-site.example";
			public string STORE_PAGE_URL_ANDROID = "https://play.google.com/store/apps/details?id=com.example.game";
			public string STORE_PAGE_URL_US_ANDROID = "https://play.google.com/store/apps/details?id=com.example.game";
			public string STORE_PAGE_URL_iOS = "https://play.google.com/store/apps/details?id=com.example.game";
			public string STORE_PAGE_URL_US_iOS = "https://play.google.com/store/apps/details?id=com.example.game";
			public string STORE_PAGE_URL_OTHER = "https://play.google.com/store/apps/details?id=com.example.game";
			public string STORE_PAGE_URL_US_OTHER = "https://play.google.com/store/apps/details?id=com.example.game";
			public string FB_SHARE_PICS_BASE_URL = "https://data.game-site.example/";
		}
		/// <summary>
		/// Holds the built-in defaults until SetExtURLs overwrites them.
		/// </summary>
		ExtParamURLs ext_param_urls_ = new ExtParamURLs();

		public void SetExtAdRate(float rate){ ext_param_ads_.show_rate = rate; }
		public float GetExtAdRate(){ return ext_param_ads_.show_rate; }
		public ExtParamURLs GetURLs() { return ext_param_urls_; }
		public void SetExtURLs(JsonData json){
			// A null object leaves every URL unchanged; otherwise each field takes the string form
			// of its keyed entry.
			if(json == null){return;}

			ext_param_urls_.OFFICIAL_SITE_URL = json["official_site"].ToString();
			ext_param_urls_.OFFICIAL_SITE_URL_US = json["official_site_us"].ToString();
			ext_param_urls_.USER_SUPPORT_URL = json["user_support"].ToString();
			ext_param_urls_.USER_SUPPORT_URL_US = json["user_support_us"].ToString();
			ext_param_urls_.OFFICIAL_FACEBOOK_URL = json["official_facebook"].ToString();
			ext_param_urls_.OFFICIAL_FACEBOOK_URL_US = json["official_facebook_us"].ToString();
			ext_param_urls_.OFFICIAL_TWITTER_URL = json["official_twitter"].ToString();
			ext_param_urls_.COMPANY_URL = json["company"].ToString();
			ext_param_urls_.STORE_PAGE_URL_ANDROID = json["store_page_android"].ToString();
			ext_param_urls_.STORE_PAGE_URL_US_ANDROID = json["store_page_android_us"].ToString();
			ext_param_urls_.STORE_PAGE_URL_iOS = json["store_page_ios"].ToString();
			ext_param_urls_.STORE_PAGE_URL_US_iOS = json["store_page_ios_us"].ToString();
			ext_param_urls_.STORE_PAGE_URL_OTHER = json["store_page_other"].ToString();
			ext_param_urls_.STORE_PAGE_URL_US_OTHER = json["store_page_other_us"].ToString();
			ext_param_urls_.USER_SUPPORT_MAIL = json["user_support_mail"].ToString();
			ext_param_urls_.FB_SHARE_PICS_BASE_URL = json["fb_share_pics_base"].ToString();
		}

		public static void BuyBoostItem()
		{
			CoinUI coin_ui = null;
			DiamondUI diamond_ui = null;
			// メインゲームのブーストアイテム
			if(MainGameScene.instance){
				// The main game's boost panel is used first; stage select is checked only when no
				// main game exists.
				coin_ui = MainGameScene.UIMng.StageInfo.BoostItem_.CoinUI_;
				diamond_ui = MainGameScene.UIMng.StageInfo.BoostItem_.DiamondUI_;
			}
			// ステージセレクトのブーストアイテム
			else if(StageSelectScene.instance_ != null){
				coin_ui = StageSelectScene.instance_.coin_ui_;
				diamond_ui = StageSelectScene.instance_.diamond_ui_;
			}
			// Nothing is bought when neither scene supplies both UIs.
			if(coin_ui == null || diamond_ui == null){
				Util.Log("BuyBoostItem:coin or diamond ui is null...");
				return;
			}

			#region -- 消費量算出
			// 使用ブーストアイテムのコイン消費量算出
			int coin_use = coin_ui.CalcTotalBoostPrice();

			// コインで使用するブーストアイテムを有効にする
			for(BoostItemID boost_id = BoostItemID.LifeUp; boost_id < BoostItemID.num; boost_id ++)
			{
				// The coin total was computed above, before this loop clears each selection with
				// UseBoostItem false, so the order of these two steps matters.
				if(coin_ui.IsUseBoostItem(boost_id))
				{
					GameManager.GameParam.SetBoostItem(boost_id, true);
					coin_ui.UseBoostItem(boost_id, false);
				}
			}

			// Coins are spent by adding the negative total.
			SaveDataManager.instance_.AddCoin(-coin_use);

			// ダイヤ消費量算出
			int diamond_use = diamond_ui.CalcTotalBoostPrice();
			// Collects one price label per boost bought with diamonds; the diamond total above is
			// computed before the selections are cleared.
			System.Collections.Generic.List<uint> diamonds = new System.Collections.Generic.List<uint>();

			// ダイヤで使用するブーストアイテムを有効にする
			for(BoostItemID boost_id = BoostItemID.LifeUp; boost_id < BoostItemID.num; boost_id ++)
			{
				if(diamond_ui.IsUseBoostItem(boost_id))
				{
					GameManager.GameParam.SetBoostItem(boost_id, true);
					diamond_ui.UseBoostItem(boost_id, false);

					var label = BOOST_ITEM_PRICE_LABELS[(int)boost_id];
					// A zero label adds nothing to the list, though the boost is still enabled.
					if(label > 0){
						diamonds.Add(label);
					}
					// One analytics event per diamond-bought boost, tagged with the display stage
					// string.
					Analytics.LogEvent(Analytics.Categoly.BoostItem, boost_id.ToString(), GameManager.GetPlayStageString(), 0);
				}
			}

			// Passes the collected labels to save data in one call.
			SaveDataManager.instance_.AddDiamond(diamonds.ToArray(), false, string.Empty, string.Empty);
			#endregion -- 消費量算出
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			// -1 means no stage is being played yet; boost flags reset so a new play starts with
			// none.
			this.play_stage_ = -1;
			this.play_mode_ = PlayMode.Battle;
			System.Array.Clear(use_boost_item_, 0, use_boost_item_.Length);
		}
	}
}
