using UnityEngine;
using UnityEngine.SceneManagement;

namespace app
{
/// <summary>
/// Scene
/// </summary>
public class Scene : MonoBehaviour
{
	[SerializeField]
	public SceneTags tag_ = SceneTags.None;

	/// <summary>
	/// const
	/// </summary>
	public Scene()
	{
	}

	/// <summary>
	/// タグ
	/// </summary>
	public SceneTags Tag
	{
		get { return tag_; }
	}

	/// <summary>
	/// 生成
	/// </summary>
	private void Awake()
	{
		// When the scene is opened on its own there is no GameManager yet, so Setup is loaded
		// additively beside it instead of registering this scene.
		if (GameManager.instance_ == null)
		{
			// シーンが単独でロードされた時は
			SceneManager.LoadScene("Setup", LoadSceneMode.Additive);
		}
		else
		{
			// 操作中のシーンとして登録する
			GameManager.SetNowScene(this);
		}
	}
}
}
