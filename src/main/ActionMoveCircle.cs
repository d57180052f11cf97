/*
 * Moves an entity around an ellipse centred on this component's position. The angle advances by
 * move_angle_ degrees per frame, scaled by time scale, and CalcLocalPosition maps it to x = sin
 * times move_dist_x_ and z = cos times move_dist_z_. Initialize places the entity at init_angle_
 * and sets its facing by the sign of the speed. While the entity is in a hit state the angle
 * stops, and the facing is set again on recovery.
 */
using System;
using UnityEngine;
using Parse;

namespace app.main
{
public class ActionMoveCircle : Action
{
	private	float	now_angle_;
	private	bool	is_act_stopped_;
		
	[Tooltip("初期配置角度（0~360）")]
	[SerializeField] float	init_angle_;
	[Tooltip("移動距離（ｍ）、円のサイズx")]
	[SerializeField] float	move_dist_x_	= 1.0f;
	[Tooltip("移動距離（ｍ）、円のサイズz")]
	[SerializeField] float	move_dist_z_	= 1.0f;
	[Tooltip("移動速度（角度/フレーム）")]
	[SerializeField] float	move_angle_		= 1.0f;
	[Tooltip("折り返し時の待機時間（フレーム）")]
	[SerializeField] private Timer stop_timer_ = new Timer(0.0f, 1.0f);
		
	public float	MoveAngle
	{
		set { move_angle_	= value; }
		get { return move_angle_; }
	}
		
	public float	NowAngle
	{
		set { now_angle_	= value; }
		get { return now_angle_; }
	}
		
	/// <summary>
	/// 初期化
	/// </summary>
	public override void	AwakeAbs()
	{
		now_angle_		= init_angle_;
	}
		
	/// <summary>
	/// 初期化
	/// </summary>
	public override void	Initialize()
	{
		// 編集時配置された地点に設定
		ent_ref_.EntityIns.Transform_.position	= CalcInitPosition();

		// 回転方向に応じて向きを決める
		if (move_angle_ > 0.0f)
		{
			ent_ref_.EntityIns.SetState(MainEntity.State.RMove, true);
		}
		else
		{
			ent_ref_.EntityIns.SetState(MainEntity.State.LMove, true);
		}

		now_angle_		= init_angle_;	// 再計算を考慮する必要がある
	}
		
	/// <summary>
	/// 初期化
	/// </summary>
	public void ResetParam(float init_angle, float move_dist_x, float move_dist_z, float move_angle)
	{
		init_angle_	= init_angle;
		move_dist_x_= move_dist_x;
		move_dist_z_= move_dist_z;
		move_angle_	= move_angle;
		now_angle_	= init_angle_;
	}

	public void	Update()
	{
        // Nothing moves until the parent wave, if there is one, has finished awakening.
        if ((ent_ref_.ParentWave && !ent_ref_.ParentWave.is_end_awake_) || !ent_ref_.EntityIns)
		{
			return;
		}
			
		// 移動が停止している状態なら移動状態をオフにして１フレーム何もしない
		if (ent_ref_.EntityIns.IsState(MainEntity.State.HitStateMask))
		{
			is_act_stopped_	= true;
			return;
		}
			
		// 状態復帰時スピンの移動モーション修正
		if (is_act_stopped_)
		{
			// 回転方向に応じて向きを決める
			if (move_angle_ > 0.0f)
			{
				ent_ref_.EntityIns.SetState(MainEntity.State.RMove, true);
			}
			else
			{
				ent_ref_.EntityIns.SetState(MainEntity.State.LMove, true);
			}

			is_act_stopped_	= false;
		}

		Move();
	}
		
	public void	Move()
	{
		// 角度を更新
		now_angle_	+= move_angle_ * Time.timeScale;
			
		ent_ref_.EntityIns.Transform_.position	= CalcPosition(now_angle_);
	}

	private	void	UpdateMoveMotion()
	{
	}
		
	public Vector3	CalcInitPosition()
	{
		return transform.position + CalcInitLocalPosition();
	}
		
	public Vector3	CalcInitLocalPosition()
	{
		return CalcLocalPosition(init_angle_);
	}
		
	public Vector3	CalcPosition(float angle)
	{
		return transform.position + CalcLocalPosition(angle);
	}
		
	/// <summary>
	/// Angle 0 lies at +z; e.g. angle 90 with move_dist_x_ 2 gives local (2, 0, 0), so a positive
	/// move_angle_ runs from +z toward +x.
	/// </summary>
	public Vector3	CalcLocalPosition(float angle)
	{
		Vector3	vec	= Vector3.zero;
			
		vec.x	= Mathf.Sin(angle * Mathf.Deg2Rad) * move_dist_x_;
		vec.z	= Mathf.Cos(angle * Mathf.Deg2Rad) * move_dist_z_;

		return vec;
	}
}
}
