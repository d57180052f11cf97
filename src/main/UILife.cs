/*
 * Shows one icon per remaining life minus one, refreshing on the change-life event. It hides
 * during continue and reappears on play or restart.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	/// <summary>
	/// ライフ表示処理
	/// </summary>
	public class UILife : MonoBehaviour
	{
		[SerializeField]
		private Image[] life_icons_;
		[SerializeField]
		private Color change_color_ = Color.white;

		private void Start()
		{
			MainGameScene.AddChangeLifeEvent(ChangeLife);
			MainGameScene.AddContinueEvent(Continue);
			MainGameScene.AddPlayGameEvent(Play);
			MainGameScene.AddRestartEvent(Restart);

			UpdateLife();
		}

		private void ChangeLife()
		{
			UpdateLife();
		}

		private void UpdateLife()
		{
			for (int i = 0; i < MainGameScene.LifeMax; ++i)
			{
				// Example: LifeMax 5 and Life 3 shows icons 0 and 1 and hides 2 to 4. life_icons_
				// needs at least LifeMax entries.
				if (i < MainGameScene.Life - 1)
				{
					life_icons_[i].color = Color.white;
					life_icons_[i].enabled = true;
				}
				else
				{
					life_icons_[i].enabled = false;
				}
			}
		}

		private void Continue()
		{
			gameObject.SetActive(false);
		}

		private void Play()
		{
			gameObject.SetActive(true);
		}

		private void Restart()
		{
			gameObject.SetActive(true);
		}
	}
}
