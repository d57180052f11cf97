/*
 * Spawns five flower instances under this object and lays them out in a zigzag row. It shows a
 * given number of them by firing arrival or vanish triggers, but only on flowers whose state
 * changes.
 */
using UnityEngine;

namespace app.main
{
	public class UIFlicLimitBase : MonoBehaviour
	{
		[SerializeField]
		private GameObject flower_prefab_;

		private Animator[] flower_instances_ = new Animator[ 5 ];
		private bool[] flower_enabled_ = new bool[ 5 ];

		private readonly static int VANISH_TRIGGER = Animator.StringToHash("FlowerVanish");
		private readonly static int ARRIVAL_TRIGGER = Animator.StringToHash("FlowerArrival");

		private Vector3 base_pos_ = Vector3.zero;

		private void Awake()
		{
			// 初期化

			for (int i = 0; i < flower_instances_.Length; ++i)
			{
				var flower = Instantiate(flower_prefab_);
				flower_instances_[i] = flower.GetComponent<Animator>();
				flower_instances_[i].transform.SetParent(transform, false);

				flower_enabled_[i] = true;
			}

			// Positions set in InitializePosition are offsets from where the first flower landed
			// after parenting.
			base_pos_ = flower_instances_[0].transform.position;
		}

		public void InitializePosition()
		{
			// 花の初期位置を決める

			float height = 110.0f / (flower_instances_.Length - 1);
			float base_height = 0;
			float indent_height = 7.5f;

			for (int i = 0; i < flower_instances_.Length; ++i)
			{
				var pos = base_pos_;

				// Spacing is 110 / 4 = 27.5, so the x offsets are -55, -27.5, 0, 27.5 and 55, and
				// even indices sit 7.5 higher in y and z.
				pos.x += -55.0f + height * i;
				pos.y += (i % 2 == 0) ? indent_height + base_height : base_height;
				pos.z += (i % 2 == 0) ? indent_height + base_height : base_height;

				flower_instances_[i].transform.position = pos;
			}
		}

		public void SetFlower(int num)
		{
			for (int i = 0; i < flower_instances_.Length; ++i)
			{
				// num まではなめらかにspawn
				if (i < num)
				{
					// All flowers start enabled, so a first SetFlower(3) vanishes only indices 3
					// and 4. The opposite trigger is reset so that a pending one cannot fire after
					// this one.
					if (!flower_enabled_[i])
					{
						flower_instances_[i].SetTrigger(ARRIVAL_TRIGGER);
						flower_instances_[i].ResetTrigger(VANISH_TRIGGER);
						flower_enabled_[i] = true;
					}
				}
				// num 以降は非表示
				else
				{
					if (flower_enabled_[i])
					{
						flower_instances_[i].SetTrigger(VANISH_TRIGGER);
						flower_instances_[i].ResetTrigger(ARRIVAL_TRIGGER);
						flower_enabled_[i] = false;
					}
				}
			}
		}
	}
}
