using UnityEngine;

namespace app
{
	/// <summary>
	/// チュートリアル表示
	/// </summary>
	public class TutorialUI : UiBehaviour
	{
		/// <summary>
		/// Tutorials by the names BoostItem opens them with, after a boost item is first unlocked.
		/// </summary>
		public enum ID
		{
			BoostBarricade = (int)Tutorials.ItemBarricade,
			BoostScore = (int)Tutorials.ItemCatch,
		}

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
