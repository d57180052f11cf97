/*
 * Builds one button per entry in TutorialManager.tutorials_ when the menu starts, and stacks the
 * buttons downward from the prefab's position. Each button shows its tutorial's title and opens
 * that tutorial in the stage select or the main game scene. Refresh shows only the tutorials whose
 * save flag is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
	public class TutorialMenuUI : UiBehaviour
	{
		#region SerializeField

		[SerializeField]
		GameObject tutorial_button_prefab_;
		[SerializeField]
		Transform tutorial_button_root_;
		#endregion

		UnityEngine.UI.Button[] buttons_;

		void Start()
		{
			buttons_ = new Button[TutorialManager.instance_.tutorials_.Length];
			Vector3	button_pos	= tutorial_button_prefab_.transform.position;
			// Adds 10 units of spacing. For a 40-high prefab, button 0 sits at y-50 and button 1
			// at y-100.
			float	button_height	= tutorial_button_prefab_.GetComponent<RectTransform>().rect.height + 10.0f;
			
			for (int i = 0; i < buttons_.Length; ++i)
			{
				// ボタンを作る
				buttons_[i] = Instantiate(tutorial_button_prefab_).GetComponent<Button>();

				// ボタンポジションを調整
				button_pos.y			-= button_height;
				// The new button has no parent yet, so this value becomes its local position under
				// the root once SetParent(…, false) runs.
				buttons_[i].transform.position = button_pos;

				// ローカライズパラメータの変更
				LabeledText lt = buttons_[i].GetComponentInChildren<LabeledText>();
 				TutorialManager.TutorialParam	param = TutorialManager.GetTutorialMenuIndex(i);
				if (lt)
				{
					lt.SetLabel(param.title_tag);
				}

				// 親子付け
				buttons_[i].transform.SetParent(tutorial_button_root_, false);

				// イベントを追加
				int	index	= (int)param.type;
				if (GameManager.NowScene == SceneTags.StageSelect)
				{
					buttons_[i].onClick.AddListener(() =>
					{
						StageSelectScene.instance_.OpenTutorial(index);
					});
				}
				else if (GameManager.NowScene == SceneTags.MainGame)
				{
					buttons_[i].onClick.AddListener(() =>
					{
						main.MainGameScene.instance.ShowTutorial(param.type, true, TutorialManager.ShowType.Menu);
					});
				}
			}

			Refresh();
		}

		void Refresh()
		{
            // Open can run before Start has built the buttons, so the array may still be null.
            if (buttons_ != null)
            {
                for (int i = 0; i < buttons_.Length; ++i)
                {
                    TutorialManager.TutorialParam param = TutorialManager.GetTutorialMenuIndex(i);
                    buttons_[i].gameObject.SetActive(SaveDataManager.instance_.IsTutorialFlag((int)param.type));
                }
            }
		}

		public override void Open()
		{
			base.Open();

			Refresh();
		}
	}
}
