/*
 * Drives the in-game score display. Update mirrors the current score each frame, while the
 * add-score event fills a gauge toward the third threshold and lights each star whose threshold is
 * reached. InitializePosition must run before scoring starts: it places the stars along the gauge,
 * resets the stars and text, and registers the clear, failure and restart handlers that hide or
 * show the display.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	public class UIScore : MonoBehaviour
	{
		[SerializeField]
		NumberText		ui_number_text_;
		[SerializeField]
		NumberText 		ui_denominator_text_;
		[SerializeField]
		Image 			slash_text_;
		[SerializeField]
		Image			score_up_icon_;
		[SerializeField]
		Image			score_gage_;
		[SerializeField]
		UIScoreStar[]	star_icons_ = new UIScoreStar[3];
	
		void Start()
		{
			MainGameScene.Score.add_score_event_ += AddScoreEvent;
		
			score_gage_.fillAmount = 0f;
		}
	
		void Update()
		{
			if(MainGameScene.instance==null)
				return;
		
			if(MainGameScene.Score==null)
				return;
		
			ui_number_text_.Value = MainGameScene.Score.score;
			// The check avoids writing enabled when it would not change; the multiplier icon shows
			// whenever the score ratio is anything other than exactly 1.
			if(score_up_icon_.enabled != !( (MainGameScene.Score.ScoreRatio==1f) ))
				score_up_icon_.enabled = !( (MainGameScene.Score.ScoreRatio==1f) );
		}
	
		public void
		InitializePosition()
		{
			score_gage_.fillAmount = 0;
			
			//ゴール時のミッションコンプ表示切る.
			MainGameScene.MainEffect.HideMissionComp();
			
			if(MainGameScene.StageParam.score_1_>0){
				// The gauge is treated as centered, so x runs from -w at its left edge to w at its
				// right, and the third star is pinned to the right end.
				float w = score_gage_.rectTransform.rect.width/2;
				float h = -w;
	
				Vector3 s=star_icons_[2].GetImage.rectTransform.localPosition;
				s.x=w;
				star_icons_[2].GetImage.rectTransform.localPosition=s;
			
				float val = (float)MainGameScene.StageParam.score_2_/(float)MainGameScene.StageParam.score_3_;
				s=star_icons_[1].GetImage.rectTransform.localPosition;
				// Example: a gauge width of 400, score_2_ 6000 and score_3_ 10000 give w 200, val
				// 0.6 and x = -200 + 400 × 0.6 = 40.
				s.x= h + (w-h)*val;
				star_icons_[1].GetImage.rectTransform.localPosition=s;
			
				val = (float)MainGameScene.StageParam.score_1_/(float)MainGameScene.StageParam.score_3_;
				s=star_icons_[0].GetImage.rectTransform.localPosition;
				s.x= h + (w-h)*val;
				star_icons_[0].GetImage.rectTransform.localPosition=s;
			}

			for(int i=0;i<star_icons_.Length;++i){
				star_icons_[i]=star_icons_[i].GetComponent<UIScoreStar>();
				star_icons_[i].Initialize();
			}

			ui_number_text_.Value = 0;

			// The denominator shows the first threshold; the EnemyDestroy and DestroyAndTime rules
			// hide it together with the slash.
			ui_denominator_text_.Value = MainGameScene.StageParam.score_1_;

			if (MainGameScene.StageParam.Rule == MainStageParam.RuleType.EnemyDestroy || MainGameScene.StageParam.Rule == MainStageParam.RuleType.DestroyAndTime) {
				ui_denominator_text_.gameObject.SetActive (false);
				slash_text_.gameObject.SetActive (false);
			}
		

			MainGameScene.AddClearEvent (ClearEvent);
			MainGameScene.AddFailureEvent (FailureEvent);
			MainGameScene.AddRestartEvent (RestartEvent);
		}

		void ClearEvent()
		{
			gameObject.SetActive (false);
		}

		void FailureEvent()
		{
			gameObject.SetActive (false);
		}

		void RestartEvent()
		{
			gameObject.SetActive (true);
		}
	
		void AddScoreEvent(MainScore score, float add_point)
		{
			
			//スコアゲージ加算.
			float scale=(float)score.score/MainGameScene.StageParam.score_3_;
			
			if(scale>=1f){
				scale=1f;
			}
			
			score_gage_.fillAmount=scale;
		
			// ScoreClear ignores repeat calls, so calling it again on every later score event
			// changes nothing.
			if(score.score>=MainGameScene.StageParam.score_1_){
				star_icons_[0].ScoreClear();

				if(MainGameScene.StageParam.Rule == MainStageParam.RuleType.Time){
					// Subtracting add_point gives the score before this event, so under the Time
					// rule the sound and mission-complete effect fire only on the event that first
					// crosses score_1_.
					if( score.score-add_point < MainGameScene.StageParam.score_1_ ){
						SoundManager.PlaySE (SEDef.Tag.SE_UI_TIMEOVER, false);
						MainGameScene.MainEffect.ShowMissionComp ();
					}
				}
			}
		
			if(score.score>=MainGameScene.StageParam.score_2_){
				star_icons_[1].ScoreClear();
			}

			if(score.score>=MainGameScene.StageParam.score_3_){
				star_icons_[2].ScoreClear();
			}
		}
	}
}
