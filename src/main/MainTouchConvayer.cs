/*
 * Turns mouse or touch input into shots on the player pucks. Each frame it projects the pointer
 * onto the y = 0 plane and measures the drag from the touch-down point; once the drag passes a
 * threshold, HitCheck pushes every eligible puck along it. A press also tries a jump. A limited
 * flick budget is spent by touches and refilled by two timers. active_timer_, hit_timer_ and the
 * per-touch flags cleared on release decide which frames of a drag can still hit.
 */
using UnityEngine;

namespace app.main {
	public class MainTouchConvayer : MonoBehaviour {

		/// <summary>
		/// Drag length on the ground plane, in world units, that must be exceeded before HitCheck
		/// acts.
		/// </summary>
		private const float FLIC_BORDER = 0.17f;	//!< 有効判定になるフリック量

        public const int ENABLE_FLIC_COUNT_MAX = 5;

		[TooltipAttribute("弾き飛ばす力の最大値")]
		[SerializeField] float power_ = 1500.0f;				//!< 弾き飛ばす力
		[SerializeField][TooltipAttribute("タッチ後、判定が消えるまでのフレーム数")]
		Timer active_timer_ = new Timer(30.0f, 1.0f);			//!< 判定有効タイマー

		[SerializeField][TooltipAttribute("一度ヒットした後、再ヒットするまでのフレーム数")]
		Timer hit_timer_ = new Timer(30.0f, 1.0f);				//!< ヒット後の無効タイマー

		bool is_touch_ = false;			//!< タッチしているか
		[TooltipAttribute("後ろへフリックした際の最大角度")]
		[SerializeField]float max_angle_ = 12.0f;			//!< 後ろフリック特設角度

		[SerializeField][TooltipAttribute("クリティカルヒットの位置")]
		float critical_zone = 1.0f;			//!< クリティカルヒットを有効にする位置
		[TooltipAttribute("クリティカルヒットの幅")]
		[SerializeField]float critical_size = 1.0f;			//!< クリティカルヒットを得ることのできる幅

		public float CriticalZone{ get { return critical_zone; } }
		public float CriticalSize{ get { return critical_size; } }

		[SerializeField][TooltipAttribute("指を離した後の有効フレーム数")]
		Timer up_timer_ = new Timer(10.0f, 1.0f);	//!< 指を離してから無効になるまのタイマー
		float flic_len_ = 0;//!< フリック量
        /// <summary>
        /// Flick budget, kept between 0 and ENABLE_FLIC_COUNT_MAX. HitCheck skips every puck while
        /// it is 0.
        /// </summary>
        int enable_flic_count_ = ENABLE_FLIC_COUNT_MAX;
        Timer enable_flic_count_heal_start_timer_ = new Timer(15.0f, 1.0f);
        Timer enable_flic_count_heal_timer_ = new Timer(4.0f, 1.0f);
        Vector3 flic_direction_ = Vector3.zero;//!< フリックベクトル
		bool enable_flic_count_flic_now_ = false;
		Vector3 touch_pos_ = Vector3.zero;		//!< タッチしている場所
		Vector3 init_touch_pos_ = Vector3.zero;		//!< タッチしていた場所
		bool is_flic_now_;

		[SerializeField][TooltipAttribute("加速ブーストアイテム使用時の最大速度加速値")]
		public float BOOST_ITEM_UP_SPD = 7.0f;	
		[SerializeField][TooltipAttribute("減速ブーストアイテム使用時の最大速度減速値")]
		public float BOOST_ITEM_DOWN_SPD = -3.0f;

		[SerializeField]MainFlicWind		wind_ = new MainFlicWind();

		Plane plane_ = new Plane(Vector3.up, Vector3.zero);
		[SerializeField]GameObject			critial_line_obj_;
		EffectManager.ParticleInfo			ptc_tmp_;
		private const float					JUMP_ENABLE_LINE_ = 4.0f;		//!< タップでジャンプする範囲

		void Awake() {
			// 無効
			hit_timer_.End();
			enable_flic_count_ = ENABLE_FLIC_COUNT_MAX;
		}

		// Use this for initialization
		void Start() {
			Transform touch_ground = MainGameScene.FieldMng.FieldTouch.transform;

			// ライン位置設定
			Vector3 pos = touch_ground.position;
			// Places the critical line critical_zone units in from the ground's -z edge. With the
			// ground centred at z = 0 and 10 deep, a zone of 1 puts the line at z = -4. It is
			// raised to y = 0.01 so it draws just above the plane.
			pos.z = pos.z + (-touch_ground.localScale.z * 0.5f + critical_zone);
			pos.y = 0.01f;
			critial_line_obj_.transform.position = pos;

			// ライン大きさ設定
			Vector3 scale = touch_ground.localScale;
			scale.y = 0.0001f;
			scale.z = critical_size;
			critial_line_obj_.transform.localScale = scale;

			this.Initialize();
		}

		public void Initialize() {
			is_touch_ = false;
			hit_timer_.End();
			up_timer_.End();
            ptc_tmp_ = null;
			is_flic_now_ = false;
			enable_flic_count_flic_now_ = false;
			wind_.Initialize();
		}

		public void StartFlicTutorial() {
			hit_timer_.Restart();
			is_touch_ = false;

			up_timer_.Restart();
			MainGameScene.Rule.AddTouchCounter();
			is_flic_now_ = false;
			enable_flic_count_flic_now_ = false;
			ptc_tmp_ = null;
		}

		// Update is called once per frame
		void Update() {

			if(MainGameScene.IsEnableTutorialDrag) {
				return;
			}

			// While paused or stopped, input is still handled in the flick tutorial, or in the
			// Menu pause state outside failure and setup.
			if(MainGameScene.IsPause() || MainGameScene.IsStopGame()) {
				if(!MainGameScene.IsEnableTutorialFlic) {
					if(MainGameScene.instance.is_failure) {
						return;
					}
					if(MainGameScene.IsSetup()) {
						return;
					}
					if(!MainGameScene.IsPauseStateEqual(MainGameScene.PauseState.Menu)) {
						return;
					}
				}
			}

			if(MainGameScene.IsEnableTutorialFlic) {
				// Ending the re-hit wait every tutorial frame lets each frame's flick strike any
				// eligible puck.
				hit_timer_.End();
			}

			bool start_touch = false;
			if(Input.GetMouseButtonDown(0)) {
				start_touch = true;
				is_touch_ = true;
				this.flic_direction_ = Vector3.zero;
				flic_len_ = 0.0f;
				this.transform.forward = Vector3.forward;
				active_timer_.Restart();
				Jump();
			}

			if(Input.GetMouseButtonUp(0)) {
				is_touch_ = false;
				up_timer_.Restart();
				MainGameScene.Rule.AddTouchCounter();
				is_flic_now_ = false;
				enable_flic_count_flic_now_ = false;
                // Releasing clears the per-touch flags, so the next touch can again charge the
                // budget, count a flick and emit an effect.
                ptc_tmp_ = null;
			}

			if(is_touch_) {
				active_timer_.Update(Util.update_frame);

				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				float distance = 1000.0f;
				if(plane_.Raycast(ray, out distance)) {
					touch_pos_ = ray.origin + ray.direction * distance;

					// The first frame of a touch records the anchor and later frames measure from
					// it, so the flick is the total drag rather than the motion in one frame.
					if(!start_touch) {
						flic_direction_ = touch_pos_ - init_touch_pos_;
					} else {
						flic_direction_ = Vector3.zero;
						init_touch_pos_ = touch_pos_;
					}
					flic_direction_.y = 0;
					flic_len_ = flic_direction_.magnitude;

					HitCheck();
				}
			}
			hit_timer_.Update(Util.update_frame);
			up_timer_.Update(Util.update_frame);
			if(!MainGameScene.IsPauseStateEqual(MainGameScene.PauseState.Menu)) {
				// Refilling pauses on the Menu screen. After the start timer runs out, each run of
				// the refill timer adds one point. Going past the maximum clamps the budget back
				// and restarts the start wait.
				enable_flic_count_heal_start_timer_.Update(Util.update_frame);
				if(enable_flic_count_heal_start_timer_.is_zero) {
					enable_flic_count_heal_timer_.Update(Util.update_frame);
					if(enable_flic_count_heal_timer_.is_zero) {
						enable_flic_count_++;
						enable_flic_count_heal_timer_.Restart();
			
						MainGameScene.UIMng.FlicLimit.SetFlower(enable_flic_count_);
					}
					if(enable_flic_count_ > ENABLE_FLIC_COUNT_MAX) {
						enable_flic_count_ = ENABLE_FLIC_COUNT_MAX;
						enable_flic_count_heal_start_timer_.Restart();
					}
				}
			}

		}

		void HitCheck()
		{
			if(flic_len_ <= FLIC_BORDER) {
				return;
			}

			// A press held until active_timer_ runs out can no longer hit, even if the pointer
			// keeps moving.
			if(active_timer_.is_zero) {
				return;
			}

			EffectManager.ParticleInfo ptc = null;
			bool is_hit_wait = !hit_timer_.is_zero;

			for(int i = 0; i < MainGameScene.CharaMng.PlayerList.Count; ++i) {
				PlayerPuck player = MainGameScene.CharaMng.PlayerList[i];
				
				if(player.is_control_) {
					continue;
				}

				// During the re-hit wait, only pucks still flagged is_hit_entity_ can be struck. A
				// hit clears that flag below.
				if(is_hit_wait && !player.is_hit_entity_) {
					continue;
				}
                
                if(enable_flic_count_ <= 0) {
					continue;
				}
				
				if(!player.board_entity_.on_touch_ground) {
					continue;
				} 

				if (player.CheckDestroy())
				{
					continue;
				}

				if(player.entity_.IsState( MainEntity.State.Return)) {
					continue;
				}

				if(player.entity_.IsState( MainEntity.State.Victory)) {
					continue;
				}

				if(player.entity_.IsState( MainEntity.State.Hostage)) {
					continue;
				}

				
				// 後ろフリックの角度特設
				Vector3 vec = flic_direction_;
				// atan2(x, z) is 0 for a forward (+z) flick. Anything more than 102° off forward
				// (90° plus max_angle_) is replaced by a unit vector at ±102°, so a straight-back
				// flick becomes about (0.98, 0, -0.21).
				float flic_goal_angle = 90.0f * Util.DEG_TO_RAD + max_angle_ * Util.DEG_TO_RAD;
				float theta = Mathf.Atan2(vec.x, vec.z);
				if(theta < -flic_goal_angle) {
					vec.x = Mathf.Sin(-flic_goal_angle);
					vec.z = Mathf.Cos( -flic_goal_angle );
				} else if(theta > flic_goal_angle) {
					vec.x = Mathf.Sin(flic_goal_angle);
					vec.z = Mathf.Cos(flic_goal_angle);
				}
				
				bool is_jump_exec = true;

				// 速度が規定値以上にならないように制限を加える
				float max_flic_len = 0.5f;
				// Caps the push vector at length 0.5, so with the default power_ the largest force
				// is 750 × mass.
				if(vec.magnitude > max_flic_len) {
					vec = vec.normalized * max_flic_len;
				}

                // フリック時の初速度をMAXとしていきなり適用する
                player.rigid_body_.velocity = Vector3.zero;
                float power = power_ * player.rigid_body_.mass;
                player.rigid_body_.AddForce(power * vec);
				
				hit_timer_.Restart();

				player.entity_.SetState( MainEntity.State.Move, is_jump_exec);

				bool is_critical = false;
				float destroy_line_z_ = MainGameScene.FieldMng.GetDestroyZoneZ() + critical_zone;
				if(!player.entity_.IsState( MainEntity.State.GiantGrowth) && (player.LocalID != 2048)) {
					// A shot is critical when the puck is short of the destroy line plus
					// critical_zone plus half of critical_size, or during a fever that isn't the
					// login-bonus one. Giant pucks and LocalID 2048 never go critical.
					if(player.Transform_.position.z < (destroy_line_z_ + critical_size * 0.5f) || (MainGameScene.Fever.is_fever && !MainGameScene.Fever.is_login_bonus_fever_)) {
						player.speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Critical, true);
						SoundManager.PlaySE(SEDef.Tag.SE_CRITICALSMASH1);
						MainGameScene.Rule.AddCriticalCounter();
						// ptc_tmp_ holds what the previous HitCheck emitted, and while it is set
						// no effect is emitted. The assignment after the loop overwrites it with
						// this call's result, which is null when nothing was emitted.
						if(ptc_tmp_ == null) {
							ptc = EffectManager.Emit(EffectDef.Type.PTC_SCENE_CRITICALSHOT, player.Transform_.position);
						}
						MainGameScene.MainCamera.Shake(0.06f);
						MainGameScene.BackGroundCamera.Shake(0.6f);
						is_critical = true;
					}
				}

				if(!is_critical) {
					SoundManager.PlaySE(SEDef.Tag.SE_SMASH);
					if(ptc_tmp_ == null) {
						ptc = EffectManager.Emit(MainGameScene.FieldMng.FieldParam.FlicEfc, player.Transform_.position);
					}
				}

				if(player == MainGameScene.CharaMng.GetPlayerPuck()) {
					MainGameScene.Rule.AddPlayerPuckShotCounter();
					player.speed_limit_.AddSpeedLimit(PlayerPuck.SHOT_SPD_ACCELE);
					
					if(MainGameScene.IsEnableTutorialFlic) {
						MainGameScene.DisableFlicGuide();
					}
				}
				
				if(player.LocalID == 2048) {
					player.GetComponent<PlayerPuckShell>().AddHP( 2 );
				}
				
				MainGameScene.Rule.AddShotCounter();

				player.speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Bomb, false);
				player.speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Bumper, false);
				player.speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Mallet, false);
				player.speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.TileAccele, false);

				player.is_shooted_ = true;
				player.is_hit_entity_ = false;
			}
			
			ptc_tmp_ = ptc;

			PlayerPuck player_player = MainGameScene.CharaMng.GetPlayerPuck();
			// The first HitCheck of each touch counts one flick. From the paused Menu screen with
			// no Chartboost view visible, it also calls ChangeStateMenu.
			if(!is_flic_now_) {
				if(MainGameScene.IsPauseStateEqual(MainGameScene.PauseState.Menu) && !ChartboostSDK.Chartboost.isAnyViewVisible()) {
					MainGameScene.UIStateMachine_.ChangeStateMenu();
				}

				is_flic_now_ = true;
				MainGameScene.Rule.AddFlicCounter();
			}
			
			//効果音(プレイヤーのみ)
			if(player_player && !enable_flic_count_flic_now_ && ptc == null && !player_player.is_control_ && !MainGameScene.Fever.is_fever) {
				if(enable_flic_count_ > 0) {
					SoundManager.PlaySE(SEDef.Tag.SE_FLICK1);
				}
								
				MinusFlowerCount();
				
				enable_flic_count_flic_now_ = true;
			}
		}

		public void MinusFlowerCount()
		{
            // Floors the budget at 0 and restarts both refill timers, so refilling waits the full
            // start delay again.
            enable_flic_count_--;
            if(enable_flic_count_ <= 0) {
                enable_flic_count_ = 0;
            }
            enable_flic_count_heal_start_timer_.Restart();
            enable_flic_count_heal_timer_.Restart();
            MainGameScene.UIMng.FlicLimit.SetFlower(enable_flic_count_);

		}

		void Jump()
		{
			if(Time.timeScale == 0) {
				return;
			}

			PlayerPuck player = MainGameScene.CharaMng.GetPlayerPuck();
			if(player &&
				!player.entity_.IsState( MainEntity.State.GiantGrowth)&&
				!player.entity_.IsJump())
			{
					// A puck that isn't moving forward (z velocity ≤ 0) jumps only when it is off
					// the touch ground and at least 4 units past touch_ground_line. A
					// forward-moving puck can jump anywhere.
					if(player.rigid_body_.velocity.z <= 0) {
						if(player.Transform_.position.z < MainGameScene.FieldMng.touch_ground_line + JUMP_ENABLE_LINE_ || player.board_entity_.on_touch_ground) {
							return;
						}
					}

					player.entity_.Jump();

					MainGameScene.Rule.AddJumpCounter(); //Count上昇
				}
			}
		}
	}
