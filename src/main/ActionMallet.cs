/*
 * Drives a mallet enemy that tracks the player's puck sideways, lunges at it along z and slides
 * back. Update stops on pause or an inactive entity, counts down wakeup_timer_ while the entity is
 * damaged, and otherwise runs the Stand, Move, Attack, AttackEnd machine in ActionUpdate.
 * ChangeState records the lunge target and the return point when entering Attack.
 * ChangeStateEvent, hooked in Initialize, restarts the wakeup countdown whenever the entity enters
 * Damage.
 */
using UnityEngine;

namespace app.main
{
public class ActionMallet : Action
{
	enum State
	{
		Wakeup,
		Stand,
		Move,
		Attack,
		AttackEnd,
		Damage,
	}
		
	private MainEntityAnimation	ent_anim_;
	private Rigidbody			ent_rigid_body_;
	private Transform			transform_;
	/// <summary>
	/// Last frame's x offset of the entity from this component's own position, compared in Move to
	/// choose the walk animation.
	/// </summary>
	private float				old_move_x_;
	private State				state_	= State.Stand;
	private	Vector3				attack_target_		= Vector3.zero;
	private	Vector3				attack_start_pos_	= Vector3.zero;

	[Tooltip("視界、z値が指定メートル以内で追従開始")]
	[SerializeField] private float			view_dist_			= 5.0f;
	[Tooltip("追従最大距離x（ｍ）")]
	[SerializeField] private float			move_dist_x_		= 5.0f;
	[Tooltip("追従速度（ｍ/フレーム）")]
	[SerializeField] private float			homing_spd_			= 0.1f;
	[Tooltip("攻撃開始距離")]
	[SerializeField] private float			attack_dist_		= 2.0f;
	[Tooltip("攻撃速度（ｍ/フレーム）")]
	[SerializeField] private float			attack_spd_			= 0.5f;
	[Tooltip("ダメージ後起き上がるまでのフレーム")]
	[SerializeField] private Timer			wakeup_timer_		= new Timer(180.0f, 1.0f);
		
	public override void	AwakeAbs()
	{
		wakeup_timer_.End();
		transform_	= GetComponent<Transform>();
	}
		
	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize()
	{
		ent_ref_.EntityIns.change_state_event_	+= this.ChangeStateEvent;
		ent_rigid_body_	= ent_ref_.EntityIns.GetComponent<Rigidbody>();
		ent_anim_		= ent_ref_.EntityIns.GetComponent<MainEntityAnimation>();
		attack_target_	= ent_ref_.EntityIns.Transform_.position;
		attack_start_pos_	= ent_ref_.EntityIns.Transform_.position;
	}
		
	private void	Update()
	{
		if (Time.timeScale == 0.0f)
		{
			return;
		}
			
		if (!ent_ref_.EntityIns)
		{
            return;
		}
		if (!ent_ref_.EntityIns.gameObject.activeInHierarchy)
		{
			return;
		}

		// While the entity is non-active, only the damage countdown runs; at zero it forces Stand1
		// and hands over to Wakeup.
		if (ent_ref_.EntityIns.IsNonActiveState())
		{
			if (ent_ref_.EntityIns.IsState(MainEntity.State.Damage))
			{
				wakeup_timer_.Update(Util.update_frame);

				if (wakeup_timer_.is_zero)
				{
					ent_ref_.EntityIns.SetState(MainEntity.State.Stand1, true);

					ChangeState(State.Wakeup);
				}
			}

			return;
		}

		// Wakeup keeps forcing Stand1 until the animator plays the stand0 clip, then clears it,
		// rearms the countdown and heads home through AttackEnd.
		if (state_ == State.Wakeup)
		{
			if (ent_anim_)
			{
				ent_ref_.EntityIns.SetState(MainEntity.State.Stand1, true);	// 強制的に立ち状態にする
					
				if (ent_anim_.GetCurrentAnimHash() == MainEntityAnimation.stand0_anim_hash_)
				{
					ChangeState(State.AttackEnd);	// 攻撃後の戻り状態へ遷移
					ent_ref_.EntityIns.SetState(MainEntity.State.Stand1, false);
					wakeup_timer_.Restart();
				}
				return;
			}
		}

		if (MainGameScene.CharaMng.PlayerList.Count <= 0)
		{
			return;
		}

		PlayerPuck	puck = MainGameScene.CharaMng.GetPlayerPuck();
			
		if (puck)
		{
			ActionUpdate(puck);			
		}
	}
		
	private void	ActionUpdate(PlayerPuck puck)
	{
		Vector3	pos			= ent_ref_.EntityIns.Transform_.position;
		Vector3	vec			= puck.Transform_.position - pos;

		switch (state_)
		{
		case State.Stand:
            ent_ref_.EntityIns.SetState(MainEntity.State.LMove, false);
			ent_ref_.EntityIns.SetState(MainEntity.State.RMove, false);
			ent_ref_.EntityIns.SetState(MainEntity.State.Stand1, true);
				
			// 攻撃状態へ移行？
			if (vec.z < 0.0f && vec.z > - attack_dist_ && vec.x < 0.5f && vec.x > - 0.5f)
			{
				ChangeState(State.Attack);
			}	// 追従状態へ移行？
			else if (vec.z < 0.0f && vec.z > - view_dist_)
			{
				ChangeState(State.Move);
			}
			break;
		case State.Move:
			// 攻撃状態へ移行？
			if (vec.z < 0.0f && vec.z > - attack_dist_ && vec.x < 0.5f && vec.x > - 0.5f)
			{
				ChangeState(State.Attack);
			}// 追従状態を継続する？
			else if (vec.z < 0.0f && vec.z > - view_dist_)
			{
				// The step toward the puck keeps only its x, clamped to move_dist_x_ either side
				// of this component's position; e.g. with limit 5 and anchor x 0, a step landing
				// at 5.08 is set back to 5.
				pos	+= vec.normalized * homing_spd_;

				float	dif_x	= pos.x - transform_.position.x;
				float	dif_z	= pos.z - transform_.position.z;

				pos.z	= transform_.position.z;	// z位置は動かさない
				if (dif_z > 0.0f)
				{	// も少し壁側に埋まる
					dif_z	= 0.0f;
                }

				// 横移動を制限
				if (dif_x > move_dist_x_)
				{
					pos.x	= transform_.position.x + move_dist_x_;
				}
				else if (dif_x < - move_dist_x_)
				{
					pos.x	= transform_.position.x - move_dist_x_;
				}

				ent_ref_.EntityIns.Transform_.position	= pos;

				// A drop of more than 0.002 m from last frame's offset plays LMove, a rise plays
				// RMove, and anything smaller plays Stand1.
				float	old_dif_x	= old_move_x_ - dif_x;
				if (old_dif_x > 0.002f)
				{
                    ent_ref_.EntityIns.SetState(MainEntity.State.LMove, true);
				}
				else if (old_dif_x < - 0.002f)
				{
					ent_ref_.EntityIns.SetState(MainEntity.State.RMove, true);
				}
				else
				{
					ent_ref_.EntityIns.SetState(MainEntity.State.Stand1, true);
				}

				old_move_x_	= dif_x;
			}
			else
			{	// 停止状態へ移行
				ChangeState(State.Stand);
			}	
			break;
		case State.Attack:
			{
				// Closes on attack_target_ at attack_spd_ per frame and snaps onto it once it is
				// within one step, e.g. speed 0.5 with 0.3 m left.
				Vector3	dif				= attack_target_ - pos;
				float	dif_sqr_length	= dif.sqrMagnitude;
					
				if (dif_sqr_length <= attack_spd_ * attack_spd_)
				{
					ent_ref_.EntityIns.Transform_.position	= attack_target_;
					ChangeState(State.AttackEnd);	// 攻撃終了状態へ移行
				}
				else
				{
					dif.Normalize();
					ent_rigid_body_.MovePosition(pos + dif * attack_spd_ * Time.timeScale);
				}
			}
			break;
		case State.AttackEnd:
			{
				Vector3	dif				= attack_start_pos_ - pos;
				float	dif_sqr_length	= dif.sqrMagnitude;
				// The trip home runs at a fifth of attack speed, 0.1 m per frame for 0.5, and
				// faces by the x sign of the way home.
				float	spd1			= attack_spd_ * 0.2f;
					
				if (dif_sqr_length <= spd1 * spd1)
				{
					ent_ref_.EntityIns.Transform_.position	= attack_start_pos_;
					ChangeState(State.Stand);	// 停止状態へ移行
				}
				else
				{
					dif.Normalize();
					ent_rigid_body_.MovePosition(pos + dif * spd1 * Time.timeScale);

					if (dif.x > 0.002f)
					{
						ent_ref_.EntityIns.SetState(MainEntity.State.LMove, true);
					}
					else if (dif.x < - 0.002f)
					{
						ent_ref_.EntityIns.SetState(MainEntity.State.RMove, true);
					}
					else
					{
						ent_ref_.EntityIns.SetState(MainEntity.State.Stand1, true);
					}	
				}
			}
			break;
		}
	}

	private	void	ChangeState(State state)
	{
		state_	= state;
			
		switch (state)
		{
		case State.Wakeup:
			break;
		case State.Attack:	// 攻撃移行処理時アクションしているパックの位置を保存する
			if (MainGameScene.CharaMng.PlayerList.Count >= 0)
			{
				PlayerPuck	puck	= MainGameScene.CharaMng.GetPlayerPuck();

				if (puck)
				{
					// The target keeps the mallet's own x, so the lunge runs only along z toward
					// where the puck was on entering Attack. The current position becomes the
					// point AttackEnd returns to.
					attack_target_		= puck.Transform_.position;
					attack_target_.x	= ent_ref_.EntityIns.Transform_.position.x;
					attack_start_pos_	= ent_ref_.EntityIns.Transform_.position;
				}
			}
			break;
		case State.Stand:
			ent_ref_.EntityIns.SetState(MainEntity.State.LMove, false);
			ent_ref_.EntityIns.SetState(MainEntity.State.RMove, false);
			ent_ref_.EntityIns.SetState(MainEntity.State.Stand1, true);
			break;
		default:
			break;
		}
	}
		
	private	void	ChangeStateEvent(MainEntity.State state, bool enable)
	{
		// Entering Damage restarts the wakeup countdown, which Update advances while the entity is
		// damaged.
		if (enable && state == MainEntity.State.Damage)
		{//	ダメージを受けた
			wakeup_timer_.Restart();
			ent_ref_.EntityIns.SetState(MainEntity.State.Stand1, false);
		}
	}
}
}
