/*
 * Piggy bank gimmick. A looping sound starts in Awake and stops on disable or destroy. When a
 * player puck hit leaves the entity in Death, it spawns a random number of coins at its position.
 * This includes the killing hit, since Gimmick sets Death before raising the event. Each coin is
 * marked as an item-block spawn, so GimmickCoin scatters it.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // PigAギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickPigA : MonoBehaviour
    {
        private Gimmick gimmick_;

        [Tooltip("撒くコインの枚数最小"), SerializeField]
        private int coin_count_min_ = 8;

        [Tooltip("撒くコインの枚数最大"), SerializeField]
        private int coin_count_max_ = 8;

        SoundManager.SEInfo se_loop_;

        void Awake()
        {
            this.gimmick_ = this.GetComponent<Gimmick>();

            // コリジョンイベント登録
            this.gimmick_.collision_enter_event_ += this.CollisionEnterEvent;

            se_loop_ = SoundManager.PlaySE(SEDef.Tag.SE_PIGBANK_LP, true);
        }

        void OnDestroy()
        {
            if (se_loop_ != null)
            {
                SoundManager.StopSE(se_loop_);
            }
        }

        /// <summary>
        /// Both OnDisable and OnDestroy stop the loop, covering an object that is only disabled as
        /// well as one that is destroyed.
        /// </summary>
        void OnDisable()
        {
            if ( se_loop_ != null)
            {
                SoundManager.StopSE(se_loop_);
            }
        }

        /// <summary>
        /// コリジョンイベント
        /// </summary>
        private void CollisionEnterEvent(Collision col)
        {
            if (!LayerCheck.IsPlayerPuck(col.gameObject.layer)) return;

            // 死亡していなければ処理を抜ける
            if (!this.gimmick_.entity_.IsState(MainEntity.State.Death)) return;

            // コイン召喚
            int count = UnityEngine.Random.Range(coin_count_min_, coin_count_max_);
            for (int ci = 0; ci < count; ci++)
            {
                GameObject item = UnityEngine.Object.Instantiate<GameObject>(MainGameScene.CharaMng.CoinPrefab);
                GimmickReference gmk_ref = item.GetComponent<GimmickReference>();
                if (gmk_ref)
                    gmk_ref.SetSpawnType(GimmickReference.SpawnType.ItemBlock);
                item.transform.position = this.transform.position;    // 座標セット
                item.transform.SetParent(MainGameScene.CharaMng.GimmickRoot.transform, false);

                // The loop stop and the hit sound sit inside the for loop. The hit sound is
                // therefore requested once per coin, and not at all when count is 0.
                if (se_loop_ != null)
                {
                    SoundManager.StopSE(se_loop_);
                }
                SoundManager.PlaySE(SEDef.Tag.SE_PIGHIT);
            }
        }
    }
}
