/*
 * Disables the Animator running this state as soon as the state is entered.
 */
using UnityEngine;

namespace app
{
	public class SM_OnEnterAnimatorDisabled : StateMachineBehaviour
	{
		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			animator.GetComponent<Animator>().enabled = false;
		}
	}
}
