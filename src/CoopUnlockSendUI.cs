/*
 * Lists the player's app friends with a toggle each and sends one batched stage-unlock request to
 * the checked ones. Refresh builds a row for each NetworkManager.AppFriends entry.
 * OnNodeCheckChanged and OnAllCheckClick keep the check images and send button in step with the
 * toggles. The send coroutine skips friends already in NetworkManager.LastUnlockRequestedTime and
 * sends a single request for the rest. It then records the send time for every recipient the
 * response names and saves those times.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using Facebook.Unity;
using LitJson;
using System.Text.RegularExpressions;

namespace app {

//--------------------------------------------------------------------------------

// ステージ解放リクエスト送信UI.
public class CoopUnlockSendUI : UiBehaviour
{
	[SerializeField] private RectTransform	list_node_prefab_ = null;		// リストノードのプレハブ.
	[SerializeField] private RectTransform	list_parent_ = null;			// 生成したリストノードのペアレント.
	[SerializeField] private Image			check_on_img_ = null;			// チェックONの画像.
	[SerializeField] private Image			check_off_img_ = null;			// チェックOFFの画像.
	[SerializeField] private Button			receive_btn_ = null;			// リクエスト送信ボタン.

	private List< RequestListNode >			request_nodes_ = new List< RequestListNode >();	// 生成したノードリスト.
	private bool							is_all_on_;						// 全てON?
	private bool							is_any_on_;						// どれか1つでもON?

	//----------------------------------------------------------------
	public override void Open() {
		base.Open();

		Refresh();
	}
	public override void Close() {
		base.Close();
	}
	//----------------------------------------------------------------

	// リストリフレッシュ.
	public void Refresh()
	{
		request_nodes_.Clear();

		// 既に存在している分は削除.
		foreach( Transform t in list_parent_.transform ) {
			GameObject.Destroy( t.gameObject );
		}

		// リストを生成.
		var keys = NetworkManager.AppFriends.Keys;
		foreach( var key in keys )
		{
			// ノードを生成.
			RectTransform node_rt = (RectTransform)GameObject.Instantiate( list_node_prefab_ );
			node_rt.gameObject.SetActive( true );
			node_rt.SetParent( list_parent_.transform,false );

			RequestListNode node = node_rt.GetComponent< RequestListNode >();

			// 初期値はON.
			node.Toggle.onValueChanged.AddListener( OnNodeCheckChanged );
			node.Toggle.isOn = true;

			// The row keeps the friend's user info, and the send coroutine reads the user id from
			// it.
			node.UserInfo = NetworkManager.AppFriends[key];

			node.GetComponentInChildren<FacebookIcon>().UserInfo = NetworkManager.AppFriends[key];

			// 通知の一覧に追加.
			request_nodes_.Add( node );
		}

		is_all_on_ = true;
		is_any_on_ = true;
		receive_btn_.interactable = true;

		// ON/OFF画像
		check_on_img_.enabled = is_all_on_;
		check_off_img_.enabled = !is_all_on_;
	}

	/// <summary>
	/// Every row is rescanned rather than using the argument, so an empty list leaves the button
	/// disabled.
	/// </summary>
	public void OnNodeCheckChanged( bool on )
	{
		// 全てがONになっているかチェック.
		is_all_on_ = true;
		is_any_on_ = false;
		foreach( RequestListNode node in request_nodes_ )
		{
			if( node.Toggle.isOn == false ) {
				is_all_on_ = false;
			}else {
				is_any_on_ = true;
			}
		}

		// ON/OFF画像
		check_on_img_.enabled = is_all_on_;
		check_off_img_.enabled = !is_all_on_;

		// どれかがONになっているか.
		receive_btn_.interactable = is_any_on_;
		if( is_any_on_ ) {
			receive_btn_.animator.SetTrigger( "Normal" );
		}else {
			receive_btn_.animator.SetTrigger( "Disabled" );
		}
	}

	// 全てにチェック.
	public void OnAllCheckClick()
	{
		// The flag is copied before the loop because every isOn change re-enters
		// OnNodeCheckChanged and rewrites is_all_on_.
		bool all_on = is_all_on_;

		// もし全てONであるなら、全てOFFにしてしまう.
		// ONとOFFが混合しているか、全てOFFであるなら、全てONにしてしまう.
		foreach( RequestListNode node in request_nodes_ ) {
			if( !all_on ) {
				node.Toggle.isOn = true;
			}else {
				node.Toggle.isOn = false;
			}
		}
	}

	// 送信ボタン.
	public void OnExecute() {
		// The coroutine is started by name, so renaming the method breaks this call.
		StartCoroutine( "Coroutine_SendRequests" );
	}

	//----------------------------------------------------------------
	public IEnumerator Coroutine_SendRequests()
	{
		// 処理が全て終わるまで着信の通信を許可しない.
		NetworkManager.EnableConnectingUI( NetworkManager.ConnectingState.AppRequest, true );

		// 選んだ時間を記録.
		DateTime now = DateTime.Now;

		// 送信するリストを生成.
		List< string > packUserIds = new List< string >( request_nodes_.Count );
		// now, taken just above, is the one timestamp recorded for every recipient in this batch.
		// A checked friend with any entry in LastUnlockRequestedTime is skipped, however old that
		// entry is.
		foreach( RequestListNode node in request_nodes_ )
		{
			// チェックしているものだけ.
			if( node.Toggle.isOn )
			{
				// 連続で送信出来ないようにチェック.
				if( NetworkManager.LastUnlockRequestedTime.ContainsKey( node.UserInfo.UserId ) ) {
					continue;
				}

				// まとめて送るリストに登録.
				packUserIds.Add( node.UserInfo.UserId );
			}
		}

		// リクエストを送る.
		bool is_error = false;
		// With no eligible friends nothing is sent and is_error stays false, so the panel just
		// closes once deletions drain.
		if( packUserIds.Count > 0 )
		{
			// The requested stage is one past the saved UnlockStageLv.
			NetworkManager.AppRequest_AskStageUnlock
				(
					packUserIds.ToArray(),
					SaveDataManager.PlayData.UnlockStageLv+1,
					1,
					( result ) => {
	
						Util.Log( result.RawResult );

						if( result.Error == null ) {

							JsonData json = LitJson.JsonMapper.ToObject< JsonData >( result.RawResult );

							// キャンセルされたら.
							if( json.HasKey( "cancelled" ) ) {

								Util.Log( "cancelled:AppRequest_AskStageUnlock" );

							}else {

								// to が一個しかない場合 
								if( json.HasKey( "to" ) ) { 

									// The "to" value can list several ids separated by commas, and
									// each one gets the batch timestamp. The times are saved only
									// after a response that was neither an error nor cancelled.
									string to = (string)json["to"];
									string[] to_arr = to.Split( ',' );
									for( int i=0; i<to_arr.Length; ++i ) {

										Util.Log( "sended:AppRequest_AskStageUnlock/to=" + to_arr[i] );

										// リクエストを送った時間を記録.
										NetworkManager.LastUnlockRequestedTime[ to_arr[i] ] = now;
									}
								}else {
								 // to が複数ある場合 

									// [ "o", "t", "o", "[", "0", "]" ] 以降のキーワード
									foreach( string key in json.Keys ) {

										// Keys such as to[0] or to[3] each hold one recipient id.
										if( Regex.IsMatch( key, @"to\[\d+\]" ) ) {
										
											string to = (string)json[key];
											Util.Log( "sended:AppRequest_AskStageUnlock/" + key +"=" + to );

											// リクエストを送った時間を記録.
											NetworkManager.LastUnlockRequestedTime[ to ] = now;
										}
									}
								}

								// セーブ.
								NetworkManager.RequestedTime_Save();
							}

						}else{

							is_error = true;

						}

					}
				);

			// リクエストが終わるまで待つ.
			while( FacebookManager.IsAppReqenting ) {
				// The coroutine waits for the single request to finish, so is_error holds its
				// final value before it is read.
				yield return null;
			}
		}

		// 削除処理が全て終わるまで待つ.
		while( NetworkManager.DeleteRequests.Count > 0 ) {
			yield return null;
		}
		NetworkManager.EnableConnectingUI( NetworkManager.ConnectingState.AppRequest, false );

		if( is_error ) {
			// リクエスト送信失敗.
			StageSelectScene.instance_.OpenConfrimation( "MSG_UI_NETWORK_CONNECT_ERROR" );
		}else {
			// 動作終了.
			Close();
		}
	}


	//--------------------------------------------------------------------
	void Start()
	{
		
	}
}

//--------------------------------------------------------------------------------

} // namespace app {
