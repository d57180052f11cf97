/*
 * On entering its animator state, plays the sound whose index is stored in the animator's
 * PressedSEIndex integer parameter. SEDef.Tag.Max means silent, and nothing plays when no
 * SoundManager exists.
 */
using UnityEngine;

namespace app
{
  /// <summary>
  /// UIのボタン用のスクリプトで
  /// AnimatorStateMachineに置き込む。
  /// </summary>
  public class UIButtonPressed : StateMachineBehaviour
  {
    public static readonly int PressedSEIndexHash = Animator.StringToHash("PressedSEIndex");

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      if (SoundManager.instance_ == null)
      {
        return;
      }
      // The integer parameter is cast straight to the tag enum.
      SEDef.Tag se_tag = (SEDef.Tag)animator.GetInteger(PressedSEIndexHash);
      if (se_tag == SEDef.Tag.Max)
      {
        return;
      }
      SoundManager.PlaySE(se_tag);
    }
  }
}
