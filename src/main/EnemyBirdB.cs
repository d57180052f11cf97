/*
 * Lets an enemy lay an egg through an ActionEgg on its parent; LayEgg does nothing when Start
 * found no parent or no ActionEgg there.
 */
using UnityEngine;

namespace app.main
{
	[RequireComponent(typeof(Enemy))]
	public class EnemyBirdB : MonoBehaviour
	{
        private ActionEgg      act_egg_;

        private void Start()
        {
            if (transform.parent)
            {
                act_egg_ = transform.parent.GetComponent<ActionEgg>();
            }
        }

        public void                 LayEgg()
        {
            if (act_egg_ != null)
            {
                act_egg_.LayEgg();
            }
        }
    }
}
