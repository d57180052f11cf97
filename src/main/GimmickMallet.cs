/*
 * Mallet gimmick that is knocked down, never worn down. Start makes the entity Invincible, so
 * Gimmick's HP logic ignores puck hits. A hit from the PlayerCritical layer sets Damage. A puck
 * contact on the front side in z also sets Damage, unless the mallet is already damaged. Other
 * puck contacts bounce the puck away faster.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // MALLETギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickMallet : MonoBehaviour
    {
        private Gimmick gimmick_;
        void Awake()
        {
            this.gimmick_ = this.GetComponent<Gimmick>();

            // コリジョンイベント登録
            this.gimmick_.collision_enter_event_ += this.CollisionEnterEvent;
        }

        void Start()
        {
            // Invincible keeps Gimmick.OnCollisionEnter from lowering HP or setting Damage,
            // leaving damage to this script alone.
            this.gimmick_.entity_.SetState(MainEntity.State.Invincible);
        }

        /// <summary>
        /// コリジョンイベント
        /// </summary>
        private void CollisionEnterEvent(Collision col)
        {
            if ( col.gameObject.layer == UnityLayerMasks.PlayerCritical )
            {
                gimmick_.entity_.SetState( MainEntity.State.Damage );
                return;
            }

            if ( !LayerCheck.IsPlayerPuck( col.gameObject.layer ) ) return;

            PlayerPuck ppuck = col.gameObject.GetComponent<PlayerPuck>();
            if (ppuck)
            {
                // Front means the first contact point has a greater z than the mallet. For
                // example, a contact at z 0.3 against a mallet at z 0.1 counts as front.
                bool is_front = col.contacts[ 0 ].point.z - transform.position.z > 0;

                // 上部と衝突した時ダメージ
                if (is_front && !this.gimmick_.entity_.IsState( MainEntity.State.Damage ) )
                {
                    this.gimmick_.entity_.SetState(MainEntity.State.Damage);
                    this.gimmick_.entity_.SetState(MainEntity.State.Stand1, false);
                    SoundManager.PlaySE(SEDef.Tag.SE_ENMMALLET_DOWN);
                }
                else
                {
                    ppuck.speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Mallet);
                    // Same 1.5x velocity scaling as a bumper, under the Mallet speed-limit mode.
                    ppuck.rigid_body_.velocity *= 1.5f;
                    SoundManager.PlaySE(SEDef.Tag.SE_BOUND2);
                }
            } 
        }
    }
}
