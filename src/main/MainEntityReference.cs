/*
 * Spawns a child instance of the assigned MainEntity on Start, unless CheckSpawn returns false.
 * Initialize then lets the subclass configure the instance. Start offsets the instance randomly,
 * initializes Action components on the same object, and disables the collider for hostages. When
 * the instance reports its destruction, this object deactivates; re-enabling it after setup
 * destroys any old instance and spawns again.
 */
using UnityEngine;
using System;

namespace app.main
{
	/// <summary>
	/// ウェーブパラメータのエンティティ参照クラスの抽象クラス
	/// </summary>
	public abstract class MainEntityReference : MonoBehaviour
	{
		// エンティティ.
		[SerializeField]
		private MainEntity entity_ = null;
		// プロパティ.
		public MainEntity Entity {
			get { return entity_; }
			set { entity_ = value; }
		}
		
		// 実体化したエンティティ.
		private MainEntity entity_ins_ = null;
		
		public MainEntity EntityIns {
			get { return entity_ins_; }
		}
		
		// 親となるウェーブ.
		private MainWave parent_wave_ = null;
		
		public MainWave ParentWave {
			get { return parent_wave_; }
		}
		
		// 初期化関数.
		public abstract void Initialize();
		
		private Action[] actions_ = null;
		private bool initialized_ = false;
		private bool is_hostage_ = false;
		
		/// <summary>
		/// Sets the hostage.
		/// </summary>
		public void SetHostage()
		{
			is_hostage_ = true;
		}
		[SerializeField]
		[Tooltip("配置のブレ幅")]
		private Vector2 rand_pos_ = Vector2.zero;
		
		/// <summary>
		/// Unity calls OnEnable before the first Start, so the initialized_ guard limits respawning
		/// to later re-activations.
		/// </summary>
		private void OnEnable()
		{
			if( !initialized_ ) return;
			if( entity_ins_ != null )
				Destroy( entity_ins_.gameObject );
			
			Start();
		}
		
		private void Awake()
		{
			initialized_ = false;
			entity_ins_ = null;
			if( transform.parent )
				parent_wave_ = transform.parent.GetComponent<MainWave>();
		}
		
		private void Start()
		{
			if( entity_ == null )
			{
				Util.LogError( "参照を設定して下さい：" + name );
			}
			// A vetoed spawn deactivates the object with initialized_ still false, so re-enabling
			// it later does not call Start through OnEnable.
			if( !CheckSpawn() ) {
				gameObject.SetActive( false );
				return;
			}
			
			entity_ins_ = Instantiate( entity_ );
			if( entity_ins_ == null )
			{
				Util.LogError( "正常に読み込めませんでした：" + name );
			}
			entity_ins_.transform.SetParent( transform, false );
			Initialize();
			entity_ins_.destroy_event_ += EntityDestroyEvent;
			if( rand_pos_ != Vector2.zero ) {
				// Each axis moves by a random fraction from −0.5 to 0.5 of the range, in the
				// instance's own axes. Example: rand_pos_ (2, 4) gives an x offset within −1..1
				// and a z offset within −2..2.
				entity_ins_.transform.Translate( rand_pos_.x * UnityEngine.Random.Range( -0.5f, 0.5f ),
												 0.0f, 
												 rand_pos_.y * UnityEngine.Random.Range( -0.5f, 0.5f ) );
			}
			
			actions_ = GetComponents<Action>();
			if( actions_ != null ) {
				for( int i = 0; i < actions_.Length; i++ )
				{
					actions_[i].Initialize();
				}
			}
			// SetHostage has to run before Start for this to take effect, since the flag is read
			// only here.
			if( is_hostage_ ) {
				Collider col = entity_ins_.GetComponent<Collider>();
				if( col ) {
					col.enabled = false;
				}
			}
			
			initialized_ = true;
		}
		
		/// <summary>
		/// Deactivating this object means a later re-activation goes through OnEnable and spawns a
		/// new instance.
		/// </summary>
		private void EntityDestroyEvent( MainEntity entity )
		{
			gameObject.SetActive( false );
		}
		
		public virtual bool CheckSpawn() {
			return true;
		}
	}
}
