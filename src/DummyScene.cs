/*
 * Waits five frames after start, sets the target frame rate and caps the screen height at 1280
 * pixels unless the device model string matches the one checked below. It then waits two more
 * frames and loads the Setup scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace app
{
	/// <summary>
	/// ダミーシーン
	/// </summary>
	public class DummyScene : MonoBehaviour
	{
		void Start()
		{
			StartCoroutine(FirstInitialize());
		}
		// ---------------------------

		/// <summary>
		/// ゲーム最初の初期化
		/// </summary>
		IEnumerator FirstInitialize()
		{
			// コマ送りを抑える為に数フレーム遅らせる
			for(int i = 0; i < 5; ++i)
			{
				yield return null;
			}


			// fpsの設定
			Application.targetFrameRate = (int)Util.fps;

			if(((SystemInfo.deviceModel != null) && (SystemInfo.deviceModel.Contains("ASUS_Z00AD") == true)))
			{
			}
			else
			{
				int MAX_HEIGHT = 1280;
				//  1280以上にしない（解像度選択のメニュー画面で表示できなかった為）
				if(Screen.height > MAX_HEIGHT)
				{
					// The aspect ratio is kept. Example: 1440x2560 gives a ratio of 0.5625, so the
					// new size is 720x1280.
					float baseRatio = (float)Screen.width / (float)Screen.height;
					Screen.SetResolution((int)(MAX_HEIGHT * baseRatio), MAX_HEIGHT, Screen.fullScreen);
				}
			}
			// 2回送らないとうまく表示できないので、2回費やしてみる。

			for(int i = 0; i < 2; ++i)
			{
				yield return null;
			}

			SceneManager.LoadScene("Setup");
		}
	}
}
