/*
 * Message panel listing incoming life gifts, life requests and co-op unlock requests from the
 * network, each as a grid of sender icons with a count label. Open rebuilds everything through
 * Refresh; when logged out, the connect section is shown and the three message sections are
 * hidden. ReceiveHeartAll starts a coroutine that accepts gifts one at a time, deleting each
 * request through the network and adding its life locally, until gifts run out, life is full or a
 * call returns an error.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace app {
	public class MessageInfoUI : UiBehaviour {

		#region variable

		[SerializeField]
		RectTransform icon_prefab_ = null;

		[SerializeField]
		RectTransform closed_message_ = null;

		[SerializeField]
		RectTransform connect_ = null;

		[SerializeField]
		Button connect_button_ = null;

		[SerializeField]
		RectTransform invite_ = null;

		[SerializeField]
		RectTransform life_receive_ = null;

		[SerializeField]
		RectTransform life_send_ = null;

		[SerializeField]
		RectTransform coop_unlock_ = null;

		[SerializeField]
		Text life_receive_text_ = null;

		[SerializeField]
		Text life_send_text_ = null;

		[SerializeField]
		Text coop_unlock_text_ = null;

		[SerializeField]
		Text close_text_ = null;

		[SerializeField]
		Text nothing_text_ = null;
		#endregion

		#region method
		public override void Open()
		{
			base.Open();
			Refresh();
		}
		
		public override void Close()
		{
			base.Close();
		}

		void Refresh()
		{
			if ( NetworkManager.LoggedIn ) {
				connect_.gameObject.SetActive( false );
				invite_.gameObject.SetActive( true );

				// Gifts are offered only while life is not full; the other two sections just need
				// a non-empty list.
				life_receive_.gameObject.SetActive( NetworkManager.GiveHearts.Count > 0 && !SaveDataManager.PlayData.IsLifeMax() );
				life_send_.gameObject.SetActive( NetworkManager.AskHearts.Count > 0 );
				coop_unlock_.gameObject.SetActive( NetworkManager.AskStageUnlocks.Count > 0 );

				// The lists are rebuilt after activation because each rebuild skips a section that
				// is not active in the hierarchy.
				RefreshHeartList( life_receive_, NetworkManager.GiveHearts );
				RefreshHeartList( life_send_, NetworkManager.AskHearts );
				RefreshStageUnlockList( coop_unlock_, NetworkManager.AskStageUnlocks );

				bool check_msg_exist = false;
				// Any visible section hides the closed-message art and shows the close text; with
				// none visible, the nothing text is shown instead.
				if ( life_receive_.gameObject.activeInHierarchy ||
				life_send_.gameObject.activeInHierarchy ||
				coop_unlock_.gameObject.activeInHierarchy ) {
					check_msg_exist = true;
				}

				if ( check_msg_exist ) {
					closed_message_.gameObject.SetActive( false );
					close_text_.gameObject.SetActive( true );
					nothing_text_.gameObject.SetActive( false );
				}
				else {
					closed_message_.gameObject.SetActive( true );
					close_text_.gameObject.SetActive( false );
					nothing_text_.gameObject.SetActive( true );
				}

				// Each label is formatted with its own list's count as the first argument.
				life_receive_text_.text = string.Format(
					TextManager.GetText( "MSG_UI_TXT_RECEIVE_LIFE" ), NetworkManager.GiveHearts.Count );
				life_send_text_.text = string.Format(
					TextManager.GetText( "MSG_UI_TXT_SEND_LIFE" ), NetworkManager.AskHearts.Count );
				coop_unlock_text_.text = string.Format(
					TextManager.GetText( "MSG_UI_TXT_COOP" ), NetworkManager.AskStageUnlocks.Count );
			}
			else {
				connect_.gameObject.SetActive( true );
				invite_.gameObject.SetActive( false );
				life_receive_.gameObject.SetActive( false );
				life_send_.gameObject.SetActive( false );
				coop_unlock_.gameObject.SetActive( false );
				close_text_.gameObject.SetActive( false );

				nothing_text_.gameObject.SetActive( true );
				closed_message_.gameObject.SetActive( true );
				close_text_.gameObject.SetActive( true );
				nothing_text_.gameObject.SetActive( false );
			}
			// invite_ ends up hidden on every path, after either branch has set it.
			invite_.gameObject.SetActive( false );
		}

		/// <summary>
		/// Destroys the current icons under the section's grid, then creates one icon per request
		/// with the sender looked up in AllUsers. Destroy takes effect at the end of the frame, so
		/// the old and new icons coexist until then.
		/// </summary>
		void RefreshHeartList( RectTransform root, System.Collections.Generic.List<NetworkManager.HeartInfo> request_list )
		{
			if ( !root.gameObject.activeInHierarchy ) {
				return;
			}

			var layout = root.GetComponentInChildren<GridLayoutGroup>();

			foreach ( Transform i in layout.transform ) {
				Destroy( i.gameObject );
			}

			for ( int i = 0; i < request_list.Count; ++i ) {
				var parent = Instantiate( icon_prefab_ );
				parent.gameObject.SetActive( true );
				parent.SetParent( layout.transform, false );
				var icon = parent.GetComponent<FacebookIcon>();
				icon.IsPlayer = false;
				icon.UserInfo = NetworkManager.AllUsers[request_list[i].SenderId];
			}
		}

		/// <summary>
		/// Same rebuild as RefreshHeartList, for stage unlock requests.
		/// </summary>
		void RefreshStageUnlockList(RectTransform root, System.Collections.Generic.List<NetworkManager.StageUnlockInfo> request_list )
		{
			if ( !root.gameObject.activeInHierarchy ) {
				return;
			}

			var layout = root.GetComponentInChildren<GridLayoutGroup>();

			foreach ( Transform i in layout.transform ) {
				Destroy( i.gameObject );
			}

			for ( int i = 0; i < request_list.Count; ++i ) {
				var parent = Instantiate( icon_prefab_ );
				parent.gameObject.SetActive( true );
				parent.SetParent( layout.transform, false );
				var icon = parent.GetComponent<FacebookIcon>();
				icon.IsPlayer = false;
				icon.UserInfo = NetworkManager.AllUsers[request_list[i].SenderId];
			}
		}

		/// <summary>
		/// Started by name, so StopCoroutine with the same string can stop it.
		/// </summary>
		public void ReceiveHeartAll()
		{
			StartCoroutine( "Coroutine_ReceiveHeartAll" );
		}

		IEnumerator Coroutine_ReceiveHeartAll()
		{
			NetworkManager.EnableConnectingUI( NetworkManager.ConnectingState.AppRequest );

			int count = 0;
			bool has_error = false;
			// Each pass deletes the first gift, then yields while the API call is running. The
			// callback removes that gift only when the response JSON has a success key, and that
			// shrunk list is what the loop condition then sees. A response with neither success
			// nor an error leaves the gift at index 0, so it is sent again on the next pass.
			while ( NetworkManager.GiveHearts.Count > 0 && !SaveDataManager.PlayData.IsLifeMax() && !has_error ) {
				NetworkManager.AppRequest_Delete( NetworkManager.GiveHearts[0].Id, ( result ) => {
					Util.Log( "Coroutine_ReceiveHeartAll/AppRequest_Delete:" + result.RawResult );
					if ( result.Error == null ) {
						var json = LitJson.JsonMapper.ToObject<LitJson.JsonData>( result.RawResult );
						if ( json.HasKey( "success" ) ) {
							// Index 0 is read before it is removed; life grows by that gift's Num.
							int num = NetworkManager.GiveHearts[0].Num;
							SaveDataManager.PlayData.AddLife( num );
							NetworkManager.GiveHearts.RemoveAt( 0 );
							++count;
						}
					}
					else {
						has_error = true;
					}
				} );

				while ( FacebookManager.IsApiCalling ) {
					yield return null;
				}
			}

			// The connecting UI is turned off on every exit. An error opens the network error
			// dialog on stage select; otherwise the panel closes.
			NetworkManager.EnableConnectingUI( NetworkManager.ConnectingState.AppRequest, false );

			if ( has_error ) {
				app.StageSelectScene.instance_.OpenConfrimation( "MSG_UI_NETWORK_CONNECT_ERROR" );
			}
			else {
				Close();
			}
		}
		#region unity

		void Start()
		{
			NetworkManager.RegistLoginButton( connect_button_ );
		}
		#endregion
		#endregion
	}
}
