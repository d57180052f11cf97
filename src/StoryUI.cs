/*
 * Opening spawns the story prefab under this panel, and closing destroys it. Update closes the
 * panel once the spawned story deactivates itself.
 */
using UnityEngine;

namespace app
{
	public class StoryUI : UiBehaviour
	{
		[SerializeField]
		GameObject story_prefab_;
		/// <summary>
		/// ストーリー
		/// </summary>
		GameObject story_instance_;

		public override void Open()
		{
			story_instance_ = Instantiate(story_prefab_) as GameObject;
			if (story_instance_)
			{
				story_instance_.transform.SetParent(transform, false);
			}
			
			base.Open();
		}

		public override void Close()
		{
			if (story_instance_)
			{
				Destroy(story_instance_);
			}
			base.Close();
		}

		public void Update()
		{
			if (story_instance_ && !story_instance_.gameObject.activeSelf)
			{
				Close();
			}
		}
	}
}
