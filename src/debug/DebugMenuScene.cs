/*
 * Debug overlay that persists across scene loads and shows the menu object assigned to the current
 * scene tag. If GameManager does not exist yet, it loads the Setup scene additively. A touch with
 * three or more fingers toggles the menu. While the menu is open, GameManager's scene-change event
 * switches it to the new scene's menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace app.debug
{
	public class DebugMenuScene : MonoBehaviour
	{
		bool now_toggle_ = false;

		/// <summary>
		/// The array is indexed by (int)SceneTags, one slot per tag up to Max, and a slot may be
		/// left empty.
		/// </summary>
		[SerializeField]
		GameObject[] scene_base_objs_ = new GameObject[(int)SceneTags.Max];

		bool is_enable_disp_ = true;

		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
			if (GameManager.instance_ == null)
			{
				SceneManager.LoadScene("Setup", LoadSceneMode.Additive);
			}

			// The overlay starts hidden, so the ChangeScene calls from Start and from the
			// scene-change event show nothing until a touch opens it.
			is_enable_disp_ = false;
			now_toggle_ = false;
		}

		void Start()
		{
			if (GameManager.NowScene == SceneTags.None)
			{
				ChangeScene(GameManager.NextScene);
			}
			else
			{
				ChangeScene(GameManager.NowScene);
			}

			GameManager.AddChangeSceneCompleteEvent(new GameManager.ChangeSceneCompleteEvent(ChangeScene));
		}

		void Update()
		{
			// now_toggle_ latches, so holding the fingers down toggles only once. It resets only
			// after every finger has lifted.
			if (Input.touchCount >= 3 && !now_toggle_)
			{
				if (is_enable_disp_)
				{
					CloseAll();
				}
				else
				{
					ShowMenu(GameManager.NowScene);
				}
				now_toggle_ = true;
			}

			if (now_toggle_ && Input.touchCount <= 0)
			{
				now_toggle_ = false;
			}
		}

		void ChangeScene(SceneTags tag)
		{
			if ((int)tag >= scene_base_objs_.Length)
			{
				return;
			}

			if (tag == SceneTags.None)
			{
				return;
			}

			if (!is_enable_disp_)
			{
				return;
			}

			ShowMenu(tag);
		}

		void ShowMenu(SceneTags tag)
		{
			if ((int)tag >= scene_base_objs_.Length)
			{
				return;
			}

			if (tag == SceneTags.None)
			{
				return;
			}

			// CloseAll clears the visible flag, which is then set again even when this tag's slot
			// is empty.
			CloseAll();

			if(scene_base_objs_[(int)tag] != null)
			{ 
				scene_base_objs_[(int)tag].SetActive(true);
			}
			is_enable_disp_ = true;
		}

		void CloseAll()
		{
			for (int i = 0; i < scene_base_objs_.Length; i++)
			{
				if (scene_base_objs_[i] != null)
				{
					scene_base_objs_[i].SetActive(false);
				}
			}
			is_enable_disp_ = false;
		}
	}

}
