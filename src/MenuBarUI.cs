/*
 * Pause menu bar that shows or hides its body, syncs the BGM and SE toggles with the saved mute
 * state, and can request a rescue after a price confirmation. Open normally enables the menu, but
 * it closes the menu instead when ReqClose was set by a confirmed rescue. On stage select, Press
 * opens through the scene and closes through Close; elsewhere it only toggles the body.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app {
	public class MenuBarUI : UiBehaviour {

		#region variable

		[SerializeField]
		RectTransform menu_bar_body_ = null;

		[SerializeField]
		Toggle toggle_bgm_ = null;
		
		[SerializeField]
		Toggle toggle_se_ = null;

		[SerializeField]
		RescueConditionsUI rescue_ui_ = null;
		#endregion


		#region method

		public override bool IsPauseMenu {
			get {
				return true;
			}
		}

		public bool IsOpen {
			get {
				return menu_bar_body_.gameObject.activeSelf;
			}
		}

		public override void Open()
		{
			// Consumes the pending close request set by AppearRescueForceDicide.
			if ( ReqClose ) {
				Close();
				ReqClose = false;
			}
			else {
				Enable = true;
				OpenBody();

				if ( rescue_ui_ != null ) {
					rescue_ui_.Setup();
				}
			}
		}

		public override void Close()
		{
			if ( rescue_ui_ != null ) {
				rescue_ui_.gameObject.SetActive( false );
			}

			Enable = false;
			CloseBody();
		}

		public void Press()
		{
			if ( !menu_bar_body_.gameObject.activeInHierarchy ) {
				if ( GameManager.instance_ && GameManager.NowScene == SceneTags.StageSelect ) {
					StageSelectScene.instance_.OpenMenubar();
				}
				else {
					OpenBody();
				}
			}
			else {
				if ( GameManager.instance_ && GameManager.NowScene == SceneTags.StageSelect ) {
					Close();
				}
				else {
					CloseBody();
				}
			}
		}

		public void OpenBody()
		{
			// Every child under the body is hidden before the body is shown, so the menu opens
			// with none of its sub panels active.
			for ( int i = 0; i < menu_bar_body_.transform.childCount; ++i ) {
				menu_bar_body_.transform.GetChild( i ).gameObject.SetActive( false );
			}

			menu_bar_body_.gameObject.SetActive( true );

			if ( SoundManager.instance_ != null ) {
				// isOn true means muted, matching how ToggleSE and ToggleBGM read the toggles
				// back.
				toggle_bgm_.isOn = SoundManager.isSaveMuteBgm;
				toggle_se_.isOn = SoundManager.isSaveMuteSE;
			}
		}

		public void CloseBody()
		{
			menu_bar_body_.gameObject.SetActive( false );
			for ( int i = 0; i < menu_bar_body_.transform.childCount; ++i ) {
				menu_bar_body_.transform.GetChild( i ).gameObject.SetActive( false );
			}
		}

		void Start()
		{
		}

		/// <summary>
		/// The bool argument is ignored. The toggle's current isOn is applied as the save mute,
		/// stored as the MUTE_SE flag and saved at once. Without a SoundManager nothing changes.
		/// </summary>
		public void ToggleSE( bool change )
		{
			if ( SoundManager.instance_ == null ) {
				return;
			}
			SoundManager.SetMuteSE( SoundManager.MuteFlags.SaveMute, toggle_se_.isOn );

			if ( toggle_se_.isOn ) {
				SaveDataManager.PlayData.AddFlag( app.PlayDataParam.Flags.MUTE_SE );
			}
			else {
				SaveDataManager.PlayData.DelFlag( app.PlayDataParam.Flags.MUTE_SE );

			}
			SaveDataManager.Save( false,false );
		}

		/// <summary>
		/// Same as ToggleSE, for background music and the MUTE_BGM flag.
		/// </summary>
		public void ToggleBGM( bool change )
		{
			if ( SoundManager.instance_ == null ) {
				return;
			}
			SoundManager.SetMuteBgm( SoundManager.MuteFlags.SaveMute, toggle_bgm_.isOn );
			if ( toggle_bgm_.isOn ) {
				SaveDataManager.PlayData.AddFlag( app.PlayDataParam.Flags.MUTE_BGM );
			}
			else {
				SaveDataManager.PlayData.DelFlag( app.PlayDataParam.Flags.MUTE_BGM );
			}
			SaveDataManager.Save( false,false );
		}

		public void AppearRescueForce()
		{
			if ( rescue_ui_ == null ) {
				return;
			}

			if ( GameManager.instance_ && GameManager.NowScene == SceneTags.StageSelect ) {
				// The confirmation uses price id 0. Both handlers are attached here, and each
				// handler detaches both, so only one of them fires per confirmation.
				var confrim_ui = StageSelectScene.instance_.OpenPriceConfrimation( PriceManager.GetPriceInfo( 0 ), "MSG_UI_CONFRIM_BTN_YES", "MSG_UI_CONFRIM_BTN_YES", "MSG_UI_CONFRIM_BTN_NO" );
				confrim_ui.decided_event_ += AppearRescueForceDicide;
				confrim_ui.canceled_event_ += AppearRescueForceCancel;
			}
		}

		void AppearRescueForceDicide( ConfrimationUI confrim_ui )
		{
			confrim_ui.decided_event_ -= AppearRescueForceDicide;
			confrim_ui.canceled_event_ -= AppearRescueForceCancel;
			// If a rescue cannot appear, the confirmation is ignored and ReqClose stays unset.
			if ( !RescueManager.CanRescueAppear( true ) ) {
				return;
			}
			RescueManager.RequestAppearRescue();
			ReqClose = true;
		}

		void AppearRescueForceCancel( ConfrimationUI confrim_ui )
		{
			confrim_ui.decided_event_ -= AppearRescueForceDicide;
			confrim_ui.canceled_event_ -= AppearRescueForceCancel;
		}
		#endregion

	}
}
