/*
 * Destroys the animator's whole GameObject as soon as this state is entered.
 */
using UnityEngine;

namespace app
{
	public class SM_OnEnterDestroy : StateMachineBehaviour
	{
		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			Destroy(animator.gameObject);
		}
	}
}
