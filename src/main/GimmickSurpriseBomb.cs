/*
 * Scares enemies away when a player puck hits this gimmick. Every enemy in the character manager's
 * list that is not in Death gets an escape timer of escape_count_ frames and starts escaping. The
 * POW sound then plays once.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // SURPRISEBOMBギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickSurpriseBomb : MonoBehaviour
    {
        private Gimmick gimmick_;

        [Tooltip("敵キャラの撤退完了までの時間（フレーム）"), SerializeField]
        private int escape_count_ = 600;

        void Awake()
        {
            this.gimmick_ = this.GetComponent<Gimmick>();

            // コリジョンイベント登録
            this.gimmick_.collision_enter_event_ += this.CollisionEnterEvent;
        }

        /// <summary>
        /// コリジョンイベント
        /// </summary>
        private void CollisionEnterEvent(Collision col)
        {
            if (!LayerCheck.IsPlayerPuck(col.gameObject.layer)) return;

            // 敵キャラを逃げさせる
            for (int i = 0; i < MainGameScene.CharaMng.EnemyList.Count; ++i )
            {
                Enemy enemy = MainGameScene.CharaMng.EnemyList[i];
                // Dead enemies are skipped. With an empty list, only the sound plays.
                if(!enemy.entity_.IsState(MainEntity.State.Death))
                {
                    enemy.SetEscapeTimer( this.escape_count_, true );
                    enemy.StartEscape();
                }
            }
            SoundManager.PlaySE(SEDef.Tag.SE_POW);
        }
    }
}
