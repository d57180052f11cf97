/*
 * Picks one interstitial ad network for the player's currency and sends load and show calls to it.
 * SetAdParam parses per-network JSON settings and SetCurrency stores the lower-cased currency.
 * Both then call CheckInitialize, which succeeds only once both are set and fixes active_ad_ from
 * then on. Until then the load, show, pause and play-count methods return without effect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
namespace app {
///<summary>
///	複数の広告とその中継ぎとなるメディエーションクラス。
///</summary>
public class GeneralAds
{
	//本クラスで扱う全広告のネームリスト
	public static readonly string[] IMPORT_AD_NAMES = new string[]{
			"GoogleAds",
			"ChartBoost",
		};

	/// <summary>
	/// Settings for one network. Currency lists hold lower-cased codes, and an entry of "*" matches
	/// any currency.
	/// </summary>
	public class AdParam {
		public int priority;
		public string[] enable_currency = new string[0];
		public string[] disable_currency = new string[0];
	}

	//本クラスで扱う全広告のナンバリング
	public enum ImportAds{
		GoogleAds = 0,
		ChartBoost,

		Max,
	}


	static string currency_ = string.Empty;
	static Dictionary<string, AdParam> params_ = new Dictionary<string, AdParam>();
	static bool initialized_ = false;
	/// <summary>
	/// Max means no network was chosen; load and show then only log a warning.
	/// </summary>
	static ImportAds active_ad_ = ImportAds.Max;

	static bool enable_pause_ad_ = true;
	public static void SetEnablePauseAd(bool enable){
		enable_pause_ad_ = enable;
	}
	//広告のパラメーターをセット
	public static void SetAdParam(string ads_json){
		// Only the first non-empty parameter set is kept; later calls return before parsing.
		if(params_ != null && params_.Count > 0){
			return;
		}
		params_.Clear();
		var list = LitJson.JsonMapper.ToObject<LitJson.JsonData>(ads_json);
		foreach(var name in IMPORT_AD_NAMES){
			var param = new AdParam();
			// When the parse fails, TryParse leaves priority at 0, so the network still takes part
			// with that priority.
			if(!int.TryParse(list[name]["priority"].ToString(),out param.priority)){//priorityがちゃんとintに変換できなければ
				Util.LogError("ads_parse_error.priority:"+ads_json);//エラー
			}
			var enable_currency_list = list[name].HasKey("enable_currency") ? list[name]["enable_currency"] : null;
			if(enable_currency_list != null){
				param.enable_currency = new string[enable_currency_list.Count];
				for(int i = 0 ; i < enable_currency_list.Count ; i++){
					param.enable_currency[i] = ((string)enable_currency_list[i]).ToLower();
				}
			}
			var disable_currency_list = list[name].HasKey("disable_currency") ? list[name]["disable_currency"] : null;
			if(disable_currency_list != null){
				param.disable_currency = new string[disable_currency_list.Count];
				for(int i = 0 ; i < disable_currency_list.Count ; i++){
					param.disable_currency[i] = ((string)disable_currency_list[i]).ToLower();
				}
			}
			params_.Add(name,param);
		}

		Util.Log("GeneralAds_SetAdParam:"+ads_json);
		CheckInitialize();//初期化
	}

	//通貨を設定して、初期化を試みる。
	public static void SetCurrency(string currency){//広告用の現在の自分が使ってる通貨
		if(currency == null || currency == string.Empty){//通貨がない
			return;
		}
		currency_ = currency.ToLower();
		Util.Log("GeneralAds_SetCurrency:"+currency);

		//初期化
		CheckInitialize();
	}

	public static bool CheckInitialize(){
		//初期化済み。
		if(initialized_){
			return true;
		}

		if(params_ == null || params_.Count == 0){
			return false;//通常パターン
		}
		if(currency_ == null || currency_ == string.Empty){
			return false;//通常パターン
		}
		//優先度チェック
		string use_ad_name = string.Empty;
		int max = int.MinValue;
		foreach(var param in params_){
			// Lower priorities are skipped but equal ones are not, so a later match wins a tie.
			// Example: GoogleAds has priority 1 and enables "*", ChartBoost has priority 2 and
			// enables "jpy", and the currency is "JPY". ChartBoost then replaces GoogleAds.
			if(max > param.Value.priority){
				continue;
			}
			// A disable match, including "*", wins over any enable entry for the same network.
			if(Array.Exists(param.Value.disable_currency,s => Util.StringEqual(s, currency_) || Util.StringEqual(s, "*"))){//使ってはならない通貨設定がされていたらスキップ
				continue;
			}
			if(Array.Exists(param.Value.enable_currency,s => Util.StringEqual(s, currency_) || Util.StringEqual(s, "*"))){//使ってもよい通貨が設定されていたら
				use_ad_name = param.Key;//広告有効
				max = param.Value.priority;//名前と最優先度記録
			}
		}
		if(use_ad_name != string.Empty){//使う広告が決められたら
			// Relies on IMPORT_AD_NAMES listing names in the same order as the ImportAds values.
			active_ad_ = (ImportAds)Array.IndexOf(IMPORT_AD_NAMES,use_ad_name);//世に出ていい広告設定
		}
		Util.Log("GeneralAds_active_ad:"+active_ad_.ToString());
		// Set even when no network matched, so the choice is never retried for a later currency.
		initialized_ = true;

		return true;
	}

	static DateTime		pause_start_time_;

	static bool is_pause_ = false;
	static TimeSpan total_pause_time_ = TimeSpan.Zero;
	/// <summary>
	/// Pause time is added up over successive pauses, while the connecting UI is not shown. On
	/// resume an ad is shown once the total reaches AD_RESUME_MINUTE.
	/// </summary>
	public static void OnApplicationPause(bool pauseStatus){
		//初期化されてなかったら
		if(!initialized_){
			return;
		}
		if(NetworkManager.IsEnableConnectingUI()){
			return;
		}
		if(!enable_pause_ad_){
			return;
		}
        if (pauseStatus){//アプリがポーズ状態。
			//pause時間を記録
			pause_start_time_ = DateTime.Now;
			is_pause_ = true;
        }else{//アプリが開いた時。
			if(is_pause_){
				var temp_delta = DateTime.Now - pause_start_time_;
				total_pause_time_ += temp_delta;

				// The total resets only when the ad is shown. With a 5-minute threshold, pauses of
				// 3 and 2 minutes trigger it on the second resume.
				if(total_pause_time_.TotalMinutes >= AdsDefine.AD_RESUME_MINUTE && !NetworkManager.IsEnableConnectingUI()){
					total_pause_time_ = TimeSpan.Zero;
					ShowInterstatial(AdsDefine.Location.Pause);
					ClrAdGamePlayCount();
				}
			}
			//pause開始時間を記録
			pause_start_time_ = DateTime.Now;
			is_pause_ = false;
		}
	}

	///<summary>
	///	広告を内部で稼働するようにロードしてもらう。
	///</summary>
	public static void LoadInterstatial(AdsDefine.Location location){
		//初期化されてなかったら抜ける
		if(!initialized_){
			return;
		}

		switch(active_ad_){
		case ImportAds.ChartBoost:
			ChartboostManager.CacheInterstitial(location);
			break;
		case ImportAds.GoogleAds:
			GoogleAdsManager.LoadInterstitial(location);
			break;
		default:
			Util.LogWarning("Adsが指定されていません");
			break;
		}
	}
	///<summary>
	///	ロードされた広告を表示
	///</summary>
	public static void ShowInterstatial(AdsDefine.Location location){//基本的には表示
		//初期化されてなかったら抜ける
		if(!initialized_){
			return;
		}

		switch(active_ad_){
		case ImportAds.ChartBoost:
			ChartboostManager.ShowInterstitial(location);
			break;
		case ImportAds.GoogleAds:
			GoogleAdsManager.ShowInterstitial(location);
			break;
		default:
			Util.LogWarning("Adsが指定されていません");
			break;
		}
	}

	/// <summary>
	/// Counts plays toward the game-play ad. It only changes after initialization, and it is
	/// cleared whenever a pause ad or game-play ad is shown.
	/// </summary>
	static int ad_gamepaly_count_ = 0;
	public static void AddAdGamePlayCount(int add = 1){
		//初期化されてなかったら抜ける
		if(!initialized_){
			return;
		}
		ad_gamepaly_count_ += add;
	}
	static void ClrAdGamePlayCount(){
		//初期化されてなかったら抜ける
		if(!initialized_){
			return;
		}
		ad_gamepaly_count_ = 0;
	}
	static int GetAdGamePlayCount(){
		//初期化されてなかったら抜ける
		if(!initialized_){
			return 0;
		}
		return ad_gamepaly_count_;
	}
	static bool IsAdGamePlay(){
		//初期化されてなかったら抜ける
		if(!initialized_){
			return false;
		}
		return ad_gamepaly_count_ >= AdsDefine.AD_GAMEPLAY_NUM;
	}
	///<summary>
	///	ゲームを一定回数プレイしたら出てしまう広告
	///</summary>
	public static bool ShowAdGamePlay(AdsDefine.Location location){
		//初期化されてなかったら抜ける
		if(!initialized_){
			return false;
		}

		// Once the count reaches AD_GAMEPLAY_NUM, an ad is shown and the count restarts from zero.
		// The return value tells whether an ad was shown.
		if(IsAdGamePlay()){
			ShowInterstatial(AdsDefine.Location.MainMenu);
			ClrAdGamePlayCount();
			return true;
		}
		return false;
	}
}
}
