/*
 * Lists friends from NetworkManager.InvitableFriends with a toggle each and sends the checked ones
 * one request through NetworkManager.AppRequest_AskStageUnlock. Refresh builds the nodes, and each
 * toggle change recomputes the flags behind the check images and the send button. OnExecute starts
 * the coroutine that filters the checked friends, sends, records send times in
 * NetworkManager.LastInviteRequestedTime, waits for pending network work and then closes or
 * reports an error.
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
	/// フレンド招待UI.
	/// </summary>
	public class FriendInviteUI : UiBehaviour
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
		/// 閉鎖中メッセージ.
		/// </summary>
		[SerializeField]
		private RectTransform	closed_message_ = null;

		/// <summary>
		/// リクエストノードリスト.
		/// </summary>
		private List<RequestListNode>	request_nodes_ = new List<RequestListNode>();

		/// <summary>
		/// 全てのノードがチェックされているか.
		/// </summary>
		private bool	is_all_on_ = false;

		/// <summary>
		/// いずれかをノードがチェックされているか.
		/// </summary>
		private bool	is_any_on_ = false;

		/// <summary>
		/// The list is rebuilt on every open, so toggles set in an earlier session are not kept.
		/// </summary>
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
			if (!closed_message_.gameObject.activeInHierarchy) {
				// 閉鎖中メッセージを表示.
				closed_message_.gameObject.SetActive(true);
			}

			// activeInHierarchy is true only when this object and every parent are active, so
			// after the step above the method returns whenever the parents are active, and the
			// list below is built only otherwise.
			if (closed_message_.gameObject.activeInHierarchy) {
				// 閉鎖中.
				return;
			}

			// Destroy takes effect only at the end of the frame, so the old children stay under
			// list_parent_ for the rest of this frame; clearing the list first keeps
			// OnNodeCheckChanged from counting them.
			request_nodes_.Clear();

			// 全ノードを破棄.
			foreach (Transform child in list_parent_.transform) {
				Destroy(child.gameObject);
			}

			foreach (string user_id in NetworkManager.InvitableFriends.Keys) {
				// ノードを生成.
				RectTransform	obj   = Instantiate<RectTransform>(list_node_prefab_);
				obj.gameObject.SetActive(true);
				obj.SetParent(list_parent_.transform, false);

				RequestListNode node = obj.GetComponent<RequestListNode>();
				// The listener is attached before isOn is set, so if the prefab toggle starts off,
				// setting isOn fires OnNodeCheckChanged while this node is not yet in
				// request_nodes_; the assignments after the loop set the final state.
				node.Toggle.onValueChanged.AddListener(OnNodeCheckChanged);
				node.Toggle.isOn = true;
				node.UserInfo = NetworkManager.InvitableFriends[user_id];
				node.GetComponentInChildren<FacebookIcon>().UserInfo = NetworkManager.InvitableFriends[user_id];

				request_nodes_.Add(node);
			}

			// Every node has just been switched on, so the flags are set without a scan; with no
			// invitable friends both are still true and the send button stays enabled.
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
			// The argument is ignored and both flags are rebuilt from every toggle; an empty list
			// leaves is_all_on_ true and is_any_on_ false, which disables the button.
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
			// Copied because each isOn change below re-enters OnNodeCheckChanged and updates
			// is_all_on_ mid-loop; with 2 of 3 nodes on the value is false, so all 3 are switched
			// on, and with all 3 on, all are switched off.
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
			// The coroutine is started by name, so the method must keep this exact name.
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

			// Captured once, so every recipient of this batch gets the same recorded time.
			DateTime now = DateTime.Now;
			List<string> send_id_list = new List<string>(request_nodes_.Count);

			// Only checked nodes are sent, and a friend with any entry in LastInviteRequestedTime
			// is skipped, however long ago that entry was made.
			foreach (RequestListNode node in request_nodes_) {
				if (node.Toggle.isOn) {
					// ID収集.
					if (NetworkManager.LastInviteRequestedTime.ContainsKey(node.UserInfo.UserId)) {
						continue;
					}
					send_id_list.Add(node.UserInfo.UserId);
				}
			}

			// Set inside the callback through the closure and read only after the waits below.
			bool isError = false;

			// 一度に送れる上限は50人までだが、5人程度を想定しているため分割しない.
			if (0 < send_id_list.Count) {
				// リクエスト送信.
				NetworkManager.AppRequest_AskStageUnlock(	send_id_list.ToArray(),
															SaveDataManager.PlayData.UnlockStageLv + 1,
															1,
															delegate (IAppRequestResult result) {

					Util.Log(result.RawResult);

					if (result.Error == null) {
						JsonData data = LitJson.JsonMapper.ToObject<JsonData>(result.RawResult);

						if (data.HasKey("cancelled")) {
							// リクエストキャンセル.
							Util.Log("cancelled:AppRequest_GiveHeart");
						} else {
							// リクエスト許可.
							if (data.HasKey("to")) {
								// The value is a comma-separated id string; for example "11,22"
								// records the same time for both ids.
								string to = (string)data["to"];
								string[] to_array = to.Split(',');

								for (int to_i=0; to_i<to_array.Length; ++to_i) {
									Util.Log("sended:AppRequest_GiveHeart/to=" + to_array[to_i]);

									// 送信日時を記録.
									NetworkManager.LastInviteRequestedTime[to_array[to_i]] = now;
								}
							} else {
								int to_len = 0;

								foreach (string key in data.Keys) {
									// The pattern is not anchored, so any key containing
									// to[digits], such as "to[0]" or "to[12]", is taken as a
									// recipient.
									if (Regex.IsMatch(key, "to\\[\\d+\\]")) {
										// to[0]みたいな項目.
										string user_id = (string)data[key];
										Util.Log("sended:AppRequest_GiveHeart/" + key + "=" + user_id);

										// 送信日時を記録.
										NetworkManager.LastInviteRequestedTime[user_id] = now;

										++to_len;
									}
								}
							}

							// 送信日時を保存.
							NetworkManager.RequestedTime_Save();
						}
					} else {
						// エラー発生.
						isError = true;
					}
				});

				// リクエスト送信完了を待つ.
				for (;FacebookManager.IsAppReqenting;) {
					// Yields one frame at a time until FacebookManager reports the request
					// finished.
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
				// In any scene other than these two, an error only hides the connecting UI and
				// leaves this UI open.
				if (GameManager.NowScene == SceneTags.StageSelect) {
					// ステージ選択画面アップデート中断.
					StageSelectScene.instance_.OpenConfrimation("MSG_UI_NETWORK_CONNECT_ERROR");
				} else if (GameManager.NowScene == SceneTags.MainGame) {
					// ゲーム強制終了.
					main.MainGameScene.UIStateMachine_.ChangeState(EnumMainGameStateMachine.NetworkConnectError, UIStateMachine.RequestType.Stack);
				}
			} else if (main.MainGameScene.instance) {
				// メインゲームシーンの場合は終了.
				main.MainGameScene.UIStateMachine_.ChangeStatePop();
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
