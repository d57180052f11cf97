/*
 * Fills an enemy cage with either a hostage or an item when the enemy is initialized. A hostage
 * prefab holding a PlayerPuck is used only while that puck is still locked in the save data.
 * Otherwise, or when no hostage is set, a random entry from items_ is instantiated and handed to
 * the cage as its spawn item.
 */
using UnityEngine;

namespace app.main
{
	public class ActionCage : Action 
    {
        private EnemyCage cage_;
        
		[SerializeField]
		[Tooltip("人質、未設定でアイテムが出現する")]
		private GameObject hostage_res_;
		private GameObject hostage_ins_;
		private GimmickReference item_ins_;

		[SerializeField]
		[Tooltip("連れてくるアイテム、xxx_refを設定する、複数設定でランダムになる")]
		private RandomArray items_ = new RandomArray();

        public override void AwakeAbs()
        {
            if(items_.Length<=0)
            {
                Util.LogError("ドロップするアイテムを指定して下さい。");
            }

            return;
        }

        public override void Initialize()
        {
            cage_ = ent_ref_.EntityIns.GetComponent<EnemyCage>();

            // The hostage path needs a PlayerPuck whose ID is not yet unlocked. A prefab that also
            // carries GimmickReference is spawned as the item itself. One whose puck is not yet
            // usable becomes the caged hostage, and any other falls back to a random item.
            if(hostage_res_!=null && hostage_res_.GetComponent<PlayerPuck>()!=null && 
                SaveDataManager.instance_.IsUnlockPlayerPuck((PlayerID)hostage_res_.GetComponent<PlayerPuck>().LocalID) == false)
            {
                if(hostage_res_.GetComponent<GimmickReference>())
                {
                    CreateItem(hostage_res_);
                }
                else if(hostage_res_.GetComponent<PlayerPuck>() && SaveDataManager.instance_.IsUsablePlayerPuck((PlayerID)hostage_res_.GetComponent<PlayerPuck>().LocalID) == false)
                {
                    hostage_ins_ = GameObject.Instantiate(hostage_res_);
                    cage_.SetHostage(hostage_ins_);
                }
                else
                {
                    CreateItem((GameObject)items_.GetRandResource());
                }
            }
            else
            {
                CreateItem((GameObject)items_.GetRandResource());
            }
        }

        void CreateItem( GameObject res )
        {
            // An empty pick from items_ leaves the cage without an item.
            if(!res)
            {
                return;
            }

            GameObject item = GameObject.Instantiate(res) as GameObject;

            if(item)
            {
                item_ins_ = item.GetComponent<GimmickReference>();
                cage_.SetSpawnItem(item_ins_);
            }

            return;
        }
	}
}
