/*
 * Moves an entity back and forth along a straight line at move_angle_ degrees and move_spd_ per
 * frame. LateUpdate either counts down stop_timer_ during a turn wait or calls Move. Move steps
 * the position and tracks signed travel in moved_dist_; past a limit it snaps to the line's end,
 * reverses, and raises move_end_event_, then wait_end_event_ once the wait ends. move_start_event_
 * fires on each leg's first step, and UpdateEntityState picks Stand1, LMove or RMove.
 */
using System;
using UnityEngine;
using Parse;

namespace app.main
{
public class ActionMoveLine : Action
{
	public delegate void MoveEndEvent();
	public delegate void WaitEndEvent();
	public delegate void	MoveStartEvent();
	public event		MoveStartEvent		move_start_event_;
	public event		MoveEndEvent		move_end_event_;
	public event		WaitEndEvent		wait_end_event_;
	private enum InitPositionType
	{
		Center,		//!< 中央
		DistMin,	//!< End
		DistMax,	//!< Start
	}
		
	private enum InitState
	{
		Move,		//!< 移動
		Wait,		//!< 待機
	}

	/// <summary>
	/// Signed travel that grows with move_spd_, whose sign flips at each turn; it is not reset at a
	/// turn.
	/// </summary>
	private float				moved_dist_		= 0.0f;		// 累積移動距離
	private Vector3				move_spd_vec_	= Vector3.zero;		// 移動スピードベクトル（正規化されている）
	private MainEntity			target_entity_;
	private	Transform			ent_transform_;				// エンティティのトランスフォーム
	private	bool				move_start_;

	[Tooltip("移動方向,０～３６０度")]
	[SerializeField] float	move_angle_		= 90.0f;
	[Tooltip("移動距離（ｍ）")]
	[SerializeField] float	move_dist_		= 1.0f;
	[Tooltip("移動速度（ｍ/フレーム）")]
	[SerializeField] float	move_spd_		= 0.01f;
	[Tooltip("移動初期位置")]
	[SerializeField] InitPositionType	init_pos_type_;
	[Tooltip("折り返し時の待機時間（フレーム）")]
	[SerializeField] public Timer stop_timer_ = new Timer(0.0f, 1.0f);
	[Tooltip("最初に待機から始まる？")]
	[SerializeField] InitState			init_state_	= InitState.Move;
		
	public float	MoveAngle
	{
		set { move_angle_	= value; }
		get { return move_angle_; }
	}
		
	/// <summary>有効状態プロパティ</summary>
	public	bool	is_enable_	{ set; get; }
		
	/// <summary>移動スピードベクトルのプロパティ</summary>
	public	Vector3	MoveSpeed
	{
		set { move_spd_vec_	= value; }
		get { return move_spd_vec_; }
	}
		
	/// <summary>Awake（構築時）処理</summary>
	public override void	AwakeAbs()
	{
	}
		
	/// <summary>初期化</summary>
	public override void Initialize()
	{
		// 座標初期化
		ent_ref_.EntityIns.transform.localPosition	= Vector3.zero;
		is_enable_	= true;
			
		if (init_state_ == InitState.Move)
		{
			stop_timer_.End();
		}
		else
		{
			stop_timer_.Restart();
		}
			
		target_entity_		= ent_ref_.EntityIns;
		target_entity_.change_state_event_	+= this.EntityChangeStateEvent;
		moved_dist_			= 0.0f;
		ent_transform_		= ent_ref_.EntityIns.GetComponent<Transform>();

		switch (init_pos_type_)
		{
		case InitPositionType.Center:
			break;
		case InitPositionType.DistMin:
			// The 0.01 keeps the start just inside the limit, so the first step is not taken for
			// a turn.
			moved_dist_	= - move_dist_ + 0.01f;
			break;
		case InitPositionType.DistMax:
			// DistMax counts down from the top with a negative speed, so the entity leaves the
			// origin against move_angle_.
			moved_dist_	= move_dist_ - 0.01f;
			move_spd_	*= -1.0f;
			break;
		}

		RecalcMoveSpeed();
		UpdateEntityState();
	}

	/// <summary>移動速度計算</summary>
	void RecalcMoveSpeed()
	{
		// Angle 0 points along +z and 90 along +x; e.g. 90 degrees at 0.01 gives (0.01, 0, 0),
		// negated when DistMax has flipped move_spd_.
		move_spd_vec_.x	= Mathf.Sin(move_angle_ * Mathf.Deg2Rad);
		move_spd_vec_.y	= 0.0f;
		move_spd_vec_.z	= Mathf.Cos(move_angle_ * Mathf.Deg2Rad);
		move_spd_vec_	*= move_spd_;
	}
		
	/// <summary>エンティティ状態を更新</summary>
	public	void	UpdateEntityState()
	{
		Vector3	vec	= move_spd_vec_.normalized;
		float	radian	= Mathf.Atan2(vec.x, vec.z);
			
		// Waiting shows Stand1. Otherwise an x of 0.0001 or less plays LMove and a larger x plays
		// RMove, so a pure z line plays LMove.
		if (!stop_timer_.is_zero)
		{
			target_entity_.SetState(MainEntity.State.Stand1, true);
			target_entity_.SetState(MainEntity.State.LMove, false);
			target_entity_.SetState(MainEntity.State.RMove, false);
		}
		else if (move_spd_vec_.x <= 0.0001f || (radian > 6.18318558f && radian < - 6.18318558f))
		{
			target_entity_.SetState(MainEntity.State.Stand1, false);
			target_entity_.SetState(MainEntity.State.RMove, false);
			target_entity_.SetState(MainEntity.State.LMove, true);
		}
		else if (move_spd_vec_.x >= 0.0f || (radian < 0.1f && radian > - 0.1f))
		{
			target_entity_.SetState(MainEntity.State.LMove, false);
			target_entity_.SetState(MainEntity.State.Stand1, false);
			target_entity_.SetState(MainEntity.State.RMove, true);
		}
	}
		
	/// <summary>遅延更新</summary>
	public void LateUpdate()
	{
		if (!is_enable_)
			return;
		// die状態か？脱走状態か？
		if (target_entity_.IsState(MainEntity.State.EndDeathMask))
		{
			return;
		}
		// 待機状態か？
		if (!stop_timer_.is_zero)
		{
			stop_timer_.Update(1.0f);

			// 待機が完了したら
			if (stop_timer_.is_zero)
			{
				UpdateEntityState();

				if (wait_end_event_ != null)
				{
                    wait_end_event_();	// 折り返しイベント
				}
			}
		}
		else
		{	// 移動中
			Move();
		}
	}
		
	/// <summary>移動処理</summary>
	private void Move()
	{
		// スケールを大幅に下げているのもに九響が発生する問題の解消の為の処置
		if (Time.timeScale <= 0.0f)
			return;
			
		// 移動
		ent_transform_.position	= ent_transform_.position + move_spd_vec_;
		moved_dist_				+= move_spd_;

		if (!move_start_)
		{	// 移動開始イベント
			if (move_start_event_ != null)
			{
				move_start_event_();
			}
			move_start_				= true;
		}

		// どっちかの移動が完了した（最大値に到達）
		if (moved_dist_ > move_dist_ || moved_dist_ < - move_dist_)
		{
			// 移動方向等を修正し、最大値移動量を０にする
			float	src_move_dist	= move_dist_;
				
			if (init_pos_type_ == InitPositionType.DistMin)
			{	// 始点から中間に移動中
				if (moved_dist_ > move_dist_)
				{	// 始点から終点まで一回分移動した
					src_move_dist	*= 2.0f;
				}
				else
				{	// 最初の中間移動が完了
					src_move_dist	= 0.0f;
				}
			}
			else if (init_pos_type_ == InitPositionType.DistMax)
			{	// 終点から中間に移動中
				if (moved_dist_ > move_dist_)
				{	// 終点に到達した
					src_move_dist	= 0.0f;
				}
				else
				{	// 始点から終点まで一回分移動した
					src_move_dist	*= 2.0f;
				}
			}
				
			ent_ref_.EntityIns.Transform_.localPosition	= move_spd_vec_.normalized * src_move_dist;
				
			move_spd_vec_			*= -1.0f;
			move_spd_				*= -1.0f;

			// 移動完了イベント
			if (move_end_event_ != null)
			{	
				move_end_event_();
			}
			move_start_				= false;

			// 待機が０フレームではない？
			if (stop_timer_.time_max != 0.0f)
			{
				stop_timer_.Restart();
			}
			else
			{
				UpdateEntityState();

				// 待機完了イベント
				if (wait_end_event_ != null)
				{	// 折り返しイベント
					wait_end_event_();
				}
			}
		}
	}
		
	/// <summary>エンティティのステートをコールバックで受け取る</summary>
	private void EntityChangeStateEvent(MainEntity.State state, bool enabled)
	{
		// Leaving Damage reapplies the facing for the current leg.
		if (state == MainEntity.State.Damage && !enabled)
		{	// 奇跡を折り返し動作の移動モーション込みでやり直す
			UpdateEntityState();
		}
	}

}
}
