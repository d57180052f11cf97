/*
 * Runs an enemy's action cycle by turning two sibling components on and off: ActionMoveLine, which
 * moves it, and ActionHide, which runs alternating wait and hide timers. It also sets Unique and
 * Stand states on the entity. Initialize disables both components, picks a fallback cycle from
 * which of them exist, and subscribes to their end events and to the entity's state-change event.
 * EnableInitAction enables the first component, either when the Awake state ends or from Update
 * once the parent wave finishes awakening. After that, each end event sets a Unique state, and
 * ChangeState hands control to the next component when that state is switched off. A separate
 * hip-drop timer replaces Unique2 with Unique3 after Unique2 has been held long enough.
 */
using UnityEngine;

namespace app.main
{
	public class ActionBirdC : Action 
	{
        private ActionMoveLine	act_move_line_;
        private ActionHide		act_hide_;
        private MainEntityAnimation anim_;
        private Enemy enemy_;
        
        /// <summary>
        /// Handle of the looping sound started when a move begins. It is null when nothing is
        /// playing, which StopLoopSE relies on so repeated stops do nothing.
        /// </summary>
        private SoundManager.SEInfo loop_se_;

        [Tooltip("出現時飛んでるか降りてるか")]
        [SerializeField]
        private InitState init_state_;
        
        /// <summary>
        /// Set in the inspector, but Initialize overrides it with MoveOnly or FlyingOnly when only
        /// one of the two action components is present.
        /// </summary>
        [Tooltip("アクションのサイクル")]
        [SerializeField]
        private ActionCycle act_cycle_;
        
        /// <summary>
        /// When true, the first action waits for the parent wave's is_end_awake_ flag instead of
        /// the Awake state ending. EnableInitAction clears it once it has chosen a component.
        /// </summary>
        [SerializeField]
        [Tooltip("全ての敵の出現が完了したら動き始める")]
        private bool sync_action_;
        
        /// <summary>
        /// Picks the component EnableInitAction enables first in the Clockwise, Mountain and Vally
        /// cycles. Initialize forces it to match a lone component, or to None when neither exists,
        /// but an explicit None is always kept.
        /// </summary>
        [SerializeField]
        [Tooltip("初期のモーション")]
        private FirstActiveAction first_action_ = FirstActiveAction.Fly;
        
        /// <summary>
        /// Counts only while Unique2 is set. Setting time_max to 0 turns off the hip drop in both
        /// Update and ChangeState.
        /// </summary>
        [SerializeField]
        [Tooltip("birdCb用、ヒップドロップ発生までの秒数")]
        private Timer hipdrop_timer_ = new Timer(120,1f);
        
		public enum InitState
		{
			Stand,
			Fly,
		}

        public enum ActionCycle
        {
            FlyingOnly,
            MoveOnly,
            Clockwise,
            Mountain,
            Vally,
        }

        public enum FirstActiveAction
        {
            Move,
            Fly,
            None,
        }

        /// <summary>
        /// Hash of the Animator integer parameter that Initialize sets to 1.
        /// </summary>
        public static readonly int br_hash_ = Animator.StringToHash("UniqueState");

		public override void AwakeAbs()
		{
		}

        public override void Initialize()
        {
            enemy_ = ent_ref_.EntityIns.GetComponent<Enemy>();
            anim_ = ent_ref_.EntityIns.GetComponent<MainEntityAnimation>();

            act_move_line_	= GetComponent<ActionMoveLine>();
            act_hide_		= GetComponent<ActionHide>();

            // Both components start disabled so nothing runs until EnableInitAction decides which
            // one goes first.
            if(act_move_line_)
            {
                act_move_line_.enabled = false;
            }

            if(act_hide_)
            {
                act_hide_.enabled = false;
            }

            if(act_move_line_)
            {
                act_move_line_.move_end_event_ += ActMoveMoveEndEvent;
                act_move_line_.move_start_event_ += ActMoveMoveStartEvent;
                act_move_line_.wait_end_event_ += ActMoveWaitEndEvent;
                
                // With only ActionMoveLine present, the move-only cycle is forced. A first action
                // of None stays None, so the enemy can still start idle.
                if(!act_hide_)
                {
                    act_cycle_ = ActionCycle.MoveOnly;
                    
                    if(first_action_!=FirstActiveAction.None)
                    {
                        first_action_ = FirstActiveAction.Move;
                    }
                }
            }
            
            if(act_hide_)
            {
                act_hide_.hide_end_event_ += ActHideEndEvent;
                act_hide_.wait_end_event_ += ActWaitEndEvent;
                
                if(!act_move_line_)
                {
                    act_cycle_ = ActionCycle.FlyingOnly;
                    
                    if(first_action_!=FirstActiveAction.None)
                    {
                        first_action_ = FirstActiveAction.Fly;
                    }
                }
            }

            // With neither component present, nothing can be enabled, so the first action becomes
            // None.
            if(!act_hide_ && !act_move_line_)
            {
                first_action_ = FirstActiveAction.None;
            }

            hipdrop_timer_.Restart();

            anim_.SetInteger(br_hash_,1);

            // From here on every entity state change reaches ChangeState, and ChangeState drives
            // the rest of the cycle.
            ent_ref_.EntityIns.change_state_event_ += ChangeState;
        }

        public void OnDestroy()
        {
            StopLoopSE();
        }

        private void StopLoopSE()
        {
            if( loop_se_!=null )
            {
                SoundManager.StopSE(loop_se_);
                loop_se_ = null;
            }
        }

        private void Update()
        {
            // anim_ is set only in Initialize, so this skips frames before Initialize has run.
            if(!anim_)
            {
                return;
            }

            // An escaping or dying enemy stops its loop sound and does no further work this frame.
            if( ent_ref_.EntityIns.IsEscapeState() || ent_ref_.EntityIns.IsDeathState() )
            {
                StopLoopSE();
                return;
            }
            
            // EnableInitAction clears sync_action_ only when the Awake state is already off.
            // Otherwise it returns early and this block tries again on the next frame.
            if(sync_action_)
            {
                if(ent_ref_.ParentWave && ent_ref_.ParentWave.is_end_awake_)
                {
                    EnableInitAction();
                }
                else
                {
                    return;
                }
            }

            // The timer counts by Util.update_frame only while Unique2 is set. When it reaches
            // zero, Unique2 is swapped for Unique3 and the timer restarts for the next hold.
            if(hipdrop_timer_.time_max!=0 && enemy_.entity_.IsState( MainEntity.State.Unique2 ))
            {
                hipdrop_timer_.Update( Util.update_frame );

                if(hipdrop_timer_.is_zero)
                {
                    enemy_.entity_.SetState(MainEntity.State.Unique2,false);
                    enemy_.entity_.SetState(MainEntity.State.Unique3,true);
                    hipdrop_timer_.Restart();
                }
            }
        }

        private void EnableInitAction()
        {
            // While Awake is still set, the choice is deferred; ChangeState calls back in when
            // Awake turns off.
            if(enemy_.entity_.IsState(MainEntity.State.Awake))
            {
                return;
            }

            // FlyingOnly enables only ActionHide and MoveOnly only ActionMoveLine. The three mixed
            // cycles follow first_action_, and None leaves both components off.
            switch(act_cycle_)
            {
                case ActionCycle.FlyingOnly:
                    if(act_move_line_)
                    {
                        act_move_line_.enabled = false;
                    }
                    if(act_hide_)
                    {
                        act_hide_.enabled = true;
                    }
                    break;
                case ActionCycle.MoveOnly:
                    if(act_move_line_)
                    {
                        act_move_line_.enabled = true;
                    }
                    if(act_hide_)
                    {
                        act_hide_.enabled = false;
                    }
                    break;
                case ActionCycle.Clockwise:
                case ActionCycle.Mountain:
                case ActionCycle.Vally:
                    if(first_action_==FirstActiveAction.Fly)
                    {
                        if(act_move_line_)
                        {
                            act_move_line_.enabled = false;
                        }
                        if(act_hide_)
                        {
                            act_hide_.enabled = true;
                        }
                    }
                    else if(first_action_==FirstActiveAction.Move)
                    {
                        if(act_move_line_)
                        {
                            act_move_line_.enabled = true;
                        }
                        if(act_hide_)
                        {
                            act_hide_.enabled = false;
                        }
                    }
                    else if(first_action_==FirstActiveAction.None)
                    {
                        if(act_move_line_)
                        {
                            act_move_line_.enabled = false;
                        }
                        if(act_hide_)
                        {
                            act_hide_.enabled = false;
                        }
                    }
                    break;
            }

            sync_action_ = false;
        }

        //移動後の待機時間が終了
        public void ActMoveWaitEndEvent()
        {
            // Only the Mountain and Vally cycles react to the end of a post-move wait, by clearing
            // both the left and right move states.
            switch(act_cycle_)
            {
                case ActionCycle.FlyingOnly:		break;
                case ActionCycle.MoveOnly:			break;
                case ActionCycle.Clockwise:			break;
                case ActionCycle.Mountain:
                case ActionCycle.Vally:
                    enemy_.entity_.SetState(MainEntity.State.LMove,false);
                    enemy_.entity_.SetState(MainEntity.State.RMove,false);
                    break;
            }
        }

        // 移動し始める
        public void ActMoveMoveStartEvent()
        {
            if( MainGameScene.IsStopGame() )
            {
                return;
            }

            // The handle is kept so a move end, OnDestroy, escape or death can stop the loop. No
            // sound starts while the game is stopped.
            loop_se_ = SoundManager.PlaySE(SEDef.Tag.SE_MOGURAMOVE_LP,true);
        }

        //移動終了
        public void ActMoveMoveEndEvent()
        {
            // In the mixed cycles, a finished move disables the mover and hands over to a Unique
            // state: Clockwise sets Unique1 and Unique2, Mountain only Unique2, Vally only
            // Unique1. act_move_line_ is used without a check because this handler is subscribed
            // only when it exists.
            switch(act_cycle_)
            {
                case  ActionCycle.FlyingOnly:
                    break;
                    
                case  ActionCycle.MoveOnly:
                    break;
                    
                case  ActionCycle.Clockwise:
                    act_move_line_.enabled = false;
                    enemy_.entity_.SetState(MainEntity.State.Stand1,false);
                    enemy_.entity_.SetState(MainEntity.State.Unique1,true);
                    enemy_.entity_.SetState(MainEntity.State.Unique2,true);
                    break;
                    
                case  ActionCycle.Mountain:
                    act_move_line_.enabled = false;
                    enemy_.entity_.SetState(MainEntity.State.Stand1,false);
                    enemy_.entity_.SetState(MainEntity.State.Unique2,true);
                    break;
                    
                case  ActionCycle.Vally:
                    act_move_line_.enabled = false;
                    enemy_.entity_.SetState(MainEntity.State.Stand1,false);
                    enemy_.entity_.SetState(MainEntity.State.Unique1,true);
                    break;
            }

            // The move loop sound ends with every move, whatever the cycle.
            StopLoopSE();
        }

        //隠れ終了
        public void ActHideEndEvent()
        {
            // Initialize keeps Clockwise, Mountain and Vally only when both components exist, so
            // act_move_line_ is non-null in those cases. Clockwise goes straight back to moving;
            // the others take a Unique2 pose.
            switch(act_cycle_)
            {
                case ActionCycle.FlyingOnly:
                case ActionCycle.Mountain:
                    enemy_.entity_.SetState(MainEntity.State.Stand1,false);
                    enemy_.entity_.SetState(MainEntity.State.Unique2,true);
                    break;
                    
                case ActionCycle.Clockwise:
                    act_move_line_.enabled = true;
                    break;
                    
                case ActionCycle.Vally:
                    enemy_.entity_.SetState(MainEntity.State.Stand1,false);
                    enemy_.entity_.SetState(MainEntity.State.Unique2,true);
                    act_move_line_.enabled = false;
                    break;
            }

            // ActionHide is disabled after either of its events. ChangeState re-enables it when a
            // Unique state turns off.
            act_hide_.enabled = false;
       }

        //隠れ待機終了
        public void ActWaitEndEvent()
        {
            // When a wait ends, FlyingOnly and Mountain set Unique1 and keep the mover off, Vally
            // sets Unique1, and Clockwise switches straight to moving.
            switch(act_cycle_)
            {
                case ActionCycle.FlyingOnly:
                case ActionCycle.Mountain:
                    enemy_.entity_.SetState(MainEntity.State.Stand1,false);
                    enemy_.entity_.SetState(MainEntity.State.Unique1,true);
                    if(act_move_line_)
                    {
                        act_move_line_.enabled = false;
                    }
                    break;
                    
                case ActionCycle.Clockwise:
                    act_move_line_.enabled = true;
                    break;
                    
                case ActionCycle.Vally:
                    enemy_.entity_.SetState(MainEntity.State.Stand1,false);
                    enemy_.entity_.SetState(MainEntity.State.Unique1,true);
                    break;
            }

            act_hide_.enabled = false;
        }

        //ステートが変化したとき
        public void ChangeState(MainEntity.State state,bool enable)
        {
            //脱走中
            if(state == MainEntity.State.EscapeStart && act_hide_)
            {
                // When escape starts with ActionHide present, a Unique1 pose is reset to Stand1.
                // There is no return here, so the checks below still run for the same change.
                enemy_.entity_.SetState(MainEntity.State.Unique1,false);
                enemy_.entity_.SetState(MainEntity.State.Stand1,true);
            }

            // 初期行動決定
            if(state == MainEntity.State.Awake && enable == false && sync_action_ == false )
            {
                // Awake ending starts the first action unless sync_action_ leaves that to Update.
                // The return keeps this change out of the Unique handling below.
                EnableInitAction();
                return;
            }

            //唯一のヒップドロップ用
            if(hipdrop_timer_.time_max!=0 && state == MainEntity.State.Unique2 && enable == false)
            {
                // With the hip-drop timer configured, Unique2 turning off always leads to Unique3
                // with both components held off. So the Vally-on-Unique2 case below is reached
                // only when time_max is 0.
                if(act_hide_)
                {
                    act_hide_.enabled = false;
                }
                if(act_move_line_)
                {
                    act_move_line_.enabled = false;
                }
                enemy_.entity_.SetState(MainEntity.State.Unique3,true);
                return;
            }

            // Example of the Mountain cycle: a wait ends and sets Unique1. When Unique1 turns off,
            // this block starts the mover. The move end sets Unique2, Unique2 turning off sets
            // Unique3, and Unique3 turning off re-enables ActionHide.
            if(state == MainEntity.State.Unique1 || state == MainEntity.State.Unique2 || state == MainEntity.State.Unique3)
            {
                if(enable == false)
                {
                    // Vally resumes moving after Unique2 or Unique3, and Mountain after Unique1.
                    // Both components exist in these cycles, and UpdateEntityState is called as
                    // soon as the mover is enabled. Every other Unique end goes back to
                    // ActionHide.
                    if(((state == MainEntity.State.Unique2 || state == MainEntity.State.Unique3) && ( act_cycle_ == ActionCycle.Vally )) ||
                        ((state == MainEntity.State.Unique1) && ( act_cycle_ == ActionCycle.Mountain )))
                    {
                        act_move_line_.enabled = true;
                        act_hide_.enabled = false;
                        act_move_line_.UpdateEntityState();
                    }
                    else
                    {
                        if(act_hide_)
                        {
                            act_hide_.enabled = true;
                        }
                    }

                    // The unique1 and unique2 animation triggers are removed whenever any of the
                    // three Unique states ends.
                    anim_.RemoveTrigger (MainEntityAnimation.unique1_hash_);
                    anim_.RemoveTrigger (MainEntityAnimation.unique2_hash_);
                }
            }
        }
    }
}
