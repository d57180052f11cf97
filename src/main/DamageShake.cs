/*
 * Shakes this transform back and forth for a while after each damage event, then moves it back by
 * the total offset. Play restarts and enables both timers. Update advances them each frame and
 * reverses the step at half and at the end of each shake period. Stop undoes the movement once the
 * damage timer runs out.
 */
using UnityEngine;

namespace app.main
{
    public class DamageShake : MonoBehaviour
    {
        [SerializeField]
        Timer shake_timer = new Timer();
        [SerializeField]
        Timer damage_timer = new Timer(30, 1.0f);
        [SerializeField]
        Vector3 shake_vec = new Vector3(1, 0, 0);

        Vector3 move = Vector3.zero;

        private void Start()
        {
            // Subscribed in Start and removed in OnDestroy.
            MainGameScene.AddDamageEvent(Play);
            shake_timer.SetEnable(false);
            damage_timer.SetEnable(false);
        }
        private void OnDestroy()
        {
            MainGameScene.RemoveDamageEvent(Play);
        }
        private void Update()
        {
            if (damage_timer.is_enable)
            {
                damage_timer.Update(1.0f);
                shake_timer.Update(1.0f);

                if (damage_timer.is_zero)
                {
                    Stop();
                    return;
                }

                if (shake_timer.time_count == shake_timer.time_max * 0.5f)
                {
                    shake_vec *= -1;
                }
                if (shake_timer.is_zero)
                {
                    shake_vec *= -1;
                    shake_timer.Restart();
                }
                transform.Translate(shake_vec);
                // Summing every step lets Stop translate by the negated total and return the
                // object to where shaking began, since both moves use the same local space.
                move += shake_vec;
            }
        }

        private void Stop()
        {
            shake_timer.SetEnable(false);
            damage_timer.SetEnable(false);
            transform.Translate(-move);
            move = Vector3.zero;
        }
        private void Play(float dmg)
        {
            damage_timer.Restart();
            shake_timer.Restart();
            shake_timer.SetEnable(true);
            damage_timer.SetEnable(true);
        }
    }
}
