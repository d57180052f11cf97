/*
 * Starts the sibling MainWave's next spawn when the scene's active enemies drop to left_count_, or
 * when every remaining enemy is escaping and spawn_timer_ has run out.
 */
using UnityEngine;

namespace app.main {
	[RequireComponent(typeof(MainWave))]
	public class MainWaveRuleEnemyDestroyed : MonoBehaviour {
		private MainWave main_wave_;
		
		[SerializeField]
		[TooltipAttribute("敵の残り数がcount_以下なら次のセットを呼び出し")]
		int left_count_ = 0;
		Timer spawn_timer_ = new Timer(80.0f, 1.0f);			//!< 敵出現までのウェイタイマー
		
		void Awake()
		{
			main_wave_ = GetComponent<MainWave>();
			spawn_timer_.Restart();
		}
		
		void Update()
		{
			if(!main_wave_.CanSpawn()) {
				return;
			}
			int count = MainGameScene.CharaMng.ActiveEnemyList.Count;
			if(count <= left_count_) {
				main_wave_.StartSpawn();
			} else {
				// 全ての敵が撤退中なら、タイマー経過後に次のセットを呼び出し
				for(int i = 0; i < count; ++i ){
					// One enemy that isn't escaping stops the check and keeps the timer from
					// advancing this frame.
					if(!MainGameScene.CharaMng.ActiveEnemyList[i].entity_.IsState(MainEntity.State.Escape)) {
						return;
					}
				}
				spawn_timer_.Update(Util.update_frame);
				if(spawn_timer_.is_zero) {
					main_wave_.StartSpawn();
				}
			}
		}
		
	}

}
