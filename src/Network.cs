/*
 * Talks to the game server and the Parse backend for version checks and asset bundle downloads.
 * CheckNewVersion reads the Version row from Parse and copies it into the shared static
 * VersionInfo. It then compares the server version with the built-in one and reports a
 * NewVersionResult through a callback. VersionInfo's currency checks read that shared state
 * together with GameStoreManager.MarketItemList. Asset bundles are addressed by
 * AssetBundleDef.TagToSha256 names under a per-platform URL and are fetched either by a blocking
 * loop or by a coroutine. The Parse-based coroutines wait by polling a flag that the task
 * continuation sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LitJson;
using Parse;

namespace app
{
    /// <summary>
    /// Server-provided store settings, filled in by Network.CheckNewVersion. Until then the
    /// currency arrays are null and both checks return false.
    /// </summary>
    public class VersionInfo
    {
        public string version {get;set;} //バージョン
        public string location {get;set;} //サーバの場所

        public bool  OpenDiamondShop {get;set;}//ダイヤショップを開ける
        /// <summary>
        /// Lowercased, trimmed currency codes parsed from a comma-separated server string. In
        /// CheckOpenCurrency, "*" matches any currency.
        /// </summary>
        public string[]  OpenDiamondCurrency {get;set;}//ダイヤショップを開ける通貨
        /// <summary>
        /// Block list applied after the open list, so an entry here overrides an open match.
        /// </summary>
        public string[]  CloseDiamondCurrency {get;set;}//通貨制限、事前審査で使う

        /// <summary>
        /// Decides from the first market item's currency: the shop opens only if
        /// OpenDiamondCurrency holds that code or "*", and CloseDiamondCurrency holds neither. E.g.
        /// open ["*"], close ["jpy"] and a price code of "JPY": the code is lowercased to "jpy",
        /// the open list matches, then the close list matches, so the result is false. Expects
        /// CloseDiamondCurrency to be set, as CheckNewVersion sets both arrays together.
        /// </summary>
        public bool
        CheckOpenCurrency()
        {
            if(OpenDiamondCurrency == null || OpenDiamondCurrency.Length <= 0){
                return false;
            }
            if(GameStoreManager.MarketItemList == null || GameStoreManager.MarketItemList.Count <= 0){
                return false;
            }
            var shopcurrency = GameStoreManager.MarketItemList[0].priceCurrencyCode.ToLower();

            Util.Log("shop_currency:" + shopcurrency);   
            Util.Log("open_currency:"+OpenDiamondCurrency);   
            Util.Log("close_currency:" +CloseDiamondCurrency);

            //open
            var open = false;
            foreach(var currency in OpenDiamondCurrency){
                if(currency == shopcurrency || currency == "*"){
                    open = true;
                    break;
                }
            } 
            if(!open)return false;

            //close
            foreach(var currency in CloseDiamondCurrency){
                if(currency == shopcurrency || currency == "*"){
                    return false;
                }
            } 
            return true;

        }

        /// <summary>
        /// Returns true only when current_code equals an open entry exactly. There is no "*"
        /// wildcard here, and the entries are lowercase, so callers pass a lowercase code. Still
        /// returns false while the market item list is empty.
        /// </summary>
        public bool CheckCurrency(string current_code)
        {
            if(OpenDiamondCurrency == null || OpenDiamondCurrency.Length <= 0){
                return false;
            }
            if(GameStoreManager.MarketItemList == null || GameStoreManager.MarketItemList.Count <= 0){
                return false;
            }
            var shopcurrency = GameStoreManager.MarketItemList[0].priceCurrencyCode.ToLower();

            //open
            var open = false;
            foreach(var currency in OpenDiamondCurrency){
                if(currency == current_code){
                    return true;
                }
            } 
            return false;
        }
    }
	//サーバと通信するメソッドを集めたクラス
	public class Network : MonoBehaviour
	{
        public class ParseWWW
        {
            public string 		url;	//URL
            public byte[] 		bytes;	//ダウンロード中または完了時のデータバイト配列
            public string 		error;	//アクセスエラー時のエラーメッセージ

            public ParseWWW()
            {
            }
        }


        /// <summary>
        /// Outcome passed to CheckNewVersion's callback. None is only an initial value: every path
        /// that does not end in Exception or ConnectionFailed is replaced by one of the three
        /// version results.
        /// </summary>
        public enum NewVersionResult{
            NewVersion,         //new version
            NewVersionMin,      //new min version
            NotNewVersion,      //not new version
            ConnectionFailed,   //connection_failed
            Exception,          //server check Exception
            None
        }

		public static readonly string 	SERVER_ADDRESS 				= @"https://game-server.example/";
		public static readonly string 	VERSION_CLASS_NAME			= @"Version";
		public static readonly string 	VERSION_PLATFORM			= @"iOS";

		//サーバから「VersionInfo」を取得し格納する
        private static VersionInfo 		version_info_               = new VersionInfo();

        public static VersionInfo 		VersionInfo
		{
			get{return version_info_;}
		}


		/// <summary>
		/// Blocking download that loops without yielding, advancing the Timer by Util.update_frame
		/// on each pass, until the WWW finishes or the timer reaches zero. On timeout the
		/// unfinished WWW is still returned, so callers check isDone and error themselves.
		/// </summary>
		public static WWW DownloadAssetBundle( AssetBundleDef.Tags tag )
		{
            WWW		www		= ConnectAssetBundle( tag );

            Util.Log( "connect_sever:" + www.url );

            var                 timer       =   new Timer(       1000 * 1000,   1 );

            while ( false == www.isDone )
            {
                timer.Update( Util.update_frame );
                if(timer.is_zero){
                    Util.LogWarning("timeout");
                    break;
                }

                // Logs progress on passes where the truncated timer count is a multiple of 100.
                if( 0 == ( (int)timer.time_count % 100 ) ){
                    Util.Log("down_prog:"+AssetBundleDef.TagToName( tag )+"="+www.progress );
                }
                
            }

            if ( null != www.error )
            {
                Util.LogWarning( "アクセスエラー：" + www.error +"\nURL:"+www.url);
            }

			return www;
		}

		public static IEnumerator DownloadAssetBundle( AssetBundleDef.Tags tag, UnityAction<WWW> callback )
		{
            var 		www 		= ConnectAssetBundle( tag );

			while( www.progress <= 0.9f )
			{
				yield return null;
			}

			yield return www;

            if ( www.error != null )
            {
                // Rebuilds the same URL that ConnectAssetBundle used, only for the warning
                // message.
                string 		url_version	= Network.GetAssetBundlePlatformURL() +"/"+AssetBundleDef.TagToSha256(tag);

                Util.LogWarning( "アクセスエラー：" + www.error +"\nURL:"+url_version);
            }

			callback.Invoke( www );
		}


        /// <summary>
        /// Creating the WWW starts the request. The URL is the platform URL, a slash, then the
        /// tag's TagToSha256 name.
        /// </summary>
        public static WWW ConnectAssetBundle( AssetBundleDef.Tags tag )
        {
            var url = Network.GetAssetBundlePlatformURL() + "/" + AssetBundleDef.TagToSha256(tag);
            return new WWW(url);
        }

		/// <summary>
		/// Queries the Parse class from GetAssetBundleClassName for a row whose applicantName
		/// equals bundle_name, and returns the URL of that row's applicantResumeFile. On an
		/// exception, a fault, a cancellation or no match, the callback receives string.Empty.
		/// </summary>
		public static IEnumerator GetAssetBundleURL( string bundle_name, UnityAction<string> callback )
		{

			var 		class_name		= GetAssetBundleClassName();
			var 		return_url		= string.Empty;

			Util.Log( "GetAssetBundleURL：" + bundle_name);

            var 		pq				= new ParseQuery<ParseObject>( class_name );

            var 		completed 		= false;
			
            var 		obj_task        = pq.WhereEqualTo("applicantName", bundle_name).FindAsync();
				
			obj_task.ContinueWith( s => 
			{
                    if ( null != s.Exception )
                    {
                        Util.LogWarning( "Parseオブジェクトを取得できませんでした：" + class_name +"\n"+s.Exception);
                    }
                    else if ( true == s.IsFaulted )
                    {
                        Util.LogWarning( "Parseオブジェクトを取得できませんでした：" + class_name );
                    }
                    else if ( true == s.IsCanceled )
                    {
                        Util.LogWarning( "Parseオブジェクトの取得がキャンセルされました：" + class_name );
                    }
                    else
                    {
                        Util.Log( "download_class_file：" + class_name );
                        var 	obj_enum 	= s.Result;
                        // Only the first matching row is used.
                        foreach ( var parse_object in obj_enum )
                        {
                            Util.Log( "find_object：" + bundle_name );

                            var file = parse_object["applicantResumeFile"] as ParseFile;
                            return_url = file.Url.AbsoluteUri;
                            break;
                        }
                    }

                    // Set on every branch so the polling loop below can finish.
                    completed = true;

                    return;
            } );

            while ( false == completed )
            {
                yield return null;
            }

            yield return null;

            callback.Invoke( return_url );
		}

		public static string GetAssetBundleClassName()
		{
			// With the Android tag from GetAssetBundlePlatformTag this gives "DLC_Android".
			return @"DLC_" + GetAssetBundlePlatformTag().ToString();
		}

        public static string GetAssetBundlePlatformURL()
        {
            // Bundles are served under a folder for the built-in app version, the same string
            // CheckNewVersion treats as current.
            var BASE_URL = SERVER_ADDRESS + "1.4.2/";

            return BASE_URL + AssetBundleDef.TagToSha256( GetAssetBundlePlatformTag() );
        }

		public static string GetAssetBundlePlatformLocalPath()
		{
			var 	path	= Application.temporaryCachePath + "/";

			return 	path + AssetBundleDef.TagToSha256( GetAssetBundlePlatformTag() );
		}

		public static AssetBundleDef.Tags GetAssetBundlePlatformTag()
		{
			return AssetBundleDef.Tags.Android;
		}


		/// <summary>
		/// Fetches the Version row for VERSION_PLATFORM, copies it into the shared VersionInfo,
		/// then compares its version with the built-in 1.4.2. The coroutine polls completed each
		/// frame until the continuation sets it, so every continuation path must set it.
		/// </summary>
		public static IEnumerator CheckNewVersion( UnityAction<NewVersionResult> callback )
		{
			var             version             = string.Empty;
            var             location            = string.Empty;
            var             OpenDiamondShop     = false;
            var             open_currencys      = string.Empty;
            var             close_currencys     = string.Empty;
            var             ads                 = string.Empty;
            var             ext_param           = string.Empty;
		
            var             pq                  = new ParseQuery<ParseObject>(VERSION_CLASS_NAME);
			var             completed			= false;
            var             result              = NewVersionResult.None;


            // Catches exceptions thrown while building or starting the query. It sets completed,
            // so the wait loop cannot hang, and reports Exception.
            try{
                //サーバからバージョン情報タグの情報を取得
                var             obj_task            = pq.WhereEqualTo("platform", VERSION_PLATFORM ).FindAsync();
                    obj_task.ContinueWith( s => 
                    {
                        // An attached exception maps to Exception, and a fault or cancellation
                        // without one maps to ConnectionFailed. Only the first inner exception
                        // goes to NetworkManager.HandleParseError.
                        if ( null != s.Exception )
                        {
                            result = NewVersionResult.Exception;
                            
                            if(s.Exception != null && s.Exception.InnerExceptions != null){
                                foreach(ParseException perr in s.Exception.InnerExceptions ) {
                                    NetworkManager.HandleParseError(perr);
                                    break;
                                }
                            }

                            Util.LogWarning( "Parseオブジェクトを取得できませんでした：" + VERSION_CLASS_NAME +"\n"+s.Exception);
                        }
                        else if ( true == s.IsFaulted )
                        {
                            result = NewVersionResult.ConnectionFailed;
                            
                            if(s.Exception != null && s.Exception.InnerExceptions != null){
                                foreach(ParseException perr in s.Exception.InnerExceptions ) {
                                    NetworkManager.HandleParseError(perr);
                                    break;
                                }
                            }
                            Util.LogWarning( "Parseオブジェクトを取得できませんでした：" + VERSION_CLASS_NAME );
                        }
                        else if ( true == s.IsCanceled )
                        {
                            result = NewVersionResult.ConnectionFailed;

                            Util.LogWarning( "Parseオブジェクトの取得がキャンセルされました：" + VERSION_CLASS_NAME );
                        }
                        else
                        {
                            var 	obj_enum 	= s.Result;

                            // Only the first returned row is applied. A missing field is logged
                            // and the rest of the row is still copied.
                            foreach ( var parse_object in obj_enum )
                            {
                                Util.Log( "CheckNewVersion_find parse obj：" + VERSION_CLASS_NAME );

                                //見つかったバージョン情報をパースから取得する
                                if (  (!parse_object.TryGetValue<string>(  "version" ,out version))){
                                    Util.LogError("error:"+VERSION_CLASS_NAME+".version");
                                }
                                if ( (!parse_object.TryGetValue<string>(   "location" ,out location))){
                                    Util.LogError("error:"+VERSION_CLASS_NAME+".location");
                                }
                                if ( (!parse_object.TryGetValue<string>(   "OpenDiamondCurrency" ,out open_currencys))){
                                    Util.LogError("error:"+VERSION_CLASS_NAME+".OpenDiamondCurrency");
                                } 
                                if ( (!parse_object.TryGetValue<string>(   "CloseDiamondCurrency" ,out close_currencys))){
                                    Util.LogError("error:"+VERSION_CLASS_NAME+".CloseDiamondCurrency");
                                } 
                                if ( (!parse_object.TryGetValue<bool>(     "OpenDiamondShop" ,out OpenDiamondShop))){
                                    Util.LogError("error:"+VERSION_CLASS_NAME+".OpenDiamondShop");
                                } 
                                if ( (!parse_object.TryGetValue<string>(   "Ads" ,out ads))){
                                    Util.LogError("error:"+VERSION_CLASS_NAME+".ads");
                                } 
                                if ( (!parse_object.TryGetValue<string>(   "ExtParam" ,out ext_param))){
                                    Util.LogError("error:"+VERSION_CLASS_NAME+".ExtParam");
                                } 

                                VersionInfo.version					= version;
                                VersionInfo.location				= location;

                                // A comma list such as "JPY, usd" becomes ["jpy", "usd"]. A null
                                // or empty value becomes one empty entry, which matches only an
                                // empty currency code.
                                VersionInfo.OpenDiamondCurrency		= (open_currencys ?? string.Empty).Split(',');
                                for(int i = 0;i < VersionInfo.OpenDiamondCurrency.Length;i++){
                                    VersionInfo.OpenDiamondCurrency[i] = VersionInfo.OpenDiamondCurrency[i].ToLower().Trim();
                                }
                                VersionInfo.CloseDiamondCurrency	= (close_currencys ?? string.Empty).Split(',');
                                for(int i = 0;i < VersionInfo.CloseDiamondCurrency.Length;i++){
                                    VersionInfo.CloseDiamondCurrency[i] = VersionInfo.CloseDiamondCurrency[i].ToLower().Trim();
                                }

                                VersionInfo.OpenDiamondShop			= OpenDiamondShop;

                                GeneralAds.SetAdParam(ads);

                                // ExtParam is optional JSON. If Ads.show_rate parses as a float it
                                // goes to SetExtAdRate, and the URLs node goes to SetExtURLs, in
                                // both cases only when GameManager.GameParam exists. E.g.
                                // {"Ads":{"show_rate":"0.5"}} sets the rate to 0.5 and logs that
                                // URLs is missing.
                                if(!Util.StringEqual(ext_param,string.Empty)){

                                    Util.Log("ExtParam:"+ext_param);

                                    try{
                                    var jbase = LitJson.JsonMapper.ToObject<JsonData>(ext_param);

                                    var jdata = jbase.HasKey("Ads") ? jbase["Ads"] : null;
                                    if(jdata != null){
                                        float rate = 0;
                                        if( jdata.HasKey("show_rate") &&
                                            float.TryParse(jdata["show_rate"].ToString(),out rate)){
                                                if(GameManager.GameParam != null){
                                                    GameManager.GameParam.SetExtAdRate(rate);
                                                }
                                        }else{
                                         Util.LogError("ext_param_ads_parse_error.show_rate:"+jdata);
                                        }
                                    }

                                    var jwebv = jbase.HasKey("URLs") ? jbase["URLs"] : null;
                                    if(jwebv != null){

                                        if(GameManager.GameParam != null){
                                            GameManager.GameParam.SetExtURLs(jwebv);
                                        }
                                    }else{
                                        Util.LogError("Version [URLs] not found!");
                                    }
                                    }catch(Exception ex){
                                        Util.LogError("ext_param_parse_error:"+ex);
                                    }
                                }
                                break;
                            }
                        }

                        completed = true;

                        return;
                    } );
            }catch(Exception){
                completed = true;
                result = NewVersionResult.Exception;
            }

			while ( false == completed )
			{
				yield return null;
			}


            yield return null;

            // The comparison and flag reset are skipped only when the query failed. A successful
            // query with no rows still runs them, with version left empty.
            if( result != NewVersionResult.Exception &&
                result != NewVersionResult.ConnectionFailed ){
                var new_version =   Util.VersionToUInt( version );
                var now_version =   Util.VersionToUInt( "1.4.2" ); 

                Util.Log("new:"+version+" now:1.4.2" + 
                        " location:"+VersionInfo.location+" OpenDiamondShop:"+VersionInfo.OpenDiamondShop);   
            
                // The bits above the low 16 decide major versus minor. E.g. new 0x20000 against
                // now 0x10005: 0x2 > 0x1 gives NewVersion. New 0x10006 against 0x10005 shares the
                // upper part and gives NewVersionMin. An equal or lower value gives NotNewVersion.
                if(new_version == now_version || new_version < now_version ){ //same or lowel version
                    result = NewVersionResult.NotNewVersion;
                }else if( (new_version >> 16) > (now_version >> 16)){ //major version up
                    result = NewVersionResult.NewVersion;
                }else{ //minor version up
                    result = NewVersionResult.NewVersionMin;
                }

                // After every completed check the OPEN_DIAMOND_SHOP play-data flag is cleared and
                // the save is written.
                SaveDataManager.PlayData.DelFlag(PlayDataParam.Flags.OPEN_DIAMOND_SHOP);
                SaveDataManager.Save(false,false);
            }

			callback.Invoke( result );
		}
	}
}
