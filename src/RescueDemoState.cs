/*
 * Animator state behaviour that forwards state enter, exit and move callbacks to a MainRescue
 * component on the animator's object. The component is cached in a static property, so every
 * instance of this behaviour, on any animator, reuses the first one found.
 */
using UnityEngine;

namespace app
{
  public class RescueDemoState : StateMachineBehaviour
  {
    /// <summary>
    /// Unity's null comparison treats a destroyed component as null, so the cache is fetched again
    /// once the old one is gone.
    /// </summary>
    private static app.main.MainRescue CachedMainRescue
    {
      get;
      set;
    }

    //オーバーライドした関数
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      Util.Log("RescueDemoState.OnStateEnter=" + animator.name + "[" + stateInfo.fullPathHash + "]");

      //staticにMainRescueが登録されていなかったら
      if (CachedMainRescue == null)
      {
        //キャッシュする
        CachedMainRescue = animator.GetComponent<app.main.MainRescue>();
      }
      CachedMainRescue.OnStateEnter(animator, stateInfo, layerIndex);
    }

    //オーバーライドした関数
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      Util.Log("RescueDemoState.OnStateExit=" + animator.name + "[" + stateInfo.fullPathHash + "]");

      //staticにMainRescueが登録されていなかったら
      if (CachedMainRescue == null)
      {
        //キャッシュする
        CachedMainRescue = animator.GetComponent<app.main.MainRescue>();
      }
      CachedMainRescue.OnStateExit(animator, stateInfo, layerIndex);
    }

    //オーバーライドした関数
    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      //staticにMainRescueが登録されていなかったら
      if (CachedMainRescue == null)
      {
        //キャッシュする
        CachedMainRescue = animator.GetComponent<app.main.MainRescue>();
      }

      //すでにMainRescueが登録されているならば
      if (CachedMainRescue && CachedMainRescue.StateMoved == false)
      {
        Util.Log("RescueDemoState.OnStateMove=" + animator.name + "[" + stateInfo.fullPathHash + "]");

        // StateMoved is set before the trigger, so repeated move callbacks do nothing until the
        // flag is cleared again.
        CachedMainRescue.StateMoved = true;
        CachedMainRescue.OnStateMoveTrigger(animator, stateInfo, layerIndex);
      }
    }
  }
}
