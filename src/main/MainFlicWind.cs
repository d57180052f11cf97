/*
 * Pushes the player puck along the flick direction on the horizontal plane, with force wind_power_
 * times the rigidbody's mass, only while its entity passes IsState for the combined
 * KnockbackDesignate and WindMove flags.
 */
using UnityEngine;

namespace app.main {
  /// <summary>
  /// プレイヤーキャラを風で移動させる
  /// </summary>
  [System.Serializable]
  public class MainFlicWind {

    [SerializeField]
    float wind_power_ = 1.0f;

    public MainFlicWind() {
    }

    public void Initialize() {
    }

    public void Update(PlayerPuck target_puck, Vector3 flic_direction) {
      if (!target_puck) {
        return;
      }
      if (!target_puck.entity_.IsState(MainEntity.State.KnockbackDesignate | MainEntity.State.WindMove)) {
        return;
      }
      flic_direction.y = 0;
      float calc_power = wind_power_ * target_puck.rigid_body_.mass;
      target_puck.rigid_body_.AddForce(flic_direction * calc_power);
    }
  }
}
