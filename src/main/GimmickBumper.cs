/*
 * Makes a gimmick a bumper that speeds up any player puck that hits it.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // BUMPERギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickBumper : MonoBehaviour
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

            PlayerPuck puck = col.gameObject.GetComponent<PlayerPuck>();
            if(puck)
            {
                puck.speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Bumper);
                SoundManager.PlaySE(SEDef.Tag.SE_BUMPERHIT1);
                // Scales the current velocity rather than setting a new one, so (2,0,0) becomes
                // (3,0,0). The speed limiter is switched to its Bumper mode first.
                puck.rigid_body_.velocity *= 1.5f;
            }
        }
    }
}
