using UnityEngine;
using UnityEngine.UI;

namespace app
{
/// <summary>
/// シーン：ストーリー
/// </summary>
[RequireComponent(typeof(Scene))]
public class StoryScene : MonoBehaviour
{
	/// <summary>
	/// インスタンス取得
	/// </summary>
	public static StoryScene instance_
	{
		get;
		private set;
	}

	/// <summary>
	/// とばす
	/// </summary>
	[SerializeField]
	public Button close_button_;

	/// <summary>
	/// 初回表示か否か
	/// </summary>
	private bool is_first_;

	/// <summary>
	/// ストーリー終了か否か
	/// </summary>
	private bool is_end_;

	/// <summary>
	/// 生成
	/// </summary>
	private void Awake()
	{
		// As in the stage select, a duplicate is only logged and then replaces instance_.
		if (instance_ == true)
		{
			Util.LogError("既にインスタンスは生成されています。");
		}
		instance_ = this;

		// BGM停止
		SoundManager.StopBGM();
	}

	/// <summary>
	/// 開始
	/// </summary>
	private void Start()
	{
		// 一回も表示したことがないか
		if (SaveDataManager.instance_.GetStoryFlag() == false)
		{
			// 初回か否か
			is_first_ = true;
		}
		// The flag is read before it is set, so only the very first viewing counts as first and
		// leads back to the title.
		SaveDataManager.instance_.SetStoryFlag(true);
	}

	/// <summary>
	/// 更新
	/// </summary>
	private void Update()
	{
		// BGM再生が終了し、ポーズ中でなく、偶然ロードが挟み込んでいない
		if (is_end_ == false && SoundManager.IsPlayingBGM() == false && Time.timeScale != 0.0f &&
			(!LoadingScene.instance_ || !LoadingScene.instance_.gameObject.activeSelf))
		{
			// BGM再生
			SoundManager.PlayBGM(BGMDef.Tag.M06_DEMO, false);
		}

		// バックキーでストーリー終了
		if (Input.GetKeyDown(KeyCode.Escape) == true)
		{
			EndStory();
		}
	}

	/// <summary>
	/// ストーリー終了
	/// </summary>
	public void EndStory()
	{
		// Setting is_end_ first stops Update from restarting the music after StopBGM.
		is_end_ = true;

		// BGM停止
		SoundManager.StopBGM();

		if (is_first_ == true)
		{
			GameManager.ChangeScene(SceneTags.Title);
		}
		else
		{
			GameManager.ChangeScene(SceneTags.StageSelect);
		}
	}
}
}
