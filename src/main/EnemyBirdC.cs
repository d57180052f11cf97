/*
 * Gives an enemy a hip-drop action that emits one particle effect, not parented, at its current
 * position.
 */
using UnityEngine;

namespace app.main
{
	[RequireComponent(typeof(Enemy))]
public class EnemyBirdC : MonoBehaviour
    {
        private void Start()
        {
        }

        public void                 HipDrop()
        {
            EffectManager.Emit(EffectDef.Type.PTC_DEATH_GIMMICK_FRUITSC, transform.position, null);
        }
    }
}
