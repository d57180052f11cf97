/*
 * Each frame, shows the right-hand catch image while the player puck exists and is either caught
 * or not yet shot, and hides it otherwise or once the game has stopped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	/// <summary>
	/// パック捕捉
	/// </summary>
	public class UICatchPuck : MonoBehaviour
	{
		private readonly int UNIQUE_TRIGGER = Animator.StringToHash("Unique1Trigger");

		private Animator anim_;
		[SerializeField]
		private Image right_hand_;

		private void Awake()
		{
			anim_ = GetComponent<Animator>();
		}

		private void OnDestroy()
		{
		}

		private void Update()
		{
			if (MainGameScene.instance == null)
			{
				return;
			}

			// ゲーム終了
			if (MainGameScene.IsStopGame())
			{
				// Enabled is written only when it changes, here and in the branches below.
				if (right_hand_.enabled == true)
				{
					right_hand_.enabled = false;
				}
				return;
			}

			PlayerPuck puck = MainGameScene.CharaMng.GetPlayerPuck();

			if (puck != null && (MainGameScene.IsCatchPack == true || puck.is_shooted_ == false))
			{
				if (right_hand_.enabled == false)
				{
					right_hand_.enabled = true;
				}
			}
			else
			{
				if (right_hand_.enabled == true)
				{
					right_hand_.enabled = false;
				}
			}
		}
	}
}
