/*
 * Each time it is enabled, fills the coin and diamond counters with the run's totals. If no
 * MainGameScene instance exists, the zeros from Awake stay. Diamond is truncated to int.
 */
using UnityEngine;

namespace app.main
{
	public class UILoginBonusResult : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("コイン")]
		private NumberText ui_coin_text_;

		[SerializeField]
		[Tooltip("ダイヤモンド")]
		private NumberText ui_diamond_text_;

		private void Awake()
		{
			ui_coin_text_.Value = 0;
			ui_diamond_text_.Value = 0;
		}

		public void OnEnable()
		{
			if (!MainGameScene.instance)
			{
				return;
			}

			ui_coin_text_.Value = MainGameScene.Coin;
			ui_diamond_text_.Value = (int)MainGameScene.Diamond;
		}
	}
}
