/*
 * Lists the stage-unlock requests other players have sent, with one toggle row each, and answers
 * the checked ones. Refresh rebuilds the rows from NetworkManager.AskStageUnlocks. Every toggle
 * change runs OnNodeCheckChanged, which recomputes the all-on and any-on flags that drive the
 * check images and the send button. OnExecute starts a coroutine that answers the checked rows one
 * at a time, removes answered requests from the shared list and queues them for deletion, and
 * closes the panel if no network error occurred.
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

//----------------------------------------------------------------------------------

// ステージ解放を受け取るUI.
public class CoopUnlockReceiveUI : UiBehaviour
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
		for( int i=0; i<NetworkManager.AskStageUnlocks.Count; ++i )
		{
			// ノードを生成.
			RectTransform node_rt = (RectTransform)GameObject.Instantiate( list_node_prefab_ );
			node_rt.gameObject.SetActive( true );
			node_rt.SetParent( list_parent_.transform,false );

			RequestListNode node = node_rt.GetComponent< RequestListNode >();

			// 初期値はON.
			node.Toggle.onValueChanged.AddListener( OnNodeCheckChanged );
			// The listener is attached before isOn is set, so switching a prefab toggle on here
			// can fire OnNodeCheckChanged before this row is in request_nodes_. The flags are
			// forced to all-on after the loop either way.
			node.Toggle.isOn = true;

			node.RequestInfo = NetworkManager.AskStageUnlocks[i];

			node.GetComponentInChildren<FacebookIcon>().UserInfo = NetworkManager.AppFriends[NetworkManager.AskStageUnlocks[i].SenderId];

			// 通知の一覧に追加.
			request_nodes_.Add( node );
		}

		// Every row starts checked, so both flags and the button start enabled. With no requests
		// the button also stays interactable until a toggle changes.
		is_all_on_ = true;
		is_any_on_ = true;
		receive_btn_.interactable = true;

		// ON/OFF画像
		check_on_img_.enabled = is_all_on_;
		check_off_img_.enabled = !is_all_on_;
	}

	/// <summary>
	/// The argument is ignored and every row is rescanned. With an empty list, all-on stays true,
	/// any-on stays false and the button is disabled.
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
		// The flag is copied first because each isOn assignment below fires OnNodeCheckChanged,
		// which rewrites is_all_on_ partway through the loop.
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
		// The coroutine is started by name, so this string must match the method name.
		StartCoroutine( "Coroutine_SendRequests" );
	}

	//----------------------------------------------------------------
	public IEnumerator Coroutine_SendRequests()
	{
		// 処理が全て終わるまで着信の通信を許可しない.
		NetworkManager.EnableConnectingUI( NetworkManager.ConnectingState.AppRequest, true );

		// 送信に失敗したか.
		bool is_error = false;

		// チェックしたものを順番に送信する.
		foreach( RequestListNode node in request_nodes_ )
		{
			// チェックしているものだけ.
			if( node.Toggle.isOn && node.RequestInfo != null )
			{
				NetworkManager.StageUnlockInfo unlock_info = node.RequestInfo as NetworkManager.StageUnlockInfo;

				// One request is sent per checked row. The callback runs when the response arrives
				// and sets is_error on failure; that flag is read only after the waits below.
				NetworkManager.AppRequest_GiveStageUnlock
					(
						unlock_info,
						( result ) => {

							Util.Log( result.RawResult );

							if( result.Error == null ) {

								JsonData json = LitJson.JsonMapper.ToObject< JsonData >( result.RawResult );

								// キャンセルされたら.
								if( json.HasKey( "cancelled" ) ) {

									Util.Log( "cancelled:AppRequest_GiveStageUnlock" );

								}else {

									// to が一個しかない場合 
									if( json.HasKey( "to" ) ) { 

										// A single "to" value can still hold several
										// comma-separated recipient ids, and each piece is logged.
										string to = (string)json["to"];
										string[] to_arr = to.Split( ',' );
										for( int i=0; i<to_arr.Length; ++i ) {

											Util.Log( "sended:AppRequest_GiveStageUnlock/to=" + to_arr[i] );

											// 送信したものだった場合は一覧から削除
											if( node.RequestInfo.SenderId == to ) {
												// A matched request is removed from AskStageUnlocks
												// and queued for deletion. Its row's RequestInfo is
												// cleared, so neither a later Refresh nor a later
												// send offers it again.
												NetworkManager.AskStageUnlocks.Remove( (NetworkManager.StageUnlockInfo)node.RequestInfo );
												NetworkManager.AppRequest_Delete( node.RequestInfo ); //同ユーザーへのリクエストを削除しておく
												node.RequestInfo = null;
												break;
											}
										}
									}else{
									 // to が複数ある場合 

										// [ "o", "t", "o", "[", "0", "]" ] 以降のキーワード
										foreach( string key in json.Keys ) {

											// Keys such as to[0] or to[12] each hold one recipient
											// id when several were answered.
											if( Regex.IsMatch( key, @"to\[\d+\]" ) ) {

												string to = (string)json[key];
												Util.Log( "sended:AppRequest_GiveStageUnlock/" + key + "=" + to );

												// 送信したものだった場合は一覧から削除
												if( node.RequestInfo.SenderId == to ) {
													NetworkManager.AskStageUnlocks.Remove( (NetworkManager.StageUnlockInfo)node.RequestInfo );
													NetworkManager.AppRequest_Delete( node.RequestInfo ); //同ユーザーへのリクエストを削除しておく
													node.RequestInfo = null;
													break;
												}
											}
										}
									}
								}

							}else{

								is_error = true;

							}
						}
					);

				// リクエストが終わるまで待つ.
				while( FacebookManager.IsAppReqenting ) {
					// Waiting here keeps the requests in sequence: the next row is sent only after
					// FacebookManager.IsAppReqenting clears.
					yield return null;
				}
			}
		}

		// 削除処理が全て終わるまで待つ.
		while( NetworkManager.DeleteRequests.Count > 0 ) {
			// Deletions queued by the callbacks must drain before the connecting UI is released.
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

	//----------------------------------------------------------------
	void Start()
	{
		
	}
}

//----------------------------------------------------------------------------------

} // namespace app {
