/*
 * Pops up a coin counter with an animation on each add-coin event from MainGameScene, showing
 * saved coins plus the coins earned in this run. The counter is hidden again when the game moves
 * to Result or Failed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	public class UICoin : MonoBehaviour
	{
		private readonly int UNIQUE_TRIGGER = Animator.StringToHash("CoinGet");
		private Animator anim_;
		[SerializeField]
		private NumberText ui_coin_text_;
		[SerializeField]
		private Image ui_icon_;

		private void Awake()
		{
			anim_ = GetComponent<Animator>();
		}

		private void Start()
		{
			MainGameScene.AddAddCoinEvent(AddCoinEvent);

			// The icon object stays active but its Image is disabled, so the icon stays hidden
			// until the first coin event.
			ui_icon_.gameObject.SetActive(true);
			ui_icon_.enabled = false;

			ui_coin_text_.gameObject.SetActive(false);

			MainGameScene.AddChangeStateEvent(ChangeState);
		}

		private void ChangeState(MainGameScene.GameState state)
		{
			if (	state != MainGameScene.GameState.Result
				&& 	state != MainGameScene.GameState.Failed)
			{
				return;
			}

			anim_.ResetTrigger(UNIQUE_TRIGGER);

			ui_icon_.enabled = false;
			ui_coin_text_.gameObject.SetActive(false);
			
		}

		private void AddCoinEvent()
		{
			if (	MainGameScene.NowState == MainGameScene.GameState.Result
				|| 	MainGameScene.NowState == MainGameScene.GameState.Failed)
			{
				return;
			}

			ui_icon_.enabled = true;
			ui_coin_text_.gameObject.SetActive(true);
			// Example: 100 saved coins and 7 earned in the run shows 107.
			ui_coin_text_.Value = SaveDataManager.instance_.GetCoin() + MainGameScene.Coin;

			anim_.SetTrigger(UNIQUE_TRIGGER);
			anim_.enabled = true;
		}

		public void MotEnd()
		{
			ui_icon_.enabled = false;
			ui_coin_text_.gameObject.SetActive(false);
			anim_.ResetTrigger(UNIQUE_TRIGGER);
		}
	}
}
