/*
 * Makes a cage enemy that, on start, takes the character manager's rescue object and holds it at
 * item_joint_ until the enemy dies. The captive is released when the entity's Death state is
 * switched on, when a collision arrives after death, or when the cage is destroyed. Release plays
 * a sound, marks the captive Saved, places it under the player root at the cage's position and
 * sets the scene's rescue success flag. A short coroutine started by SetHostage applies the
 * Hostage state and re-centres the captive five frames later.
 */
using UnityEngine;
using System.Collections;

namespace app.main
{
    [RequireComponent(typeof(Enemy))]
    public class EnemyCageRescue : MonoBehaviour
    {
        private Enemy                   enemy_;

        [Tooltip("アイテム用のジョイント")]
        [SerializeField]
        private GameObject              item_joint_;

        private GameObject              hostage_;

        #region 初期化
        private void Awake()
        {
            if (!item_joint_)
            {
                Util.LogError("アイテム掴み用のジョイントを登録して下さい。");
            }
            enemy_ = GetComponent<Enemy>();
            enemy_.collision_enter_event_ += CollisionEnterEvent;
            // Reads entity_, which Enemy assigns in its own Awake, so Enemy.Awake must have run
            // first.
            enemy_.entity_.change_state_event_ += ChangeStateEvent;
        }

        private void Start()
        {
            // 報酬ゲット音
            SoundManager.PlaySE(SEDef.Tag.SE_CLAW1);

            SetHostage(MainGameScene.CharaMng.RescueResource);
        }
        #endregion

        #region スパーーーーンクラス
        // 捕虜解放
        private void UnlockHostage()
        {
            // hostage_ is cleared after the first release, so the three release paths together
            // free and report the captive only once.
            if (hostage_)
            {
                SoundManager.PlaySE(SEDef.Tag.SE_OIWAI1);

                MainEntity ins = hostage_.GetComponent<MainEntity>();
                if (ins)
                {
                    ins.SetState(MainEntity.State.Hostage, false);
                    ins.SetState(MainEntity.State.Saved, true);
                    ins.Transform_.SetParent(MainGameScene.CharaMng.PlayerRoot.transform, false);
                    ins.Transform_.position = transform.position;
                }

                hostage_ = null;

                // 助けたことをMainGameManagerに登録
                {
                    MainGameScene.RescueSuccess = true;
                }
            }
        }

        private void                    OnDestroy()
        {
            UnlockHostage();
        }
        #endregion

        #region 内部でにゃ～ん
        /// <summary>
        /// 衝突時イベント
        /// </summary>
        /// <param name="col">衝突したコライダー</param>
        private void CollisionEnterEvent(Collision col)
        {
            if (!enemy_.entity_.IsState(MainEntity.State.Death))
            {
                return;
            }
            // 捕虜があるなら解放
            UnlockHostage();
        }
        private void ChangeStateEvent(MainEntity.State state, bool enable)
        {
            // Catches death as soon as the state flag is switched on, even when no further
            // collision arrives.
            if (state == MainEntity.State.Death && enable) {
                UnlockHostage();
            }
        }
        #endregion

        #region いいね～ん
        /// <summary>
        /// 捕虜登録
        /// </summary>
        public void SetHostage(GameObject hostage)
        {
            hostage_ = hostage;

            // 初期化設定
            hostage_.transform.SetParent(item_joint_.transform, false);
            // Parented first and then zeroed locally, so the captive sits on the joint's origin
            // whatever its previous parent was.
            hostage_.transform.localPosition = Vector3.zero;

            MainEntity ins = hostage.GetComponent<MainEntity>();
            if (ins)
            {
                // レイヤー初期化設定
                ins.gameObject.layer = 22;

                // コライダー無効設定
                Collider col = ins.GetComponent<Collider>();
                if (col)
                {
                    col.enabled = false;
                }
            }

            // StartCoroutine runs the coroutine up to its first yield straight away, so the
            // Hostage state is applied during this call.
            StartCoroutine(ChangeStateHostage());
        }

        private IEnumerator ChangeStateHostage() {
            if (hostage_ != null) {
                var hostage_ins = hostage_.GetComponent<MainEntity>();
                // Skipped when the cage is already dead, so a captive whose release already ran is
                // not made a hostage again.
                if (hostage_ins && !enemy_.entity_.IsState(MainEntity.State.Death)) {
                    hostage_ins.SetState(MainEntity.State.Hostage, true);
                }
            }

            // Waits five frames, then puts a still-held captive back on the joint's origin,
            // undoing any movement during those frames.
            for (int i = 0; i < 5; i++) {
                yield return null;
            }

            if (hostage_ != null) {
                hostage_.transform.localPosition = Vector3.zero;
            }
        }
        #endregion
    }
}
