/*
 * Spawns a group of enemies kept as children of its transform. Awake hides them all and sums their
 * HP and score, then Update reveals one child at a time after a random delay. When the scene's
 * active enemy count falls to escape_count_, the remaining enemies are told to escape. Once none
 * of the wave's children is active, the wave ends and calls Rule.EndWave. A wave can wait on
 * depend_target_ until that wave's enemies leave the Awake state, and CanSpawn and StartSpawn let
 * MainWaveRuleEnemyDestroyed restart it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace app.main {
	//!@brief 敵の出現情報クラス
	public class MainWave : MonoBehaviour {

		
		public void SetDependTarget( MainWave wave )
		{
			depend_target_ = wave;
		}
		
		[SerializeField]
		[TooltipAttribute("無限出現するか")]
		bool is_infinity_ = false;				//!< 無限出現するか
		[TooltipAttribute("指定Waveの出現が完了しない限り、このWaveは有効にならない")]
		[SerializeField]MainWave depend_target_;				//!< このWaveが有効になるWaveの終了条件
	

		[SerializeField]
		[TooltipAttribute("敵出現までのランダムウェイト最小値")]
		int spawn_rand_frame_min_ = 2;			//!< 敵出現までのランダムウェイト最小値
		[TooltipAttribute("敵出現までのランダムウェイト最大値")]
		[SerializeField]int spawn_rand_frame_max_ = 5;			//!< 敵出現までのランダムウェイト最大値
		int spawn_target_number_ = 0;
		Timer spawn_timer_ = new Timer(2.0f, 1.0f);			//!< 敵出現までのウェイタイマー

		public bool is_spawn_complete_{get; private set;}	//!< 出現が終了したか
		
		[SerializeField]
		[TooltipAttribute("残り敵数が指定値以下で撤退")]
		int escape_count_ = 1;					//!< 残りの敵の数
		[SerializeField]
		[TooltipAttribute("エクセレント目標")]
		int excellent_flic_count_ =0;

		public int ExcellentFlicCount 		{ get { return excellent_flic_count_;  } }
		
		private List<EnemyReference> child_enemy_list_ = new List<EnemyReference>();
		private Transform transform_;

		public bool is_escaped_enemy_ {get;set;}	//!< 敵が撤退したか
		public bool is_active_ {get;set;}	//!< Waveが開始しているか
		public bool is_end_awake_ {get;private set;}	//!< 全て出現・撤退が終了ししたか
		public bool is_end_wave_ {get;private set;}

		private int total_hp_;
		private int total_score_;
		private int total_enemy_;

		public bool CanSpawn()
		{
			// depend_target_ == false uses Unity's object test, which is true for null or
			// destroyed targets. spawn_target_number_ < childCount means children remain to spawn.
			return (!is_spawn_complete_)&&(!is_active_)&&(depend_target_==false||depend_target_.is_end_awake_)&&(spawn_target_number_ < transform_.childCount);
		}
		
		public int TotalHP{
			get{ return total_hp_; }
		}

		public int TotalScore{
			get{ return total_score_; }
		}

		public int TotalEnemy{
			get{ return total_enemy_; }
		}
		
		/** 初期化 */
		void Awake()
		{
			transform_ = GetComponent<Transform>();
			if(transform_.childCount == 0) {
				Util.LogError("出現させる敵が指定されていません:" + name);
			}
			spawn_target_number_ = 0;
			is_spawn_complete_ = false;
			is_end_awake_ = false;
			// A wave with no dependency is active at once; one with a dependency waits for
			// StartSpawn.
			is_active_ = (depend_target_ == null);
			is_end_wave_ = false;
			total_hp_ = 0;
			total_score_ = 0;
			total_enemy_ = 0;
			for(int i = 0; i < transform_.childCount; ++i) {
				transform_.GetChild(i).gameObject.SetActive(false);
				EnemyReference enemy = transform_.GetChild(i).GetComponent<EnemyReference>();
				if(enemy) {
					if(enemy.Entity.ScorePoint != null) {
						for(int j = 0; j < enemy.Entity.ScorePoint.Length; j++) {
							// Adds the score entries up to and including EnemyLevel, so level 1
							// with ScorePoint {100, 200, 300} adds 300. Enemies without a
							// ScorePoint array are listed but left out of every total.
							if(j <= enemy.EnemyLevel) {
								total_score_ += enemy.Entity.ScorePoint[j];
							}
						}
						total_enemy_++;
						total_hp_ += enemy.EnemyLevel + enemy.Entity.GetComponent<Enemy>().MaxHP;
					}
					child_enemy_list_.Add(enemy);
				}
			}
			ResetSpawnTimer();
			// Must come after the loop, because CalcExcellentCount reads total_hp_ and adds its
			// bonus to the serialized target.
			excellent_flic_count_ = CalcExcellentCount(excellent_flic_count_);
		}
		
		private SoundManager.SEInfo escape_se_loop_;


		void OnDestroy()
		{
			StopEscapeSE();
		}

		public void PreloadAllResources()
		{
			List<uint> load_list = new List<uint>();
			for(int i = 0; i < child_enemy_list_.Count; i++) {
				Enemy enemy = child_enemy_list_[i].Entity.GetComponent<Enemy>();
				// Instantiates one throwaway copy per distinct LocalID and destroys it at once.
				if(enemy && !load_list.Contains(enemy.LocalID)) {
					// プリロード
					GameObject ins = GameObject.Instantiate(child_enemy_list_[i].Entity.gameObject);
					load_list.Add(enemy.LocalID);
					Destroy(ins);
				}
			}
		}
		
		public void StartEscape()
		{
			if(is_end_wave_) {
				return;
			}

			// Starts the retreat loop once; later calls leave the playing loop alone.
			if(escape_se_loop_ == null) {
				escape_se_loop_ = SoundManager.PlaySE(SEDef.Tag.SE_RETREAT_LP, true);
			}
		}

		private void StopEscapeSE()
		{
			if(escape_se_loop_ != null) {
				SoundManager.StopSE(escape_se_loop_);
				escape_se_loop_ = null;
			}
		}
		
		
		
		/** 更新 */
		void Update()
		{
            if(MainGameScene.NowState == MainGameScene.GameState.Restart) {
                return;
            }

			if(MainGameScene.NowState == MainGameScene.GameState.Failed) {
				return;
			}

			if(is_end_wave_)
			{
				return;
			}
			
			if(is_active_ && (MainGameScene.NowState != MainGameScene.GameState.Result)) {
				// 出現処理
				if(!is_spawn_complete_) {
					spawn_timer_.Update(Util.update_frame);
					
					if(spawn_timer_.is_zero) {
						transform_.GetChild(spawn_target_number_).gameObject.SetActive(true);
						spawn_target_number_++;
						// With is_infinity_ set, the index wraps to the first child and spawning
						// never completes.
						if(spawn_target_number_ >= transform_.childCount) {
							if(!is_infinity_) {
								is_spawn_complete_ = true;
							} else {
								spawn_target_number_ = 0;
							}
						}
						ResetSpawnTimer();
					}
				}
				
				// 敵が規定数以下なら撤退処理開始
				if(is_spawn_complete_ && MainGameScene.CharaMng.ActiveEnemyList.Count <= escape_count_ && escape_count_ > 0 ) {
					for(int i = 0; i < MainGameScene.CharaMng.ActiveEnemyList.Count; ++i) {
						Enemy enemy =  MainGameScene.CharaMng.ActiveEnemyList[i];
						if(!enemy.entity_.IsNonActiveState())			{
							enemy.StartEscape();
							is_active_ = false;
						}
					}
				}
				
			}

			// 全て出現しきり、それが出現演出が終了したら演出終了
			if(is_spawn_complete_ && !is_end_awake_ && MainGameScene.CharaMng.ActiveEnemyList.Count > 0 ) {
				bool is_end_awake = true;
				for(int i = 0; i < MainGameScene.CharaMng.ActiveEnemyList.Count; ++i) {
					Enemy enemy =  MainGameScene.CharaMng.ActiveEnemyList[i];
					if(enemy.entity_.IsState( MainEntity.State.Awake)) {
						is_end_awake = false;
						break;
					}
				}
				
				if(is_end_awake) {
					is_end_awake_ = true;
				}
			}

			// ウェイブ終了判定処理
			if(is_spawn_complete_ ) {
				if(MainGameScene.NowState == MainGameScene.GameState.Play || MainGameScene.NowState==MainGameScene.GameState.Result) {
					bool is_empty = true;
					bool is_escape_all_out = true;
					// Only this wave's children count. The wave is empty when none is active in
					// the hierarchy, and all enemies are out when every active child with an enemy
					// instance has escaped.
					for(int i = 0; i < child_enemy_list_.Count; ++i) {
						if(child_enemy_list_[i].gameObject.activeInHierarchy) {
							if(child_enemy_list_[i].EnemyIns_ != null && !child_enemy_list_[i].EnemyIns_.is_escaped_) {
								is_escape_all_out = false;
							}
							is_empty = false;
						}
					}
					
					if(is_escape_all_out && !is_empty && escape_se_loop_ != null) {
						StopEscapeSE();
						SoundManager.PlaySE(SEDef.Tag.SE_FLYAWAY);
					}
					
					// is_end_wave_ makes Update return early from now on, so EndWave is reported
					// once until StartSpawn clears it.
					if(is_empty) {
						is_end_awake_ = true;
						is_end_wave_ = true;
						StopEscapeSE();
						MainGameScene.Rule.EndWave();	//!< 終了の通知
					}
				}
				
			}
			
	
			
		}

		void ResetSpawnTimer()
		{
			// The int overload of Random.Range excludes the maximum, so the defaults 2 and 5 give
			// 2, 3 or 4.
			spawn_timer_.Restart((float)Random.Range(spawn_rand_frame_min_, spawn_rand_frame_max_));
		}
		
		public void StartSpawn()
		{
			is_active_ = true;
			is_spawn_complete_ = false;
			is_end_awake_ = false;
			is_end_wave_ = false;
			is_escaped_enemy_ = false;
			escape_se_loop_ = null;
			ResetSpawnTimer();
			spawn_target_number_ = 0;
		}

		public int CalcExcellentCount(int count)
		{
			//Wave内の敵のHPを合計
			int HPTotal = total_hp_;
			
			// Each 6 HP step raises the bonus by one: 1–6 HP gives +2, 14 gives +4, and 43 or more
			// gives +9. A total of 0 or less leaves count unchanged.
			if(1<=HPTotal && HPTotal <=6){
				return 2 + count;
			}else if(7<=HPTotal && HPTotal <=12){
				return 3 + count;
			}else if(13<=HPTotal && HPTotal <=18){
				return 4 + count;
			}else if(19<=HPTotal && HPTotal <=24){
				return 5 + count;
			}else if(25<=HPTotal && HPTotal <=30){
				return 6 + count;
			}else if(31<=HPTotal && HPTotal <=36){
				return 7 + count;
			}else if(37<=HPTotal && HPTotal <=42){
				return 8 + count;
			}else if(43<=HPTotal){
				return 9 + count;
			}
			
			return count;
		}
	}

}
