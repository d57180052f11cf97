/*
 * Fever fruit gimmick. A looping appearance sound starts in Start. It stops when the controlled
 * player puck collects the fruit, which starts fever mode and kills the gimmick. It also stops
 * when Gimmick's lifetime timer removes the fruit, which marks the fever wave as ended.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // FEVER FRUITSギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickFeverFruits : MonoBehaviour
    {
        private Gimmick gimmick_;
        private SoundManager.SEInfo fruits_lp_;
        void Awake()
        {
            this.gimmick_ = this.GetComponent<Gimmick>();

            // コリジョンイベント登録
            this.gimmick_.collision_enter_event_ += this.CollisionEnterEvent;
            // Raised only by Gimmick's lifetime timeout, not by collection.
            this.gimmick_.timer_destroy_event_ += this.TimerDestoryEvent;
        }

        void Start()
        {
            fruits_lp_ = SoundManager.PlaySE(SEDef.Tag.SE_FRUITSAPPEAR_LP, true);
        }

        void TimerDestoryEvent()
        {
            // 最低ドロップ数を加算させない
            MainGameScene.Rule.IsFeverEndWave = true;
            if (fruits_lp_ != null)
            {
                SoundManager.StopSE(fruits_lp_);
            }
        }

        /// <summary>
        /// コリジョンイベント
        /// </summary>
        private void CollisionEnterEvent(Collision col)
        {
            if (!LayerCheck.IsPlayerPuck(col.gameObject.layer)) return;

            // ゲットしたのが画面で操作しているキャラ以外はリターン
            if (MainGameScene.CharaMng.GetPlayerPuck().gameObject != col.gameObject) return;

            // フィーバースタート
            MainGameScene.Fever.StartFeverMode(false);

            this.gimmick_.entity_.SetState(MainEntity.State.Death);
            if (fruits_lp_ != null)
            {
                SoundManager.StopSE(fruits_lp_);
            }
        }
    }
}
