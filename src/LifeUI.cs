/*
 * Shows the life count and a minutes/seconds refill countdown from SaveDataManager, replacing the
 * timer with a max icon when life is full. Start draws once; Update re-reads the save data each
 * frame and redraws the number only when it differs from the shown value and the timer only when
 * the rounded-up second changes.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using LitJson;

namespace app {
	public class LifeUI : MonoBehaviour {
		#region variable
		[SerializeField]
		Transform max_icon_ = null;

		[SerializeField]
		NumberText number_text_ = null;

		[SerializeField]
		NumberText number_time_min_ = null;

		[SerializeField]
		NumberText number_time_sec_ = null;

		[SerializeField]
		Transform obj_time_ = null;

		TimeSpan rest_time_;

		int old_rest_time_secons_;
		#endregion

		#region method
		void ApplyLife( int life )
		{
			number_text_.Value = life;
		}

		void ApplyRestTime( TimeSpan timespan )
		{

			if ( SaveDataManager.PlayData.IsLifeMax() ) {
				max_icon_.gameObject.SetActive( true );
				obj_time_.gameObject.SetActive( false );
			}
			else {
				max_icon_.gameObject.SetActive( false );
				obj_time_.gameObject.SetActive( true );
				number_time_min_.Value = timespan.Minutes;
				number_time_sec_.Value = timespan.Seconds;
			}
			// Stored even while the timer is hidden, so at full life Update still redraws only
			// when this value moves.
			old_rest_time_secons_ = Mathf.CeilToInt( (float)timespan.TotalSeconds );
		}

		void Start()
		{
			ApplyLife( SaveDataManager.PlayData.Life );
			rest_time_ = TimeSpan.FromTicks( SaveDataManager.PlayData.LifeRestTick );
			ApplyRestTime( rest_time_ );
		}
		
		void Update()
		{
			if ( number_text_.OldValue != SaveDataManager.PlayData.Life ) {
				ApplyLife( SaveDataManager.PlayData.Life );
			}

			rest_time_ = TimeSpan.FromTicks( SaveDataManager.PlayData.LifeRestTick );

			if ( old_rest_time_secons_ != Mathf.CeilToInt( (float)rest_time_.TotalSeconds ) ) {
				ApplyRestTime( rest_time_ );
			}
		}
		#endregion
	}
}
