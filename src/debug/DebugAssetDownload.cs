/*
 * Runs the post-download initialization first, then requests the change to the title scene.
 */
namespace app.debug
{
	/// <summary>
	/// エディタ内で特別アップデートを走らせる時用
	/// </summary>
	public class DebugAssetDownload : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// タイトルシーンへ遷移.
		/// </summary>
		public void ChangeSceneTitle()
		{
			app.GameManager.DownloadAfterInitialize();
			app.GameManager.ChangeScene(app.SceneTags.Title);
		}
	}
}
