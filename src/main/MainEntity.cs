/*
 * Holds the state bit set and packed ID shared by players, enemies and gimmicks. SetState toggles
 * bits in state_ and raises change_state_event_, while IsState returns true when any bit of the
 * given mask is set. The ID packs a Kind in the upper 16 bits and a local ID in the lower 16. It
 * starts as INVALID_ID, so Start logs an error when SetID was never called.
 */
using UnityEngine;

namespace app.main
{
	public class MainEntity : MonoBehaviour
	{
		/// <summary>
		/// Each member is a single bit so that several states can hold at once. The uint base is
		/// needed for WindMove, which uses bit 31.
		/// </summary>
		public enum State : uint
		{
			Wait			= 0x00001,		// 待機
			Awake			= 0x00002,		// 起動
			Damage			= 0x00004,		// ダメージ
			Death			= 0x00008,		// 死亡
			DeathAnim		= 0x00010,		// 死亡アニメ中
			EscapeStart		= 0x00020,		// 脱出開始
			Escape			= 0x00040,		// 脱出
			EscapeEnd		= 0x00080,		// 脱出終了
			Invincible		= 0x00100,		// 無敵
			Move			= 0x00200,		// 移動中
			LMove			= 0x00400,		// 移動中(左が押されている)			
			RMove			= 0x01000,		// 移動中(右が押されている）
			Stand1			= 0x02000, 		// 停止系１
			Stand2			= 0x04000,		// 停止系２
			Stand3			= 0x08000, 		// 停止系３
			Break			= 0x10000,		// ブレイクライン超え
			Jump1			= 0x20000,		// ジャンプ状態１
			Jump2			= 0x40000,		// ジャンプ状態２
			GiantGrowth		= 0x80000,		// 巨大化
			Unique1			= 0x100000,		// エラーやリザルト中の移動処理などで使う
			Unique2			= 0x200000,		// それぞれの目的で使ってください
			Unique3			= 0x400000,
			Catch			= 0x800000,		// 捕獲された
			Hostage			= 0x1000000,	// 人質
			Victory			= 0x2000000,	// 勝利
			Failed			= 0x4000000,	// 失敗
			BonusResult		= 0x8000000,	// ボーナスリザルト
			Return			= 0x10000000,	// 復帰
			Saved			= 0x20000000,	// 救出
			ItemCatch		= 0x00800,		// caught by an item (the free bit between LMove and RMove)
			KnockbackDesignate	= 0x40000000,	// knockback given a direction
			WindMove		= 0x80000000,	// moved by the wind
			HitStateMask	= Damage | Death | DeathAnim,	// hit states, which stop the movement
			EndDeathMask	= Death | DeathAnim | EscapeStart | Escape | EscapeEnd,	// dead or escaping: the entity's end

		}

		public delegate void ChangeStateEvent( State state, bool enabled );

		public delegate void RevivalEvent( MainEntity entity );
		public delegate void DestroyEvent( MainEntity entity );
		
		public enum Kind
		{
			Field				= 0,
			Player,
			Enemy,
			Gimmick,
			Item,
			Max,
			None				= 0xFFFF,
		}

		public delegate void ChangeEntityLevelEvent( int level );

		public event ChangeStateEvent change_state_event_;
		public event ChangeEntityLevelEvent change_entity_level_event_;

		public event RevivalEvent revival_event_;
		public event DestroyEvent destroy_event_;
		
		public const uint KIND_MASK = 0xffff0000;
		public const int KIND_SHIFT = 16;
		public const uint LOCAL_MASK = 0x0000ffff;
		public const uint INVALID_ID = 0xFFFFFFFF;

		[SerializeField][Tooltip("倒した際に加算されるスコア")]
		private int[] score_point_ = new[]{ 0, 0, 0 };


		private uint	id_ = INVALID_ID;
		private Transform transform_ = null;
		private uint	state_ = 0;

		public int[] ScorePoint{
			get{ return score_point_; }
		}
		public Rigidbody rigid_body_{
			get; private set;
		}
		public Transform Transform_{
			get{
				return transform_;
			}
		}
		public int entity_level_{
			get; private set;
		}

		public void SetEntityLevel( int level ){
			entity_level_ = level;
			if( change_entity_level_event_ != null ){
				change_entity_level_event_( level );
			}
		}

		/// <summary>
		/// Besides lowering the level, sets Break and reports the new level to listeners.
		/// </summary>
		public void LevelDown(){
			entity_level_--;
			SetState( State.Break, true );
			if( change_entity_level_event_ != null ){
				change_entity_level_event_( entity_level_ );
			}
		}
		
		/// <summary>
		/// Tests for any overlap, not all: IsState(Death | DeathAnim) is true when either bit is
		/// set.
		/// </summary>
		public bool IsState( State state ){
			return ( state_ & (uint)state ) != 0 ;
		}
		public bool IsState( uint state ){
			return ( state_ & state ) != 0 ;
		}

		public bool IsNonActiveState(){ 
			return IsState( State.Awake | State.Damage | State.Death | State.DeathAnim | State.EscapeStart | State.Escape | State.EscapeEnd );
		}
		
		public bool IsDeathState(){
			return IsState( State.Death | State.DeathAnim );
		}

		public bool IsEscapeState(){
			return IsState( State.EscapeStart | State.Escape | State.EscapeEnd );
		}

		public bool IsJump(){
			return IsState( State.Jump1 | State.Jump2 );
		}

		/// <summary>
		/// The event fires on every call, even when the bit already had the requested value.
		/// </summary>
		public void SetState( State state, bool enable = true ){
			if( enable ){
				state_ |= (uint)state;
			}else{
				state_ &= ~(uint)state;
			}
			if( change_state_event_ != null ){
				change_state_event_( state, enable );
			}
		}

		public uint ID{
			get{ return id_; }
		}

		public void SetID( Kind kind, uint local_id ){
			id_ = CalcID( kind, local_id );
		}

		/// <summary>
		/// Shifts off the local bits. INVALID_ID gives 0xFFFF, which is Kind.None.
		/// </summary>
		public Kind GetKind(){
			return (Kind)(id_ >> KIND_SHIFT );
		}

		public uint GetLocalID(){
			return id_ & LOCAL_MASK;
		}

		public static Kind GetKind( int id ){
			return (Kind)(id >> KIND_SHIFT );
		}
		
		public static Kind GetKind( uint id ){
			return (Kind)(id >> KIND_SHIFT );
		}

		public static int GetKindInt( int id ){
			return id >> KIND_SHIFT ;
		}
		
		public static int GetKindInt( uint id ){
			return (int)(id >> KIND_SHIFT) ;
		}

		public static uint GetKindUInt( int id ){
			return (uint)(id >> KIND_SHIFT) ;
		}

		public static uint GetKindUInt( uint id ){
			return id >> KIND_SHIFT ;
		}
		
		public static int GetLocalID( int id ){
			return (int)(id & LOCAL_MASK);
		}

		public static int GetLocalID( uint id ){
			return (int)(id & LOCAL_MASK);
		}
		
		public bool IsID( Kind kind, uint local_id ){
			return this.GetKind() == kind && this.GetLocalID() == local_id;
		}

		void Awake(){
			state_ = 0;
			rigid_body_ = GetComponent< Rigidbody >();
			transform_ = GetComponent< Transform >();
		}
		
		// Use this for initialization
		void Start(){
			if( this.GetKind() == Kind.None ){
				Util.LogError( this.gameObject.name + "のIDが未設定です。初期化時に設定して下さい" );
			}
		}

		/// <summary>
		/// Clears every state bit at once without raising change_state_event_; only revival_event_
		/// fires.
		/// </summary>
		public void Revival(){
			state_ = 0;
			if( revival_event_ != null ){
				revival_event_( this );
			}
		}

		public void Destroy(){
			if( destroy_event_ != null ){
				destroy_event_( this );
			}
		}

		public void Jump(){
			SetState( State.Jump1, true );
		}

		public void Jump2(){
			SetState( State.Jump2, true );
		}
		
		/// <summary>
		/// For example, Player (1) with local ID 5 gives 0x00010005. local_id is ORed in unmasked,
		/// so a value above 0xFFFF would alter the kind bits.
		/// </summary>
		public static uint CalcID( Kind kind, uint local_id ){
			uint id = 0;
			id = (uint)kind << KIND_SHIFT;
			id |= local_id;
			return id;
		}
		
	}
}
