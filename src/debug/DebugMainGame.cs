/*
 * Debug buttons that act on the running main game through MainGameScene's static members; each
 * game action returns at once when no scene instance exists. Enabling the component re-initializes
 * the info panel when one is assigned.
 */
using UnityEngine;
using app.main;

namespace app.debug
{
	public class DebugMainGame : UnityEngine.MonoBehaviour
	{
		// 情報表示
		[SerializeField] DebugMainGameInfo info_;
		[SerializeField] UnityEngine.GameObject input_menu_;

		private void OnEnable()
		{
			Initialize();
		}

		private void OnDisable()
		{
		}

		/// <summary>
		/// 現在のシーンにリスタート
		/// </summary>
		public void Restart()
		{
			if (MainGameScene.instance == null)
			{
				return;
			}

			MainGameScene.instance.Restart();
		}

		/// <summary>
		/// クリア処理
		/// </summary>
		public void Clear()
		{
			if (MainGameScene.instance == null)
			{
				return;
			}

			MainGameScene.CharaMng.DestroyEnemyAll();
		}

		/// <summary>
		/// 強制フィーバー開始
		/// </summary>
		public void StartFever()
		{
			if (MainGameScene.instance == null)
			{
				return;
			}

			if (MainGameScene.Fever == null)
			{
				return;
			}

			// 強制フィーバー開始
			MainGameScene.Fever.StartFeverMode(false);
		}

		/// <summary>
		/// 結果
		/// </summary>
		public void Result()
		{
			if (MainGameScene.instance == null)
			{
				return;
			}

			// A forced clear also sets RescueSuccess whenever rescue data is present.
			if (GameManager.GameParam.RescueCharaData != null)
			{
				MainGameScene.RescueSuccess = true;
			}

			// 結果シーンへ遷移
			MainGameScene.GameClear();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			if (info_)
			{
				info_.Initialize();
			}
		}

		public void ToggleMenu()
		{
			// Flips the visibility of input_menu_; the field must be assigned, as it is not
			// checked.
			input_menu_.SetActive(!input_menu_.activeSelf);
		}
	}
}
