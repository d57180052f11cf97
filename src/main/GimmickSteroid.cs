/*
 * Makes the player puck grow giant when any player-layer puck touches this gimmick. The growth
 * applies to the puck returned by GetPlayerPuck, which need not be the one that collided.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // STEROIDギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickSteroid : MonoBehaviour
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
            MainGameScene.CharaMng.GetPlayerPuck().GiantGrowth();
        }
    }
}
