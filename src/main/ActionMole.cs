/*
 * Turns the line-move and hide actions on the same object into mole animations. Initialize
 * subscribes to their events and maps move start, move end, wait end and hide end onto the
 * entity's Stand1 and Unique1 states plus a looping move sound. With sync_action_ set, both
 * actions stay disabled until the parent wave reports is_end_awake_. Update also pushes Unique1
 * once, when the animator is first in a stand clip, and stops the sound on escape or death;
 * OnDestroy stops it too.
 */
using UnityEngine;

namespace app.main
{
public class ActionMole : Action
{
	private ActionMoveLine	act_move_line_	= null;			// ライン移動アクション
	private ActionHide		act_hide_		= null;			// 隠れ状態アクション
	private MainEntityAnimation	anim_;
	private Enemy			enemy_;
	/// <summary>
	/// Makes the one-off Unique1 push in Update happen only once after each Initialize.
	/// </summary>
	private bool			init_unique_mot_	= false;
	private SoundManager.SEInfo		loop_se_;
		
	[Tooltip("全ての敵の出現が完了したら動き始める")]
	[SerializeField] bool	sync_action_	= false;
			
	public override void	AwakeAbs()
	{}
		
	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize()
	{
		enemy_					= ent_ref_.EntityIns.GetComponent<Enemy>();
		anim_					= ent_ref_.EntityIns.GetComponent<MainEntityAnimation>();
		init_unique_mot_		= false;
		act_move_line_			= GetComponent<ActionMoveLine>();
		act_hide_				= GetComponent<ActionHide>();

		// Disabling here and re-enabling in Update holds the mole still until the whole wave has
		// finished appearing.
		if (sync_action_)
		{
			if (act_move_line_)
			{
				act_move_line_.enabled	= false;
			}
			if (act_hide_)
			{
				act_hide_.enabled		= false;
			}
		}

		if (act_move_line_)
		{
			// モグラの動作用のイベント
			act_move_line_.move_end_event_	+= this.ActMoveMoveEndEvent;
			act_move_line_.move_start_event_	+= this.ActMoveMoveStartEvent;
			act_move_line_.wait_end_event_	+= this.ActMoveWaitEndEvent;
		}
        if (act_hide_)
        {
            // モグらの動作用のイベント
            act_hide_.hide_end_event_ += this.ActHideHideEndEvent;
            act_hide_.wait_end_event_ += this.ActHideWaitEndEvent;
        }
        ent_ref_.EntityIns.change_state_event_	+= this.ChangeState;
	}

    public void OnDestroy()
	{
		StopLoopSE();
	}

	/// <summary>
	/// Clearing loop_se_ after stopping makes later calls do nothing, since Update calls this every
	/// frame while escaping or dead.
	/// </summary>
	private void	StopLoopSE()
	{
		if (loop_se_ != null)
		{
			SoundManager.StopSE(loop_se_);
			loop_se_	= null;
		}
	}
		
	private void	Update()
	{
		if (!anim_)
		{
			return;
		}
			
		if (ent_ref_.EntityIns.IsEscapeState() || ent_ref_.EntityIns.IsDeathState())
		{
			StopLoopSE();
			return;
		}

		if (sync_action_)
		{
			if (ent_ref_.ParentWave && ent_ref_.ParentWave.is_end_awake_)
			{
				if (act_move_line_ && !act_move_line_.enabled)
				{
					act_move_line_.enabled	= true;
				}
				if (act_hide_ && !act_hide_.enabled)
				{
					act_hide_.enabled	= true;
				}
			}
			else
			{
				return;
			}
		}

		// ライン移動のアクションで移動状態Ｕｎｉｑｕｅ１のフレームまで進める
		if (act_move_line_ && !init_unique_mot_)
		{
			int	current_hash	= anim_.GetCurrentAnimHash();

			if (current_hash == MainEntityAnimation.stand0_anim_hash_ || current_hash == MainEntityAnimation.stand1_anim_hash_ ||
				current_hash == MainEntityAnimation.stand2_anim_hash_)
			{
				enemy_.entity_.SetState(MainEntity.State.Unique1, true);
				init_unique_mot_	= true;
			}
		}

		// 潜る起動をしばらく起きているモグラに設定
		if (act_hide_ && !init_unique_mot_ && act_hide_.reverse_)
		{
			int	current_hash	= anim_.GetCurrentAnimHash();

			if (current_hash == MainEntityAnimation.stand0_anim_hash_ || current_hash == MainEntityAnimation.stand1_anim_hash_ ||
				current_hash == MainEntityAnimation.stand2_anim_hash_)
			{
				enemy_.entity_.SetState(MainEntity.State.Unique1, true);
                init_unique_mot_ = true;
			}
		}
	}
		
	public void		ActMoveWaitEndEvent()
	{
		enemy_.entity_.SetState(MainEntity.State.Unique1, true);	// モグラの顔出し状態へ
	}
		
	public void		ActMoveMoveStartEvent()
	{
        if(MainGameScene.IsStopGame() == true) return;
        // The handle is kept so move end, escape, death or destroy can stop this looping sound;
        // nothing plays while the game is stopped.
        loop_se_	= SoundManager.PlaySE(SEDef.Tag.SE_MOGURAMOVE_LP, true);
	}
		
	public void		ActMoveMoveEndEvent()
	{
        enemy_.entity_.SetState(MainEntity.State.Stand1, true);
		StopLoopSE();
	}
		
	/// <summary>隠れ処理での待機終了イベント</summary>
	public void		ActHideWaitEndEvent()
	{
		// 立ち状態へ
		enemy_.entity_.SetState(MainEntity.State.Stand1, false);
		enemy_.entity_.SetState(MainEntity.State.Unique1, true);
	}

	/// <summary>隠れ処理での隠れるときのイベント</summary>
	public void		ActHideHideEndEvent()
	{
		enemy_.entity_.SetState(MainEntity.State.Unique1, false);
		enemy_.entity_.SetState(MainEntity.State.Stand1, true);
	}
		
	/// <summary>状態が変化したときのイベント</summary>
	public void		ChangeState(MainEntity.State state, bool enable)
	{
		// Escape start drops the mole back to Stand1 only when a hide action exists.
		if (state == MainEntity.State.EscapeStart && act_hide_)
		{	// 脱走開始で引き下げられる状態ならこちらの状態もスタンド状態に変更する
			enemy_.entity_.SetState(MainEntity.State.Unique1, false);
			enemy_.entity_.SetState(MainEntity.State.Stand1, true);
		}
	}
}
}
