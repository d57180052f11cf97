/*
 * Reacts to player puck hits on a fruit gimmick. Every hit plays the fruit pickup sound. A gimmick
 * whose LocalID is FRUITS_LOCAL_ID also extends fever time by add_fever_time_ and plays the
 * extension sound.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // FRUITSギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickFruits : MonoBehaviour
    {
        private Gimmick gimmick_;
        private Collider collider_;
        private Timer col_timer_ = new Timer(10, 1);

        [Tooltip("フルーツ取得時のフィーバー延長(フレーム数)"), SerializeField]
        private float add_fever_time_;

        void Awake()
        {
            this.collider_ = this.GetComponent<Collider>();
            this.gimmick_ = this.GetComponent<Gimmick>();

            // コリジョンイベント登録
            this.gimmick_.collision_enter_event_ += this.CollisionEnterEvent;
            // col_timer_ is kept disabled on first wake and again on every re-enable.
            this.col_timer_.SetEnable(false);
        }

        void OnEnable()
        {
            this.col_timer_.SetEnable(false);
        }

        /// <summary>
        /// コリジョンイベント
        /// </summary>
        private void CollisionEnterEvent(Collision col)
        {
            // The two checks are independent, so a fruits-ID gimmick plays the extension sound and
            // then the pickup sound on the same hit.
            if (LayerCheck.IsPlayerPuck(col.gameObject.layer) && gimmick_.LocalID == Gimmick.FRUITS_LOCAL_ID )
            {
                SoundManager.PlaySE(SEDef.Tag.SE_FTIME_EXTENTION);
                MainGameScene.Fever.AddFeverTime(this.add_fever_time_, this.transform.position);
            }

            if (LayerCheck.IsPlayerPuck(col.gameObject.layer))
            {
                SoundManager.PlaySE(SEDef.Tag.SE_GETFRUITS);
            }

        }
    }
}
