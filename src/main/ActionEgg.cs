/*
 * Keeps a ring of egg gimmicks around the enemy and brings them out one at a time. Initialize
 * instantiates one GimmickReference per entry of init_angles_, parents it here and gives it an
 * ActionMoveCircle starting at that angle. Update sets the entity's Unique1 state each time
 * spawn_timer_ runs out. LayEgg activates the first inactive egg and aligns its circle angle with
 * an egg that is already out. When the enemy dies, every live egg is put into the Death state.
 */
using UnityEngine;

namespace app.main
{
	public class ActionEgg : Action 
	{
		private GimmickReference[] gimmick_instances_;

		[SerializeField]
		[Tooltip("生み出すギミック、GimmickReferenceを指定")]
		private GameObject spawn_resource_;

		/// <summary>
		/// The array length sets the egg count, and each value is that egg's start angle on the
		/// circle.
		/// </summary>
		[SerializeField]
		[Range(0,360f)]
		[Tooltip("出現個数と出現角度（0~360度）")]
		private float[] init_angles_ = new float[4];

		[SerializeField]
		[Tooltip("移動距離（ｍ）、円のサイズx")]
		private float move_dist_x_ = 1;

        [SerializeField]
        [Tooltip("移動距離（ｍ）、円のサイズz")]
        private float move_dist_z_ = 1;

		[SerializeField]
		[Tooltip("移動速度（角度/フレーム）")]
		private float move_angle_ = 1;

        /// <summary>
        /// The speed is passed to each ActionMoveCircle in Initialize.
        /// </summary>
        public float MoveAngle
        {
            get
            {
                return move_angle_;
            }
            set
            {
                move_angle_ = value;
            }
        }

		[SerializeField]
		[Tooltip("卵が出現するまでのタイマー")]
		private Timer spawn_timer_ = new Timer(300,1);

		public override void AwakeAbs()
		{

		}

		public override void Initialize()
		{
			gimmick_instances_ = new GimmickReference[init_angles_.Length];

			for(int i=0;i<gimmick_instances_.Length;++i)
			{
				gimmick_instances_[i] = (GameObject.Instantiate(spawn_resource_) as GameObject).GetComponent<GimmickReference>();
				gimmick_instances_[i].SetSpawnType( GimmickReference.SpawnType.Default );
				gimmick_instances_[i].transform.SetParent(transform,false);
				gimmick_instances_[i].transform.position = transform.position;

				ActionMoveCircle move = gimmick_instances_[i].gameObject.AddComponent<ActionMoveCircle>();
                move.ResetParam(init_angles_[i],move_dist_x_,move_dist_z_,move_angle_);
			}

			spawn_timer_.End();
		}

        void Update()
        {
			// ClearEggs runs every frame while the enemy is dead. Eggs already in Death are
			// skipped, so repeated calls affect only eggs that are still alive.
			if(ent_ref_.EntityIns.IsState( MainEntity.State.Death ))
			{
				ClearEggs();
				return;
			}
            
			spawn_timer_.Update(Util.update_frame);

			if(spawn_timer_.is_zero)
			{
				// The timer only raises Unique1 on the enemy; an egg appears only when LayEgg is
				// called.
				ent_ref_.EntityIns.SetState(MainEntity.State.Unique1,true);
				spawn_timer_.Restart();
			}

            return;
        }

		public void LayEgg()
		{
			for(int i=0; i<gimmick_instances_.Length;++i)
			{
				// Active eggs and instances without a spawned gimmick are skipped. The first
				// remaining egg is laid and the method returns, so one call lays at most one egg.
				if(gimmick_instances_[i].gameObject.activeInHierarchy)
				{
					continue;
				}

				if(!gimmick_instances_[i].GimmickIns_)
				{
					continue;
				}

				gimmick_instances_[i].SetSpawnType( GimmickReference.SpawnType.ItemBlock );
				gimmick_instances_[i].gameObject.SetActive(true);

				if(gimmick_instances_[i].GimmickIns_.entity_)
				{
					gimmick_instances_[i].GimmickIns_.entity_.SetState( MainEntity.State.Unique2,true );
				}

                // To keep the configured spacing after the others have moved, the new egg takes
                // the first other active egg's current angle plus the difference of their start
                // angles. For example, with start angles 0 and 90 and egg 1 out at NowAngle 200,
                // laying egg 0 gives 200 + (0 - 90) = 110. The egg sound plays only when such a
                // partner exists.
                for(int t=0; t<gimmick_instances_.Length;++t)
                {
                    if(t==i || !gimmick_instances_[t].EntityIns.gameObject.activeInHierarchy )
                    {
                        continue;
                    }
                    
                    int a = t;
                    float diff_angle = init_angles_[i] - init_angles_[a];                    
                    ActionMoveCircle move = gimmick_instances_[i].GetComponent<ActionMoveCircle>();
                    ActionMoveCircle amove = gimmick_instances_[a].GetComponent<ActionMoveCircle>();
                    move.NowAngle = amove.NowAngle + diff_angle;
                    move.Move();
					SoundManager.PlaySE(SEDef.Tag.SE_EGGBIRTH,false);
                    break;
                }

				return;
			}
		}

		public void ClearEggs()
		{
			for(int i=0;i< gimmick_instances_.Length;++i)
			{
                // Entries without an entity are skipped.
                if(gimmick_instances_[i].EntityIns == null)
                {
                    continue;
                }

				if(gimmick_instances_[i].EntityIns.IsState(MainEntity.State.Death))
				{
					continue;
				}
				gimmick_instances_[i].EntityIns.SetState(MainEntity.State.Death,true);
			}

            return;
		}
	}
}
