/*
 * Drives the loading screen. Start runs LoadStart, which resets state and starts LoadScene and
 * LoadEndChecker side by side. LoadScene loads GameManager.NextScene additively and waits until a
 * Scene component with the matching Tag exists. It then registers that scene with GameManager,
 * freezes time for 20 frames and frees unused memory before setting load_complete_. LoadEndChecker
 * polls that flag and then reports completion to GameManager. Until then, Update counts down
 * show_timer_ and shows show_obj_ only if loading outlasts the timer.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace app
{
	// --------------------------------------------------------
	/// <summary>
	/// ローディングシーンクラス
	/// </summary>
	// --------------------------------------------------------
	[RequireComponent(typeof(Scene))]
	public class LoadingScene : MonoBehaviour
	{
		/// <summary>
		/// シーンアクセス用のシングルトンインスタンス
		/// </summary>
        public static LoadingScene instance_{ get; private set; }
	
		/// <summary>
		/// シーン変更用の非同期オペレーター
		/// </summary>
		private AsyncOperation async_oparation_;

		/// <summary>
		/// ロード完了フラグ
		/// </summary>
		private bool load_complete_;

		/// <summary>
		/// 同期が終わるまでの画面に常に動いてないと寂しいので
		/// UIを生成して回転させるために必要な物
		/// </summary>
		[SerializeField]
		private GameObject show_obj_; 

		/// <summary>
		/// オブジェクトを表示するラグタイム
		/// </summary>
		private Timer show_timer_ = new Timer(60.0f, 1.0f);

		// --------------------------------------------------------
		#region 初期化関連
		// --------------------------------------------------------
		/// <summary>
		/// 初期化
		/// </summary>
		void Awake()
		{
			// A second instance only logs an error and still replaces instance_ below, so the
			// newest LoadingScene is the one used.
			if(instance_)
			{
				Util.LogError("既にローディングのインスタンスは生成されています。");
			}
			
			instance_ = this;
			
			load_complete_ = false;
		}

		/// <summary>
		/// Start
		/// </summary>
		void Start()
		{
			StartCoroutine(instance_.LoadStart());
		}


		/// <summary>
		/// ロードスタート
		/// </summary>
		public IEnumerator LoadStart()
		{
			// 各種変数の初期化
			load_complete_ = false;
			async_oparation_ = null;
			
			// Restarting here makes the show_obj_ delay count from each load start.
			show_timer_.Restart();

			StartCoroutine(instance_.LoadScene());
			StartCoroutine(instance_.LoadEndChecker());
			
			yield return null;
		}

		#endregion
		// ---------------------------
		#region ロード処理関連
		/// <summary>
		/// ローディングメイン
		/// </summary>
		/// <returns></returns>
		public IEnumerator LoadScene()
		{
			if(GameManager.NextScene == SceneTags.None)
			{
				Util.LogError("ロード先のシーンが選択されていません");
			}
			
			// ゲーム画面読み込み
			async_oparation_ = SceneManager.LoadSceneAsync(GameManager.NextScene.ToString(), LoadSceneMode.Additive);
			
			// With activation held off, progress stops at 0.9 until activation is allowed, so the
			// loop below ends exactly when the scene data is loaded.
			async_oparation_.allowSceneActivation = false;
			
			while(async_oparation_.progress < 0.9f)
			{
				yield return null;
			}
			
			instance_.async_oparation_.allowSceneActivation = true;
			instance_.async_oparation_ = null;
			
			bool scene_init_end = false;
			
			// シーン初期化待ち
			while(!scene_init_end)
			{
				yield return null;
				
				// Polled once per frame because the added scene's objects exist only after
				// activation. The loop ends on the first Scene whose Tag equals NextScene.
				Scene[] scenes = GameObject.FindObjectsOfType<Scene>();
				for(int i = 0; i < scenes.Length; ++i)
				{
					if(scenes[i].Tag == GameManager.NextScene)
					{
						// シーンの入出力周りをシーン変更に応じて切り替えるイベント配信
						GameManager.SetNowScene(scenes[i]);
						scene_init_end = true;
						break;
					}
				}
			}
			
			// コマ落ち防止
			// Game time is frozen for 20 frames while the new scene settles, then time scale is
			// set back to 1.
			Time.timeScale = 0f;
			
			for(int i = 0; i < 20; ++i)
			{
				yield return null;
			}
			
			// 戻しておく
			Time.timeScale = 1f;
			
			// Cleanup runs before load_complete_ is set, so GameManager.LoadComplete is called
			// only after it finishes.
			Resources.UnloadUnusedAssets();
			GC.Collect();
			
			yield return null;

			load_complete_ = true;
		}
		
		/// <summary>
		/// ロード終了チェッカー
		/// </summary>
		/// <returns></returns>
		public IEnumerator LoadEndChecker()
		{
			while(!load_complete_)
			{
				yield return null;
			}
			
			Util.Log("Load AsyncEnd");
			GameManager.LoadComplete();
			
			yield return null;
		}

		/// <summary>
		/// 更新
		/// </summary>
		void Update()
		{
			// Once loading is done, the timer stops and show_obj_ stays as it is.
			if(load_complete_) return;

			show_timer_.Update(Util.update_frame);

			// The activeSelf check makes SetActive run only once per load.
			if(show_timer_.is_zero && show_obj_.activeSelf == false)
			{
				show_obj_.SetActive(true);
			}
		}
#endregion
	}
}
