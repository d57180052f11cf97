/*
 * Sets up an enemy the same way as ActionBirdC, without the hip-drop timer. It finds
 * ActionMoveLine and ActionHide beside it, disables both, forces a cycle and first action that
 * match which of them exist, and subscribes its handlers to their events and to the entity's state
 * changes. Update only stops the loop sound on escape or death, and waits for the parent wave when
 * sync_action_ is set. The subscribed handlers and EnableInitAction contain no statements, so
 * after Initialize both components stay disabled unless something else enables them.
 */
using UnityEngine;

namespace app.main
{
	public class ActionBirdCb : Action 
	{
        private ActionMoveLine	act_move_line_;
        private ActionHide		act_hide_;
        private MainEntityAnimation anim_;
        private Enemy enemy_;
        
        /// <summary>
        /// Nothing in this class assigns loop_se_ because ActMoveMoveStartEvent has no statements,
        /// so StopLoopSE finds it null and returns.
        /// </summary>
        private SoundManager.SEInfo loop_se_;

        [Tooltip("出現時飛んでるか降りてるか")]
        [SerializeField]
        private InitState init_state_;
        
        [SerializeField]
        [Tooltip("アクションのサイクル")]
        private ActionCycle act_cycle_;
        
        /// <summary>
        /// EnableInitAction does not clear this flag here. So once the wave has finished awakening,
        /// Update calls EnableInitAction on every frame.
        /// </summary>
        [SerializeField]
        [Tooltip("全ての敵の出現が完了したら動き始める")]
        private bool sync_action_;
        
        [SerializeField]
        [Tooltip("初期のモーション")]
        private FirstActiveAction first_action_ = FirstActiveAction.Fly;
        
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

            // Both components are disabled here, and nothing in this class turns them back on.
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
                
                // Same fallback as ActionBirdC: a lone mover forces MoveOnly and Move, a lone
                // ActionHide forces FlyingOnly and Fly, and an explicit None first action is kept.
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

            // With no action component at all, the first action becomes None.
            if(!act_hide_ && !act_move_line_)
            {
                first_action_ = FirstActiveAction.None;
            }

            // Sets the Animator integer UniqueState to 1 through MainEntityAnimation.
            anim_.SetInteger(br_hash_,1);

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
            // anim_ is assigned only in Initialize, so Update does nothing before Initialize has
            // run.
            if(!anim_)
            {
                return;
            }

            if( ent_ref_.EntityIns.IsEscapeState() || ent_ref_.EntityIns.IsDeathState() )
            {
                StopLoopSE();
                return;
            }
            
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
        }

        private void EnableInitAction()
        {
        }

        //移動後の待機時間が終了
        public void ActMoveWaitEndEvent()
        {
        }

        // 移動し始める
        public void ActMoveMoveStartEvent()
        {
        }

        //移動終了
        public void ActMoveMoveEndEvent()
        {
        }

        //隠れ終了
        public void ActHideEndEvent()
        {
        }

        //隠れ待機終了
        public void ActWaitEndEvent()
        {
        }

        //ステートが変化したとき
        public void ChangeState(MainEntity.State state,bool enable)
        {
        }
    }
}
