/*
 * Shares a high score, a stage unlock or a character purchase as a Facebook feed post. A Setup
 * method records the kind and its data and sets the dialog message. OnPost sends the matching
 * NetworkManager feed request, and the shared callback sorts the share result. On an error it
 * opens a network-error prompt in the stage select or main game scene. On success it grants a
 * reward for unlock and purchase posts and leaves the dialog, and a cancelled share changes
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using app;
using app.main;

using Facebook.Unity;

namespace app
{
public class Facebook_PostingUI : UiBehaviour
{
	public enum Type
	{
		HiScore,		//!< ハイスコア
		StageUnlock,	//!< ステージ開放
        CharaPurchase,	//!< キャラ解放
	}
	[SerializeField]
	private LabeledText massage_text_;

	private Type type_;
    private uint hiscore_;			//< ハイスコア
	private int stage_no_;			//< アンロックしたステージ
	private PlayerID player_id_;		//< アンロックしたキャラ
	
	public void SetupHiScore(int stage_no, uint hiscore)
	{
		type_ = Type.HiScore;
		hiscore_ = hiscore;
		stage_no_ = stage_no;
		massage_text_.SetLabel("MSG_UI_FB_SHARE_DIALOG_HISCORE");
	}

	public void SetupStageUnlock(int stage_no)
	{
		type_ = Type.StageUnlock;
		stage_no_ = stage_no;
		massage_text_.SetLabel("MSG_UI_FB_SHARE_DIALOG_STAGE_UNLOCK");
	}

	public void SetupCharaPurchase(PlayerID player_id)
	{
		type_ = Type.CharaPurchase;
		player_id_ = player_id;
		massage_text_.SetLabel("MSG_UI_FB_SHARE_DIALOG_CHARA_PURCHASE");
	}

	/// <summary>
	/// Uses whichever Setup call ran last; only high-score posts use the callback without a reward.
	/// </summary>
	public void OnPost()
	{
		// タイプ
		switch(type_)
		{
		case Type.HiScore: 
			NetworkManager.Feed_HiScore(stage_no_, (int)hiscore_, Feed_Callback);
			break;

		case Type.StageUnlock:
			NetworkManager.Feed_UnlockStage(stage_no_, FeedReward_Callback);
			break;

		case Type.CharaPurchase:
			NetworkManager.Feed_PurchaseChara(player_id_, FeedReward_Callback);
			break;
		}
	}
	
	private void Feed_Callback(IShareResult result)
	{
		FeedCallbackImpl(result, false);
	}

	private void FeedReward_Callback(IShareResult result)
	{
		FeedCallbackImpl(result, true);
	}

	private void FeedCallbackImpl(IShareResult result, bool reward)
	{
		// 結果
		bool success = false;
		// The checks run in order: null, error text, cancellation, then a non-empty raw result.
		// Anything left over, such as an empty response, counts as an error.
		bool error = false;
		
		// Nullだったらエラー
		if (result == null) { Util.Log("Feed_Callback:Null Response\n"); error = true; }
		// エラーがあったらエラー
		else if (!string.IsNullOrEmpty (result.Error)) { Util.Log("Feed_Callback:Error Response:\n" + result.Error); error = true; }
		// キャンセルだったらなにもしない
		else if (result.Cancelled) { Util.Log("Feed_Callback:Cancelled Response:\n"); }
		// リザルトがあったら
		else if (!string.IsNullOrEmpty(result.RawResult)) { Util.Log("Feed_Callback:Success Response:\n" + result.RawResult); success = true; }
		// だめなら
		else { Util.Log("Feed_Callback:Empty Response\n"); error = true; }
		
		// リザルトがエラーだったら
		if(error)
		{
            // ステージセレクトシーン上にいたら
            if (GameManager.NowScene == SceneTags.StageSelect)
            {
                // 再接続を促す
				StageSelectScene.instance_.OpenConfrimation("MSG_UI_NETWORK_CONNECT_ERROR");
            }
            // ゲームメインシーンにいたら
            else if (GameManager.NowScene == SceneTags.MainGame)
            {
                MainGameScene.UIStateMachine_.ChangeState(EnumMainGameStateMachine.NetworkConnectError, UIStateMachine.RequestType.Stack);
            }
		}
		// 成功だったら
		else if(success)
		{
			// 報酬を取得する/しない
			if(reward) {
				// The reward is requested only after a confirmed success, never on a cancel or an
				// error.
				NetworkManager.Feed_Reward();
			}

            // ゲームシーン上にいたら
            if (MainGameScene.instance)
            {
				// In the main game the dialog is left by popping the UI state machine; in other
				// scenes Close is called instead.
				MainGameScene.UIStateMachine_.ChangeStatePop();
            }
            // 他
            else
            {
                Close();
            }
		}
	}

	// Use this for initialization
	void Start() {
    }
}
}
