/*
 * PlayStarSE returns early unless the scene and its effect object exist and the index is 0 and
 * within the result-star array.
 */
using UnityEngine;

namespace app.main
{
	public class UISceneEndStar : MonoBehaviour
	{
		public void
		PlayStarSE(int index)
		{
			if(MainGameScene.instance == null)
				return;

			if(MainGameScene.MainEffect == null)
				return;

			if(index != 0)
				return;
			
			if(index > MainGameScene.MainEffect.result_stars_.Length - 1)
				return;
		}

	}

}
