/*
 * Runs the stage-clear result screen. On the first enable after each scene initialize, it shows
 * the score, flags a new high score, grants a diamond bonus on a first three-star clear, records
 * the clear in save data and resets the scene's coins and diamonds. A coroutine then stacks the
 * rescue or review screen one frame later and sets initialized_, blocking repeats until the
 * scene's initialize event clears the flag. The high-score badges and the connect button follow
 * the network login state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace app.main
{
	public class UIWin : MonoBehaviour
	{
		[Tooltip("スコア")]
		[SerializeField]
		NumberText	ui_number_text_ = null;
		[SerializeField]
		Image		high_score_image_ = null;

		[SerializeField]
		GameObject	high_score_image_facebook_post_ = null;

		[SerializeField]
		GameObject	diamond_plus_ = null;
		
		[SerializeField]
		HiScoreFrame 		high_score_frame_ = null;
		[SerializeField]
		Button		connect_button_=null;
		
		bool 		initialized_=false;
		bool 		is_high_score_ = false;
	
		void Awake()
		{
			ui_number_text_.Value = 0;
		}

		public void Start()
		{
			initialized_=false;
			MainGameScene.AddInitializeEvent (InitializeEvent);

			int star_count = 1;
			if( MainGameScene.StageParam.score_2_ <= MainGameScene.Score.score ) star_count = 2;
			if( MainGameScene.StageParam.score_3_ <= MainGameScene.Score.score ) star_count = 3;
		}

		public void OnEnable()
		{
			if(!MainGameScene.instance)
				return;
			
			// Once the coroutine has finished, re-enabling the screen does nothing until
			// InitializeEvent resets the flag.
			if(initialized_)
				return;
		
			ui_number_text_.Value = MainGameScene.Score.score;

			// The stored high score is read here, before StageClear is called further down. The
			// get-star sound plays only when no character was rescued.
			if( MainGameScene.Score.score > SaveDataManager.PlayData.GetHiScore(GameManager.GameParam.play_stage_) )
			{
				high_score_image_.enabled = true;
				is_high_score_ = true;

				if (MainGameScene.UnlockHostage == PlayerID.None) {
					SoundManager.PlaySE (SEDef.Tag.SE_UI_GETSTAR, false);
				}
			}else
			{
				high_score_image_.enabled = false;
				is_high_score_ = false;
			}
			
			// 星数で報酬付与確認
			int star_count = 1;
			// The star count starts at 1. Example: with thresholds of 5000 and 9000, a score of
			// 7000 gives 2 stars and 9500 gives 3.
			if( MainGameScene.StageParam.score_2_ <= MainGameScene.Score.score ) star_count = 2;
			if( MainGameScene.StageParam.score_3_ <= MainGameScene.Score.score ) star_count = 3;
			
			// ３つ星を初めてとった
			if( star_count == 3 &&
			    !SaveDataManager.PlayData.IsRank3BonusFlag( GameManager.GameParam.play_stage_ ) &&
			    SaveDataManager.instance_.AddDiamondCheck( PriceLabelDef.PRICE_STAGE_CLEAR, false ) ) {
				SaveDataManager.instance_.AddDiamond( PriceLabelDef.PRICE_STAGE_CLEAR, false, string.Empty, string.Empty );
				SaveDataManager.PlayData.SetRank3BonusFlag( GameManager.GameParam.play_stage_, true );
				diamond_plus_.gameObject.SetActive( true );
			}else
			{
				diamond_plus_.gameObject.SetActive( false );
			}
		
			// The Diamond count is used as an index into price_table, so the table entry is saved
			// rather than the raw count.
			SaveDataManager.instance_.StageClear(GameManager.GameParam.play_stage_, MainGameScene.Score.score, star_count, 
			                                     MainGameScene.Coin, MainGameScene.price_table[MainGameScene.Diamond], MainGameScene.UnlockHostage, 
			                                     GameManager.GameParam.play_mode_, GameManager.GameParam.RescueCharaData);

			// The coin and diamond values are passed to StageClear before this call resets them.
			MainGameScene.ClearCoinAndDiamond();

			ui_number_text_.Initialize();
			ui_number_text_.Update();

			InitializeFacebookUI();

			StartCoroutine(OnEnableAfter());

			// While the screen is enabled, login changes re-run InitializeFacebookUI; OnDisable
			// removes the handler.
			NetworkManager.instance_.facebook_login_event_ += InitializeFacebookUI;

			ChartboostManager.CacheRewardedVideo(AdsDefine.Location.RewordContinue);
			ChartboostManager.CacheRewardedVideo(AdsDefine.Location.ResultRewordLife);
		}

		void OnDisable()
		{
			NetworkManager.instance_.facebook_login_event_ -= InitializeFacebookUI;
		}

		IEnumerator OnEnableAfter()
		{
			yield return null;

			// The rescue screen is stacked only for a rescued character that is not yet usable.
			// Otherwise, on stage index 30 with a review count other than -1, the review screen is
			// stacked and ReviewEnd is called.
			if( MainGameScene.UnlockHostage != PlayerID.None &&
			    !SaveDataManager.instance_.IsUsablePlayerPuck( MainGameScene.UnlockHostage ) ) {
				if (MainGameScene.UnlockHostage != PlayerID.None) {
					//キャラ救出.
					MainGameScene.UIStateMachine_.ChangeState( EnumMainGameStateMachine.CharaRelease, UIStateMachine.RequestType.Stack );
				}
			}else if( GameManager.GameParam.play_stage_ == 30 && SaveDataManager.instance_.GetReviewCount() != -1 ) {
				//データ復元.
				MainGameScene.UIStateMachine_.ChangeState( EnumMainGameStateMachine.Review, UIStateMachine.RequestType.Stack );
				SaveDataManager.instance_.ReviewEnd();
			}

			initialized_=true;
		}

		void InitializeEvent()
		{
			initialized_ = false;
		}

		void InitializeFacebookUI()
		{
			high_score_frame_.Setup( GameManager.GameParam.play_stage_ );

			// Without a new high score, neither badge is touched. With one, the plain badge shows
			// when logged out and the posting badge when logged in.
			if( is_high_score_ == true ) {
				high_score_image_.gameObject.SetActive( !NetworkManager.LoggedIn );
				high_score_image_facebook_post_.gameObject.SetActive( NetworkManager.LoggedIn );
			}

		}

		void Update()
		{
			// The connect button is visible only while logged out, and it is toggled only when its
			// state has to change.
			if(connect_button_!=null){
				if(NetworkManager.LoggedIn)
				{
					if(connect_button_.gameObject.activeSelf) connect_button_.gameObject.SetActive(false);
				}
				else
				{
					if(!connect_button_.gameObject.activeSelf) connect_button_.gameObject.SetActive(true);
				}
			}
		}
	}
}
