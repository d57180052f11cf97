/*
 * Tracks the player pucks, enemies and gimmicks of a play session and spawns the single player
 * puck. Initialize picks the player (at random when PlayableMax is configured) and loads its
 * model, and SpawnPuck then instantiates it under PlayerRoot. Each Add and Remove overload keeps
 * one typed list in step with chara_list_, which holds the entity of everything registered. The
 * bulk methods act on those lists or on the root objects at once, and Release destroys every
 * registered entity and empties every list. Update drives a tutorial trigger on stage 0 only.
 */
using UnityEngine;
using System.Collections.Generic;
using app.main;

namespace app
{
	public class CharaManager : MonoBehaviour
	{
		public enum SpawnType {
			Default		= 0,
			Return,
		};

		[SerializeField] GameObject enemy_root_ = null;
		[SerializeField] GameObject player_root_ = null;	
		[SerializeField] GameObject gimmick_root_ = null;
		[Tooltip("コインのリソース")]
		[SerializeField] GameObject coin_prefab_ = null;
		[SerializeField][Tooltip("豚貯金箱のリソース")]
		GameObject pig_prefab_ = null;

		/// <summary>
		/// These getters return the live lists, so a caller that adds to or removes from them
		/// changes this manager's state.
		/// </summary>
		public List< MainEntity > CharaList{
			get{ 
				return chara_list_;
			}
		}
		public List< PlayerPuck > PlayerList{
			get{ 
				return player_list_;
			}
		}
		public List< Enemy > EnemyList{
			get{ 
				return enemy_list_;
			}
		}
		public List< Enemy > ActiveEnemyList{
			get{ 
				return active_enemy_list_;
			}
		}
		
		
		public List< Gimmick > GimmickList{
			get{ 
				return gimmick_list_;
			}
		}
		public GameObject EnemyRoot{
			get{ 
				return enemy_root_;
			}
		}
		public GameObject PlayerRoot{
			get{ 
				return player_root_;
			}
		}
		public GameObject GimmickRoot{
			get{ 
				return gimmick_root_;
			}
		}
		public GameObject CoinPrefab {
			get {
				return coin_prefab_;
			}
		}
		public GameObject PigPrefab {
			get {
				return pig_prefab_;
			}
		}
		public GameObject PuckRes{
			get{ 
				return puck_res_;
			}
		}

		public PlayerPuck GetPlayerPuck(){
			return player_puck_;
		}

		public GameObject RescueResource{
			get{ 
				return rescue_resource_;
			}
		}

		/// <summary>
		/// Must run before SpawnPuck, because SpawnPuck instantiates puck_res_ for every player
		/// except puck_create.
		/// </summary>
		public void Initialize(){
			MainGameScene.UsePlayer = GameManager.GameParam.UsePlayer;
			MainGameScene.UseCharaCreateIndex = GameManager.GameParam.UseCharaCreateIndex;

			// PlayableMax means no player was chosen, so both a random player and a random
			// created-character index are drawn.
			if( MainGameScene.UsePlayer == PlayerID.PlayableMax ){
				MainGameScene.UsePlayer = GameManager.instance_.GetRandomPlayerId();
				MainGameScene.UseCharaCreateIndex = GameManager.instance_.GetRandomCreateCharaId();
			}

			// A puck_create player is built from created-character data in SpawnPuck, so no prefab
			// is loaded for it and puck_res_ keeps its previous value.
			if( MainGameScene.UsePlayer != PlayerID.puck_create ){
				string player_name = MainGameScene.UsePlayer.ToString();
				puck_res_ = ResourceManager.LoadMainEntity( "char/puck/" + player_name + "/" + player_name, MainEntity.CalcID( MainEntity.Kind.Player, (uint)MainGameScene.UsePlayer ), ResourceType.puck );
			}

			end_tutorial_ = false;
			death_tutorial_flag_ = false;
			return_tutorial_flag_ = false;
			PreloadResource();

		}
		private void PreloadResource(){
			// Each prefab is instantiated once and destroyed straight away; nothing is kept.
			GameObject go = Instantiate( coin_prefab_ ) as GameObject;
			Destroy( go );
			
			go = Instantiate( pig_prefab_ ) as GameObject;
			Destroy( go );
		}

		/// <summary>
		/// Destroys every registered entity. When its parent carries MainEntityReference, the
		/// parent object is destroyed instead so the wrapper goes too. rescue_resource_ is not
		/// reset here.
		/// </summary>
		public void Release(){
			chara_list_.RemoveAll( s => {
				if( s.transform.parent && s.transform.parent.GetComponent<MainEntityReference>() ){
					Destroy( s.transform.parent.gameObject );
				}else{
					Destroy( s.gameObject );
				}
				
				return true;
			});
			enemy_list_.Clear();
			player_list_.Clear();
			gimmick_list_.Clear();
			active_enemy_list_.Clear();

			puck_res_ = null;
			player_puck_ = null;
		}

		/// <summary>
		/// Stage 0 tutorial: seeing the puck in Return arms return_tutorial_flag_, and passing
		/// touch_ground_line arms death_tutorial_flag_. GameOver is then shown once, either when
		/// Return ends or when the puck moves back (velocity z below 0) while its board touches the
		/// ground. end_tutorial_ blocks repeats until Return is seen again.
		/// </summary>
		private void Update(){
			if( GameManager.GameParam.play_stage_ == 0 ){
				PlayerPuck player_puck = this.GetPlayerPuck();
				if(player_puck != null && player_puck.entity_.IsState( MainEntity.State.Return ) ){
					end_tutorial_ = false;
					return_tutorial_flag_ = true;
				}
				if( end_tutorial_ == false && player_puck != null){
					if( player_puck.Transform_.position.z > MainGameScene.FieldMng.touch_ground_line ){
						death_tutorial_flag_ = true;
					}
					if( (return_tutorial_flag_ && player_puck.entity_.IsState( MainEntity.State.Return) == false) ||
					    (death_tutorial_flag_ && player_puck != null && player_puck.rigid_body_.velocity.z < 0 && player_puck.board_entity_.on_touch_ground == true)){
						{
							MainGameScene.instance.ShowTutorial( Tutorials.GameOver, true, TutorialManager.ShowType.Default );
						}
						return_tutorial_flag_ = false;
						end_tutorial_ = true;
					}
				}
			}
		}

		public void Add( Gimmick gimmick ){
			gimmick_list_.Add( gimmick );
			chara_list_.Add( gimmick.entity_ );
		}
		/// <summary>
		/// Once the list holds 9 or more pucks and the new one has LocalID 2048, Find returns the
		/// first puck with that ID, the oldest because Add appends, and sets it to Death.
		/// </summary>
		public void Add( PlayerPuck puck ){
			player_list_.Add( puck );
			chara_list_.Add( puck.entity_ );

			if( player_list_.Count >= 9 && puck.LocalID == 2048 ){
				PlayerPuck tmpPuck = this.player_list_.Find( delegate( PlayerPuck s ){
					return s.LocalID == 2048;
				});

				tmpPuck.entity_.SetState( MainEntity.State.Death, true );
			}
		}

		public void Add( Enemy enemy ){
			enemy_list_.Add( enemy );
			chara_list_.Add( enemy.entity_ );
		}

		public void Remove( Gimmick gimmick ){
			gimmick_list_.Remove( gimmick );
			chara_list_.Remove( gimmick.entity_ );
		}
		public void Remove( PlayerPuck puck ){
			player_list_.Remove( puck );
			chara_list_.Remove( puck.entity_ );
		}
		public void Remove( Enemy enemy ){
			enemy_list_.Remove( enemy );
			chara_list_.Remove( enemy.entity_ );
		}

		/// <summary>
		/// Returns the first active entity, in list order, whose squared distance to target_pos is
		/// below distance. For example, with distance 4 an entity 1.9 units away matches, because
		/// 3.61 is less than 4.
		/// </summary>
		public GameObject FindTarget( Vector3 target_pos, float distance ){
			if( chara_list_.Count <= 0 ){
				return null;
			}

			for( int i = 0; i < chara_list_.Count; i++ ){
				if( !chara_list_[i].gameObject.activeSelf ){
					continue;
				}
				if( Vector3.SqrMagnitude( chara_list_[i].transform.position - target_pos ) < distance ){
					return chara_list_[i].gameObject;
				}
			}

			return null;
		}

		public int GetActiveEnemyCount(){
			return active_enemy_list_.Count;
		}

		/// <summary>
		/// Only direct children of the player and enemy roots are visited, and every MonoBehaviour
		/// on each child is toggled. tmp_scripts is a reused buffer that is cleared before each
		/// GetComponents call.
		/// </summary>
		public void EnableAll( bool enable ){
			for( int i = 0; i < player_root_.transform.childCount; i++ ){
				tmp_scripts.Clear();
				player_root_.transform.GetChild( i ).GetComponents( tmp_scripts );
				for( int j = 0; j < tmp_scripts.Count; j++ ){
					tmp_scripts[j].enabled = enable;
				}
			}
			for( int i = 0; i < enemy_root_.transform.childCount; i++ ){
				tmp_scripts.Clear();
				enemy_root_.transform.GetChild( i ).GetComponents( tmp_scripts );
				for( int j = 0; j < tmp_scripts.Count; j++ ){
					tmp_scripts[j].enabled = enable;
				}
			}
			tmp_scripts.Clear();
		}

		/// <summary>
		/// Null entries and enemies inactive in the hierarchy are skipped; the list itself is left
		/// unchanged.
		/// </summary>
		public void DestroyEnemyAll(){
			foreach( Enemy enemy in active_enemy_list_ ){
				if( enemy == null ){
					continue;
				}
				if( !enemy.gameObject.activeInHierarchy ){
					continue;
				}
				enemy.entity_.SetState( MainEntity.State.Death, true );
			}
		}

		/// <summary>
		/// Hides each live enemy by deactivating its parent. Enemies without a parent are skipped,
		/// yet the final Clear still drops them from the list.
		/// </summary>
		public void ClearEnemyAll(){
			foreach( Enemy enemy in active_enemy_list_ ){
				if( enemy == null ){
					continue;
				}
				if( !enemy.gameObject.activeInHierarchy ){
					continue;
				}
				if( !enemy.transform.parent ){
					continue;
				}
				enemy.ClearEffect();
				enemy.transform.parent.gameObject.SetActive( false );
			}
			active_enemy_list_.Clear();
		}

		public void EscapeEnemyAll(){
			foreach( Enemy enemy in active_enemy_list_ ){
				if( enemy == null ){
					continue;
				}
				if( !enemy.gameObject.activeInHierarchy ){
					continue;
				}
				enemy.entity_.SetState( MainEntity.State.Escape, true );
			}
		}

		// プレイヤーに残機がある場合、残機をすべて削除する
		public void ClearPlayerShell(){
			// Only pucks with LocalID 2048 that carry a PlayerPuckShell take the 1000 damage.
			foreach( PlayerPuck puck in player_list_ ){
				if( puck.LocalID != 2048 ){
					continue;
				}
				var shell = puck.GetComponent<PlayerPuckShell>();
				if( shell ){
					shell.Damage( 1000 );
				}
			}
		}

		/// <summary>
		/// Any existing puck is deactivated and destroyed before its replacement is made, so at
		/// most one puck is referenced.
		/// </summary>
		public void SpawnPuck(SpawnType type){
			if( player_puck_ != null ){
				player_puck_.gameObject.SetActive( false );
				Destroy( player_puck_.gameObject );
			}

			GameObject obj = null;

			if( MainGameScene.UsePlayer == PlayerID.puck_create ){
				CharaCreateDataParam param = CharaCreateDataManager.GetMyData( MainGameScene.UseCharaCreateIndex );
				obj = CharaCreateUtil.LoadCharaCreateModel( param.Param, CharaCreateUtil.UseScene.MainGame );
			}else{		
				obj = Instantiate( puck_res_ ) as GameObject;
				obj.name = puck_res_.name;
			}

			obj.transform.position = puck_init_pos_;
			// worldPositionStays is false, so puck_init_pos_ (0,0,3) ends up as the local position
			// under PlayerRoot.
			obj.transform.SetParent( PlayerRoot.transform , false );
			player_puck_ = obj.GetComponent< PlayerPuck >();

			if( type == SpawnType.Return ){
				player_puck_.entity_.SetState( MainEntity.State.Return, true );
				player_puck_.is_shooted_ = true;
			}

			// The rescue model is built once and kept under this manager. It is set to Hostage,
			// its speed limiter is removed, and it is parked at x 1000.
			if( rescue_resource_ == null ){
				//リソースがない場合は生成する
				var param = GameManager.GameParam.RescueCharaData;
				if( param != null ){
					rescue_resource_ = CharaCreateUtil.LoadCharaCreateModel( param.Param, CharaCreateUtil.UseScene.RescueInGame );
					rescue_resource_.GetComponent< MainEntity >().SetState( MainEntity.State.Hostage, true );
					rescue_resource_.transform.SetParent( transform );
					Destroy( rescue_resource_.GetComponent< MainEntitySpeedLimit >() );
					rescue_resource_.transform.position = new Vector3( 1000, 0, 0 );
				}
			}
		}

		/// <summary>
		/// Deactivates the tracked gimmicks, the direct children of gimmick_root_, and the children
		/// of the stage's gimmick root when that root exists.
		/// </summary>
		public void HideGimmickList(){
			for( int i = 0; i < gimmick_list_.Count; i++ ){
				gimmick_list_[i].gameObject.SetActive( false );
			}

			for( int i = 0; i < gimmick_root_.transform.childCount; i++ ){
				gimmick_root_.transform.GetChild( i ).gameObject.SetActive( false );
			}

			var root = MainGameScene.StageParam.GimmickRoot;
			if( root ){
				for( int i = 0; i < root.childCount; i++ ){
					root.GetChild( i ).gameObject.SetActive( false );
				}
			}
		}

		public void StopPlayerPuck(){
			var player = GetPlayerPuck();
			if( player ){
				player.EndGiantGrowth();
				player.speed_limit_.SetActive( MainEntitySpeedLimit.AcceleType.Critical, false );
				// The puck is frozen only past the destroy zone minus its z scale. For example,
				// with a zone at 50 and scale 2 it freezes when z is over 48: Move is cleared,
				// Stand1 is set, velocity and rotation are zeroed, and raycasts ignore it.
				if( player.transform.position.z > MainGameScene.FieldMng.GetDestroyZoneZ() - player.transform.localScale.z ){
					player.entity_.SetState( MainEntity.State.Move, false );
					player.entity_.SetState( MainEntity.State.Stand1, true );
					player.rigid_body_.velocity = Vector3.zero;
					player.transform.eulerAngles = Vector3.zero;
					player.gameObject.layer = UnityLayerMasks.IgnoreRaycast;
				}
            }
		}

		/// <summary>
		/// Counts the gimmicks that are active in the hierarchy and have the Diamond local ID.
		/// </summary>
		public int GetActiveDiamondCount(){
			int count = 0;
			for( int i = 0; i < MainGameScene.CharaMng.GimmickList.Count; i++ ){
				if( MainGameScene.CharaMng.GimmickList[i].gameObject.activeInHierarchy ){
					if( MainGameScene.CharaMng.GimmickList[i].LocalID == (uint)MainGimmick.LocalID.Diamond ){
						count++;
					}
				}
			}
			return count;
		}
		
		private GameObject		puck_res_ = null;
		private PlayerPuck		player_puck_ = null;
		
		/// <summary>
		/// Holds the entity of every puck, enemy and gimmick passed to Add.
		/// </summary>
		private List< MainEntity >	chara_list_ = new List< MainEntity >();
		// いろいろ
		private List< PlayerPuck > player_list_ = new List< PlayerPuck >();
		private List< Enemy > enemy_list_ = new List< Enemy >();
		// 生存してる敵一覧
		private List< Enemy > active_enemy_list_ = new List< Enemy >();
		// お宝のリスト
		private List< Gimmick > gimmick_list_ = new List< Gimmick >();
		private Vector3 puck_init_pos_ =  new Vector3( 0,0,3 ); 

		/// <summary>
		/// Scratch buffer for EnableAll, kept as a field to reuse one list.
		/// </summary>
		private List< MonoBehaviour > tmp_scripts = new List<MonoBehaviour>();

		private bool death_tutorial_flag_ = false;
		private bool return_tutorial_flag_ = false;
		private bool end_tutorial_ = false;

		private GameObject rescue_resource_ = null;
	}
}
