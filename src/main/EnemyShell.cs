/*
 * Turns an enemy into a breakable shell. Once the Enemy's entity is in the Death state, the first
 * collision after the hit invincibility timer runs out spawns a shelled puck and launches it away
 * from whatever hit the shell. Awake subscribes to the Enemy's collision event and restarts the
 * timer. Update ticks the timer and switches a dead entity to its death animation. is_death_ stops
 * a second puck from spawning after the first.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // ENEMYのタマゴ
    //=======================================================
    [RequireComponent(typeof(Enemy))]
    public class EnemyShell : MonoBehaviour
    {
        private Enemy enemy_;
        private bool is_death_;

        // ヒット無敵時間
        Timer hit_invincible_timer_ = new Timer(10, 1);

        //---------------------------------------- UnityEvent

        void Awake()
        {
            this.enemy_ = this.GetComponent<Enemy>();

            // Restarted on spawn, so the hit invincibility checked in CollisionEnterEvent is
            // measured from a fresh timer.
            this.hit_invincible_timer_.Restart();

            // コリジョンイベント登録
            this.enemy_.collision_enter_event_ += this.CollisionEnterEvent;

            // 死亡状態か
            this.is_death_ = false;
        }
        private void Update()
        {
            // Ticks by Util.update_frame each frame. CollisionEnterEvent only goes ahead once
            // is_zero reports that the timer has run out.
            this.hit_invincible_timer_.Update(Util.update_frame);

            // Runs on every frame the entity is in Death, so the death animation is requested even
            // when no collision follows.
            if (this.enemy_.entity_.IsState(MainEntity.State.Death)) {
                // 再生
                this.enemy_.entity_.SetState(MainEntity.State.DeathAnim, false);
            }
        }

        //---------------------------------------- UnityEvent

        /// <summary>
        /// コリジョンイベント
        /// </summary>
        private void CollisionEnterEvent(Collision col)
        {
            // 破損状態でないなら処理を抜ける
            if (!this.enemy_.entity_.IsState(MainEntity.State.Death)) return;

            // ヒット無敵時間中なら処理を抜ける
            if (!this.hit_invincible_timer_.is_zero) return;

            // 死亡しているなら処理を抜ける
            if (this.is_death_) return;

            // タマゴありPUCKプレハブの読み込み
            GameObject puck_object = ResourceManager.LoadMainEntity("char/puck/puck_shellA/puck_shellA", 1u, ResourceType.puck);
            // The loaded prefab is a template. The instance is the object that gets parented under
            // the enemy root and launched.
            GameObject puck_ins = MonoBehaviour.Instantiate(puck_object) as GameObject;

            // 生成したオブジェクトを設定
            puck_ins.transform.SetParent(MainGameScene.CharaMng.EnemyRoot.transform, false);

            // ポジション設定
            puck_ins.transform.position = transform.position;

            // 跳ね返す方向設定
            Rigidbody rig = puck_ins.GetComponent<Rigidbody>();
            if (rig) {
                // The direction points from the colliding object to the shell, so the puck flies
                // away from the hitter. For example, a shell at (0,0,1) and a hitter at (0,0,0)
                // give dir (0,0,1) and a velocity of (0,0,2).
                Vector3 dir = (this.transform.position - col.transform.position).normalized;
                rig.velocity = dir * 2;
            }

            // ヒット無敵時間再開始
            this.hit_invincible_timer_.Restart();

            // コリジョンを無効にする
            this.enemy_.collider_.enabled = false;

            // バラバラエフェクトを出す
            this.enemy_.entity_.SetState(MainEntity.State.DeathAnim, false);

            // シュートステート
            PlayerPuck ppuck = puck_ins.GetComponent<PlayerPuck>();
            if (ppuck)
            {
                // EndSetup runs before is_shooted_ is set, so the new puck starts with its setup
                // finished and is flagged as shot.
                ppuck.EndSetup();
                ppuck.is_shooted_ = true;
            }

            // 死亡状態にする
            this.is_death_ = true;
        }
    }
}
