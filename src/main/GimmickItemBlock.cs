/*
 * Drops a random item when an item block dies. The collision that sets Death in Gimmick is the one
 * that reaches this handler. A prefab from drop_items_ is instantiated under the gimmick root,
 * just off the block's position.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // ITEMBLOCKギミックスクリプト
    //=======================================================
    [RequireComponent(typeof(Gimmick))]
    public class GimmickItemBlock : MonoBehaviour
    {
        private Gimmick gimmick_;

        //ドロップアイテムのリスト
        [SerializeField]
        private RandomArray drop_items_ = new RandomArray();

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
            // 死亡したらドロップアイテムを出します
            if (this.gimmick_.entity_.IsState(MainEntity.State.Death))
            {
                GameObject dropitem = Instantiate(drop_items_.GetRandResource()) as GameObject;
                dropitem.transform.SetParent(MainGameScene.CharaMng.GimmickRoot.transform, false);
                Vector3 pos = this.transform.position;
                // z is lowered by 0.1 so the item sits slightly off the block's position.
                pos.z -= 0.1f;
                dropitem.transform.position = pos;
                dropitem.SetActive(true);
                GimmickReference gmk_ref = dropitem.GetComponent<GimmickReference>();
                // Marking the spawn as ItemBlock makes a dropped coin scatter from the block, and
                // lets GimmickReference.CheckSpawn skip its proximity test.
                if (gmk_ref) gmk_ref.SetSpawnType(GimmickReference.SpawnType.ItemBlock);
                SoundManager.PlaySE(SEDef.Tag.SE_ITEMPOP);
            }
        }

        /// <summary>
        /// ドロップアイテム設定
        /// </summary>
        /// <param name="ary"></param>
        public void SetDropItem( RandomArray ary )
        {
           // Replaces the whole list, so later deaths draw from the new one.
           drop_items_ = ary;
        }
    }
}
