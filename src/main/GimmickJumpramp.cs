/*
 * Launches player pucks off a ramp gimmick and plays the jump sound.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // JUMPRAMPギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickJumpramp : MonoBehaviour
    {
        private Gimmick gimmick_;
        void Awake()
        {
            this.gimmick_ = this.GetComponent<Gimmick>();

            // コリジョンイベント登録
            this.gimmick_.collision_enter_event_ += this.CollisionEnterEvent;
        }

        /// <summary>
        /// コリジョンイベント
        /// </summary>
        private void CollisionEnterEvent(Collision col)
        {
            if (!LayerCheck.IsPlayerPuck(col.gameObject.layer)) return;
            PlayerPuck ppuck = col.gameObject.GetComponent<PlayerPuck>();
            if (ppuck)
            {
                // A puck that is already jumping gets Jump2 instead of Jump.
                if (ppuck.entity_.IsJump())
                {
                    ppuck.entity_.Jump2();
                }
                else
                {
                    ppuck.entity_.Jump();
                }
                SoundManager.PlaySE(SEDef.Tag.SE_JUMP);
            }
        }
    }
}
