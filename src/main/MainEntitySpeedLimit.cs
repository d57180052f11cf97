/*
 * Keeps a MainEntity's rigidbody within speed limits taken from a table of acceleration modes, one
 * AcceleParam per AcceleType. SetActive switches a mode on or off and re-selects the mode in
 * force, which also drives the Critical effect and the heavy mass used by Critical and
 * GiantGrowth. Each physics step, FixedUpdate counts down timed modes and re-selects when one that
 * matters expires. It then caps per-step travel, keeps the position inside the field and holds the
 * velocity between the selected mode's current min and max, with upward motion removed.
 * AddSpeedLimit and AddMaxSpeed shift every mode's limits at once.
 */
using UnityEngine;

namespace app.main
{
	[RequireComponent(typeof(MainEntity))]
	public class MainEntitySpeedLimit : MonoBehaviour
	{
		// ================================================================================
		// データ定義
		// ================================================================================
		#region 加速パラメータの定義定義

		// 加速タイプ
		public enum AcceleType
		{
			Default = 0,	// 通常移動
			Critical,		// クリティカル（尻尾時）
			Mallet,			// 敵マレット接触

			TileAccele,
			Bomb,
			Bumper,
			GiantGrowth,	// 巨大化
			Fever,			// フィーバー遷移時

			Max,
		}

		[Tooltip("加速パラメータ、8つ固定\nElement0: 通常時\nElement1: クリティカル\nElement2: 敵マレット\nElement3: タイル\nElement4: ボム\nElement5: バンパー\nElement6: 巨大化\nElement7: フィーバー\n")]
		[SerializeField]
		public AcceleParam[]	accele_params_ = new AcceleParam[(int)AcceleType.Max];	// 加速パラメータ、8つ固定
		[Tooltip("最低速度に到達していた際に加速する速度")]
		[SerializeField]
		private float			min_speed_accele_ = 0.01f;
		#endregion

		// ================================================================================
		// メンバ変数
		// ================================================================================
		/// <summary>
		/// 有効な速度制限の有効化ID
		/// </summary>
		private int								active_target_ = 0;
		#region プロパティて実体
		public EffectManager.ParticleInfo		critical_efc_ { get; private set; }					// クリティカルエフェクト
		public SphereCollider					critical_collider_ { get; private set; }				// クリティカルエフェクトのコライダー
		public Rigidbody						rigid_body_ { get; private set; }						// リジットボディ
		public Collider							collider_ { get; private set; }							// コライダー
		/// <summary>
		/// FixedUpdate overwrites both flags from the velocity, so a value set from outside lasts
		/// only until the next step that gets past the catch check.
		/// </summary>
		public bool								enable_velocity_y_limit_ { get; set; }					// y軸の速度制限を有効にするか
		public bool								enable_speed_limit_ { get; private set; } = false;		// 速度制限を有効にするか
		#endregion
		private MainEntity						entity_;												// メインエンティティ
		private Transform						transform_;												// トランスフォーム
		private float							default_mass_ = 1.0f;									// デフォルトのRigidBody.mass
		private Vector3							old_pos_ = Vector3.zero;								// 前フレームの座標
		/// <summary>
		/// Ceiling for now_max_speed_ in AddSpeedLimit; AddMaxSpeed moves it.
		/// </summary>
		private float							ACCELE_SPEED_MAX = 30.0f;
		// ================================================================================
		// 情報取得
		// ================================================================================
		/// <summary>
		/// アクティブかどうか取得する
		/// </summary>
		public bool IsActiveParam(AcceleType type)
		{
			// Reads only the active flag; SetActive never sets it on a disabled mode.
			return accele_params_[(int)type].is_active_;			// 有効フラグが立っているか
		}

		// ================================================================================
		// 内部関数
		// ================================================================================
		/// <summary>
		/// 初期化
		/// </summary>
		public void Awake()
		{
			rigid_body_ = GetComponent<Rigidbody>();
			collider_ = GetComponent<Collider>();
			enable_speed_limit_ = true;
			enable_velocity_y_limit_ = true;

			// デフォルト値の保存
			default_mass_ = rigid_body_.mass;

			// Current limits start at the inspector values, and AddSpeedLimit and AddMaxSpeed then
			// move them.
			for (int i = 0; i < accele_params_.Length; i++)
			{
				accele_params_[i].now_max_speed_ = accele_params_[i].max_speed_;
				accele_params_[i].now_min_speed_ = accele_params_[i].min_speed_;
			}

			entity_ = GetComponent<MainEntity>();
			transform_ = GetComponent<Transform>();
		}
		private void Start()
		{
			old_pos_ = transform_.position;
// 移動速度に上げ下げがあったら
if (entity_.GetKind() == MainEntity.Kind.Player) { 
    // Only player entities get the boost item shift, and it moves the ceiling and every base value
    // as well as the current ones.
    if (MainGameScene.Rule.IsBoostItemFlag(BoostItemID.SpeedDown)) {
        AddMaxSpeed(MainGameScene.FieldMng.TouchConvayer.BOOST_ITEM_DOWN_SPD);
    }
    else if (MainGameScene.Rule.IsBoostItemFlag(BoostItemID.SpeedUp)) {
        AddMaxSpeed(MainGameScene.FieldMng.TouchConvayer.BOOST_ITEM_UP_SPD);
    }
}
}

private void OnDestroy()
{
    // クリティカルエフェクト破棄
    if (critical_efc_ != null)
    {
        EffectManager.Stop(EffectDef.Type.CRITICAL_EFC, critical_efc_);
        critical_efc_ = null;
    }
}

/// <summary>
/// 速度制限の有効化
/// </summary>
public void SetActive(AcceleType type, bool is_active = true)
{
    // AcceleParam is a class, so changing param changes the table entry itself.
    AcceleParam param = accele_params_[(int)type];
    if (param.is_enable_ == false) return;		// パラメータが有効でなかったら終わり

    param.is_active_ = is_active;
    if (is_active == true)
    {
        param.active_timer_.Restart();			// 有効にしたら始めるので、タイマーをリスタート
    }
    else
    {
        param.active_timer_.End();				// 無効にしたら終了フラグを立てる
    }

    /* 速度制限の現在のターゲットを更新 */
    UpdateActiveSpeedLimit();
}
private void UpdateActiveSpeedLimit()
{
    #region 最大優先順位で、有効な加速パラメータを設定
    // Later indices override earlier ones, so priority follows enum order: with Critical and Fever
    // both active, Fever's limits apply.
    for (int i = 0; i < (int)AcceleType.Max; i++)
    {
        if (accele_params_[i].is_enable_ && accele_params_[i].is_active_)
        {
            active_target_ = i;
        }
    }
    #endregion

    #region エフェクト制御
    // While Critical is active, the effect is created once and replayed each time its life ends.
    if (accele_params_[(int)AcceleType.Critical].is_active_)																// クリティカルの処理
    {
        // エフェクトが存在しないとき
        if (critical_efc_ == null)
        {
            Transform t = transform_;
            // Attached under this transform. The SphereCollider inside the effect is on while
            // Critical lasts and is turned off by ClearEffect.
            critical_efc_ = EffectManager.Emit(EffectDef.Type.CRITICAL_EFC, Vector3.zero, t);		// エフェクトの生成
            if (critical_efc_ != null)
            {
                critical_efc_.base_trans.localPosition = Vector3.zero;								// ローカル座標を調整
                critical_collider_ = (SphereCollider)critical_efc_.base_obj.GetComponentInChildren(typeof(SphereCollider));	// エフェクトに入っているコライダーの取得
                if (critical_collider_)
                {
                    critical_collider_.enabled = true;												// コライダーを有効
                }
            }
        }
        // エフェクトのライフが終わっていたら再設定
        if (critical_efc_ != null && critical_efc_.IsPlayEnd())
        {
            critical_efc_.PlayParticles();
            if (critical_collider_)
            {
                critical_collider_.enabled = true;													// コライダーを有効
            }
        }
    }
    else {
        // エフェクトクリア
        ClearEffect();
    }
    #endregion

    #region マスの可変処理
    // Mass is 10000 while Critical or GiantGrowth is active; the mass read in Awake returns once
    // neither is.
    if (accele_params_[(int)AcceleType.Critical].is_active_ || accele_params_[(int)AcceleType.GiantGrowth].is_active_)								// クリティカル
    {
        if (rigid_body_)
        {
            rigid_body_.mass = 10000.0f;
        }
    }
    else
    {
        if (rigid_body_)
        {
            rigid_body_.mass = default_mass_;
        }
    }
    #endregion
}
/// <summary>
/// 速度加算処理
/// <para>すべての速度加速の最低値、最大値に、add_spdの値を加算する</para>
/// <para>加速値が最高速度まで到達してたら加速はブレないように設定する</para>
/// </summary>
/// <param name="add_spd">加算する速度</param>
public void AddSpeedLimit(float add_spd)
{
    // Does nothing while either speed boost item flag is set, so the shift applied in Start stays
    // as it is.
    if (MainGameScene.Rule.IsBoostItemFlag(BoostItemID.SpeedUp) || MainGameScene.Rule.IsBoostItemFlag(BoostItemID.SpeedDown)) return;
    for (int i = 0; i < accele_params_.Length; i++)
    {
        accele_params_[i].now_max_speed_ += add_spd;
        accele_params_[i].now_min_speed_ += add_spd;

        // The current max never exceeds the ceiling, and the min is moved up from its base by the
        // amount the max sits above its base.
        if (accele_params_[i].now_max_speed_ > ACCELE_SPEED_MAX)
        {
            // With base 2/10 and ceiling 30, adding 25 gives 27/35. The max drops to 30, which is
            // 20 over its base, so the min becomes 22.
            accele_params_[i].now_max_speed_ = ACCELE_SPEED_MAX;
            float add_max = accele_params_[i].now_max_speed_ - accele_params_[i].max_speed_;
            accele_params_[i].now_min_speed_ = accele_params_[i].min_speed_ + add_max;
        }

        // Shifting to or below the base min resets both values to base: adding −30 to 2/10 gives
        // −28/−20 and returns to 2/10.
        if (accele_params_[i].now_min_speed_ <= accele_params_[i].min_speed_)
        {
            accele_params_[i].now_min_speed_ = accele_params_[i].min_speed_;
            accele_params_[i].now_max_speed_ = accele_params_[i].max_speed_;
        }
    }
}
public void AddMaxSpeed(float add_spd) {
    // Unlike AddSpeedLimit, this moves the base values too, so later resets in AddSpeedLimit land
    // on the shifted base.
    ACCELE_SPEED_MAX += add_spd;
    for (int i = 0; i < accele_params_.Length; i++) {
        accele_params_[i].now_max_speed_ += add_spd;
        accele_params_[i].now_min_speed_ += add_spd;

        accele_params_[i].min_speed_ += add_spd;
        accele_params_[i].max_speed_ += add_spd;
    }
}
/// <summary>
/// FixedUpdateイベント
/// </summary>
private void FixedUpdate()
{
    #region マレットとの接触時はリジットボディの速度と位置を0に設定
    // マレットとの接触時はリジットボディの速度と位置を0に設定
    if (entity_.IsState(MainEntity.State.ItemCatch | MainEntity.State.Catch))
    {
        // A held entity is stopped and the rest of the step is skipped, including the old_pos_
        // update.
        rigid_body_.velocity = Vector3.zero;
        return;
    }
    #endregion
    #region 速度が0のときフラグを無効にする
    if (rigid_body_.velocity != Vector3.zero)
    {
        enable_speed_limit_ = true;
        enable_velocity_y_limit_ = true;
    }
    else
    {
        enable_speed_limit_ = false;
        enable_velocity_y_limit_ = false;
    }
    #endregion

    bool is_update = false;

    for (int i = 0; i < (int)AcceleType.Max; i++)
    {
        AcceleParam param = accele_params_[i];

        // フラグ有効時
        if (param.is_enable_ && param.is_active_)
        {
            // The Critical timer pauses during a normal fever and keeps running during a login
            // bonus fever; every other mode's timer always runs.
            if (MainGameScene.Fever.is_fever == false ||   // フィーバーに入っていないか
                MainGameScene.Fever.is_login_bonus_fever_ ||     // ログインボーナスフィーバー中
                i != (int)AcceleType.Critical)  // クリティカル以外はタイマーを回す
            {
                param.active_timer_.Update(Util.update_frame);				// タイマー減少
            }

            #region 無効になったらフラグを折る

            // 有効時間が設定されていて、時間切れ
            if (param.active_timer_.time_max > 0 && param.active_timer_.is_zero)
            {
                param.is_active_ = false;
                // Critical's effect is cleared at once; re-selection happens only once, after the
                // loop.
                if (i == (int)AcceleType.Critical) ClearEffect();
                // フラグの折られた箇所が現在の有効な速度制限の時
                if (i == active_target_ || i == (int)AcceleType.Critical || i == (int)AcceleType.GiantGrowth)
                {
                    // A change to the current target needs a re-selection, and Critical or
                    // GiantGrowth also needs the mass restored.
                    is_update = true;
                }
            }
            #endregion
        }
    }

    // 表示更新
    if (is_update)
    {
        UpdateActiveSpeedLimit();
    }

    #region 速度制限
    AcceleParam target = accele_params_[active_target_];		// ターゲット

    Vector3 now_pos = transform_.position;	// 座標の取得

    // 以降はプレイヤー
    if (entity_.IsState(MainEntity.State.Move))
    {
        Vector3 sub_pos = now_pos - old_pos_;
        // Per-step travel is capped at twice the selected max times the step length: a max of 10
        // and a 0.02 s step allow 0.4 units.
        float now_max_speed = target.now_max_speed_ * Time.fixedDeltaTime * 2.0f;
        if (sub_pos.magnitude > now_max_speed)
        {
            transform_.position = old_pos_ + sub_pos.normalized * now_max_speed;
        }
    }
    // x is held between the width limits and z below the height max; z has no lower bound here.
    if (now_pos.x < MainGameScene.FieldMng.FieldWidthMin)
    {
        now_pos.x = MainGameScene.FieldMng.FieldWidthMin;
        transform_.position = now_pos;
    }
    else if (now_pos.x > MainGameScene.FieldMng.FieldWidthMax)
    {
        now_pos.x = MainGameScene.FieldMng.FieldWidthMax;
        transform_.position = now_pos;
    }
    if (now_pos.z > MainGameScene.FieldMng.FieldHeightMax)
    {
        now_pos.z = MainGameScene.FieldMng.FieldHeightMax;
        transform_.position = now_pos;
    }
    if (rigid_body_.isKinematic == false)
    {
        // Velocity handling runs only for a moving body or for one beyond touch_ground_line on z.
        if (rigid_body_.velocity != Vector3.zero || transform_.position.z > MainGameScene.FieldMng.touch_ground_line) {
            if (rigid_body_.velocity == Vector3.zero &&
                collider_.enabled &&
                MainGameScene.NowState == MainGameScene.GameState.Play &&
                gameObject.layer != UnityLayerMasks.IgnoreRaycast)
            {
                // A body stopped during play with its collider on gets a backward push scaled by
                // time scale. Both limit flags were set from the zero velocity earlier in this
                // step, so this push is not limited until the next step.
                rigid_body_.velocity = Vector3.back * Time.timeScale;
            }
            // リジットボディが有効なら
            if (enable_speed_limit_ && rigid_body_)
            {
                Vector3 vel = rigid_body_.velocity;
                float vel_magnitude = vel.magnitude;

                // 加速が最低速度に到達していたら、固定値を加速する（無限に減速する現象を起こさないため）
                if (vel_magnitude < target.now_min_speed_)
                { vel_magnitude += min_speed_accele_; }

                #region 有効速度での速度制限
                if (vel_magnitude > target.now_max_speed_)
                {
                    vel_magnitude = target.now_max_speed_;
                }
                #endregion

                // y軸の速度が上向きなら0にする
                if (vel.y > 0) vel.y = 0;
                // The length is taken before the upward part is removed, so the speed is kept and
                // turned into the remaining direction: (3, 4, 0), magnitude 5, becomes (5, 0, 0).
                // A purely upward velocity becomes zero.
                vel.Normalize();

                rigid_body_.velocity = vel * vel_magnitude;
            }

            #region Ｙ方向の速度を0に
            if (enable_velocity_y_limit_)
            {
                Vector3 vel = rigid_body_.velocity;

                float vel_magnitude = vel.magnitude;
                // y軸の速度が上向きなら0にする
                if (vel.y > 0) vel.y = 0;
                vel.Normalize();

                vel *= vel_magnitude;

                rigid_body_.velocity = vel;
            }
            #endregion
        }
    }
    // Saved after every position correction, as the base for the next step's travel cap.
    old_pos_ = transform_.position;         // 座標の保存
    #endregion
}

/// <summary>
/// エフェクトの削除
/// </summary>
public void ClearEffect()
{
    // Does nothing once the effect has finished playing; UpdateActiveSpeedLimit replays it only
    // while Critical is active.
    if (critical_efc_ != null && !critical_efc_.IsPlayEnd())
    {
        critical_efc_.StopParticles();
        critical_efc_.ClearParticles();
        critical_collider_.enabled = false;		// コライダーを無効
    }
}

/// <summary>
/// 現在の最低速度取得
/// </summary>
public float GetMinSpeed() {
    // Limits of the mode currently in force, as chosen by UpdateActiveSpeedLimit.
    return accele_params_[active_target_].now_min_speed_;
}
/// <summary>
/// 現在の最高速度取得
/// </summary>
public float GetMaxSpeed() {
    return accele_params_[active_target_].now_max_speed_;
}

/// <summary>
/// 加速操作用のパラメータ
/// </summary>
[System.Serializable]
public class AcceleParam
{
    [Tooltip("この加速を有効にするか無効にするか")]
    [SerializeField]
    public bool is_enable_ = true;		// 有効フラグ
    [Tooltip("最低速度")]
    [SerializeField]
    public float min_speed_ = 1.0f;		// 最低速度

    /// <summary>
    /// Working copies set from the inspector values in Awake and shifted by AddSpeedLimit and
    /// AddMaxSpeed; FixedUpdate uses these, not the base values.
    /// </summary>
    [HideInInspector]
    public float now_min_speed_ = 1.0f;	// 現在の最低速度

    [Tooltip("最大速度")]
    [SerializeField]
    public float max_speed_ = 1.0f;		// 最大速度

    [HideInInspector]
    public float now_max_speed_ = 1.0f;	// 現在の最大速度

    [Tooltip("有効時間、０指定で外部から折られるまでずっと有効")]
    [SerializeField]
    public Timer active_timer_ = new Timer(0, 1);



    /// <summary>
    /// Not serialized, so every mode starts inactive until SetActive turns it on.
    /// </summary>
    public bool is_active_ { get; set; } = false;		// アクティブフラグ

}
}
}
