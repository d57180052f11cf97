/*
 * Lists app friends from NetworkManager.AppFriends with a toggle each and asks the checked ones
 * for a heart through a single NetworkManager.AppRequest_AskHeart call. Refresh builds the nodes,
 * and toggle changes recompute the flags behind the check images and the send button. OnExecute
 * starts the coroutine that skips friends asked within the last hour, sends, stores send times in
 * NetworkManager.LastLifeRequestedTime and logs the recipient count to Analytics. It then waits
 * for pending network work and closes or reports an error.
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
	/// ハートのお願い.
	/// </summary>
	public class LifeRequestUI : UiBehaviour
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
		/// 全てのノードがチェックされているか.
		/// </summary>
		private bool	is_all_on_ = false;

		/// <summary>
		/// いずれかをノードがチェックされているか.
		/// </summary>
		private bool	is_any_on_ = false;

		/// <summary>
		/// Every open rebuilds the list with all friends checked.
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
			// Destroy runs at the end of the frame, so clearing the list first keeps
			// OnNodeCheckChanged from counting the old nodes.
			request_nodes_.Clear();

			// 全ノードを破棄.
			foreach (Transform child in list_parent_.transform) {
				Destroy(child.gameObject);
			}

			foreach (string user_id in NetworkManager.AppFriends.Keys) {
				// ノードを生成.
				RectTransform	obj   = Instantiate<RectTransform>(list_node_prefab_);
				obj.gameObject.SetActive(true);
				obj.SetParent(list_parent_.transform, false);

				RequestListNode node = obj.GetComponent<RequestListNode>();
				// If the prefab toggle starts off, setting isOn below fires OnNodeCheckChanged
				// before this node is added; the assignments after the loop set the final state.
				node.Toggle.onValueChanged.AddListener(OnNodeCheckChanged);
				node.Toggle.isOn = true;
				node.UserInfo = NetworkManager.AppFriends[user_id];
				node.GetComponentInChildren<FacebookIcon>().UserInfo = NetworkManager.AppFriends[user_id];

				request_nodes_.Add(node);
			}

			// With no app friends both flags are still true and the send button stays enabled.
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
			// The argument is ignored and both flags are rebuilt from all toggles; an empty list
			// gives all-on true and any-on false, which disables the button.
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
			// Copied because each isOn change re-enters OnNodeCheckChanged; with 2 of 3 nodes on
			// the value is false, so all 3 are switched on.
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

			// One timestamp for the whole batch, used both for the cooldown check and for every
			// recorded send time.
			DateTime now = DateTime.Now;
			List<string> send_id_list = new List<string>(request_nodes_.Count);

			foreach (RequestListNode node in request_nodes_) {
				if (node.Toggle.isOn) {
					// ID収集.
					if (NetworkManager.LastLifeRequestedTime.ContainsKey(node.UserInfo.UserId)) {
						DateTime request_time = NetworkManager.LastLifeRequestedTime[node.UserInfo.UserId];
						// Example: a friend asked at 10:00 gets a limit of 11:00, so at 10:59 they
						// are skipped, and at 11:00 the limit is no longer later than now and they
						// are sent.
						DateTime limit = request_time.AddHours(1);	// 1時間経過していない場合は送信できない.
						if (limit > now) {
							// 1時間経過していない.
							continue;
						}
					}
					send_id_list.Add(node.UserInfo.UserId);
				}
			}

			// Set by the callback through the closure and read only after the waits.
			bool isError = false;

			// 一度に送れる上限は50人までだが、5人程度を想定しているため分割しない.
			if (0 < send_id_list.Count) {
				// リクエスト送信.
				NetworkManager.AppRequest_AskHeart(send_id_list.ToArray(), 1, delegate (IAppRequestResult result) {

					Util.Log("AppRequest_AskHeart:" + result.RawResult);

					if (result.Error == null) {
						JsonData data = LitJson.JsonMapper.ToObject<JsonData>(result.RawResult);

						if (data.HasKey("cancelled")) {
							// リクエストキャンセル.
							Util.Log("cancelled:AppRequest_AskHeart");
						} else {
							// リクエスト許可.
							if (data.HasKey("to")) {
								// The value is a comma-separated id string; "11,22" records two
								// ids and logs a count of 2.
								string to = (string)data["to"];
								string[] to_array = to.Split(',');

								for (int to_i=0; to_i<to_array.Length; ++to_i) {
									Util.Log("sended:AppRequest_AskHeart/to=" + to_array[to_i]);

									// 送信日時を記録.
									NetworkManager.LastLifeRequestedTime[to_array[to_i]] = now;
								}

								Analytics.LogEvent(	Analytics.Categoly.LifeRequest,
													"人数：" + to_array.Length,
													string.Empty);
							} else {
								int len = 0;
								foreach (string key in data.Keys) {
									// The match is not anchored, so any key containing to[digits]
									// is treated as a recipient.
									if (Regex.IsMatch(key, "to\\[\\d+\\]")) {
										// to[0]みたいな項目.
										string user_id = (string)data[key];
										Util.Log("sended:AppRequest_AskHeart/" + key + "=" + user_id);

										// 送信日時を記録.
										NetworkManager.LastLifeRequestedTime[user_id] = now;

										++len;
									}
								}
								Analytics.LogEvent(	Analytics.Categoly.LifeRequest,
													"人数：" + len,
													string.Empty);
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
				// In any other scene, an error only hides the connecting UI and leaves this UI
				// open.
				if (GameManager.NowScene == SceneTags.StageSelect) {
					// ステージ選択画面アップデート中断.
					StageSelectScene.instance_.OpenConfrimation("MSG_UI_NETWORK_CONNECT_ERROR");
				} else if (GameManager.NowScene == SceneTags.MainGame) {
					// ゲーム強制終了.
					main.MainGameScene.UIStateMachine_.ChangeState(EnumMainGameStateMachine.NetworkConnectError, UIStateMachine.RequestType.Stack);
				}
			} else if (main.MainGameScene.instance) {
				// メインゲームシーンの場合は、自動でハートを要求するため終了.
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
