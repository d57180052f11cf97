using UnityEngine;

namespace app.main
{
	[RequireComponent(typeof(Gimmick))]
	public class GimmickTileAccele : MonoBehaviour
	{
        private Gimmick gimmick_;
        [SerializeField]
        private float right_brake_power_ = 0;
        private Animator anim_ = null;
        [SerializeField]
        private float accele_speed_ = 20.0f;
        
        public float AcceleSpeed
        {
            get { return accele_speed_; }
            set { accele_speed_ = value; }
        }

        public float RightBrakePower
        {
            get { return right_brake_power_; }
            set { right_brake_power_ = value; }
        }

        void Awake()
        {
            gimmick_ = GetComponent<Gimmick>();
            gimmick_.collision_enter_event_ += CollisionEnterEvent;
        }

        void Start()
        {
            anim_ = GetComponent<Animator>();
            if (anim_)
            {
                anim_.speed = accele_speed_ / 1.6f;
            }
        }

		void OnCollisionStay(Collision col)
		{
			if (!LayerCheck.IsPlayerPuck(col.gameObject.layer))
			{
				return;
			}
			if (MainGameScene.IsStopGame())
            {
                return;
            }
			
            PlayerPuck player = col.gameObject.GetComponent<PlayerPuck>();
            if (player)
            {
				if (!player.entity_.IsState(MainEntity.State.GiantGrowth))
				{
	                float rot = transform.eulerAngles.y * Mathf.Deg2Rad;
	                Vector3 speed = Vector3.zero;
	                speed.x = Mathf.Sin(rot);
	                speed.z = Mathf.Cos(rot);
	                speed *= accele_speed_;
	                if (0 < right_brake_power_)
	                {
	                    Vector3 brake = Vector3.zero;
	                    brake.x = Mathf.Sin(rot + Mathf.PI / 2.0f);
	                    brake.z = Mathf.Cos(rot + Mathf.PI / 2.0f);
	                    Vector3 nor_vec = player.rigid_body_.velocity.normalized;
	                    float blake_dot = Vector3.Dot(brake, nor_vec);
	                    speed += brake * -(blake_dot * RightBrakePower);
	                }
	                player.rigid_body_.velocity += speed;
	                player.speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.TileAccele, true);
				}
            }
		}
		void OnCollisionExit(Collision col)
		{
			if (!LayerCheck.IsPlayerPuck(col.gameObject.layer))
			{
				return;
			}
			if (MainGameScene.IsStopGame())
            {
                return;
            }
            PlayerPuck player = col.gameObject.GetComponent<PlayerPuck>();
            if (player)
            {
				if (!player.entity_.IsState(MainEntity.State.GiantGrowth))
				{
	            	player.speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.TileAccele, false);
				}
            }
		}

        void CollisionEnterEvent(Collision col)
        {
            if (!LayerCheck.IsPlayerPuck(col.gameObject.layer))
            {
                return;
            }
            if (MainGameScene.IsStopGame())
            {
                return;
            }
            PlayerPuck player = col.gameObject.GetComponent<PlayerPuck>();
            if (player)
            {
				if (!player.entity_.IsState(MainEntity.State.GiantGrowth))
				{
	                if (0 < right_brake_power_)
	                {
	                    SoundManager.PlaySE(SEDef.Tag.SE_ACCARROW, false);
	                }
	                else
	                {
	                    SoundManager.PlaySE(SEDef.Tag.SE_TURNARROW, false);
	                }
				}
            }
        }
	}

	[RequireComponent(typeof(BoardEntity))]
	public class PlayerPuck : MonoBehaviour
	{
		//--------------------------------定数--------------------------------------//
		/// <summary>
		/// 衝突時の減速度.
		/// </summary>
		public const float WALL_HIT_SPD_BRAKE = 0.02f;
		/// <summary>
		/// 発射時の加速度.
		/// </summary>
		public const float SHOT_SPD_ACCELE = 0.22f;
		#if UNITY_EDITOR
		// タッチ発射ボタン有効の場合true
		private const bool ENABLE_TOUCH_SHOOT = false;
		#else
		private const bool ENABLE_TOUCH_SHOOT = false;
		#endif

		private float default_mass_ = 0.0f;

		[SerializeField]
		private Transform origin_node_;
		[SerializeField]
		private uint local_id_;
		//--------------------------------変数--------------------------------------//
		private Transform transform_;
		private Collider drop_collider_;

		private Timer giant_growth_timer_ = new Timer(500.0f);
		private Timer drop_timer_ = new Timer(5.0f);

		private Vector3 touch_offset_ = Vector3.zero;

		private Timer control_end_z_timer_ = new Timer(2.0f);

		/// <summary>
		/// コリジョン.
		/// </summary>
		public SphereCollider sphere_col { get; private set; }
		/// <summary>
		/// 板エンティティ.
		/// </summary>
		public BoardEntity board_entity_ { get; private set; }
		/// <summary>
		/// 汎用エンティティ.
		/// </summary>
		public MainEntity entity_ { get; private set; }
		/// <summary>
		/// 物理演算.
		/// </summary>
		public Rigidbody rigid_body_ { get; private set; }
		/// <summary>
		/// 速度制限器.
		/// </summary>
		public MainEntitySpeedLimit speed_limit_ { get; private set; }
		/// <summary>
		/// 発射中.
		/// </summary>
		public bool is_shooted_ { get; set; }
		/// <summary>
		/// サブフラグ.
		/// </summary>
		public bool is_sub_ { get; set; }
		/// <summary>
		/// プレイヤー操作中.
		/// </summary>
		public bool is_control_ { get; private set; }
		/// <summary>
		/// ヒットフラグ.
		/// </summary>
		public bool is_hit_entity_ { get; set; }
		private Plane plane = new Plane(Vector3.up, Vector3.zero);
		//--------------------------------公開関数------------------------------------//
		public Transform OriginNode
		{
			get { return origin_node_; }
		}

		public uint LocalID
		{
			get { return local_id_; }
		}

		public Transform Transform_
		{
			get { return transform_; }
		}
		/// <summary>
		/// 復活処理.
		/// </summary>
		/// <param name="entity">Entity.</param>
		public void Revival(MainEntity entity)
		{
			rigid_body_.velocity = Vector3.zero;
			board_entity_.is_destroy_pos_y = false;

			if (sphere_col)
			{
				sphere_col.radius = 1.0f;
				sphere_col.enabled = true;
			}
			rigid_body_.constraints = RigidbodyConstraints.FreezePositionY
					| RigidbodyConstraints.FreezeRotationX
					| RigidbodyConstraints.FreezeRotationY
					| RigidbodyConstraints.FreezeRotationZ;
			is_shooted_ = false;
		}
		//--------------------------------Mono関数------------------------------------//
		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			is_shooted_ = false;

			rigid_body_ = GetComponent<Rigidbody>();
			entity_ = GetComponent<MainEntity>();
			board_entity_ = GetComponent<BoardEntity>();
			speed_limit_ = GetComponent<MainEntitySpeedLimit>();
			sphere_col = GetComponent<SphereCollider>();

			if (sphere_col)
			{
				board_entity_.col_radius = sphere_col.radius;
			}
			transform_ = GetComponent<Transform>();

			rigid_body_.velocity = Vector3.zero;

            default_mass_ = rigid_body_.mass;
            entity_.revival_event_ += Revival;
            entity_.change_state_event_ += ChangeState;
			entity_.SetID(MainEntity.Kind.Player, local_id_);
			giant_growth_timer_.End();

			speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Default, true);
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			is_control_ = false;
			is_hit_entity_ = false;

			// 人質の場合
			if (entity_.IsState(MainEntity.State.Hostage))
			{
				gameObject.layer = 20;
			}
			// 通常動作
			else if (!sphere_col.enabled)
			{
				sphere_col.enabled = true;
			}

			MainEntityAnimation anim = GetComponent<MainEntityAnimation>();
			if ((MainGameScene.instance != null) &&
					(MainGameScene.Rule.IsBoostItemFlag(BoostItemID.Drop)) &&
				 	anim != null)
			{
				anim.jump_end_event_ += EndJumpCallback;
			}

			MainGameScene.CharaMng.Add(this);
		}

		private void OnDestroy()
		{
			if ((MainGameScene.instance != null) && (MainGameScene.CharaMng != null))
			{
				MainGameScene.CharaMng.Remove(this);
			}

			MainEntityAnimation anim = GetComponent<MainEntityAnimation>();
			if (anim != null)
			{
				anim.jump_end_event_ -= EndJumpCallback;
			}
		}

		/// <summary>
		/// 死亡処理.
		/// </summary>
		public void Death()
		{
			MainGameScene.ClearRallyCount();
			if (local_id_ == 2048)
			{
				Destroy(gameObject);//atoenemyの削除処理
			}
			if (!is_sub_)
			{
				MainGameScene.Damage();
			}
		}

		/// <summary>
		/// 破棄チェック.
		/// </summary>
		/// <returns><c>true</c>, if destroy was checked, <c>false</c> otherwise.</returns>
		public bool CheckDestroy()
		{
			if (entity_.IsState(MainEntity.State.Hostage))
			{
				return false;
			}

			Vector3 pos = transform_.position;

			// populate the check variables
			float zMax = MainGameScene.FieldMng.FieldPlane.transform.position.z +
						 MainGameScene.FieldMng.FieldPlane.transform.localScale.z *
						 0.5f;
			float zMin = MainGameScene.FieldMng.GetDestroyZoneZ() - transform.localScale.z;

            return board_entity_.is_destroy_pos_y || (pos.x < MainGameScene.FieldMng.FieldWidthMin - 1.0f) ||
                (pos.x > MainGameScene.FieldMng.FieldWidthMax + 1.0f) ||
                (pos.z < zMin || pos.z > zMax || entity_.IsState(MainEntity.State.Death));
		}
		public void EndJumpCallback()
		{
			EffectManager.ParticleInfo beam = EffectManager.Emit(EffectDef.Type.PTC_BOOSTITEM_DROP, transform.position);
			if (drop_collider_ != null)
			{
				drop_collider_.enabled = false;
			}
			drop_collider_ = beam.particle_parent.GetComponentInChildren<SphereCollider>();
			if (drop_collider_ != null)
			{
				drop_collider_.enabled = true;
			}
			drop_timer_.Restart();
			// 画面を揺らす
			MainGameScene.MainCamera.Shake(0.1f);
			MainGameScene.BackGroundCamera.Shake(1.0f);
			SoundManager.PlaySE(SEDef.Tag.SE_BB_SHOCKWAVE);
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		public void Update()
		{
			if (CheckDestroy())
			{
				Death();
				return;
			}

			if (entity_.IsState(MainEntity.State.GiantGrowth))
			{
				giant_growth_timer_.Update(Util.update_frame);
				//タイマーがゼロになったら解除
				if (giant_growth_timer_.is_zero)
				{
					EndGiantGrowth();
				}
			}

			// 発射していない場合は動かない
			if (!is_shooted_ && !is_control_)
			{
				rigid_body_.velocity = Vector3.zero;
			}

			if (drop_timer_.is_active && drop_collider_ != null)
			{
				drop_timer_.Update(Util.update_frame);
				if (drop_timer_.is_zero)
				{
					drop_collider_.enabled = false;
				}
			}
			UpdateControlPosition();
		}

		public void GiantGrowth()
		{
			giant_growth_timer_.Restart();

			entity_.SetState(MainEntity.State.GiantGrowth, true);
			gameObject.layer = UnityLayerMasks.GrowthPlayerPuck;

			speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Critical, false);
			speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.GiantGrowth, true);
			SoundManager.PlaySE(SEDef.Tag.SE_POWERUP);
		}

		public void EndGiantGrowth()
		{
			if (entity_.IsState(MainEntity.State.GiantGrowth))
			{
				entity_.SetState(MainEntity.State.GiantGrowth, false);
				SoundManager.PlaySE(SEDef.Tag.SE_POWERDOWN);
			}
			gameObject.layer = UnityLayerMasks.PlayerPuck;
			speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.GiantGrowth, false);
		}
		/// <summary>
		/// Raises the collision enter event.
		/// </summary>
		/// <param name="col">Col.</param>
		public void OnCollisionEnter(Collision col)
		{
			// 壁にヒット.
			if (LayerCheck.IsWall(col.gameObject.layer) ||
				LayerCheck.IsEnemy(col.gameObject.layer) ||
				LayerCheck.IsGimmick(col.gameObject.layer))
			{
				// 速度を直交に変化.
				Vector3 vel = rigid_body_.velocity;
				float speed = vel.magnitude;
				vel.Normalize();
				vel.y = 0;
				if (!board_entity_.on_touch_ground)
				{
					// 角度を計算
					float angle = Mathf.Atan2(vel.x, vel.z);
					// 角度の範囲
					float chk_lng = 0.2f;

					// 直交角度の計算
					// 番値は衝突確率の定義なので変更厳禁
					for (int i = 0; i < 5; ++i)
					{
						if (i%2 == 0)
						{
							chk_lng = 0.1f;
						}
						else
						{
							chk_lng = 0.3f;
						}
						float sita = 0.5f * Mathf.PI * i;
						if (angle >= sita && angle < sita + chk_lng)
						{
							vel.Set(Mathf.Sin(sita + chk_lng), 0, Mathf.Cos(sita + chk_lng));
						} else if (angle < sita * i && angle > sita - chk_lng)
						{
							vel.Set(Mathf.Sin(sita - chk_lng), 0, Mathf.Cos(sita - chk_lng));
						}
					}

					// 最低速度が現在のスピードより早い場合のみ最低速度を優先する処理へ変更.
					float minSpeed = 1.0f;
					if (speed_limit_)
					{
						minSpeed = speed_limit_.GetMinSpeed();
					}
					if (speed < minSpeed)
					{
						rigid_body_.velocity = vel * minSpeed;
					}
					else
					{
						rigid_body_.velocity = vel * speed;
					}
				}

				is_hit_entity_ = true;
				// 衝突SE.
				if (LayerCheck.IsWall(col.gameObject.layer))
				{
					if (entity_.IsState(MainEntity.State.GiantGrowth))
					{
						SoundManager.PlaySE(SEDef.Tag.SE_BIG_BOUND);
						//画面を揺らす
						MainGameScene.MainCamera.Shake(0.06f);
						//背景の板を揺らす
						MainGameScene.BackGroundCamera.Shake(0.6f);
					}
					else
					{
						SoundManager.PlaySE(SEDef.Tag.SE_BOUND1B);
					}
				}
			}

			// 減速ゾーンに衝突.
			if (col.gameObject.layer == UnityLayerMasks.FieldWall && speed_limit_)
			{
				speed_limit_.AddSpeedLimit(-WALL_HIT_SPD_BRAKE);
			}

			// 衝突SE.
			if (LayerCheck.IsPlayerPuck(col.gameObject.layer))
			{
				SoundManager.PlaySE(SEDef.Tag.SE_SMASH);
			}

			// バリア.
			if (LayerCheck.IsBlockWall(col.gameObject.layer))
			{
				//バリアに触れた時に生身の状態だったら2段ジャンプに変更する。
				if (entity_.IsState(MainEntity.State.Jump1) ||
				entity_.IsState(MainEntity.State.Jump2))
				{
					entity_.Jump2();
				}
			}
		}

		private void UpdateControlPosition()
		{
			if (is_shooted_ && !MainGameScene.IsCatchPack)
			{
				return;
			}

			// デバックで画面下を見た時用のifはずです。
			if (this != MainGameScene.CharaMng.GetPlayerPuck())
			{
				return;
			}
			if (is_control_)
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				var distance = 1000f;
				if (plane.Raycast(ray, out distance))
				{
					var targetPos = ray.origin + ray.direction * distance;
					targetPos += touch_offset_;
					var offset = targetPos - transform_.position;
					offset.y = 0.0f;
					var offsetLen = offset.magnitude;

					const float CONTROL_POS_OFFSET_ACCELE = 20f;

					if (offsetLen > 0.2f)
					{
						offsetLen *= CONTROL_POS_OFFSET_ACCELE;
						offset.Normalize();
						rigid_body_.velocity = offset * offsetLen;
						if (offset.z > 1.0f)
						{
							control_end_z_timer_.Update(Util.update_frame);
							if (control_end_z_timer_.is_zero)
							{
								is_shooted_ = true;
								EndControl();
							}
						}
						else
						{
							control_end_z_timer_.Restart();
						}
					}
					else
					{
						rigid_body_.velocity = Vector3.zero;
						control_end_z_timer_.Restart();
					}
				}
			}

			FieldManager field_manager = MainGameScene.FieldMng;
			if (is_control_ && field_manager)
			{
				Vector3 position = transform_.position;

				// 左右の位置調整.
				float limit = (field_manager.field_width_ * 0.5f) -
                                (sphere_col.radius) - 0.25f;
				if (limit <= position.x)
				{
					position.x = limit;
				}
				if (-limit >= position.x)
				{
					position.x = -limit;
				}

				// 前方の位置調整.
				float touch_ground_limit = MainGameScene.FieldMng.touch_ground_end +
										  MainGameScene.FieldMng.TouchConvayer.CriticalSize + 0.5f;
				if (touch_ground_limit > position.z)
				{
					position.z = touch_ground_limit;
				}

				//　直線を超えたら発射する
				if (field_manager.touch_ground_line < position.z)
				{
					rigid_body_.velocity += Vector3.forward;
					is_shooted_ = true;
					EndControl();
				}

				transform_.position = position;
			}
		}

		/// <summary>
		/// コントロールの開始.
		/// </summary>
		public void StartControl()
		{
			if (MainGameScene.IsStopGame())
			{
				return;
			}
			if (MainGameScene.IsPause())
			{
				return;
			}
			if (is_shooted_ && !MainGameScene.IsCatchPack)
			{
				return;
			}

			if (this != MainGameScene.CharaMng.GetPlayerPuck())
			{
				return;
			}
			if (!gameObject.activeSelf)
			{
				return;
			}

			if (transform_.position.z > MainGameScene.FieldMng.touch_ground_line)
			{
				return;
			}

			if (MainGameScene.FieldMng.touch_ground_end +
				MainGameScene.FieldMng.TouchConvayer.CriticalSize >
				transform_.position.z)
			{
				return;
			}

			if ( transform_.position.z <= MainGameScene.FieldMng.touch_ground_end)
			{
				return;
			}

			is_control_ = true;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			var distance = 1000f;
			if (plane.Raycast(ray, out distance))
			{
				var targetPos = ray.origin + ray.direction * distance;
				targetPos.y = 0f;
				touch_offset_ = transform_.position - targetPos;
			}

			entity_.SetState(MainEntity.State.Stand1, false);
			entity_.SetState(MainEntity.State.Move, false);
			entity_.SetState(MainEntity.State.Catch, true);

			speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Critical, false);
			control_end_z_timer_.Restart();

			SoundManager.PlaySE(SEDef.Tag.SE_GATTCHA);
		}

		/// <summary>
		/// コントロールの終了.
		/// </summary>
		public void EndControl()
		{
			if (!is_control_)
				return;

			if (this != MainGameScene.CharaMng.GetPlayerPuck())
			{
				return;
			}

			is_control_ = false;
			entity_.SetState(MainEntity.State.Catch, false);

			if (rigid_body_.velocity.z <= 0.2f)
			{
				entity_.SetState(MainEntity.State.Stand1, true);
				rigid_body_.velocity = Vector3.zero;
				SoundManager.PlaySE(SEDef.Tag.SE_BOUND1B);
			}
			else
			{
				entity_.SetState(MainEntity.State.Move, true);
				is_shooted_ = true;
				SoundManager.PlaySE(SEDef.Tag.SE_FLICK1);
				SoundManager.PlaySE(SEDef.Tag.SE_SMASH);
				EffectManager.Emit(MainGameScene.FieldMng.FieldParam.FlicEfc, transform_.position);
				MainGameScene.FieldMng.TouchConvayer.MinusFlowerCount();
				MainGameScene.Rule.AddPlayerPuckShotCounter();
			}

			float touch_ground_limit = MainGameScene.FieldMng.touch_ground_end + MainGameScene.FieldMng.TouchConvayer.CriticalSize + 0.5f;
			if (touch_ground_limit > transform_.position.z)
			{
				Vector3 position = transform_.position;
				position.z = touch_ground_limit;
				transform_.position = position;
			}
		}

		/// <summary>
		/// Raises the mouse down event.
		/// </summary>
		private void OnMouseDown()
		{
			StartControl();
		}

		/// <summary>
		/// Raises the mouse up event.
		/// </summary>
		private void OnMouseUp()
		{
			EndControl();
		}

        /// <summary>
        /// セットアップ後.
        /// </summary>
        public void EndSetup()
        {
			entity_.SetState(MainEntity.State.Return, false);
			is_shooted_ = false;
        }

        void ChangeState(MainEntity.State state, bool enable)
        {
        	if (!enable)
        	{
				// 解除.
	            if (state == MainEntity.State.Saved)
	            {
	                Destroy(gameObject);
	            }
        	}
        	else
        	{
				// @@@ 物理の質量を制御.
				if (state == MainEntity.State.Move)
				{
					rigid_body_.mass = default_mass_;
				}
				else if (
					state == MainEntity.State.Awake ||
					state == MainEntity.State.Catch ||
					state == MainEntity.State.Stand1)
				{
					rigid_body_.mass = 10000f;
				}
			}
		}

		public static PlayerPuck GetPuckComponent(GameObject obj)
		{
			PlayerPuck comp = obj.GetComponent<PlayerPuck>();
			if (comp)
			{
				return comp;
			}
			if (obj.transform.parent)
			{
				comp = obj.transform.parent.GetComponent<PlayerPuck>();
			}
			return comp;
		}
	}

	[RequireComponent(typeof(PlayerPuck))]
	public class PlayerPuckShell : MonoBehaviour
	{
		/// <summary>
		/// プレイヤーコンポーネント.
		/// </summary>
		private PlayerPuck player_pack_;
		/// <summary>
		/// なん発当たるとデスか
		/// </summary>
		[SerializeField]
		[Tooltip("何ヒットすると死亡するか")]
		private int max_hp_ = 5;
		/// <summary>
		/// 現在のHP.
		/// </summary>
		private int hp_ = 0;
		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			player_pack_ = GetComponent<PlayerPuck>();
			hp_ = max_hp_;
			player_pack_.is_sub_ = true;
		}
		/// <summary>
		/// Raises the collision enter event.
		/// </summary>
		/// <param name="col">Col.</param>
		private void OnCollisionEnter(Collision col)
		{
			if (!LayerCheck.IsWall(col.gameObject.layer))
			{
				return;
			}
			Damage(1);
		}

		/// <summary>
		/// ダメージ.
		/// </summary>
		public void Damage(int damage = 1)
		{
			hp_ -= damage;
			if (hp_ <= 0)
			{
				player_pack_.Death();
				EffectManager.Emit(EffectDef.Type.PTC_HIT_SHELLA_0, transform.position);
			}
		}

		public void AddHP(int hp)
		{
			hp_ += hp;
			if (hp_ > max_hp_)
			{
				hp_ = max_hp_;
			}
		}
	}

	/// <summary>
	/// フィールドに配置する板.
	/// </summary>
	[RequireComponent(typeof(MainEntity))]
	public class FieldBlock : MonoBehaviour
	{
		MainEntity main_entity_;

		private void Awake()
		{
			main_entity_ = GetComponent<MainEntity>();
			main_entity_.SetID(MainEntity.Kind.Field, 0);
		}
	}
}
