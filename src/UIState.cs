/*
 * Forwards entry into and exit from the state this behaviour sits on to the UIStateMachine on the
 * same object as the Animator, passing the state's short name hash.
 */
using UnityEngine;

namespace app
{
  /// <summary>
  /// UIのステートを回特定のステートで外部から操作が出来るようにする
  /// AnimatorStateMachineに置き込む。
  /// </summary>
  public class UIState : StateMachineBehaviour
  {
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      // GetComponent returns null when the Animator's object has no UIStateMachine, so the call
      // then throws.
      animator.GetComponent<UIStateMachine>().OnState(stateInfo.shortNameHash);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      animator.GetComponent<UIStateMachine>().LeaveState(stateInfo.shortNameHash);
    }
  }
}
