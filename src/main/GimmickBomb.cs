/*
 * Makes a gimmick explode. A player puck hit plays the blast sound, switches on a separate trigger
 * object and kills the gimmick. The trigger's handler, Bomb, then runs for each collider reported
 * inside it. It damages living enemies and gimmicks that carry an Enemy component, and pushes
 * player pucks away from the blast centre.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // BOMBギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickBomb : MonoBehaviour
    {
        private Gimmick gimmick_;

        [SerializeField]
        private CollisionEventHandler bomb_collision_;

        [SerializeField, Tooltip("爆発する力")]
        private float bomb_power_ = 100;

        [SerializeField, Tooltip("判定が消えるまでのタイマー")]
        private Timer destroy_timer_ = new Timer(10, 1);

        void Awake()
        {
            this.gimmick_ = this.GetComponent<Gimmick>();

            // コリジョンイベント登録
            this.bomb_collision_.collision_enter_event_ += this.Bomb;
            this.gimmick_.collision_enter_event_ += this.CollisionEnterEvent;

            // 事前に消しておく
            this.destroy_timer_.End();
        }

        /// <summary>
        /// コリジョンイベント
        /// </summary>
        private void CollisionEnterEvent(Collision col)
        {
            if (!LayerCheck.IsPlayerPuck(col.gameObject.layer)) return;

            // The trigger area is activated on the puck's hit, so the blast applies to
            // objects inside it.
            SoundManager.PlaySE(SEDef.Tag.SE_BOMB);
            this.bomb_collision_.gameObject.SetActive(true);
            this.gimmick_.entity_.SetState(MainEntity.State.Death);
        }

        /// <summary>
        /// 爆弾
        /// </summary>
        /// <param name="col"></param>
        public void Bomb(Collider col)
        {
            // Restarted only when inactive, so several objects reported during one blast do not
            // keep resetting it.
            if (!this.destroy_timer_.is_active) this.destroy_timer_.Restart();

            MainEntity entity = col.gameObject.GetComponent<MainEntity>();
            if (!entity) return;
            // Gimmicks are checked here too, but only objects that also have an Enemy component
            // take damage.
            if(entity.GetKind() == MainEntity.Kind.Enemy || entity.GetKind() == MainEntity.Kind.Gimmick)
            {
                if (entity.IsState(MainEntity.State.Death)) return;
                Enemy enemy = entity.GetComponent<Enemy>();
                if (enemy)
                {
                    // 死亡時ポイントがほしくないので0を渡しています
                    enemy.Damage(Vector3.zero, 100);
                }
            }
            else if(entity.GetKind() == MainEntity.Kind.Player)
            {
                // スピードリミット
                PlayerPuck player = col.gameObject.GetComponent<PlayerPuck>();
                if(player && player.speed_limit_)
                {
                    player.speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Bomb);
                }

                // The force points outward from the blast centre and does not depend on distance.
                // For example, a player at (1,0,0) with the centre at the origin and bomb_power_
                // 100 gets AddForce (100,0,0).
                Vector3 vec = col.transform.position - this.bomb_collision_.transform.position;
                vec.Normalize();
                entity.GetComponent<Rigidbody>().AddForce(vec * this.bomb_power_);
            }
        }
    }
}
