/*
 * Links a spawn reference to the Enemy on its template and on its spawned instance; Initialize
 * gives the instance its starting level and adds it to the active enemy list.
 */
using UnityEngine;

namespace app.main
{
public class EnemyReference : MainEntityReference
    {
        private Enemy                 enemy_;
        private Enemy                 enemy_ins_;

        [SerializeField] [Range(0, 2)]
        private int enemy_level_ = 0;

        public Enemy Enemy_ { get { return enemy_; } }
        public Enemy EnemyIns_ { get { return enemy_ins_; } }

        /// <summary>
        /// 出現時のレベル
        /// </summary>
        public int EnemyLevel { get { return enemy_level_; } set { enemy_level_ = value; } }

        public override void Initialize()
        {
            enemy_     = Entity.GetComponent<Enemy>();
            enemy_ins_ = EntityIns.GetComponent<Enemy>();
            if (enemy_ == null)
            {
                Util.LogError("Enemyの参照を設定して下さい：" + name);
            }

            EntityIns.SetEntityLevel(enemy_level_);                     // 敵の出現時のレベルを登録
            MainGameScene.CharaMng.ActiveEnemyList.Add(enemy_ins_);     // 生存リストに登録
        }
    }
}
