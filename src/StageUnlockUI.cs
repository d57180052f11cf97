/*
 * Runs the panel that unlocks the next stage group by one of three routes: three co-op friends, a
 * timed unlock challenge, or paying diamonds through a confirmation dialog. Every route ends in
 * DoUnlock, which hands the friend ids to the completion panel, saves and closes. Update runs each
 * frame to refresh the progress texts and the challenge button, collect the confirmation result,
 * and carry out a close requested by the Facebook login event.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using System;

namespace app
{
	public class StageUnlockUI : UiBehaviour
	{
		#region SerializeField

		[SerializeField]
		NumberText unlock_key_price_;
		[SerializeField]
		Image unlock_key_price_icon_;
		[SerializeField]
		Text unlock_friend_text_;
		[SerializeField]
		Text unlock_create_text_;
		[SerializeField]
		Text unlock_create_time_;
		[SerializeField]
		GameObject unlock_friend_num_;
		[SerializeField]
		Button unlock_create_btn_;
		[SerializeField]
		Button unlock_friend_btn_;

		#endregion

		#region Fields

		const int COOP_FIENDS_MAX = 3;

		const uint UNLOCK_KEY_PRICE_ID = PriceLabelDef.PRICE_KEY;

		// 共闘申請ボタンタイプ
		enum UnlockFriendBtnType
		{
			Login, // ログイン
			Intvite, // 招待
			Request // 共闘申請
		}

		// 申請ボタンの状態
		UnlockFriendBtnType unlock_friend_btn_type_;

		// 共闘申請リクエスト
		bool req_close_;

		// 共闘友達一覧
		List<string> coop_friends_;

		// 共闘人数
		int coop_friends_num_;

		ConfrimationUI confrim_ui_;

		/// <summary>
		/// Starts at -1 so the first ApplyCoopFriendsNum call always writes the count text.
		/// </summary>
		int coop_friends_num_old_ = -1;

		/// <summary>
		/// Static, so it is shared by every instance and cleared before each use.
		/// </summary>
		static StringBuilder sb_ = new StringBuilder();

		#endregion

		/// <summary>
		/// 開く
		/// </summary>
		public override void Open()
		{
			base.Open();

			// Friends are looked up for the group after the current one, UnlockStageLv + 1.
			coop_friends_ = NetworkManager.AppRequest_GetCoopUnlockFrends(SaveDataManager.PlayData.UnlockStageLv + 1);
			// For example, five friends clamp to 3, and the first three ids are passed on.
			coop_friends_num_ = Mathf.Clamp(coop_friends_.Count, 0, COOP_FIENDS_MAX);

			if (coop_friends_num_ >= COOP_FIENDS_MAX)
			{
				// すぐにOPEN
				DoUnlock(coop_friends_.GetRange(0, coop_friends_num_).ToArray());
			}
			else if (SaveDataManager.instance_.IsCompleteUnlockStage())
			{
				// すぐにOPEN
				DoUnlock(null);
			}
			else
			{
				// Only shown when the panel stays open, since both branches above unlock at once.
				ApplyCoopFriendsNum();

				// ボタン操作
				if (SaveDataManager.instance_.IsUnlockStageProgresing())
				{
					unlock_create_btn_.interactable = false;
				}
				else
				{
					unlock_create_btn_.interactable = true;
				}
			}

			// 共闘申請ボタンタイプ設定
			if (NetworkManager.LoggedIn)
			{
				if (NetworkManager.AppFriends.Count > 0)
				{
					// アプリ仲間がいたら「リクエスト」
					unlock_friend_btn_type_ = UnlockFriendBtnType.Request;
				}
				else
				{
					// アプリ仲間がいなかったら「招待」
					unlock_friend_btn_type_ = UnlockFriendBtnType.Intvite;
				}
			}
			else
			{
				// ログインしていなかったら「ログイン」
				unlock_friend_btn_type_ = UnlockFriendBtnType.Login;
			}
			// The label component is found on a child of the friend button.
			LabeledText button_text = unlock_friend_btn_.GetComponentInChildren<LabeledText>();
			switch (unlock_friend_btn_type_)
			{
				case UnlockFriendBtnType.Login:
					// ログイン
					button_text.SetLabel("MGS_UI_BTN_FB_CONNECT");
					unlock_friend_num_.SetActive(false);
					break;
				case UnlockFriendBtnType.Intvite:
					// 招待
					button_text.SetLabel("MSG_UI_BTN_FRIEND_INVITE");
					unlock_friend_num_.SetActive(false);
					break;
				case UnlockFriendBtnType.Request:
					// 申請
					button_text.SetLabel("MSG_UI_STGAEUNLOCK_FRIEND");
					unlock_friend_num_.SetActive(true);
					break;
			}
		}

		/// <summary>
		/// Rebuilds the "n/3" text only when the count has changed, but rewrites the progress and
		/// remaining-time texts on every call.
		/// </summary>
		void ApplyCoopFriendsNum()
		{
			if (coop_friends_num_old_ != coop_friends_num_)
			{
				sb_.Length = 0;
				sb_.AppendFormat("{0}/{1}", coop_friends_num_, COOP_FIENDS_MAX);
				unlock_friend_text_.text = sb_.ToString();
				coop_friends_num_old_ = coop_friends_num_;
			}
			unlock_create_text_.text = SaveDataManager.StageUnlockProgress;
			unlock_create_time_.text = SaveDataManager.StageUnlockRestTime;
		}

		/// <summary>
		/// 閉じる
		/// </summary>
		public override void Close()
		{
			base.Close();
		}


		/// <summary>
		/// ステージをアンロックする
		/// </summary>
		void DoUnlock(string[] coop_friends = null)
		{
			// Unlocks and saves first. The completion panel then receives the friend ids and
			// Refresh = true, so its own Close refreshes the stage select page.
			SaveDataManager.instance_.DoUnlockStage();
			StageSelectScene.instance_.stage_unlock_complete_ui_.CoopFriendIds = coop_friends;
			// NextUi is assigned before Close so it is in place when this panel closes.
			NextUi = StageSelectScene.instance_.stage_unlock_complete_ui_;
			StageSelectScene.instance_.stage_unlock_complete_ui_.Refresh = true;
			SaveDataManager.Save(false, false);
			// Clears the stored co-op unlock friends after the unlock.
			NetworkManager.AppRequest_RemoveCoopUnlockFrends();
			Close();
		}

		void Start()
		{
			PriceManager.PriceInfo price = PriceManager.GetPriceInfo(UNLOCK_KEY_PRICE_ID);
			unlock_key_price_.Value = price.Value;

			// Paired with the removal in OnDestroy so the handler is not left on the shared
			// NetworkManager after this object is gone.
			NetworkManager.instance_.facebook_login_event_ += FacebookLoginEvent;
		}

		void OnDestroy()
		{
			NetworkManager.instance_.facebook_login_event_ -= FacebookLoginEvent;
		}

		void Update()
		{
			// The close is deferred from FacebookLoginEvent to here, and the return skips the rest
			// of this frame's work.
			if (req_close_)
			{
				// 次、開いた時ページ更新する
				StageSelectScene.instance_.stage_select_ui_.RefreshCurrentPage();
				Close();
				req_close_ = false;
				return;
			}

			ApplyCoopFriendsNum();

			// アンロック完了の場合はボタンを押せるようにする
			if (SaveDataManager.instance_.IsCompleteUnlockStageProgress(SaveDataManager.PlayData.UnlockStageProgress))
			{
				unlock_create_btn_.interactable = true;
				unlock_create_btn_.animator.SetTrigger("Normal");
			}
			else
			{
				unlock_create_btn_.interactable = false;
				unlock_create_btn_.animator.SetTrigger("Disabled");
			}

			// ダイヤ購入確認
			if (confrim_ui_ && !confrim_ui_.Enable)
			{
				if (confrim_ui_.Decided)
				{
					DoUnlock(null);
					SaveDataManager.instance_.AddDiamond(UNLOCK_KEY_PRICE_ID, false, string.Empty, string.Empty);
					Analytics.LogEvent(Analytics.Categoly.Diamond, "ステージアンロック", GameManager.GetSaveDataNowStageString(), 0L);
				}
				confrim_ui_ = null;
			}
		}

		/// <summary>
		/// ダイヤで購入ボタン
		/// </summary>
		public void OnBuyKey()
		{
            PriceManager.PriceInfo price = PriceManager.GetPriceInfo(UNLOCK_KEY_PRICE_ID);

			// ダイヤが足りない場合は購入
			if (SaveDataManager.instance_.GetDiamond() < price.value)
			{
				StageSelectScene.instance_.OpenDiamondShop();
			}
			else
			{
				// ダイヤが足りる場合は確認
				confrim_ui_ = StageSelectScene.instance_.OpenPriceConfrimation(price, "MSG_UI_CONFRIM_PRICE_STAGE_UNLOCK", "MSG_UI_CONFRIM_BTN_YES", "MSG_UI_CONFRIM_BTN_NO");
			}
		}

		void OnBuyKeyDecide(ConfrimationUI confrim_ui)
		{
			if (confrim_ui.GetComponent<PricedUI>().ComputePrice())
			{
				DoUnlock();
				SaveDataManager.instance_.AddDiamond(UNLOCK_KEY_PRICE_ID, false, string.Empty, string.Empty);
				Analytics.LogEvent(Analytics.Categoly.Diamond, "ステージアンロック", GameManager.GetSaveDataNowStageString(), 0L);
			}
		}

		/// <summary>
		/// 友達申請ボタン
		/// </summary>
		public void OnRequestFriend()
		{
			// The button type was fixed in Open. After a login, FacebookLoginEvent may close the
			// panel.
			switch (unlock_friend_btn_type_)
			{
				case UnlockFriendBtnType.Login: // ログイン
					NetworkManager.Login();
					break;
				case UnlockFriendBtnType.Intvite: // 招待
					StageSelectScene.instance_.OpenFriendInvite();
					break;
				case UnlockFriendBtnType.Request: // 共闘申請
					OpenRequestFriend();
					break;
			}
		}

		void OpenRequestFriend()
		{
			// Below three friends this opens the request screen; at three it unlocks with the
			// first three ids.
			if (coop_friends_num_ < COOP_FIENDS_MAX)
			{
				// 友達リクエスト
				StageSelectScene.instance_.OpenCoopUnlockSend();
			}
			else if(coop_friends_num_ >= COOP_FIENDS_MAX)
			{
				// アンロック
				DoUnlock(coop_friends_.GetRange(0, coop_friends_num_).ToArray());
			}
		}

		// ステージ開放にチャレンジボタン
		public void OnCreateKey()
		{
			// If the challenge has already finished, this unlocks directly.
			if (SaveDataManager.instance_.IsCompleteUnlockStage())
			{
				DoUnlock();
			}
			else
			{
				// Starts the next progress step, for example progress 0 starts step 1. Update
				// re-enables the button once that step completes.
				SaveDataManager.instance_.StartUnlockStage((byte)(SaveDataManager.PlayData.UnlockStageProgress + 1));
				unlock_create_btn_.interactable = false;
			}
		}

		// フェイスブックログインイベント
		void FacebookLoginEvent()
		{
			// The event is ignored while the panel is inactive, while not logged in, or while the
			// stage select UI is on the unlock page.
			if (!gameObject.activeSelf)
				return;

			if (!NetworkManager.LoggedIn)
				return;

			if (StageSelectScene.instance_.stage_select_ui_.IsUnlockPage())
				return;

			req_close_ = true;
		}
	}
}
