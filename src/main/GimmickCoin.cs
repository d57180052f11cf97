/*
 * Makes a gimmick a coin. Touching a player puck adds one coin, can extend fever time, and kills
 * the gimmick. Coins whose parent GimmickReference is marked as an item-block spawn scatter first.
 * They ease each frame toward a random nearby point that is kept inside the field.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // COINギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickCoin : MonoBehaviour
    {
        private Gimmick gimmick_;
        private GimmickReference gmk_ref_;
        private bool is_move_;
        private Vector3 move_target_    = Vector3.zero;
        private float move_pow_         = 0.1f;

        [SerializeField] private float add_fever_time_;

        void Awake()
        {
            this.gimmick_ = this.GetComponent<Gimmick>();

            // コリジョンイベント登録
            this.gimmick_.collision_enter_event_ += this.CollisionEnterEvent;
        }

        void Start()
        {
            if (transform.parent) this.gmk_ref_ = transform.parent.GetComponent<GimmickReference>();

            // アイテムブロック配置なら
            if ( gmk_ref_ && gmk_ref_.GetSpawnType() == GimmickReference.SpawnType.ItemBlock)
            {
                // 現在位置から前後左右1.5の範囲で移動先を決める
                Vector3 pos = transform.position;
                // Random.value lies in 0 to 1, so the offset spans -1.5 to +1.5 on x and z.
                pos.x += (UnityEngine.Random.value - 0.5f) * 3f;
                pos.z += (UnityEngine.Random.value - 0.5f) * 3f;

                // 画面外にしない
                MainGameScene.FieldMng.ClampFieldSize(ref pos, 0f, 0f, MainGameScene.FieldMng.touch_ground_line + 3f, 0f);

                // The target is fixed once here, and Update eases toward it.
                this.move_target_ = pos;
                this.is_move_ = true;
            }
        }

        void Update()
        {
            // 移動判定を行わない
            if ( !this.is_move_ ) return;

            // ポーズ中は判定しない
            if ( Time.timeScale == 0 ) return;

            Vector3 vec = this.move_target_ - transform.position;
            float mag = vec.magnitude;
            // Stops within 0.01 of the target so the shrinking steps end.
            if ( mag <= 0.01f )
            {
                this.is_move_ = false;
                return;
            }

            vec.Normalize();
            // Each frame covers move_pow_ of the remaining distance. From 1.0 away the steps are
            // 0.1, 0.09, 0.081, so the coin slows as it nears the target.
            transform.Translate( vec * ( mag * this.move_pow_ ) );
        }

        /// <summary>
        /// コリジョンイベント
        /// </summary>
        private void CollisionEnterEvent(Collision col)
        {
            if (!LayerCheck.IsPlayerPuck(col.gameObject.layer)) return;

            MainGameScene.AddCoin(1);
            // Fever time is added only when add_fever_time_ is positive. In that case the
            // extension sound plays alongside the coin sound.
            if (this.add_fever_time_ > 0)
            {
                MainGameScene.Fever.AddFeverTime(add_fever_time_, transform.position);
                SoundManager.PlaySE(SEDef.Tag.SE_FTIME_EXTENTION);
            }
            this.gimmick_.entity_.SetState(MainEntity.State.Death);

            SoundManager.PlaySE(SEDef.Tag.SE_COINGET3);
        }
    }
}
