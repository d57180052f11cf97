/*
 * Plays the second block-hit sound when a player puck strikes a barricade gimmick whose entity is
 * already in Death. This includes the hit that just used up its HP, because Gimmick sets Death
 * before raising the collision event.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // BARRICADEギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickBarricade : MonoBehaviour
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

            // 死亡していなければ処理を抜ける
            if (!this.gimmick_.entity_.IsState(MainEntity.State.Death)) return;
            SoundManager.PlaySE(SEDef.Tag.SE_BLOCKHIT2);
        }
    }
}
