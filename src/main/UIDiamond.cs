/*
 * Pops up a diamond counter with an animation on each add-diamond event, showing saved diamonds
 * plus those gained this run, which are kept in diamond_count_. Reaching Result or Failed hides
 * the counter and resets the run count to zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	public class UIDiamond : MonoBehaviour
	{
		private readonly int UNIQUE_TRIGGER = Animator.StringToHash("CoinGet");
		private Animator anim_;
		[SerializeField]
		private NumberText ui_coin_text_;
		[SerializeField]
		private Image ui_icon_;

		private int diamond_count_;

		private void Awake()
		{
			anim_ = GetComponent<Animator>();
		}

		private void Start()
		{
			MainGameScene.AddAddDiamondEvent(AddDiamondEvent);

			ui_icon_.gameObject.SetActive(true);
			ui_icon_.enabled = false;

			ui_coin_text_.gameObject.SetActive(false);

			MainGameScene.AddChangeStateEvent(ChangeState);

			// ChangeState also resets this count, so a later run starts counting from zero.
			diamond_count_ = 0;
		}

		private void ChangeState(MainGameScene.GameState state)
		{
			if (	state != MainGameScene.GameState.Result
				&& 	state != MainGameScene.GameState.Failed)
			{
				return;
			}

			anim_.ResetTrigger(UNIQUE_TRIGGER);
			anim_.enabled = true;

			ui_icon_.enabled = false;
			ui_coin_text_.gameObject.SetActive(false);

			diamond_count_ = 0;
		}

		private void AddDiamondEvent(int count)
		{
			// Gains that arrive after Result or Failed are dropped without being counted.
			if (	MainGameScene.NowState == MainGameScene.GameState.Result
				|| 	MainGameScene.NowState == MainGameScene.GameState.Failed)
			{
				return;
			}

			// Gains accumulate across events: with 10 saved, gains of 2 then 3 show 12 then 15.
			diamond_count_ += count;

			ui_icon_.enabled = true;
			ui_coin_text_.gameObject.SetActive(true);
			ui_coin_text_.Value = SaveDataManager.instance_.GetDiamond() + diamond_count_;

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
