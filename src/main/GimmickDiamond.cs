/*
 * Adds one diamond to the scene count the first time a player puck touches this gimmick. is_hit_
 * blocks repeats and is cleared in OnEnable, so a re-enabled object counts again.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // DIAMONDギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickDiamond : MonoBehaviour
    {
        private Gimmick gimmick_;
        private bool is_hit_;
        void Awake()
        {
            this.gimmick_ = this.GetComponent<Gimmick>();

            // コリジョンイベント登録
            this.gimmick_.collision_enter_event_ += this.CollisionEnterEvent;
        }

        void OnEnable()
        {
            // 毎回初期化
            this.is_hit_ = false;
        }

        /// <summary>
        /// コリジョンイベント
        /// </summary>
        private void CollisionEnterEvent(Collision col)
        {
            if (!LayerCheck.IsPlayerPuck(col.gameObject.layer)) return;

            if (is_hit_) return;

            // The gimmick is not killed here. Its removal is left to Gimmick's own HP and timer
            // handling.
            MainGameScene.AddDiamond(1);

            is_hit_ = true;


            SoundManager.PlaySE(SEDef.Tag.SE_DIAMONDGET);
        }
    }
}
