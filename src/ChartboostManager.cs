/*
 * Wraps the Chartboost SDK for interstitial and rewarded-video ads, as a scene MonoBehaviour that
 * registers itself as the static instance in Awake. Static helpers map AdsDefine.Location to a
 * CBLocation, then cache, query or show ads. Showing a rewarded video sets ActiveRewardVideo and
 * blocks input in StageSelectScene or, failing that, MainGameScene. SDK callbacks attached in
 * OnEnable clear the Active flags and unblock input, pause and resume BGM around rewarded videos,
 * re-cache some locations, and grant coins for other rewarded locations. Update keeps the
 * unselectable panel visible while any SDK view is on screen.
 */
using UnityEngine;

namespace app
{
    public class ChartboostManager : MonoBehaviour
    {
        /// <summary>
        /// Set from SoundManager.isMuteBgm in shouldDisplayRewardedVideo and written to the log in
        /// didDismissRewardedVideo.
        /// </summary>
        private bool is_bgm_mute_;

        static ChartboostManager instance_ { get; set; }
        /// <summary>
        /// Assigned in the Inspector; IsSelectable and Update dereference it without a null check.
        /// </summary>
        [SerializeField] private GameObject unselectable_panel_;  //.選択不可能な表示

        public static void CreateInstance()
        {
            if ( instance_ == null )
            {
                instance_ = new ChartboostManager();
            }
        }

        public static void DestroyInstance()
        {
            instance_ = null;
        }

        public static bool ActiveInterstitial { get; private set; }
        public static bool ActiveRewardVideo { get; private set; }

        public static bool IsSelectable
        {
            get
            {
                // True when there is no instance; otherwise the inverse of the panel's active
                // state, which Update matches to ad visibility each frame.
                return instance_ != null ? !instance_.unselectable_panel_.activeSelf : true;
            }
        }

        public static ChartboostSDK.CBLocation GetCBLocation( AdsDefine.Location location )
        {
            // Locations not listed below fall back to Default.
            ChartboostSDK.CBLocation cb_location = ChartboostSDK.CBLocation.Default;
            switch ( location )
            {
                case AdsDefine.Location.Startup:
                    cb_location = ChartboostSDK.CBLocation.Startup;
                    break;

                case AdsDefine.Location.MainMenu:
                    cb_location = ChartboostSDK.CBLocation.MainMenu;
                    break;

                case AdsDefine.Location.GameOver:
                    cb_location = ChartboostSDK.CBLocation.GameOver;
                    break;

                case AdsDefine.Location.Pause:
                    cb_location = ChartboostSDK.CBLocation.Pause;
                    break;

                case AdsDefine.Location.RewordContinue:
                    // The two reward locations are built from the enum's ToString, so renaming
                    // those enum members changes the location name sent to the SDK.
                    cb_location = ChartboostSDK.CBLocation.locationFromName( location.ToString() );
                    break;

                case AdsDefine.Location.ResultRewordLife:
                    cb_location = ChartboostSDK.CBLocation.locationFromName( location.ToString() );
                    break;
            }

            return cb_location;
        }

        //.RewardedVideoのキャッシュ
        public static void CacheRewardedVideo( AdsDefine.Location location )
        {
            // Asks the SDK to cache only when it reports no rewarded video ready for the location.
            if ( !HasRewardedVideo( location ) )
            {
                ChartboostSDK.Chartboost.cacheRewardedVideo( GetCBLocation( location ) );
            }
        }

        //.RewardedVideoが存在するか
        public static bool HasRewardedVideo( AdsDefine.Location location )
        {
            return ChartboostSDK.Chartboost.hasRewardedVideo( GetCBLocation( location ) );
        }

        //.インタースティシャルのキャッシュ
        public static void CacheInterstitial( AdsDefine.Location location )
        {
            // Asks the SDK to cache only when it reports no interstitial ready for the location.
            if ( !HasInterstitial( location ) )
            {
                ChartboostSDK.Chartboost.cacheInterstitial( GetCBLocation( location ) );
            }
        }

        //.インタースティシャルが存在するか
        public static bool HasInterstitial( AdsDefine.Location location )
        {
            return ChartboostSDK.Chartboost.hasInterstitial( GetCBLocation( location ) );
        }

        //.RewardedVideoの表示
        public static void ShowRewardedVideo( AdsDefine.Location location )
        {
            ChartboostSDK.Chartboost.showRewardedVideo( GetCBLocation( location ) );
            // Set after the show call; didFailToLoadRewardedVideo checks it to decide whether
            // input must be unblocked.
            ActiveRewardVideo = true;

            // StageSelectScene takes priority when both scenes exist. The matching unblock is in
            // didCloseRewardedVideo and didFailToLoadRewardedVideo.
            if ( StageSelectScene.instance_ != null )
            {
                StageSelectScene.instance_.SetSelectable( false );
            }
            else if ( main.MainGameScene.instance != null )
            {
                main.MainGameScene.EnableInputBlockPanel( true );
            }
        }
        
        //.インタースティシャルの表示
        public static void ShowInterstitial( AdsDefine.Location location )
        {
            // Unlike the rewarded path, no scene input is blocked here; only the panel toggled in
            // Update covers the ad.
            ChartboostSDK.Chartboost.showInterstitial( GetCBLocation( location ) );
            ActiveInterstitial = true;
        }

        // Unity's Awake method
        void Awake()
        {
            // Keeps the first instance; later ones still run Update but their handlers are not
            // attached because OnEnable attaches them only for the registered instance.
            if ( instance_ != null )
            {
                Util.LogError( "ChartboostManagerインスタンスは複数生成できません" );
                return;
            }

            // Later objects see a non-null instance_ and stay unregistered.
            instance_ = this;
        }


        void OnDestroy()
        {
            // Only the registered object clears the reference, so destroying a rejected duplicate
            // leaves the live instance in place.
            if ( instance_ == this )
            {
                instance_ = null;
            }
        }


        //--------------------------------------------------
        //.選択可能かどうかの判定
        //--------------------------------------------------
        void Update()
        {
            if ( instance_ == null )
            {
                return;
            }

            //.何かしらの広告が有効
            if ( ChartboostSDK.Chartboost.isAnyViewVisible() &&
                 !unselectable_panel_.activeSelf )
            {
                //.選択不可能領域を表示
                unselectable_panel_.SetActive( true );
            }
            else if ( !ChartboostSDK.Chartboost.isAnyViewVisible() &&
                       unselectable_panel_.activeSelf )
            {
                //.選択不可能領域を非表示
                unselectable_panel_.SetActive( false );
            }
        }


        //.Unity's OnEnable method
        //.Attach our delegates
        void OnEnable()
        {
            // Awake runs before OnEnable on the same object, so the registered instance is already
            // set here. Only that instance attaches handlers.
            if ( instance_ != this )
            {
                return;
            }
            
            //.インタースティシャル
            ChartboostSDK.Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
            ChartboostSDK.Chartboost.didDismissInterstitial += didDismissInterstitial;
            ChartboostSDK.Chartboost.didCloseInterstitial += didCloseInterstitial;
            ChartboostSDK.Chartboost.didClickInterstitial += didClickInterstitial;
            ChartboostSDK.Chartboost.didCacheInterstitial += didCacheInterstitial;
            ChartboostSDK.Chartboost.shouldDisplayInterstitial += shouldDisplayInterstitial;
            ChartboostSDK.Chartboost.didDisplayInterstitial += didDisplayInterstitial;

            //.リワードビデオ
            ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
            ChartboostSDK.Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
            ChartboostSDK.Chartboost.didCloseRewardedVideo += didCloseRewardedVideo;
            ChartboostSDK.Chartboost.didClickRewardedVideo += didClickRewardedVideo;
            ChartboostSDK.Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
            ChartboostSDK.Chartboost.shouldDisplayRewardedVideo += shouldDisplayRewardedVideo;
            ChartboostSDK.Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
            ChartboostSDK.Chartboost.didDisplayRewardedVideo += didDisplayRewardedVideo;

            //.Chartboostメソッド
            ChartboostSDK.Chartboost.didCacheInPlay += didCacheInPlay;
            ChartboostSDK.Chartboost.didFailToLoadInPlay += didFailToLoadInPlay;
            ChartboostSDK.Chartboost.didPauseClickForConfirmation += didPauseClickForConfirmation;
            ChartboostSDK.Chartboost.willDisplayVideo += willDisplayVideo;
        }


        //.Unity's OnDisable method
        //.Remove our delegates
        void OnDisable()
        {
            // These delegates are bound to this object, so when a duplicate is disabled the
            // removals do nothing and the registered instance's handlers stay attached.
            if ( instance_ == null )
            {
                return;
            }
            
            //.インタースティシャル
            ChartboostSDK.Chartboost.didFailToLoadInterstitial -= didFailToLoadInterstitial;
            ChartboostSDK.Chartboost.didDismissInterstitial -= didDismissInterstitial;
            ChartboostSDK.Chartboost.didCloseInterstitial -= didCloseInterstitial;
            ChartboostSDK.Chartboost.didClickInterstitial -= didClickInterstitial;
            ChartboostSDK.Chartboost.didCacheInterstitial -= didCacheInterstitial;
            ChartboostSDK.Chartboost.shouldDisplayInterstitial -= shouldDisplayInterstitial;
            ChartboostSDK.Chartboost.didDisplayInterstitial -= didDisplayInterstitial;

            //.リワードビデオ
            ChartboostSDK.Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideo;
            ChartboostSDK.Chartboost.didDismissRewardedVideo -= didDismissRewardedVideo;
            ChartboostSDK.Chartboost.didCloseRewardedVideo -= didCloseRewardedVideo;
            ChartboostSDK.Chartboost.didClickRewardedVideo -= didClickRewardedVideo;
            ChartboostSDK.Chartboost.didCacheRewardedVideo -= didCacheRewardedVideo;
            ChartboostSDK.Chartboost.shouldDisplayRewardedVideo -= shouldDisplayRewardedVideo;
            ChartboostSDK.Chartboost.didCompleteRewardedVideo -= didCompleteRewardedVideo;
            ChartboostSDK.Chartboost.didDisplayRewardedVideo -= didDisplayRewardedVideo;
            
            //.Chartboostメソッド
            ChartboostSDK.Chartboost.didCacheInPlay -= didCacheInPlay;
            ChartboostSDK.Chartboost.didFailToLoadInPlay -= didFailToLoadInPlay;
            ChartboostSDK.Chartboost.didPauseClickForConfirmation -= didPauseClickForConfirmation;
            ChartboostSDK.Chartboost.willDisplayVideo -= willDisplayVideo;
        }


        //--------------------------------------------------
        //.Interstitial
        //--------------------------------------------------
        void didFailToLoadInterstitial( ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error )
        {
            Util.Log( string.Format( "didFailToLoadInterstitial: {0} at location {1}", error, location ) );
            // Clearing the flag lets ActiveInterstitial report that no interstitial is up after a
            // failed load.
            ActiveInterstitial = false;
        }

        void didDismissInterstitial( ChartboostSDK.CBLocation location )
        {
            Util.Log( "didDismissInterstitial: " + location );
        }

        void didCloseInterstitial( ChartboostSDK.CBLocation location )
        {
            Util.Log( "didCloseInterstitial: " + location );
			ActiveInterstitial = false;

            //.リトライ
            if ( GetCBLocation( AdsDefine.Location.MainMenu ) == location )
            {
                // A new interstitial is cached after closing only for MainMenu and Pause; the
                // CBLocation objects are compared with ==.
                CacheInterstitial( AdsDefine.Location.MainMenu );
            }
            else if ( GetCBLocation( AdsDefine.Location.Pause ) == location )
            {
                CacheInterstitial( AdsDefine.Location.Pause );
            }
        }

        void didClickInterstitial( ChartboostSDK.CBLocation location )
        {
            Util.Log( "didClickInterstitial: " + location );
        }

        void didCacheInterstitial( ChartboostSDK.CBLocation location )
        {
            Util.Log( "didCacheInterstitial: " + location );
        }

        bool shouldDisplayInterstitial( ChartboostSDK.CBLocation location )
        {
            Util.Log( "shouldDisplayInterstitial: " + location );
            return true;
        }

        void didDisplayInterstitial( ChartboostSDK.CBLocation location )
        {
            Util.Log( "didDisplayInterstitial: " + location );
        }

        void didFailToRecordClick( ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error )
        {
            Util.Log( string.Format( "didFailToRecordClick: {0} at location: {1}", error, location ) );
        }

        //--------------------------------------------------
        //.Rewarded Video
        //--------------------------------------------------
        void didFailToLoadRewardedVideo( ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error )
        {
            Util.Log( string.Format( "didFailToLoadRewardedVideo: {0} at location {1}", error, location ) );
            // Input is unblocked only when a show was requested, so a failed background cache does
            // not touch scene input.
            if ( ActiveRewardVideo )
            {
                if ( StageSelectScene.instance_ != null )
                {
                    StageSelectScene.instance_.SetSelectable( true );
                }
                else if ( main.MainGameScene.instance != null )
                {
                    main.MainGameScene.EnableInputBlockPanel( false );
                }
            }
            ActiveRewardVideo = false;
        }

        void didDismissRewardedVideo( ChartboostSDK.CBLocation location )
        {
            Util.Log( "didDismissRewardedVideo: " + location );

            Util.Log( "is_bgm_mute_:" + is_bgm_mute_ );
            // Resumes the BGM paused in shouldDisplayRewardedVideo.
            SoundManager.UnPauseBGM();
        }

        void didCloseRewardedVideo( ChartboostSDK.CBLocation location )
        {
            Util.Log( "didCloseRewardedVideo: " + location );
            ActiveRewardVideo = false;

            // Closing unblocks input unconditionally, whatever the flag was.
            if ( StageSelectScene.instance_ != null )
            {
                StageSelectScene.instance_.SetSelectable( true );
            }
            else if ( main.MainGameScene.instance != null )
            {
                main.MainGameScene.EnableInputBlockPanel( false );
            }
        }

        void didClickRewardedVideo( ChartboostSDK.CBLocation location )
        {
            Util.Log( "didClickRewardedVideo: " + location );
        }

        void didCacheRewardedVideo( ChartboostSDK.CBLocation location )
        {
            Util.Log( "didCacheRewardedVideo: " + location );
        }

        bool shouldDisplayRewardedVideo( ChartboostSDK.CBLocation location )
        {
            Util.Log( "shouldDisplayRewardedVideo: " + location );

            // The mute state is saved and BGM paused before returning true, which lets the SDK
            // display the video.
            is_bgm_mute_ = SoundManager.isMuteBgm;
            SoundManager.PauseBGM();

            return true;
        }

        void didCompleteRewardedVideo( ChartboostSDK.CBLocation location, int reward )
        {
            Util.Log( string.Format( "didCompleteRewardedVideo: reward {0} at location {1}", reward, location ) );

            //.リワード広告コインプレゼント
            PriceManager.PriceInfo price = PriceManager.GetPriceInfo( PriceLabelDef.PRICE_REWARD_AD_MOVIE );

            if ( GetCBLocation( AdsDefine.Location.RewordContinue ) == location )
            {	//.リトライ
                CacheRewardedVideo( AdsDefine.Location.RewordContinue );
            }
            else if ( GetCBLocation( AdsDefine.Location.ResultRewordLife ) == location )
            {	//.リトライ
                CacheRewardedVideo( AdsDefine.Location.ResultRewordLife );
            }
            else if ( price != null )
            { 	//.通貨をプレゼント
                SaveDataManager.instance_.AddCoin( price.Value );
                SaveDataManager.Save( true, false );
            }
        }

        void didDisplayRewardedVideo( ChartboostSDK.CBLocation location )
        {
            Util.Log( "didDisplayRewardedVideo: " + location );
        }

        //--------------------------------------------------
        //.InPlay
        //--------------------------------------------------
        void didCacheInPlay( ChartboostSDK.CBLocation location )
        {
            Util.Log( "didCacheInPlay called: " + location );
        }

        void didFailToLoadInPlay( ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error )
        {
            Util.Log( string.Format( "didFailToLoadInPlay: {0} at location: {1}", error, location ) );
        }

        void didPauseClickForConfirmation()
        {
            Util.Log( "didPauseClickForConfirmation called" );
        }

        void willDisplayVideo( ChartboostSDK.CBLocation location )
        {
            Util.Log( "willDisplayVideo: " + location );
        }
        
        public static void TrackIAP_GooglePlay( string title, string description, string price, string currency, string productID, string purchaseData, string purchaseSignature )
        {
            // Forwards the purchase fields to the SDK unchanged.
            ChartboostSDK.Chartboost.trackInAppGooglePlayPurchaseEvent( title, description, price, currency, productID, purchaseData, purchaseSignature );
        }
    }
}//.end namespace
