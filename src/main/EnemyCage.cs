/*
 * Turns an enemy into a cage that holds an item, a captured player puck, or both at item_joint_
 * until the enemy dies. SetSpawnItem and SetHostage park the object at the joint, switch off its
 * collider and mark it Hostage. The item is released only from the collision event, which Enemy
 * fires after its own damage handling, so the killing hit frees the item and passes that collision
 * on to the item's gimmick. The puck is freed by that event, by Update on any frame the enemy is
 * dead, or by OnDestroy, whichever comes first.
 */
using UnityEngine;

namespace app.main
{
	[RequireComponent(typeof(Enemy))]
	public class EnemyCage : MonoBehaviour
	{
        private Enemy                   enemy_;

        [Tooltip("アイテム用のジョイント")]
        [SerializeField]
        private GameObject              item_joint_;

        private GameObject              hostage_;
        private GimmickReference        spawn_item_;
        /// <summary>
        /// Taken from the puck's LocalID in SetHostage and reported to the scene on release; reset
        /// to None afterwards.
        /// </summary>
        private PlayerID hostage_id_ = PlayerID.None;


        #region 初期化
        private void                    Awake()
        {
            if (!item_joint_)
            {
                Util.LogError("アイテム掴み用のジョイントを登録して下さい。");
            }
            enemy_ = GetComponent<Enemy>();
            enemy_.collision_enter_event_ += CollisionEnterEvent;
        }

        private void                    Start()
        {
            // 報酬ゲット音
            SoundManager.PlaySE(SEDef.Tag.SE_CLAW1);
        }
        #endregion

        #region スパーーーーンクラス
        // 捕虜解放
        private void                    UnlockHostage()
        {
            // Runs at most once per hostage: the reference and ID are cleared at the end, so later
            // Update, collision and OnDestroy calls do nothing.
            if (hostage_)
            {
                MainGameScene.SetUnlockHostage(hostage_id_);
                SoundManager.PlaySE(SEDef.Tag.SE_OIWAI1);

                PlayerPuck puck = hostage_.GetComponent<PlayerPuck>();
                if (puck)
                {
                    puck.entity_.SetState(MainEntity.State.Saved, true);
                    // Moved under the player root without keeping its world position, then placed
                    // at the cage's position.
                    puck.Transform_.SetParent(MainGameScene.CharaMng.PlayerRoot.transform, false);
                    puck.Transform_.position = transform.position;
                }

                hostage_ = null;
                hostage_id_ = PlayerID.None;
            }
        }

        private void                    OnDestroy()
        {
            UnlockHostage();
        }
        #endregion

        #region 内部でにゃ～ん
        private void Update()
        {
            if (!enemy_.entity_.IsState(MainEntity.State.Death))
            {
                return;
            }
            // Polled every frame, so the puck is freed even when the enemy dies without a later
            // collision reaching this component.
            UnlockHostage();
        }

        /// <summary>
        /// 衝突時イベント
        /// </summary>
        /// <param name="col">衝突したコライダー</param>
        private void CollisionEnterEvent(Collision col)
        {
            // Collisions are ignored while the enemy is alive. Enemy runs Damage before firing
            // this event, so the hit that sets Death already gets through.
            if (!enemy_.entity_.IsState(MainEntity.State.Death))
            {
                return;
            }
            if (spawn_item_)
            {
                // アイテム放出
                spawn_item_.transform.SetParent(MainGameScene.FieldMng.stage_block_root_);
                spawn_item_.EntityIns.SetState(MainEntity.State.Hostage, false);
                Collider item_col = spawn_item_.EntityIns.GetComponent<Collider>();
                if (item_col)
                {
                    item_col.enabled = true;
                }
                // The killing collision is forwarded to the item's gimmick once its collider is
                // back on.
                spawn_item_.GimmickIns_.OnCollisionEnter(col);
                spawn_item_ = null;
            }

            // 捕虜があるなら解放
            UnlockHostage();
        }
        #endregion

        #region いいね～ん

        /// <summary>
        /// 中のアイテム設定
        /// </summary>
        public void                     SetSpawnItem(GimmickReference item)
        {

            // 登録
            spawn_item_ = item;
            // Setting the world position to zero and then detaching keeps it at the world origin.
            // SetParent with false therefore leaves its local position at zero, so the item sits
            // on the joint's origin.
            spawn_item_.transform.position = Vector3.zero;
            spawn_item_.transform.parent = null;
            spawn_item_.transform.SetParent(item_joint_.transform, false);
            spawn_item_.SetHostage();
            spawn_item_.SetSpawnType(GimmickReference.SpawnType.Hostage);

            // 捕虜状態
            if (spawn_item_.EntityIns)
            {
                Collider col = spawn_item_.EntityIns.GetComponent<Collider>();
                if (col)
                {
                    col.enabled = false;
                }
                spawn_item_.EntityIns.SetState(MainEntity.State.Hostage, true);
            }
        }

        /// <summary>
        /// 捕虜パックの登録
        /// </summary>
        public void                     SetHostage(GameObject hostage)
        {
            hostage_ = hostage;

            // 初期化設定
            hostage_.transform.position = Vector3.zero;
            // The object is not detached first, so it lands on the joint's origin only when it had
            // no parent; otherwise its local offset under the old parent carries over.
            hostage_.transform.SetParent(item_joint_.transform, false);
            
            // Only a PlayerPuck gets the Hostage state, layer change, ID and disabled collider;
            // any other object is only parented.
            PlayerPuck puck = hostage_.GetComponent<PlayerPuck>();
            if (puck)
            {
                // 捕虜状態
                puck.entity_.SetState(MainEntity.State.Hostage, true);

                // レイヤー変更
                puck.gameObject.layer = 22;

                // ID設定
                hostage_id_ = (PlayerID)puck.LocalID;

                // コライダー無効設定
                Collider col = puck.GetComponent<Collider>();
                if (col)
                {
                    col.enabled = false;
                }
            }
            
        }
        #endregion
	}
}
