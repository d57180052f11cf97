using UnityEngine;

namespace app
{
	/// <summary>
	/// チュートリアル表示
	/// </summary>
	public class TutorialUI : UiBehaviour
	{
		public Tutorials DispTutorialId
		{ get; set; }

		public override void Open()
		{
			// Does not call base.Open; it enables itself and shows the tutorial in this transform.
			Enable = true;
			gameObject.SetActive(true);
			TutorialManager.AddEndEvent(TutorialEndCallback);
			TutorialManager.Show(DispTutorialId, transform, true, TutorialManager.ShowType.Menu);
		}

		public override void Close()
		{
			// Skips EndForce when the TutorialManager is already gone.
			if (TutorialManager.instance_ != null)
			{
				TutorialManager.EndForce();
			}
			Enable = false;
			gameObject.SetActive(false);
		}

		/// <summary>
		/// チュートリアル終了時コールバック
		/// </summary>
		void TutorialEndCallback(TutorialManager.TutorialParam target_tutorial)
		{
			// Unregisters first so the callback runs once and does not pile up across opens.
			TutorialManager.RemoveEndEvent(TutorialEndCallback);
			Close();
		}

		void Start()
		{

		}
	}
}
