/*
 * Passes the configured drop items to the GimmickItemBlock on the same entity when it is
 * initialized, and logs an error if the entity has no item block.
 */
using UnityEngine;

namespace app.main
{
	public class ActionItemBlock : Action 
	{
        private GimmickItemBlock item_block_;

		[SerializeField]
        [Tooltip("ドロップするアイテム")]
		private RandomArray drop_items_ = new RandomArray();
        /// <summary>
        /// Gives read-only access to the same RandomArray that is handed to the item block.
        /// </summary>
        public RandomArray DropItems{  get{ return drop_items_; } }

        public override void AwakeAbs()
        {

        }

        public override void Initialize()
        {
            item_block_ = ent_ref_.EntityIns.GetComponent<GimmickItemBlock>();

            if(item_block_ == null)
            {
                Util.LogError("アイテムブロックでないものにこのアクションは設定できません");
            }

            item_block_.SetDropItem(drop_items_);
        }
	}
}
