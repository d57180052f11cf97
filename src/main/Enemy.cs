/*
 * Drives one enemy on top of its MainEntity. It keeps HP, turns puck hits into level drops, HP
 * loss, score, chain counts and hit sounds, and runs the escape and invincibility timers each
 * frame. Damage and Update share the entity's state flags: Damage sets Death, Damage or
 * Invincible, and Update then either slides the body out and removes it, or counts it as escaped.
 * damage_death_ records that Damage already took the enemy off the active list and the rule, so
 * Death does not do it a second time. Other components hook in through collision_enter_event_,
 * which fires after the enemy's own hit handling.
 */
using UnityEngine;

namespace app.main
{
	[RequireComponent(typeof(MainEntity))]
public class Enemy : MonoBehaviour
    {

        [Tooltip("識別ID")]
        [SerializeField]
        private uint        local_id_;
        [Tooltip("汗用のノード")]
        [SerializeField]
        private GameObject  sweat_root_;

        [SerializeField]
        private int             max_hp_      = 1;
        [Tooltip("ダメージ時のSE")]
        [SerializeField]
        private SEDef.Tag damage_se_  = SEDef.Tag.SE_ENMHIT_CMBEFX1;

        public  SEDef.Tag DamageSE { get { return damage_se_; } }

        public delegate void CollisionEnterEvent(Collision col);

        /// <summary>
        /// Sweat effect handle; null until StartEscape emits one. It is deleted or stopped by
        /// ClearEffect, Death, the escape switch in Update and OnDestroy.
        /// </summary>
        private EffectManager.ParticleInfo  sweat_efc_;
        /// <summary>
        /// When set, reaching EscapeEnd does not flag the play wave as having an escaped enemy.
        /// </summary>
        private bool                        is_bomb_escape_;

        private int                 hp_ = 1;
        /// <summary>
        /// Restarted by every SetInvincible call; when it runs out, Update clears the Invincible
        /// state.
        /// </summary>
        private Timer               invincible_timer_ = new Timer(20, 1);
        /// <summary>
        /// Set once Damage kills the enemy and has already removed it from the active list and the
        /// rule.
        /// </summary>
        private bool                damage_death_;

        private Vector3             death_damage_vec_       = Vector3.zero;
        /// <summary>
        /// Per-frame slide factor during the death animation; at time scale 1, Update shrinks it by
        /// 10% per frame, so it goes 0.02, 0.018, 0.0162 and so on.
        /// </summary>
        private float               death_damage_pow_       = 0.02f;

        /// <summary>
        /// Restarted from the stage's escape frame count in Start; counted down in Update only
        /// while EscapeStart is set.
        /// </summary>
        private Timer               escape_timer_           = new Timer(300, 1);   // 逃走停止時間
        /// <summary>
        /// Read from the rigidbody in Awake so ChangeEntityLevel can restore it.
        /// </summary>
        private float               default_mass_           = 1.0f;             // デフォルトのRigidBody.mass

        #region プロパティ化実体
        public uint         LocalID                 { get { return local_id_; } }
        public MainEntity   entity_                 { get; private set; }                       // メインエンティティ
        public Rigidbody    rigid_body_             { get; private set; }                       // リジットボディ
        public Collider     collider_               { get; private set; }                       // コライダー

        public bool         initialized_            { get; private set; } = false;              // 初期化済みか否か
        public bool         is_escaped_             { get; private set; } = false;              // 脱走中か否か

        /// <summary>
        /// 逃走タイマーを開始
        /// </summary>
        /// <param name="time">逃走までに要するフレーム時間</param>
        /// <param name="bomb_escape">爆弾で逃げる際に逃走成功カウンターを回すかどうかのフラグ</param>
        public void SetEscapeTimer(int time, bool bomb_escape)
        {
            // Start clears is_bomb_escape_ and, when a scene instance exists, restarts this timer,
            // so a call made before Start is overwritten.
            escape_timer_.Restart(time);
            is_bomb_escape_ = bomb_escape;
        }
        public int          MaxHP                   { get { return max_hp_; } }
        public int          HP                      { get { return hp_; } }
        public event CollisionEnterEvent            collision_enter_event_; 
        #endregion

        /// <summary>
        /// -1 means no length was given: the timer is then restarted without an argument instead of
        /// with a new length.
        /// </summary>
        public void SetInvincible(float time_max = -1) {
            entity_.SetState(MainEntity.State.Invincible, true);
            if (time_max != -1) {
                invincible_timer_.Restart(time_max);
            } else {
                invincible_timer_.Restart();
            }
        }
        /// <summary>
        /// Unlike SetInvincible, these leave the timer alone, so an Invincible state set here can
        /// still be cleared by Update if the timer is running and reaches zero.
        /// </summary>
        public void EnableInvincible() {
            entity_.SetState(MainEntity.State.Invincible, true);
        }
        public void DisableInvincible() {
            entity_.SetState(MainEntity.State.Invincible, false);
        }

        /// <summary>
        /// Hooked to the entity's revival event. It refills HP, clears the damage-death mark and
        /// reruns Start, which re-enables the collider, restarts the escape timer and adds the
        /// enemy to the character manager again.
        /// </summary>
        public void Revival(MainEntity entity) 
        {
            hp_ = max_hp_;
            damage_death_ = false;
            Start();
        }

        /// <summary>
        /// Any level above zero sets the body mass to 100, so puck hits push it less; level zero or
        /// below restores the mass read in Awake.
        /// </summary>
        public void ChangeEntityLevel(int level) {
            if (level > 0) { rigid_body_.mass = 100; }
            else { rigid_body_.mass = default_mass_; }
        }
        private void Awake()
        {
            rigid_body_ = GetComponent<Rigidbody>();
            collider_ = GetComponent<Collider>();

            // Other components read entity_ in their own Awake, EnemyCageRescue for one, so it
            // must be assigned here.
            entity_ = GetComponent<MainEntity>();
            entity_.revival_event_ += Revival;
            entity_.SetID(MainEntity.Kind.Enemy, local_id_);

            entity_.change_entity_level_event_ += ChangeEntityLevel;

            // デフォルトの値を取得
            default_mass_ = rigid_body_.mass;

            hp_ = max_hp_;              // HPを最大に設定
            is_escaped_ = false;        // 脱走していない

            damage_death_ = false;
            // Every enemy starts invincible until the invincibility timer first runs out, so a
            // fresh spawn cannot be damaged straight away.
            SetInvincible();
        }
        private void Start()
        {
            // Re-enabled here because a killing hit turns the collider off and Revival runs Start
            // again.
            collider_.enabled = true;
            is_bomb_escape_ = false;

            transform.rotation = Quaternion.identity;   // 回転のクリア
            // Without a running MainGameScene, the escape timer keeps its field value and the
            // enemy is not registered.
            if (MainGameScene.instance)
            {
                escape_timer_.Restart(MainGameScene.StageParam.escape_frame_); // 逃走停止時間の登録
                MainGameScene.CharaMng.Add(this);
            }
        }
        void OnDestroy()
        {
            MainGameScene.CharaMng.Remove(this);
            if (sweat_efc_ != null)
            {
                // Once the game has ended, the sweat effect is deleted outright; otherwise it is
                // only stopped.
                if (MainGameScene.NowState == MainGameScene.GameState.End)
                {
                    EffectManager.Delete(EffectDef.Type.PTC_SWEAT, sweat_efc_);
                }
                else
                {
                    EffectManager.Stop(EffectDef.Type.PTC_SWEAT, sweat_efc_);
                }
            }
        }
        public void ClearEffect()
        {
            if (sweat_efc_ != null)
            {
                EffectManager.Delete(EffectDef.Type.PTC_SWEAT, sweat_efc_);
            }
        }
        /// <summary>
        /// Final removal once the death animation is over or absent. It counts a clash, destroys
        /// the entity and removes it from the active list and the rule, unless Damage already did
        /// that.
        /// </summary>
        public void Death()
        {
            // オブジェクト破棄
            MainGameScene.AddClashCount(1);
            entity_.Destroy();
            if (!damage_death_)
            {
                MainGameScene.CharaMng.ActiveEnemyList.Remove(this);
                MainGameScene.Rule.DestroyEntity(entity_);
            }

            MainGameScene.Rule.AddDestroyEnemyCounter();
            if (sweat_efc_ != null)
            {
                EffectManager.Delete(EffectDef.Type.PTC_SWEAT, sweat_efc_);
            }
        }

		public void Update()
		{
			// Death takes priority: the frame returns early, so the escape and invincibility
			// timers stop running.
			if (entity_.IsState(MainEntity.State.Death))
			{
				if (!entity_.IsState(MainEntity.State.DeathAnim))
				{
					// オブジェクト破棄
					Death();
				}
				else
				{
					// Slides along the killing hit's relative velocity with the decaying factor;
					// at time scale 0, both the move and the decay stop.
					transform.Translate(death_damage_vec_ * death_damage_pow_ * Time.timeScale);
					death_damage_pow_ -= death_damage_pow_ * 0.1f * Time.timeScale;
				}
				return;
			}
			else if(entity_.IsState(MainEntity.State.EscapeEnd))
			{
				// A bomb-driven escape still counts as an escape but does not set the wave's
				// escaped-enemy flag.
				if (!is_bomb_escape_)
				{
					// 警戒リザルトでカウントするためにフラグを立てる
					MainGameScene.Rule.GetPlayWave().is_escaped_enemy_ = true;
				}
				// オブジェクト破棄
				entity_.Destroy();
				MainGameScene.CharaMng.ActiveEnemyList.Remove(this);
				MainGameScene.Rule.DestroyEntity(entity_);
				MainGameScene.Rule.AddEscapeEnemyCounter();
			}
			// 逃走開始
			if (entity_.IsState(MainEntity.State.EscapeStart))
			{
				// Also reached after EscapeEnd, because that branch does not return. At zero, the
				// enemy moves from EscapeStart to Escape and its sweat effect is deleted.
				escape_timer_.Update(Util.update_frame);
				if (escape_timer_.is_zero)
				{
					entity_.SetState(MainEntity.State.EscapeStart, false);
					entity_.SetState(MainEntity.State.Escape, true);
					is_escaped_ = true;
					if (sweat_efc_ != null)
					{
						EffectManager.Delete(EffectDef.Type.PTC_SWEAT, sweat_efc_);
					}
				}
			}
			// 無敵処理
			if (invincible_timer_.time_max != 0 && invincible_timer_.is_active)
			{
				// A timer whose time_max is 0 is never counted down, so Invincible then stays
				// until DisableInvincible.
				invincible_timer_.Update(Util.update_frame);
				if (invincible_timer_.is_zero)
				{
					entity_.SetState(MainEntity.State.Invincible, false);
				}
			}
		}



        /// <summary>
        /// Invincibility absorbs the hit first, and the entity level is spent before HP. If level
        /// minus damage stays at or above zero, exactly one LevelDown happens, whatever dmg is, and
        /// one score step is added. Otherwise the remaining level goes into the score count and the
        /// rest comes off HP. Example: at level 2, hp 1, dmg 3, the count becomes 2, dmg becomes 1
        /// and hp becomes 0. The count then rises to 3, and AddScore sums ScorePoint[2], [1] and
        /// [0].
        /// </summary>
        public void Damage(Vector3 damage_vec, int dmg = 1)
        {
            // 無敵中
            if (entity_.IsState(MainEntity.State.Invincible)) return;

            // The cameras shake even when the escaping check below then ignores the hit.
            MainGameScene.MainCamera.Shake(0.06f);
            MainGameScene.BackGroundCamera.Shake(0.6f);

            // 逃走敵がレベルダウンしない場合
            if (entity_.IsState(MainEntity.State.EscapeStart | MainEntity.State.Escape)
                && entity_.entity_level_ + hp_ - dmg > 0) {
                // While escaping, hits that leave level plus HP above zero are ignored; level 0,
                // hp 2, dmg 1 gives 1 and is ignored.
                return;
            }

            if (entity_.entity_level_ - dmg >= 0) {
                entity_.SetState(MainEntity.State.Damage, true);
                entity_.LevelDown();
                AddScore(1);
            }
            else {
                int score_loop_count = 0;

                if (entity_.entity_level_ > 0) {
                    score_loop_count = entity_.entity_level_;
                    dmg -= entity_.entity_level_;
                }

                hp_ -= dmg;
                if (hp_ <= 0) { score_loop_count += 1; }

                // スコア付与
                if (score_loop_count > 0) { AddScore(score_loop_count); }

                // 死亡
                if (hp_ <= 0) {
                    // A kill skips the Damage flag and the chain step. The collider goes off so no
                    // further hits arrive while Update plays the death slide.
                    entity_.SetState(MainEntity.State.Death, true);
                    if (!damage_death_) {
                        MainGameScene.CharaMng.ActiveEnemyList.Remove(this);
                        MainGameScene.Rule.DestroyEntity(entity_);
                    }
                    damage_death_ = true;
                    // Stored so Update can slide the body along the killing hit's direction.
                    death_damage_vec_ = damage_vec;
                    collider_.enabled = false;
                }
                else {                                                  // ノーマル
                    entity_.SetState(MainEntity.State.Damage, true);

                    MainGameScene.Chain.AddChainCount(1);               // チェイン数を増やす
                }
            }

            // Every hit that got past the checks above restarts invincibility, including the
            // killing one.
            SetInvincible();

            if (MainGameScene.Chain.chain_count >= 2) {
                // The hit sound steps up with the chain. Chain 2 gives offset 0 from
                // SE_ENMHIT_CMBEFX8 and chain 5 gives 3; from chain 12 on, the offset stays at 10.
                int index = (MainGameScene.Chain.chain_count - 2 >= 10) ? 10 : MainGameScene.Chain.chain_count - 2;
                SoundManager.PlaySE(SEDef.Tag.SE_ENMHIT_CMBEFX8 + index);                  // SE再生
            }
            else {
                SoundManager.PlaySE(SEDef.Tag.SE_ENMHIT_CMBEFX1);                  // SE再生
            }
        }

        /// <summary>
        /// ループ回数分加算
        /// </summary>
        /// <param name="loop_count">ループ回数</param>
        private void AddScore(int loop_count) {
            // Nothing is scored when the entity has no score table or the entry for its current
            // level is 0. Otherwise loop_count entries are summed walking down from the current
            // level, so loop_count must not exceed level plus one.
            if (entity_.ScorePoint.Length > 0 && entity_.ScorePoint[entity_.entity_level_] != 0) {
                float score = 0;
                for (int i = 0; i < loop_count; i++) {
                    score += entity_.ScorePoint[entity_.entity_level_ - i];
                }

                // 逃走敵が爆弾を当たった場合はStateがEscapeBombとなる
                if (entity_.IsState(MainEntity.State.Escape | MainEntity.State.Damage)
                    && entity_.entity_level_ <= 0) {
                    MainGameScene.Score.AddDraw(score, transform.position, MainScore.ScoreType.EnemyEscapeBomb);
                }
                else {
                    MainGameScene.Score.AddDraw(score, transform.position, MainScore.ScoreType.Enemy);
                }

                // Each scoring hit adds one chain step here; a non-lethal HP hit in Damage adds
                // one more.
                if (score > 0) { MainGameScene.Chain.AddChainCount(1); }
            }
        }

        /// <summary>
        /// Sets EscapeStart, which Update counts down on the escape timer. It also attaches the
        /// sweat effect under sweat_root_ and tells the play wave that an escape began.
        /// </summary>
        public void StartEscape()
        {
            entity_.SetState(MainEntity.State.EscapeStart, true);
            sweat_efc_ = EffectManager.Emit(EffectDef.Type.PTC_SWEAT, Vector3.zero, sweat_root_.transform);

            MainGameScene.Rule.GetPlayWave().StartEscape();
        }
        void OnCollisionEnter(Collision col)
        {
            // Only player puck layers deal damage; the collision event below fires for every
            // collision.
            if (LayerCheck.IsPlayerPuck(col.gameObject.layer))
            {
                PlayerPuck col_ply = col.gameObject.GetComponent<PlayerPuck>();

                // A puck with Critical acceleration active passes without dealing damage. A
                // GiantGrowth puck deals 3 instead of 1, and a body on this layer without a
                // PlayerPuck still deals 1.
                if (!col_ply || !col_ply.speed_limit_.IsActiveParam(MainEntitySpeedLimit.AcceleType.Critical))
                {
                    int dmg = (col_ply && col_ply.entity_.IsState(MainEntity.State.GiantGrowth)) ? 3 : 1;
                    Damage(col.relativeVelocity, dmg);                       // 通常のダメージ
                }

                // 小→中,中→大、で敵を弾いた時に減速しないように + ブレード（クリティカル）に接触したらスルー
                if (!entity_.IsState(MainEntity.State.Death | MainEntity.State.Escape)
                    && col_ply
                    && col_ply.speed_limit_
                    && !col_ply.entity_.IsState(MainEntity.State.GiantGrowth)
                    && !col_ply.speed_limit_.IsActiveParam(MainEntitySpeedLimit.AcceleType.Critical))
                {
                    // Both level branches raise the puck's floor to 80% of the way from its
                    // Default min to its Default max: min 2 and max 12 give 2 + 10 × 0.8 = 10. A
                    // puck slower than that is set to its Default max speed in its current
                    // direction, so bouncing off does not slow it. Below level 0, the plain
                    // Default min is used.
                    float max_spd = col_ply.speed_limit_.accele_params_[(int)MainEntitySpeedLimit.AcceleType.Default].now_max_speed_; // エネミー貫通モードでプレイヤーの最大速度（マックス）を取得
                    float min_spd = col_ply.speed_limit_.accele_params_[(int)MainEntitySpeedLimit.AcceleType.Default].now_min_speed_; // エネミー貫通モードでプレイヤーの最低速度（ミニム）を取得

                    // 中サイズ
                    if (entity_.entity_level_ >= 1)
                    {
                        min_spd += (max_spd - min_spd) * 0.8f;
                    }
                    else if (entity_.entity_level_ >= 0) // 大サイズ
                    {
                        min_spd += (max_spd - min_spd) * 0.8f;
                    }

                    // プレイヤーの速度がミニムより遅かったら、マックスの速度がかかる
                    if (col_ply.rigid_body_.velocity.magnitude < min_spd)
                    {
                        col_ply.rigid_body_.velocity = col_ply.rigid_body_.velocity.normalized * max_spd;
                    }
                }

                // プレイヤーエフェクト
                MainGameScene.PlayerHitEffect(col.contacts[0].point);
            }

            // 衝突時のイベント
            if (collision_enter_event_ != null)
            {
                // Subscribers run after Damage, so on a killing hit they already see the Death
                // state.
                collision_enter_event_(col);
            }
        }
    }
}
