/*
 * Drives the life shop panel. It shows the current life and a minutes/seconds countdown read from
 * SaveDataManager, and it sets the diamond charge, ad charge, friend request, invite and connect
 * buttons from the life and login state. Open sets everything once and caches old_life_ and
 * old_loggedin_. After that, Update polls every frame and rewrites only what differs from those
 * cached values. Charging first compares usable diamonds with the price and opens the diamond shop
 * when they are short. Otherwise it shows a price confirmation: in the main game the result
 * arrives through callbacks, and on stage select Update polls confrim_ui_ for it.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using LitJson;
using app.main;

namespace app {
	public class LifeShopUI : UiBehaviour {
		#region variable

		[SerializeField]
		NumberText number_text_ = null;

		[SerializeField]
		Transform time_ = null;

		[SerializeField]
		NumberText number_time_min_ = null;

		[SerializeField]
		NumberText number_time_sec_ = null;

		/// <summary>
		/// Life at the last button refresh. Open overwrites the -1 before Update compares against
		/// it, so the interactable states are rewritten only when life changes.
		/// </summary>
		int old_life_ = -1;

		TimeSpan rest_time_;

		/// <summary>
		/// Rest time rounded up to whole seconds at the last redraw, so 61.2 s is stored as 62.
		/// Update redraws only when this rounded value moves, which makes the clock change once per
		/// second rather than every frame.
		/// </summary>
		int old_rest_time_secons_;

		[SerializeField]
		Button button_connect_ = null;

		[SerializeField]
		Button button_invite_ = null;

		[SerializeField]
		Button button_request_ = null;

		[SerializeField]
		Button button_charge_ = null;

		[SerializeField]
		Button button_ad_charge_ = null;
		
		[SerializeField]
		Text text_request_ = null;

		[SerializeField]
		NumberText number_price_ = null;

		[SerializeField]
		DiamondUI diamond_ui_ = null;

		Button ButtonConnect {
			get {
				return button_connect_;
			}
		}
		Button ButtonInvite {
			get {
				return button_invite_;
			}
		}
		Button ButtonRequest {
			get {
				return button_request_;
			}
		}
		Button ButtonCharge {
			get {
				return button_charge_;
			}
		}
		Button ButtonAdCharge {
			get {
				return button_ad_charge_;
			}
		}
		Text TextRequest {
			get {
				return text_request_;
			}
		}

		/// <summary>
		/// Filled lazily on the first ApplyRestTime from every Image and Text under time_, then
		/// reused for each recolor.
		/// </summary>
		UnityEngine.UI.Image[] time_images_ = null;
		UnityEngine.UI.Text[] time_texts_ = null;

		bool old_loggedin_;

		/// <summary>
		/// Confirmation opened on stage select; Update polls it until it is disabled, then clears
		/// it.
		/// </summary>
		ConfrimationUI confrim_ui_;

		bool req_refresh_;

		const uint PRICE_LIFE_CHARGE_ID = PriceLabelDef.PRICE_CHARGE_LIFE;

		static Color LIFE_MAX_COLOR = new Color( 0.3f, 0.3f, 0.3f );
		#endregion

		#region method
		void ApplyLife( int life )
		{
			number_text_.Value = life;
		}

		/// <summary>
		/// Writes only the Minutes and Seconds components of the span, so 1 h 2 min 5 s shows as 2
		/// and 5; hours are never displayed.
		/// </summary>
		void ApplyRestTime( TimeSpan timespan )
		{
			if ( time_images_ == null ) {
				time_images_ = time_.GetComponentsInChildren<Image>();
			}
			if ( time_texts_ == null ) {
				time_texts_ = time_.GetComponentsInChildren<Text>();
			}
			number_time_min_.Value = timespan.Minutes;
			number_time_sec_.Value = timespan.Seconds;

			// Full life tints every image and text under the timer gray; otherwise images go black
			// and texts white.
			if ( SaveDataManager.PlayData.IsLifeMax() ) {

				foreach ( var i in time_images_ ) {
					i.color = LIFE_MAX_COLOR;
				}

				foreach ( var i in time_texts_ ) {
					i.color = LIFE_MAX_COLOR;
				}
			}
			else {
				foreach ( var i in time_images_ ) {
					i.color = Color.black;
				}

				foreach ( var i in time_texts_ ) {
					i.color = Color.white;
				}
			}

			old_rest_time_secons_ = Mathf.CeilToInt( (float)timespan.TotalSeconds );
		}

		/// <summary>
		/// Button handler. A scene other than StageSelect or MainGame makes this do nothing.
		/// </summary>
		public void OnChargeLife()
		{
			var price = PriceManager.GetPriceInfo( PRICE_LIFE_CHARGE_ID );
			
			// Too few usable diamonds: open the current scene's diamond shop instead of asking for
			// confirmation.
			if ( diamond_ui_.UsableDiamondNum < price.Value ) {
				if ( GameManager.NowScene == SceneTags.StageSelect ) {
					app.StageSelectScene.instance_.OpenDiamondShop();
				}
				else if ( GameManager.NowScene == SceneTags.MainGame ) {
					MainGameScene.UIStateMachine_.ChangeStateDiamondShop( true );
				}
			}
			else {
				if ( GameManager.NowScene == SceneTags.StageSelect ) {
					// No callback is passed here, so Update picks up the decision once this
					// confirmation is no longer enabled.
					confrim_ui_ = app.StageSelectScene.instance_.OpenPriceConfrimation( price,
						"MSG_UI_CONFRIM_PRICE_LIFE_CHARGE",
						"MSG_UI_CONFRIM_BTN_YES",
						"MSG_UI_CONFRIM_BTN_NO" );
				}
				else if ( GameManager.NowScene == SceneTags.MainGame ) {
					// The main game reuses its shared PriceConfrim panel with decide/cancel
					// callbacks, applies the price to its PricedUI, then stacks the DiamondConfrim
					// state so the callbacks can pop back.
					MainGameScene.UIMng.PriceConfrim.Setup(
						OnChargeLifeDecide, OnChargeLifeCancel,
						"MSG_UI_CONFRIM_PRICE_LIFE_CHARGE",
						"MSG_UI_CONFRIM_BTN_YES",
						"MSG_UI_CONFRIM_BTN_NO",
						false );

					MainGameScene.UIMng.PriceConfrim.GetComponent<PricedUI>().
						Apply( price );

					MainGameScene.UIStateMachine_.ChangeState( EnumMainGameStateMachine.DiamondConfrim, UIStateMachine.RequestType.Stack );
				}
			}
		}

		/// <summary>
		/// Both branches refill life to max, play the power-up sound and log only when ComputePrice
		/// on the panel's PricedUI returns true. The main game then releases the panel and pops the
		/// state, while stage select closes this shop. Save runs on every path.
		/// </summary>
		void OnChargeLifeDecide( ConfrimationUI confrim_ui )
		{
			if ( GameManager.NowScene == SceneTags.MainGame ) {
				bool decide = MainGameScene.UIMng.PriceConfrim.GetComponent<PricedUI>().ComputePrice();

				if ( decide ) {
					SaveDataManager.instance_.SetLifeMax();
					SoundManager.PlaySE( SEDef.Tag.SE_POWERUP, false );

					Analytics.LogEvent( Analytics.Categoly.Diamond, "ライフ回復", string.Empty, 0 );
				}

				MainGameScene.UIMng.PriceConfrim.Release();
				MainGameScene.UIStateMachine_.ChangeStatePop2();
			}
			else {
				bool decide = confrim_ui.GetComponent<PricedUI>().ComputePrice();

				if ( decide ) {
					SaveDataManager.instance_.SetLifeMax();
					SoundManager.PlaySE( SEDef.Tag.SE_POWERUP, false );

					Analytics.LogEvent( Analytics.Categoly.Diamond, "ライフ回復", string.Empty, 0 );
				}
				Close();
			}
			SaveDataManager.Save( false,false );
		}

		/// <summary>
		/// Only the main game needs cleanup here; on stage select an undecided confirmation is just
		/// dropped by Update.
		/// </summary>
		void OnChargeLifeCancel( ConfrimationUI confrim_ui )
		{
			if ( GameManager.NowScene == SceneTags.MainGame ) {
				MainGameScene.UIMng.PriceConfrim.Release();
				MainGameScene.UIStateMachine_.ChangeStatePop();
			}
		}

		/// <summary>
		/// Friend request and invite act only on the stage select scene; elsewhere the press is
		/// ignored.
		/// </summary>
		public void OnRequestFriend()
		{
			if ( GameManager.NowScene == SceneTags.StageSelect ) {
				app.StageSelectScene.instance_.OpenLifeRequest();

			}
		}

		public void OnInviteFriend()
		{
			if ( GameManager.NowScene == SceneTags.StageSelect ) {
				app.StageSelectScene.instance_.OpenFriendInvite();
			}
		}

		/// <summary>
		/// base.Open runs first, then labels and buttons are set from saved data. old_loggedin_ and
		/// old_life_ are recorded last, so the next Update sees no change.
		/// </summary>
		public override void Open()
		{
			base.Open();
			ApplyLife( SaveDataManager.Life );
			rest_time_ = TimeSpan.FromTicks( SaveDataManager.PlayData.LifeRestTick );
			ApplyRestTime( rest_time_ );

			// Logged in with app friends shows the ask text, logged in without them shows the
			// invite text, and logged out shows the connect text. Exactly one of the request,
			// invite and connect buttons is shown for each of those three cases.
			if ( NetworkManager.LoggedIn ) {
				if ( NetworkManager.AppFriends.Count > 0 ) {
					text_request_.text = TextManager.GetText( "MSG_UI_LIFE_FRIEND_GET" );
				}
				else {
					text_request_.text = TextManager.GetText( "MSG_UI_LIFE_FRIEND_INVITE" );
				}
			}
			else {
				text_request_.text = TextManager.GetText( "MGS_UI_TXT_FB_CONNECT" );
			}
			ButtonRequest.gameObject.SetActive( NetworkManager.LoggedIn && NetworkManager.AppFriends.Count > 0 );
			ButtonInvite.gameObject.SetActive( NetworkManager.LoggedIn && NetworkManager.AppFriends.Count <= 0 );
			ButtonConnect.gameObject.SetActive( !NetworkManager.LoggedIn );

			old_loggedin_ = NetworkManager.LoggedIn;

			// Charge and request are usable only at zero life; ad charge is disabled only when
			// life equals 5.
			if ( SaveDataManager.PlayData.Life > 0 ) {
				ButtonCharge.interactable = false;
				ButtonRequest.interactable = false;
			}
			else {
				ButtonCharge.interactable = true;
				ButtonRequest.interactable = true;
			}

			if ( SaveDataManager.PlayData.Life == 5 ) {
				ButtonAdCharge.interactable = false;
			}
			else {
				ButtonAdCharge.interactable = true;
			}
			
			old_life_ = SaveDataManager.PlayData.Life;
		}

		public override void Close()
		{
			base.Close();
		}

		#region unity
		/// <summary>
		/// Registers the connect button with the network login and shows the charge price once; the
		/// price label is not refreshed later.
		/// </summary>
		void Start()
		{
			NetworkManager.RegistLoginButton( button_connect_ );

			number_price_.Value = PriceManager.GetPriceInfo( PRICE_LIFE_CHARGE_ID ).Value;
		}
		
		void Update()
		{
			bool life_div = false;
			// The number text's OldValue is the last life shown, so it doubles as the change
			// check.
			if ( number_text_.OldValue != SaveDataManager.PlayData.Life ) {
				ApplyLife( SaveDataManager.PlayData.Life );
				life_div = true;
			}
			
			rest_time_ = TimeSpan.FromTicks( SaveDataManager.PlayData.LifeRestTick );

			// A life change forces a redraw because the full-life coloring depends on life even
			// when the second has not ticked.
			if ( life_div || old_rest_time_secons_ != Mathf.CeilToInt( (float)rest_time_.TotalSeconds ) ) {
				ApplyRestTime( rest_time_ );
			}

			// On a login change the request button is shown whenever logged in, whatever the
			// friend count. The friend-count checks further down then correct request and invite
			// visibility in the same frame.
			if ( old_loggedin_ != NetworkManager.LoggedIn ) {
				if ( NetworkManager.LoggedIn ) {
					text_request_.text = TextManager.GetText( "MSG_UI_LIFE_FRIEND_GET" );
				}
				else {
					text_request_.text = TextManager.GetText( "MGS_UI_TXT_FB_CONNECT" );
				}
				ButtonRequest.gameObject.SetActive( NetworkManager.LoggedIn );
				ButtonConnect.gameObject.SetActive( !NetworkManager.LoggedIn );

				old_loggedin_ = NetworkManager.LoggedIn;
			}

			if ( old_life_ != SaveDataManager.PlayData.Life ) {
				if ( SaveDataManager.PlayData.Life > 0 ) {
					ButtonCharge.interactable = false;
					ButtonRequest.interactable = false;
				}
				else {
					ButtonCharge.interactable = true;
					ButtonRequest.interactable = true;
				}

				if ( SaveDataManager.PlayData.Life == 5 ) {
					ButtonAdCharge.interactable = false;
				}
				else {
					ButtonAdCharge.interactable = true;
				}

				old_life_ = SaveDataManager.PlayData.Life;
			}

			// SetActive is called only when the state differs, keeping button visibility in step
			// with login and friend count every frame.
			if ( ButtonRequest.gameObject.activeSelf != ( NetworkManager.LoggedIn && NetworkManager.AppFriends.Count > 0 ) ) {
				ButtonRequest.gameObject.SetActive( NetworkManager.LoggedIn && NetworkManager.AppFriends.Count > 0 );
			}
			if ( ButtonInvite.gameObject.activeSelf != ( NetworkManager.LoggedIn && NetworkManager.AppFriends.Count <= 0 ) ) {
				ButtonInvite.gameObject.SetActive( NetworkManager.LoggedIn && NetworkManager.AppFriends.Count <= 0 );
			}
			if ( ButtonConnect.gameObject.activeSelf != !NetworkManager.LoggedIn ) {
				ButtonConnect.gameObject.SetActive( !NetworkManager.LoggedIn );
			}

			// The stage select confirmation has closed: apply the purchase only if it was decided,
			// and drop the reference either way so this runs once.
			if ( confrim_ui_ != null && !confrim_ui_.Enable ) {
				if ( confrim_ui_.Decided ) {
					OnChargeLifeDecide( confrim_ui_ );
				}
				confrim_ui_ = null;
			}
		}
		#endregion
		#endregion


	}
}
