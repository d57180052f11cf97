/*
 * Connects a MainEntity's state flags to its Animator in both directions. Awake subscribes to the
 * entity's level-change and state-change events. ChangeState turns each enabled state into an
 * Animator trigger, or resets the trigger when the state is disabled. FixedUpdate polls
 * CheckState, which reads the base-layer state and turns entity flags off once the Animator has
 * left the animation expected for that flag and entity level. After any ChangeState call, the
 * changed_state_ flag makes the next FixedUpdate skip CheckState. The static hash fields are
 * precomputed parameter hashes and full-path state hashes, used to compare against
 * AnimatorStateInfo.fullPathHash.
 */
using UnityEngine;

namespace app.main
{
	/// <summary>
	/// アニメーションに関するコンポーネントを制御するスクリプト.
	/// </summary>
	[RequireComponent( typeof(MainEntity) )]
	public class MainEntityAnimation : MonoBehaviour {
		// 毎フレームアニメーションの状態を確認するビットフラグ.
		private const uint check_states_ = 544669782u;
		// ハッシュ値.
		/// <summary>ダメージトリガー.</summary>
		public static readonly int damage_hash_ = Animator.StringToHash( "DamageTrigger" );
		/// <summary>死亡トリガー.</summary>
		public static readonly int death_hash_ = Animator.StringToHash( "DeathTrigger" );
		/// <summary>左移動トリガー.</summary>
		public static readonly int lmove_hash_ = Animator.StringToHash( "LeftMoveTrigger" );
		/// <summary>右移動トリガー.</summary>
		public static readonly int rmove_hash_ = Animator.StringToHash( "RightMoveTrigger" );
		/// <summary>移動トリガー.</summary>
		public static readonly int move_hash_ = Animator.StringToHash( "MoveTrigger" );
		/// <summary>Stand1トリガー.</summary>
		public static readonly int stand1_hash_ = Animator.StringToHash( "Stand1Trigger" );
		/// <summary>Stand2トリガー.</summary>
		public static readonly int stand2_hash_ = Animator.StringToHash( "Stand2Trigger" );
		/// <summary>Stand3トリガー.</summary>
		public static readonly int stand3_hash_ = Animator.StringToHash( "Stand3Trigger" );
		/// <summary>脱出トリガー.</summary>
		public static readonly int escape_hash_ = Animator.StringToHash( "EscapeTrigger" );
		/// <summary>無敵トリガー.</summary>
		public static readonly int invincible_hash_ = Animator.StringToHash( "InvincibleTrigger" );
		/// <summary>破壊トリガー.</summary>
		public static readonly int break_hash_ = Animator.StringToHash( "BreakTrigger" );
		/// <summary>Unique1トリガー.</summary>
		public static readonly int unique1_hash_ = Animator.StringToHash( "Unique1Trigger" );
		/// <summary>Unique2トリガー.</summary>
		public static readonly int unique2_hash_ = Animator.StringToHash( "Unique2Trigger" );
		/// <summary>Unique3トリガー.</summary>
		public static readonly int unique3_hash_ = Animator.StringToHash( "Unique3Trigger" );
		/// <summary>Jump1トリガー.</summary>
		public static readonly int jump1_hash_ = Animator.StringToHash( "Jump1Trigger" );
		/// <summary>Jump2トリガー.</summary>
		public static readonly int jump2_hash_ = Animator.StringToHash( "Jump2Trigger" );
		/// <summary>ゲットトリガー.</summary>
		public static readonly int catch_hash_ = Animator.StringToHash( "CatchTrigger" );
		/// <summary>勝利トリガー.</summary>
		public static readonly int victory_hash_ = Animator.StringToHash( "VictoryTrigger" );
		/// <summary>敗北トリガー.</summary>
		public static readonly int failed_hash_ = Animator.StringToHash( "ResultTrigger" );
		/// <summary>ボーナストリガー.</summary>
		public static readonly int bonus_result_hash_ = Animator.StringToHash( "BonusResultTrigger" );
		/// <summary>リザルトレベル.</summary>
		public static readonly int entity_level_hash_ = Animator.StringToHash( "EntityLevel" );
		/// <summary>復活トリガー.</summary>
		public static readonly int return_hash_ = Animator.StringToHash( "ReturnTrigger" );
		/// <summary>巨大化開始トリガー.</summary>
		public static readonly int giant_start_hash_ = Animator.StringToHash( "GiantStartTrigger" );
		/// <summary>巨大化終了トリガー.</summary>
		public static readonly int giant_end_hash_ = Animator.StringToHash( "GiantEndTrigger" );
		/// <summary>救助トリガー.</summary>
		public static readonly int saved_hash_ = Animator.StringToHash( "SavedTrigger" );
		/// <summary>人質トリガー.</summary>
		public static readonly int hostage_hash_ = Animator.StringToHash( "HostageTrigger" );
		
		// Animator CurrentAnimation Hash.
		/// <summary>スタンド0のハッシュ値.</summary>
		public static readonly int stand0_anim_hash_ = Animator.StringToHash( "Base Layer.stand st00" );
		/// <summary>スタンド1のハッシュ値.</summary>
		public static readonly int stand1_anim_hash_ = Animator.StringToHash( "Base Layer.stand st10" );
		/// <summary>スタンド2のハッシュ値.</summary>
		public static readonly int stand2_anim_hash_ = Animator.StringToHash( "Base Layer.stand st20" );
		/// <summary>死亡のハッシュ値.</summary>
		public static readonly int death_anim_hash_ = Animator.StringToHash( "Base Layer.death dm02" );
		/// <summary>出現0のハッシュ値.</summary>
		public static readonly int birth0_anim_hash_ = Animator.StringToHash( "Base Layer.birth br00" );
		/// <summary>出現1のハッシュ値.</summary>
		public static readonly int birth1_anim_hash_ = Animator.StringToHash( "Base Layer.birth br10" );
		/// <summary>出現2のハッシュ値.</summary>
		public static readonly int birth2_anim_hash_ = Animator.StringToHash( "Base Layer.birth br20" );
		/// <summary>脱出0のハッシュ値.</summary>
		public static readonly int escape0_anim_hash_ = Animator.StringToHash( "Base Layer.escape es01" );
		/// <summary>脱出1のハッシュ値.</summary>
		public static readonly int escape1_anim_hash_ = Animator.StringToHash( "Base Layer.escape es11" );
		/// <summary>脱出2のハッシュ値.</summary>
		public static readonly int escape2_anim_hash_ = Animator.StringToHash( "Base Layer.escape es21" );
		/// <summary>ダメージのハッシュ値.</summary>
		public static readonly int damage_anim_hash_ = Animator.StringToHash( "Base Layer.damage dm00" );
		/// <summary>破壊1のハッシュ値.</summary>
		public static readonly int break1_anim_hash_ = Animator.StringToHash( "Base Layer.break dm11" );
		/// <summary>破壊2のハッシュ値.</summary>
		public static readonly int break2_anim_hash_ = Animator.StringToHash( "Base Layer.break dm21" );
		/// <summary>ダミーのハッシュ値.</summary>
		public static readonly int dummy_anim_hash_   = Animator.StringToHash( "Base Layer.dummy" );
		/// <summary>ジャンプ1のハッシュ値.</summary>
		public static readonly int jump1_anim_hash_   = Animator.StringToHash( "Base Layer.anim_jp00" );
		/// <summary>ジャンプ2のハッシュ値.</summary>
		public static readonly int jump2_anim_hash_   = Animator.StringToHash( "Base Layer.anim_jp01" );
		/// <summary>ジャンプ2_2のハッシュ値.</summary>
		public static readonly int jump2_1_anim_hash_ = Animator.StringToHash( "Base Layer.anim_jp01_1" );
		/// <summary>ユニーク00のハッシュ値.</summary>
		public static readonly int unique00_anim_hash_ = Animator.StringToHash( "Base Layer.unique sp00" );
		/// <summary>ユニーク10のハッシュ値.</summary>
		public static readonly int unique10_anim_hash_ = Animator.StringToHash( "Base Layer.unique sp10" );
		/// <summary>ユニーク20のハッシュ値.</summary>
		public static readonly int unique20_anim_hash_ = Animator.StringToHash( "Base Layer.unique sp20" );
		/// <summary>ユニーク01のハッシュ値.</summary>
		public static readonly int unique01_anim_hash_ = Animator.StringToHash( "Base Layer.unique sp01" );
		/// <summary>ユニーク11のハッシュ値.</summary>
		public static readonly int unique11_anim_hash_ = Animator.StringToHash( "Base Layer.unique sp11" );
		/// <summary>ユニーク21のハッシュ値.</summary>
		public static readonly int unique21_anim_hash_ = Animator.StringToHash( "Base Layer.unique sp21" );
		/// <summary>ユニーク02のハッシュ値.</summary>
		public static readonly int unique02_anim_hash_ = Animator.StringToHash( "Base Layer.unique sp02" );
		/// <summary>ユニーク12のハッシュ値.</summary>
		public static readonly int unique12_anim_hash_ = Animator.StringToHash( "Base Layer.unique sp12" );
		/// <summary>ユニーク22のハッシュ値.</summary>
		public static readonly int unique22_anim_hash_ = Animator.StringToHash( "Base Layer.unique sp22" );
		/// <summary>人質解放ハッシュ値.</summary>
		public static readonly int saved_anim_hash_    = Animator.StringToHash( "Base Layer.saved sp40" );
		/// <summary>移動00ハッシュ値.</summary>
		public static readonly int move00_anim_hash_    = Animator.StringToHash( "Base Layer.move mv00" );
		/// <summary>移動10ハッシュ値.</summary>
		public static readonly int move10_anim_hash_    = Animator.StringToHash( "Base Layer.move mv10" );
		/// <summary>移動01ハッシュ値.</summary>
		public static readonly int move01_anim_hash_    = Animator.StringToHash( "Base Layer.move mv01" );
		/// <summary>移動11ハッシュ値.</summary>
		public static readonly int move11_anim_hash_    = Animator.StringToHash( "Base Layer.move mv11" );
		
		
		// Member Variables.
		// 制御を持つエンティティ.
		private MainEntity entity_ = null;
		// アニメーターコンポーネント.
		private Animator anim_ = null;
		// 現在のアクティブなアニメーションの状態.
		private AnimatorStateInfo anim_state_;
		// 状態が切り替わったかどうか.
		private bool changed_state_ = false;
		// 再生速度.
		private float mot_speed_ = 1.0f;
		// 自身で状態管理を行うフラグ.
		[SerializeField]
		private bool new_state_manage_ = false;
		
		/// <summary>
		/// Queries the Animator fresh rather than using the cached anim_state_. The result can be
		/// compared directly with the *_anim_hash_ fields above.
		/// </summary>
		public int GetCurrentAnimHash()
		{
			return anim_.GetCurrentAnimatorStateInfo(0).fullPathHash;
		}
		
		/// <summary>
		/// Sets the mot speed.
		/// </summary>
		/// <param name="mot_speed">Mot_speed.</param>
		public void SetMotSpeed( float mot_speed )
		{
			// The value is kept in mot_speed_ and also applied to the Animator at once. Later
			// ChangeState cases for EscapeStart and Escape overwrite anim_.speed directly.
			mot_speed_ = mot_speed;
			anim_.speed = mot_speed_;
		}

		#region ActionTiming
		/// <summary>
		/// Listeners are invoked from CheckState each time a Jump1 or Jump2 flag is turned off
		/// because the Animator left the jump animation.
		/// </summary>
		public delegate void JumpEndEvent();
		public event JumpEndEvent jump_end_event_;
		#endregion

		/// <summary>
		/// Caches both components and subscribes to the entity's events. RequireComponent
		/// guarantees only MainEntity, so anim_ is null if no Animator is present; ChangeState
		/// returns early in that case.
		/// </summary>
		private void Awake() {
			entity_ = GetComponent<MainEntity>();
			anim_   = GetComponent<Animator>();
			entity_.change_entity_level_event_ += ChangeEntityLevel;
			entity_.change_state_event_ += ChangeState;
			// Resets the playback speed and the skip flag, so polling starts from a known state on
			// every Awake.
			mot_speed_ = 1.0f;
			changed_state_ = false;
		}
		
		private void Start()
		{
			// Awake has already run, so ChangeState and ChangeEntityLevel are subscribed before
			// this first state is set. The Awake flag is then kept alive by CheckState while the
			// dummy or birth animation plays.
			entity_.SetState( MainEntity.State.Awake, true );
		}
		
		/// <summary>
		/// アニメーションイベントを追加.
		/// </summary>
		private void AddAnimEvent()
		{
			float clip_num = anim_.runtimeAnimatorController.animationClips.Length;
			for( int i = 0; i < clip_num; ++i )
			{
				AnimationClip clip = anim_.runtimeAnimatorController.animationClips[i];
				AnimationEvent evt = new AnimationEvent();
				evt.functionName = "EndAnimationEvent";
				evt.time = clip.length;
				evt.objectReferenceParameter = clip;
				clip.AddEvent( evt );
				
				evt = new AnimationEvent();
				evt.functionName = "StartAnimationEvent";
				evt.time = 0.0f;
				evt.objectReferenceParameter = clip;
				clip.AddEvent( evt );
			}
		}
		
		/// <summary>
		/// アニメーションの開始時に呼ばれるイベント.
		/// </summary>
		/// <param name="clip_obj">Clip object.</param>
		public void StartAnimationEvent( Object clip_obj )
		{
			// Unity calls these by function name from animation events whose object parameter is
			// the clip. Each refreshes the shared anim_state_ snapshot and logs the clip name.
			AnimationClip clip = (AnimationClip)clip_obj;
			anim_state_ = anim_.GetCurrentAnimatorStateInfo( 0 );
			Util.Log( gameObject.name + ", start:" + clip.name );
		}
		
		/// <summary>
		/// アニメーションの終了時に呼ばれるイベント.
		/// </summary>
		/// <param name="clip_obj">Clip object.</param>
		public void EndAnimationEvent( Object clip_obj )
		{
			// Same as StartAnimationEvent, but logs the clip as ending.
			AnimationClip clip = (AnimationClip)clip_obj;
			anim_state_ = anim_.GetCurrentAnimatorStateInfo( 0 );
			Util.Log( gameObject.name + ", end:" + clip.name );
		}
		
		/// <summary>
		/// Polling runs on physics steps. When new_state_manage_ is set in the Inspector, this
		/// component never clears flags itself.
		/// </summary>
		private void FixedUpdate() {
			if( new_state_manage_ ) return;
			// Skips exactly one step after ChangeState. This gives the Animator time to act on a
			// newly set trigger before CheckState compares the current state; otherwise a flag set
			// this step could be cleared against the old animation.
			if( changed_state_ ) {
				changed_state_ = false;
				return;
			}
			CheckState();
		}
		
		/// <summary>
		/// 状態再確認.
		/// </summary>
		private void CheckState()
		{
			// The whole check is gated on check_states_ through entity_.IsState. All flag clearing
			// below happens only when that call returns true.
			if( !entity_.IsState( check_states_ ) )
				return;
			
			// One snapshot of layer 0 is taken here and shared by every test below, so all
			// decisions in one call see the same Animator state.
			anim_state_ = anim_.GetCurrentAnimatorStateInfo( 0 );
			// DeathAnim is set by ChangeState's Death case together with Play. It stays on only
			// while the Animator is still in the death state.
			if( entity_.IsState( MainEntity.State.DeathAnim ) 
				&& anim_state_.fullPathHash != death_anim_hash_ )
			{
				entity_.SetState( MainEntity.State.DeathAnim, false );
			}
			
			// While the dummy state plays, Awake is kept. Otherwise it is cleared once the current
			// state is not the birth state for the entity level. Example: level 1 and the current
			// state is "stand st10", so the state is not dummy and not birth1, and Awake is
			// cleared. For a level outside 0–2, no branch matches and Awake is never cleared here.
			if( entity_.IsState( MainEntity.State.Awake )
				&& anim_state_.fullPathHash != dummy_anim_hash_ ) {
				if( (entity_.entity_level_ == 0 
					&& anim_state_.fullPathHash != birth0_anim_hash_) ||
					(entity_.entity_level_ == 1 
					&& anim_state_.fullPathHash != birth1_anim_hash_) ||
					(entity_.entity_level_ == 2 
					&& anim_state_.fullPathHash != birth2_anim_hash_))
				{
					entity_.SetState( MainEntity.State.Awake, false );
				}
			}
			
			// Only levels 0 and 1 are checked: level 0 expects "break dm11" and level 1 expects
			// "break dm21". At any other level the Break flag is left unchanged here.
			if( entity_.IsState( MainEntity.State.Break ) )
			{
				if( (entity_.entity_level_ == 0 
					&& anim_state_.fullPathHash != break1_anim_hash_) ||
					(entity_.entity_level_ == 1 
					 && anim_state_.fullPathHash != break2_anim_hash_))
				{
					entity_.SetState( MainEntity.State.Break, false );
				}
			}
			
			// Damage has one animation for all levels. The flag lasts until the Animator moves out
			// of "damage dm00".
			if( entity_.IsState( MainEntity.State.Damage )
				&& anim_state_.fullPathHash != damage_anim_hash_ )
			{
				entity_.SetState( MainEntity.State.Damage, false );
			}
			
			// Leaving "anim_jp00" both clears Jump1 and notifies jump listeners. Listeners
			// therefore learn of the end up to one physics step late.
			if( entity_.IsState( MainEntity.State.Jump1 )
				&& anim_state_.fullPathHash != jump1_anim_hash_ )
			{
				entity_.SetState( MainEntity.State.Jump1, false );
				if( jump_end_event_ != null ) {
					jump_end_event_();
				}
			}
			
			// Jump2 counts as still running in either "anim_jp01" or "anim_jp01_1". If ChangeState
			// refused the Jump2 trigger (normalizedTime at or below 0.2), the Animator is not in
			// either state, so the flag is cleared and jump_end_event_ fires on the next check.
			if( ( entity_.IsState( MainEntity.State.Jump2 ) 
				&& anim_state_.fullPathHash != jump2_anim_hash_
				&& anim_state_.fullPathHash != jump2_1_anim_hash_ ) )
			{
				entity_.SetState( MainEntity.State.Jump2, false );
				if( jump_end_event_ != null ) {
					jump_end_event_();
				}
			}
			
			// Escape works the other way from the checks above. It waits until normalizedTime
			// passes 1.0 while the Animator is still in the escape state for the level, then swaps
			// Escape for EscapeEnd. If the Animator has already left that state, or the level is
			// outside 0–2, Escape stays set.
			if( entity_.IsState( MainEntity.State.Escape ) &&
				anim_state_.normalizedTime > 1.0f ) {
				if( (entity_.entity_level_ == 0 
					&& anim_state_.fullPathHash == escape0_anim_hash_) ||
					(entity_.entity_level_ == 1 
					&& anim_state_.fullPathHash == escape1_anim_hash_) ||
					(entity_.entity_level_ == 2 
					&& anim_state_.fullPathHash == escape2_anim_hash_))
				{
					entity_.SetState( MainEntity.State.Escape, false );
					entity_.SetState( MainEntity.State.EscapeEnd, true );
				}
			}

			// The Unique states map to "unique spLN", where L is the entity level and N is 0, 1 or
			// 2 for Unique1, Unique2 and Unique3. Example: Unique2 at level 2 expects "unique
			// sp21". Each flag is cleared as soon as the current state differs from that hash; at
			// other levels it is not cleared here.
			if( entity_.IsState( MainEntity.State.Unique1 ) )
			{
				if( (entity_.entity_level_ == 0 
					&& anim_state_.fullPathHash != unique00_anim_hash_) ||
					(entity_.entity_level_ == 1 
					 && anim_state_.fullPathHash != unique10_anim_hash_) ||
					(entity_.entity_level_ == 2 
					 && anim_state_.fullPathHash != unique20_anim_hash_) )
				{
					entity_.SetState( MainEntity.State.Unique1, false );
				}
			}
			
			if( entity_.IsState( MainEntity.State.Unique2 ) )
			{
				if( (entity_.entity_level_ == 0 
					&& anim_state_.fullPathHash != unique01_anim_hash_) ||
					(entity_.entity_level_ == 1 
					 && anim_state_.fullPathHash != unique11_anim_hash_) ||
					(entity_.entity_level_ == 2 
					 && anim_state_.fullPathHash != unique21_anim_hash_) )
				{
					entity_.SetState( MainEntity.State.Unique2, false );
				}
			}
			
			if( entity_.IsState( MainEntity.State.Unique3 ) )
			{
				if( (entity_.entity_level_ == 0 
					&& anim_state_.fullPathHash != unique02_anim_hash_) ||
					(entity_.entity_level_ == 1 
					 && anim_state_.fullPathHash != unique12_anim_hash_) ||
					(entity_.entity_level_ == 2 
					 && anim_state_.fullPathHash != unique22_anim_hash_) )
				{
					entity_.SetState( MainEntity.State.Unique3, false );
				}
			}
			
			// Saved is cleared only once the "saved sp40" state has played at least one full cycle
			// (normalizedTime ≥ 1). It is not cleared if the Animator is in any other state.
			if( entity_.IsState( MainEntity.State.Saved ) &&
				anim_state_.fullPathHash == saved_anim_hash_ &&
				anim_state_.normalizedTime >= 1.0f )
			{
				entity_.SetState( MainEntity.State.Saved, false );
			}
		}
	
		/// <summary>
		/// 状態が変更された際に呼ばれる関数.
		/// </summary>
		/// <param name="state">State.</param>
		/// <param name="enabled">If set to <c>true</c> enabled.</param>
		public void ChangeState( MainEntity.State state, bool enabled ) {
			// With no Animator, the state change is ignored and changed_state_ is left unchanged,
			// so polling is not delayed either.
			if( anim_ == null )
				return;
			
			if( enabled ) {
				switch( state ) {
					case MainEntity.State.Damage:
						anim_.SetTrigger( damage_hash_ );
						break;
					case MainEntity.State.Break:
						anim_.SetTrigger( break_hash_ );
						break;
					case MainEntity.State.Death:
						// The death trigger is set only if the controller has a "death dm02" state
						// on layer 0. Play also jumps straight there, and DeathAnim marks it so
						// CheckState can clear the mark once the state is left.
						if( anim_.HasState( 0, death_anim_hash_ ) ) {
							anim_.SetTrigger( death_hash_ );
							anim_.Play( death_anim_hash_ );
							entity_.SetState( MainEntity.State.DeathAnim, true );
						}
						break;
					// EscapeStart doubles playback speed. Escape then sets it back to 1.0 before
					// firing the escape trigger.
					case MainEntity.State.EscapeStart:
						anim_.speed = 2.0f;
						break;
					case MainEntity.State.Escape:
						anim_.speed = 1.0f;
						anim_.SetTrigger( escape_hash_ );
						break;
					// Invincible is accepted but changes nothing on the Animator. Its hash field
					// is never used in this switch.
					case MainEntity.State.Invincible:
						break;
					case MainEntity.State.LMove:
						anim_.SetTrigger( lmove_hash_ );
						break;
					case MainEntity.State.RMove:
						anim_.SetTrigger( rmove_hash_ );
						break;
					case MainEntity.State.Move:
						anim_.SetTrigger( move_hash_ );
						break;
					case MainEntity.State.Stand1:
						anim_.SetTrigger( stand1_hash_ );
						break;
					case MainEntity.State.Stand2:
						anim_.SetTrigger( stand2_hash_ );
						break;
					case MainEntity.State.Stand3:
						anim_.SetTrigger( stand3_hash_ );
						break;
					case MainEntity.State.Jump1:
						anim_.SetTrigger( jump1_hash_ );
						break;
					case MainEntity.State.Jump2:
						// Refreshes the shared snapshot and lets the second jump trigger through
						// only after more than 20% of the current state has played. Example: at
						// normalizedTime 0.15 the request is dropped; at 0.3 the trigger is set.
						anim_state_ = anim_.GetCurrentAnimatorStateInfo( 0 );
						if( anim_state_.normalizedTime > 0.2f ) {
							anim_.SetTrigger( jump2_hash_ );
						}
						break;
					case MainEntity.State.Unique1:
						anim_.SetTrigger( unique1_hash_ );
						break;
					case MainEntity.State.Unique2:
						anim_.SetTrigger( unique2_hash_ );
						break;
					case MainEntity.State.Unique3:
						anim_.SetTrigger( unique3_hash_ );
						break;
					case MainEntity.State.Catch:
						anim_.SetTrigger( catch_hash_ );
						break;
					case MainEntity.State.Victory:
						anim_.SetTrigger( victory_hash_ );
						break;
					case MainEntity.State.Failed:
						anim_.SetTrigger( failed_hash_ );
						break;
					case MainEntity.State.Return:
						anim_.SetTrigger( return_hash_ );
						break;
					case MainEntity.State.BonusResult:
						anim_.SetTrigger( bonus_result_hash_ );
						break;
					case MainEntity.State.GiantGrowth:
						anim_.SetTrigger( giant_start_hash_ );
						break;
					case MainEntity.State.Saved:
						anim_.SetTrigger( saved_hash_ );
						break;
					case MainEntity.State.Hostage:
						anim_.SetTrigger( hostage_hash_ );
						break;
				}
			} else {
				// Disabling a state resets its trigger, so a trigger the Animator has not yet
				// consumed does not fire later. States without a case here leave their trigger as
				// it is.
				switch( state ) {
					case MainEntity.State.Stand1:
						anim_.ResetTrigger( stand1_hash_ );
						break;
					case MainEntity.State.Stand2:
						anim_.ResetTrigger( stand2_hash_ );
						break;
					case MainEntity.State.Stand3:
						anim_.ResetTrigger( stand3_hash_ );
						break;
					case MainEntity.State.Move:
						anim_.ResetTrigger( move_hash_ );
						break;
					case MainEntity.State.Catch:
						anim_.ResetTrigger( catch_hash_ );
						break;
					case MainEntity.State.Unique1:
						anim_.ResetTrigger( unique1_hash_ );
						break;
					case MainEntity.State.Unique2:
						anim_.ResetTrigger( unique2_hash_ );
						break;
					case MainEntity.State.Unique3:
						anim_.ResetTrigger( unique3_hash_ );
						break;
					// GiantGrowth is the only state whose disable sets a trigger instead of
					// resetting one: ending growth fires the giant-end trigger.
					case MainEntity.State.GiantGrowth:
						anim_.SetTrigger( giant_end_hash_ );
						break;
					case MainEntity.State.LMove:
						anim_.ResetTrigger( lmove_hash_ );
						break;
					case MainEntity.State.RMove:
						anim_.ResetTrigger( rmove_hash_ );
						break;
					case MainEntity.State.Hostage:
						anim_.ResetTrigger( hostage_hash_ );
						break;
				}
			}
			// Marks the change so the next FixedUpdate skips CheckState, as explained there.
			changed_state_ = true;
		}
		
		/// <summary>
		/// アニメーショントリガーをオンにする.
		/// </summary>
		/// <param name="trigger">Trigger.</param>
		public void SetTrigger( int trigger )
		{
			// Takes a parameter hash such as the *_hash_ fields above, not a state name.
			anim_.SetTrigger( trigger );
		}
		
		/// <summary>
		/// アニメーショントリガーをオフにする.
		/// </summary>
		/// <param name="trigger">Trigger.</param>
		public void RemoveTrigger( int trigger )
		{
			// Clears a pending trigger set through SetTrigger or ChangeState so the Animator does
			// not consume it later.
			anim_.ResetTrigger( trigger );
		}
		
		/// <summary>
		/// Sets an Animator integer parameter by hash, for callers outside this component.
		/// </summary>
		public void SetInteger( int hash, int value ) {
			anim_.SetInteger( hash, value );
		}
		
		/// <summary>
		/// エンティティレベルが変わった時に呼ばれる.
		/// </summary>
		/// <param name="level">Level.</param>
		public void ChangeEntityLevel( int level ) {
			// Keeps the Animator's EntityLevel parameter equal to the new level. CheckState
			// chooses its expected level-specific states separately, from entity_.entity_level_.
			anim_.SetInteger( entity_level_hash_, level );
		}
	}
}
