/*
 * Gives the player one extra life and plays the heart pickup sound each time a player puck touches
 * this gimmick. The gimmick is not killed here, so each touch adds a life while it remains.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // LIFEギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickLife : MonoBehaviour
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

            // ライフ増やす
            MainGameScene.AddLife();

            SoundManager.PlaySE(SEDef.Tag.SE_HEARTGET);
        }
    }
}
