/*
 * Destroys the animator's whole GameObject once this state is exited.
 */
using UnityEngine;

namespace app
{
	public class SM_OnExitDestroy : StateMachineBehaviour
	{
		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			Destroy(animator.gameObject);
		}
	}
}
