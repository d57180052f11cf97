/*
 * Shows the stage-unlock celebration panel and, when the player is logged in, opens a Facebook
 * share prompt once for the unlocked stage. StageUnlockUI fills CoopFriendIds and Refresh before
 * opening it. After the share prompt has run, later Open calls go straight to Close.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace app
{
	public class StageUnlockCompleteUI : UiBehaviour
	{
		[SerializeField]
		RectTransform coop_friends;
		[SerializeField]
		FacebookIcon coop_friend_1;
		[SerializeField]
		FacebookIcon coop_friend_2;
		[SerializeField]
		FacebookIcon coop_friend_3;

		public bool Refresh
		{
			get;
			set;
		}

		public string[] CoopFriendIds
		{
			get;
			set;
		}

		public bool SharePosted
		{
			get;
			private set;
		}

		public override void Open()
		{
			// Once SharePosted is set, only Close runs, so any pending Refresh of the stage select
			// page still happens.
			if (SharePosted)
			{
				// フェイスブック報告済み
				Close();
				return;
			}

			base.Open();

			// The array needs at least three entries, each a key present in
			// NetworkManager.AppFriends.
			if (CoopFriendIds != null)
			{
				coop_friends.gameObject.SetActive(true);
				FacebookIcon[] icons = new FacebookIcon[] { coop_friend_1, coop_friend_2, coop_friend_3 };
				for (int i = 0; i < 3; ++i)
				{
					icons[i].UserInfo = NetworkManager.AppFriends[CoopFriendIds[i]];
				}
			}
			else
			{
				coop_friends.gameObject.SetActive(false);
			}

			SoundManager.PlaySE(SEDef.Tag.SE_UI_UNLOCK, false);
			SoundManager.PlaySE(SEDef.Tag.SE_OIWAI1, false);

			// Stage selection is blocked until the coroutine re-enables it after the delay.
			if (!SharePosted && NetworkManager.LoggedIn)
			{
				StageSelectScene.instance_.SetSelectable(false);
				StartCoroutine("Coroutine_Open");
			}
		}

		IEnumerator Coroutine_Open()
		{
			// Unscaled wait, so the delay still passes if the time scale is zero.
			yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(1.5F));
			StageSelectScene.instance_.SetSelectable(true);
			if (NetworkManager.LoggedIn)
			{
				// For example, UnlockStageLv 2 gives stage_no 100.
				int stage_no = SaveDataManager.PlayData.UnlockStageLv * 50;
				StageSelectScene.instance_.OpenFacebookShareStageUnlock(stage_no);
			}
			SharePosted = true;
		}

		public override void Close()
		{
			// Refresh is cleared after use, so the stage select page is refreshed at most once per
			// request.
			if (Refresh)
			{
				StageSelectScene.instance_.stage_select_ui_.Refresh();
				StageSelectScene.instance_.stage_select_ui_.MovePlayerPage();
				Refresh = false;
			}
			base.Close();
		}

		void Start()
		{
			SharePosted = false;
		}
	}
}
