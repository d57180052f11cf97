/*
 * Shows one mission panel per mission of the current rule. Initialize binds each mission to the
 * child panel at the same index and subscribes to its count event, so every count change redraws
 * that mission's target and progress. Child order must match mission order, since UpdateText
 * indexes the array by mission_index_.
 */
using UnityEngine;
using System.Text;

namespace app.main
{
	public class UIMissionPanelManager : MonoBehaviour
	{
		[SerializeField]
		UIMissionPanel[] panels_;

		StringBuilder sb_ = new StringBuilder(8);
	
		public void
		Initialize()
		{
			sb_.Append("       ");	
		
			if(MainGameScene.Rule.MissionCount > 0) {
				gameObject.SetActive(true);
			}
		
			// The serialized array is replaced here and sized to MissionCount, so child objects
			// beyond that count get no panel.
			panels_ = new UIMissionPanel[MainGameScene.Rule.MissionCount];
			for(int i = 0; i < MainGameScene.Rule.MissionCount; ++i) {
				panels_[i] = transform.GetChild(i).GetComponent<UIMissionPanel>();
				MainGameScene.Rule.GetMission(i).add_count_event_ += AddCountEvent;
				MainGameScene.Rule.GetMission(i).complete_event_ += CompleteEvent;
			
				UpdateText( MainGameScene.Rule.GetMission(i) );
			}
		}
	
		void AddCountEvent(MainMission mission)
		{
			UpdateText (mission);
		
		}
	
		void CompleteEvent(MainMission mission)
		{
		}
	
		void UpdateText(MainMission mission)
		{
			panels_[mission.mission_index_].UpdateText (mission.complete_target_, mission.complete_count_);
		}
	}
}
