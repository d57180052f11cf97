/*
 * Plays two sound effects every time this screen is enabled.
 */
using UnityEngine;

namespace app
{
	public class AllClearedUI : UiBehaviour
	{
		private void OnEnable()
		{
			SoundManager.PlaySE(SEDef.Tag.SE_OIWAI1, false);
			SoundManager.PlaySE(SEDef.Tag.SE_DIAMONDGET, false);
		}

		private void Start()
		{
		}
	}
}
