/*
 * Disables the Animator running this state once this state is exited.
 */
using UnityEngine;

namespace app
{
	public class SM_OnExitAnimatorDisabled : StateMachineBehaviour
	{
		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			animator.GetComponent<Animator>().enabled = false;
		}
	}
}
