/*
 * Shared base behaviour for field gimmicks. It registers the object with the character manager,
 * counts player puck hits down from max_hp_, and moves the entity through the Damage and Death
 * states. Update turns a Death state into scoring and entity destruction. Otherwise it ticks an
 * optional lifetime timer that switches the entity to Escape near the end and destroys it when the
 * timer runs out. Type-specific scripts on the same object subscribe to collision_enter_event_,
 * which fires after the HP step, so they already see the Death state set by the killing hit.
 * timer_destroy_event_ tells them when a timeout removed the gimmick.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // GIMMICK
    //=======================================================
    [RequireComponent(typeof(MainEntity))]
    public class Gimmick : MonoBehaviour
    {
        /// <summary>
        /// Compared against LocalID values. GimmickFruits grants fever time only when its gimmick's
        /// LocalID equals this value, and a LocalID 3 gimmick ignores pucks that carry it.
        /// </summary>
        public const uint FRUITS_LOCAL_ID = 2048u;
        public const uint BONUS_STAGE_FRUITS_LOCAL_ID = 1024u;

        /// <summary>
        /// コリジョンイベントdelegate
        /// </summary>
        /// <param name="col"></param>
        public delegate void CollisionEnterEvent(Collision col);

        /// <summary>
        /// タイマー破棄イベント
        /// </summary>
        public delegate void TimerDestroyEvent();

        /// <summary>
        /// 識別ID
        /// </summary>
        [SerializeField, Tooltip("識別ID")]
        private uint local_id_;

        /// <summary>
        /// 識別IDゲッター
        /// </summary>
        public uint LocalID { get { return this.local_id_; } }

        /// <summary>
        /// 何度ヒットしたら死亡するか
        /// </summary>
        [SerializeField, Tooltip("何度ヒットしたら死亡するか")]
        private int max_hp_ = 1;

        /// <summary>
        /// HP
        /// </summary>
        private int hp_ = 1;

        /// <summary>
        /// エンティティ
        /// </summary>
        public MainEntity entity_ { get; private set; }

        /// <summary>
        /// 一定時間経過で消える
        /// </summary>
        [Tooltip("一定時間経過で消える"), SerializeField]
        private Timer destroy_timer_ = new Timer(0, 1);

        // コリジョン入場イベント
        public event CollisionEnterEvent collision_enter_event_;

        // タイマー破棄イベント
        public event TimerDestroyEvent timer_destroy_event_;

        /// <summary>
        /// MAXHP
        /// </summary>
        public int MaxHP { get { return this.max_hp_; } }

        /// <summary>
        /// HP
        /// </summary>
        public int HP { get { return this.hp_; } }

        //---------------------------------------- UnityEvent

        /// <summary>
        /// 起動時
        /// </summary>
        void Awake()
        {
            // HP restarts at max_hp_ on each Awake. With max_hp_ 3, three puck hits are needed:
            // the first two leave 2 and 1 and set Damage, and the third reaches 0 and sets Death.
            this.hp_ = this.max_hp_;
            this.entity_ = this.GetComponent<MainEntity>();

            // エンティティIDをセット
            this.entity_.SetID(MainEntity.Kind.Gimmick, this.local_id_);

            // キャラマネージャに追加
            MainGameScene.CharaMng.Add(this);
        }

        /// <summary>
        /// 開始時
        /// </summary>
        void Start()
        {
            // Enabled and restarted here, but Update only ticks it when time_max is non-zero, so a
            // zero-length timer means the gimmick never times out.
            this.destroy_timer_.SetEnable(true);

            // タイマーリスタート
            this.destroy_timer_.Restart();

            // ローカルidが0なら消す
            if (this.local_id_ == 0) {
                // With local ID 0 the gimmick unregisters itself, and both this component and its
                // MainEntity are destroyed.
                MainGameScene.CharaMng.Remove(this);
                MonoBehaviour.Destroy(this);
                MonoBehaviour.Destroy(this.entity_);
            }
        }

        /// <summary>
        /// 破棄時
        /// </summary>
        private void OnDestroy()
        {
            // キャラマネージャから削除
            MainGameScene.CharaMng.Remove(this);
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
            // A dead entity that is not in DeathAnim gets Death() called each frame. While
            // DeathAnim is set, Death() is held off.
            if (this.entity_.IsState(MainEntity.State.Death)) {
                if (!this.entity_.IsState(MainEntity.State.DeathAnim)) Death();

            } else if (!MainGameScene.IsStopGame()) {
                // The lifetime timer pauses while the game is stopped or the gimmick is a hostage,
                // and after it is disabled on timeout. A time_max of 0 turns timeouts off
                // entirely.
                if(this.destroy_timer_.time_max != 0 && this.destroy_timer_.is_enable && !this.entity_.IsState(MainEntity.State.Hostage))
                {
                    this.destroy_timer_.Update(Util.update_frame);
                
                    // 残り時間が少なくなったら逃げる
                    if(this.destroy_timer_.time_count <= 480f && !this.entity_.IsState(MainEntity.State.Escape))
                    {
                        this.entity_.SetState(MainEntity.State.Escape);
                    }

                    if (this.destroy_timer_.is_zero)
                    {
                        this.entity_.Destroy();
                        // Disabling the timer fails the is_enable test on later frames, so the
                        // destruction and the event run once.
                        this.destroy_timer_.SetEnable(false);

                        // 消えたときのイベント
                        if (this.timer_destroy_event_ != null)
                        {
                            this.timer_destroy_event_();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 死亡処理
        /// </summary>
        public void Death()
        {
            // Only local ID 1 plays the block-break sound.
            if(this.local_id_ == 1u)
            {
                // ブロックが破壊された時の音
                SoundManager.PlaySE(SEDef.Tag.SE_BLOCKHIT1);
            }

            // Points are granted unless a lifetime timer existed and has run out. A gimmick
            // removed by timeout scores nothing. One with time_max 0 always scores, provided
            // ScorePoint has a non-zero entry for the current entity_level_.
            if(destroy_timer_.time_max == 0 || !destroy_timer_.is_zero)
            {
                // 加算分スコアありなら加算開始
                if (this.entity_.ScorePoint.Length > 0 && this.entity_.ScorePoint[this.entity_.entity_level_] != 0)
                {
                    MainGameScene.Score.AddDraw(this.entity_.ScorePoint[this.entity_.entity_level_], transform.position, MainScore.ScoreType.Enemy);
                }
            }

            // エンティティ破棄
            entity_.Destroy();
        }

        //---------------------------------------- UnityEvent

        /// <summary>
        /// コリジョン進入時
        /// </summary>
        /// <param name="col"></param>
        public void OnCollisionEnter(Collision col)
        {
            // 人質ステートならリターン
            if (this.entity_.IsState(MainEntity.State.Hostage)) return;

            // Only player puck hits on a non-invincible gimmick affect HP. All other collisions
            // skip straight to the event below.
            if (LayerCheck.IsPlayerPuck(col.gameObject.layer) && !this.entity_.IsState(MainEntity.State.Invincible))
            {
                // Local ID 3 ignores pucks that carry the fruits ID or are flagged is_control_. It
                // returns before both the HP step and the event.
                if (this.local_id_ == 3u)
                {
                    PlayerPuck player = col.gameObject.GetComponent<PlayerPuck>();
                    if(player)
                    {
                        if (player.LocalID == FRUITS_LOCAL_ID || player.is_control_)
                        {
                            return;
                        }
                    }
                }

                // HPを減らす
                if(this.max_hp_ > 0)
                {
                    --this.hp_;

                    // HPが0になったら
                    if (this.hp_ <= 0)
                    {
                        // 死亡プロセスを行う
                        this.entity_.SetState(MainEntity.State.Death);
                    }
                }

                // 死亡プロセス行っていなければダメージステートになります
                if (!this.entity_.IsState(MainEntity.State.Death))
                {
                    this.entity_.SetState(MainEntity.State.Damage);
                }
            }

            // コリジョン入場イベントがnullでないなら
            if (this.collision_enter_event_ != null)
            {
                // イベントを発火
                this.collision_enter_event_(col);
            }
        }
    }
}
