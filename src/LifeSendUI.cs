/*
 * Lists the pending heart requests in NetworkManager.AskHearts, one toggle per request, and sends
 * a heart to each checked sender through a single NetworkManager.AppRequest_GiveHeart call.
 * request_infos_ ties each node to its request. After a confirmed send, the callback finds the
 * matching HeartInfo by sender id, deletes it with NetworkManager.AppRequest_Delete and removes it
 * from AskHearts. Toggle changes recompute the all-on and any-on flags behind the check images and
 * the send button. No send time is recorded, and errors always open the stage-select confirmation.
 */
using Facebook.Unity;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace app
{
	/// <summary>
	/// 届いたハート送信.
	/// </summary>
	public class LifeSendUI : UiBehaviour
	{
		/// <summary>
		/// リストノードプレハブ.
		/// </summary>
		[SerializeField]
		private RectTransform	list_node_prefab_ = null;

		/// <summary>
		/// リストノードの親.
		/// </summary>
		[SerializeField]
		private RectTransform	list_parent_ = null;

		/// <summary>
		/// 全チェックon画像.
		/// </summary>
		[SerializeField]
		private Image	check_on_img_ = null;

		/// <summary>
		/// 全チェックoff画像.
		/// </summary>
		[SerializeField]
		private Image	check_off_img_ = null;

		/// <summary>
		/// 送信ボタン.
		/// </summary>
		[SerializeField]
		private Button	execute_btn_ = null;

		/// <summary>
		/// リクエストノードリスト.
		/// </summary>
		private List<RequestListNode>	request_nodes_ = new List<RequestListNode>();
		/// <summary>
		/// Lets the send coroutine turn a checked node back into the HeartInfo it was built from.
		/// </summary>
		private Dictionary<RequestListNode, NetworkManager.HeartInfo>
			request_infos_ = new Dictionary<RequestListNode, NetworkManager.HeartInfo>();

		/// <summary>
		/// 全てのノードがチェックされているか.
		/// </summary>
		private bool	is_all_on_ = false;

		/// <summary>
		/// いずれかをノードがチェックされているか.
		/// </summary>
		private bool	is_any_on_ = false;

		public override void Open()
		{
			base.Open();

			Refresh();
		}

		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// 表示を完全リフレッシュ.
		/// </summary>
		public void Refresh()
		{
			// Destroy runs at the end of the frame, so clearing the list first keeps
			// OnNodeCheckChanged from counting the old nodes.
			request_nodes_.Clear();

			// 全ノードを破棄.
			foreach (Transform child in list_parent_.transform) {
				Destroy(child.gameObject);
			}

			for (int i=0; i<NetworkManager.AskHearts.Count; ++i) {
				// ノードを生成.
				RectTransform	obj   = Instantiate<RectTransform>(list_node_prefab_);
				obj.gameObject.SetActive(true);
				obj.SetParent(list_parent_.transform, false);

				RequestListNode node = obj.GetComponent<RequestListNode>();
				node.Toggle.onValueChanged.AddListener(OnNodeCheckChanged);
				node.Toggle.isOn = true;
				// The sender of each request is looked up in NetworkManager.AppFriends, so node i
				// shows the sender of AskHearts[i].
				node.UserInfo = NetworkManager.AppFriends[NetworkManager.AskHearts[i].SenderId];
				node.GetComponentInChildren<FacebookIcon>().UserInfo = NetworkManager.AppFriends[NetworkManager.AskHearts[i].SenderId];

				request_nodes_.Add(node);

				request_infos_[node] = NetworkManager.AskHearts[i];
			}

			// With no pending requests both flags are still true and the send button stays
			// enabled.
			is_all_on_ = true;
			is_any_on_ = true;
			execute_btn_.interactable = true;
			check_on_img_.enabled  = is_all_on_;
			check_off_img_.enabled = !is_all_on_;
		}

		/// <summary>
		/// ノードのチェック状態が変更された.
		/// </summary>
		/// <param name="on">On.</param>
		public void OnNodeCheckChanged(bool on)
		{
			// The argument is ignored; an empty list gives all-on true and any-on false, which
			// disables the button.
			is_all_on_ = true;
			is_any_on_ = false;

			foreach (RequestListNode node in request_nodes_) {
				if (!node.Toggle.isOn) {
					is_all_on_ = false;
				} else {
					is_any_on_ = true;
				}
			}

			check_on_img_.enabled  = is_all_on_;
			check_off_img_.enabled = !is_all_on_;

			execute_btn_.interactable = is_any_on_;
			if (is_any_on_) {
				execute_btn_.animator.SetTrigger("Normal");
			} else {
				execute_btn_.animator.SetTrigger("Disabled");
			}
		}

		/// <summary>
		/// 全チェックボタンがクリックされた.
		/// </summary>
		public void OnAllCheckClick()
		{
			// Copied because each isOn change re-enters OnNodeCheckChanged; if every node is on,
			// all are switched off, and otherwise all are switched on.
			bool all_check = is_all_on_;

			foreach (RequestListNode node in request_nodes_) {
				if (!all_check) {
					node.Toggle.isOn = true;
				} else {
					node.Toggle.isOn = false;
				}
			}
		}

		/// <summary>
		/// 送信.
		/// </summary>
		public void OnExecute()
		{
			// Started by name, so the method must keep this exact name.
			StartCoroutine("Coroutine_SendRequests");
		}

		/// <summary>
		/// 送信コルーチン.
		/// </summary>
		/// <returns>The coroutine send requests.</returns>
		public IEnumerator Coroutine_SendRequests()
		{
			// 接続UI表示を開始.
			NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.AppRequest, true);

			List<string> send_id_list = new List<string>(request_nodes_.Count);
			// Kept parallel to send_id_list so the callback searches only the requests chosen for
			// this send.
			List<NetworkManager.HeartInfo> request_info_list = new List<NetworkManager.HeartInfo>(request_nodes_.Count);

			foreach (RequestListNode node in request_nodes_) {
				if (node.Toggle.isOn) {
					// ID収集.
					send_id_list.Add(node.UserInfo.UserId);
					request_info_list.Add(request_infos_[node]);
				}
			}

			// Set by the callback through the closure and read only after the waits.
			bool isError = false;

			// 一度に送れる上限は50人までだが、5人程度を想定しているため分割しない.
			if (0 < send_id_list.Count) {
				// リクエスト送信.
				NetworkManager.AppRequest_GiveHeart(send_id_list.ToArray(), 1, delegate (IAppRequestResult result) {

					Util.Log(result.RawResult);

					if (result.Error == null) {
						JsonData data = LitJson.JsonMapper.ToObject<JsonData>(result.RawResult);

						if (data.HasKey("cancelled")) {
							// リクエストキャンセル.
							Util.Log("cancelled:AppRequest_GiveHeart");
						} else {
							// リクエスト許可.
							if (data.HasKey("to")) {
								// The value is a comma-separated id string; each id is matched
								// against SenderId, so sending to "11,22" deletes and removes the
								// requests from senders 11 and 22.
								string to = (string)data["to"];
								string[] to_array = to.Split(',');

								for (int to_i=0; to_i<to_array.Length; ++to_i) {
									Util.Log("sended:AppRequest_GiveHeart/to=" + to_array[to_i]);

									// 現状、ToIdを受け取っても何のIDかわからないため削除できない.
									// AskHeart内からSenderIdを特定してRequest_Deleteしている(このイベントの場合と、以下処理で).
									NetworkManager.HeartInfo info = request_info_list.Find( heart => heart.SenderId == to_array[to_i] );
									NetworkManager.AppRequest_Delete(info);

									// 列から除外.
									NetworkManager.AskHearts.Remove(info);
								}
							} else {
								foreach (string key in data.Keys) {
									// The match is not anchored, so any key containing to[digits]
									// is treated as a recipient.
									if (Regex.IsMatch(key, "to\\[\\d+\\]")) {
										// to[0]みたいな項目.
										string to = (string)data[key];
										Util.Log("sended:AppRequest_GiveHeart/" + key + "=" + to);

										// 現状、ToIdを受け取っても何のIDかわからないため削除できない.
										// AskHeart内からSenderIdを特定してRequest_Deleteしている(このイベントの場合と、以下処理で).
										NetworkManager.HeartInfo info = request_info_list.Find( heart => heart.SenderId == to );
										NetworkManager.AppRequest_Delete(info);

										// 列から除外.
										NetworkManager.AskHearts.Remove(info);
									}
								}
							}
						}
					} else {
						// エラー発生.
						isError = true;
					}
				});

				// リクエスト送信完了を待つ.
				for (;FacebookManager.IsAppReqenting;) {
					// Yields one frame at a time until FacebookManager reports the request done.
					yield return null;
				}
			}

			// 削除リクエスト終了を待つ.
			for (;NetworkManager.DeleteRequests.Count > 0;) {
				// Runs even when nothing was sent.
				yield return null;
			}

			// 接続UI表示を終了.
			NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.AppRequest, false);

			// エラー発生.
			if (isError) {
				// The error dialog is opened on StageSelectScene whatever the current scene.
				StageSelectScene.instance_.OpenConfrimation("MSG_UI_NETWORK_CONNECT_ERROR");
			} else {
				// 終了.
				Close();
			}
		}

		/// <summary>
		/// 開始処理です.
		/// </summary>
		void Start()
		{
		}
	}
}
