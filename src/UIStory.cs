using UnityEngine;

namespace app
{
	/// <summary>
	/// ストーリー
	/// </summary>
	public class UIStory : MonoBehaviour
	{
		/// <summary>
		/// ストーリー終わり
		/// </summary>
		public void EndStory()
		{
			// Does nothing outside the story scene.
			if (StoryScene.instance_)
			{
				StoryScene.instance_.EndStory();
			}
		}
	}
}
