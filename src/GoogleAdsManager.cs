/*
 * Owns one Google interstitial ad object per ad location, and loads and shows them on request.
 * Awake registers the component as instance_. Start builds one shared request, creates an ad for
 * every location with a non-empty unit ID, hooks the logging callbacks and starts loading each.
 * The static methods reach all state through instance_, so they need Awake to have run. Closing
 * any ad reloads every slot.
 */
using UnityEngine;
using GoogleMobileAds.Api;
namespace app {
///<summary>
///	Google Admobマネジメントと実装
///	全体の規定（マネジメント）は上位にあるGeneralAdsクラスに。
///</summary>
public class GoogleAdsManager : MonoBehaviour
{
	/// <summary>
	/// AD反映箇所ID
	/// </summary>
	private static readonly string[] AD_LOCATION_IDS = {
		"",
		"ca-app-pub-0000000000000000/0000000000",
		"",
		"ca-app-pub-0000000000000000/1111111111",
		"",
		"",
	};
	//シングルトン
	public static GoogleAdsManager instance_ { get; private set; }


	private AdRequest request_;//全体で扱う
	/// <summary>
	/// Indexed by AdsDefine.Location. A slot stays null when its unit ID is empty, and callers
	/// treat null as nothing to load or show.
	/// </summary>
	private InterstitialAd[] interstitials_ = new InterstitialAd[(int)AdsDefine.Location.Max];//画面を切り替える時に出るビッグな広告を配列分確保（六個）

	//もっと広大な広告か。
	public static InterstitialAd GetInterstitial(AdsDefine.Location location){
		return instance_.interstitials_[(int)location];
	}

	private static AdRequest Request
	{
		get
		{
			return instance_.request_;
		}
	}

	private void Awake()
	{
		//シングルトンの登録
		instance_ = this;
	}
	///<summary>
	///	準備
	///</summary>
	private void Start()
	{
		//リクエストの作成
		request_ = new AdRequest.Builder().Build();
		for(int i = 0 ; i < interstitials_.Length ; i++){
			// AD_LOCATION_IDS is read with the same index, so it needs at least as many entries as
			// Location.Max.
			if(AD_LOCATION_IDS[i] == null || AD_LOCATION_IDS[i] == string.Empty){//リストがないなら
				continue;//スキップ
			}
			interstitials_[i] = new InterstitialAd (AD_LOCATION_IDS[i]);
			//各コールバックに該当するイベントを登録
			interstitials_[i].AdClosed += CallbackAdClosed;
			interstitials_[i].AdClosing += CallbackAdClosing;
			interstitials_[i].AdFailedToLoad += CallbackAdFailedToLoad;
			interstitials_[i].AdLeftApplication += CallbackAdLeftApplication;
			interstitials_[i].AdLoaded += CallbackAdLoaded;
			interstitials_[i].AdOpened += CallbackAdOpened;
			LoadInterstitial((AdsDefine.Location)i);
		}
	}

	///<summary>
	///	広大レンジな広告をロードする。
	///	forceならロード済みでも破棄して読み直す。
	///</summary>
	public static bool LoadInterstitial(AdsDefine.Location location,bool force = false){
		if(instance_ == null){
			return false;
		}
		if(instance_.interstitials_ == null){
			return false;
		}
		if(instance_.interstitials_[(int)location] == null){
			return false;
		}
		// A loaded ad is kept unless force is set; force destroys it and loads a new object for
		// the same slot.
		if(instance_.interstitials_[(int)location].IsLoaded ()){
			if(force){
				instance_.interstitials_[(int)location].Destroy ();
				// The replacement uses the same unit ID and the same callbacks as the destroyed
				// ad, so later events still reach this instance.
				InterstitialAd ad = new InterstitialAd (AD_LOCATION_IDS[(int)location]);
				ad.AdClosed += instance_.CallbackAdClosed;
				ad.AdClosing += instance_.CallbackAdClosing;
				ad.AdFailedToLoad += instance_.CallbackAdFailedToLoad;
				ad.AdLeftApplication += instance_.CallbackAdLeftApplication;
				ad.AdLoaded += instance_.CallbackAdLoaded;
				ad.AdOpened += instance_.CallbackAdOpened;
				instance_.interstitials_[(int)location] = ad;
			}else{
				Util.Log("Admob Interstitial not empty.");
				return true;
			}
		}
		Util.Log("Request Admob Interstitial.");
		// Reached for an unloaded ad, forced or not, and for a freshly replaced one. The result
		// arrives later through CallbackAdLoaded or CallbackAdFailedToLoad.
		instance_.interstitials_[(int)location].LoadAd (Request);
		return true;
	}
	//広大な広告が手元にあり、読み込まれている場合は表示
	public static bool ShowInterstitial(AdsDefine.Location location){//表示
		if(instance_.interstitials_ == null){
			return false;
		}
		if(instance_.interstitials_[(int)location] == null){
			return false;
		}
		// Nothing is shown unless a load has finished; the false return lets the caller tell.
		if (!instance_.interstitials_[(int)location].IsLoaded ()) {
			return false;
		}
		Util.Log("Show Admob Interstitial.");
		instance_.interstitials_[(int)location].Show ();
		return true;
	}

	//広告が閉じられたら全箇所を再ロード
	public void CallbackAdClosed (System.Object sender, System.EventArgs args){
		Util.Log("interstitial CallbackAdClose: " + sender.ToString() + " ... " + args);
		// Forced reload of each location: loaded ads are replaced, unloaded ones are requested
		// again, and empty slots are left as they are.
		for(int i = 0 ; i < (int)AdsDefine.Location.Max ; i++){
			LoadInterstitial((AdsDefine.Location)i,true);
		}
	}
	public void CallbackAdClosing (System.Object sender, System.EventArgs args){
		Util.Log("interstitial CallbackAdClosing: " + sender.ToString() + " ... " + args);
	}
	public void CallbackAdFailedToLoad (System.Object sender, System.EventArgs args){
		Util.Log("interstitial CallbackAdFailedToLoad: " + sender.ToString() + " ... " + args);
	}
	public void CallbackAdLeftApplication (System.Object sender, System.EventArgs args){
		Util.Log("interstitial CallbackAdLeftApplication: " + sender.ToString() + " ... " + args);
	}
	public void CallbackAdLoaded (System.Object sender, System.EventArgs args){
		Util.Log("interstitial CallbackAdLoaded: " + sender.ToString() + " ... " + args);
	}
	public void CallbackAdOpened (System.Object sender, System.EventArgs args){
		Util.Log("interstitial CallbackAdOpened: " + sender.ToString() + " ... " + args);
	}
	public static bool IsInterstatialLoaded(AdsDefine.Location location){
		// Returns false for a missing manager, array or slot, so callers need no null checks of
		// their own.
		if(instance_ == null || instance_.interstitials_ == null || instance_.interstitials_[(int)location] == null){
			return false;
		}
		return instance_.interstitials_[(int)location].IsLoaded ();
	}
}
}
