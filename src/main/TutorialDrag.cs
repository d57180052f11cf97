/*
 * Hides the drag guide once the player's puck has moved more than one unit from where it was when
 * this object was enabled. This happens only while the tutorial drag is on, and the base position
 * is captured again on every enable.
 */
using UnityEngine;

namespace app.main
{
    public class TutorialDrag : MonoBehaviour
    {
        Vector3 base_pos_ = Vector3.zero;

        private void OnEnable()
        {
            base_pos_ = MainGameScene.CharaMng.GetPlayerPuck().transform.position;
        }

        private void Update()
        {
            if (!MainGameScene.IsEnableTutorialDrag)
            {
                return;
            }
            var now_pos = MainGameScene.CharaMng.GetPlayerPuck().transform.position;
            if (Vector3.Magnitude(base_pos_ - now_pos) > 1.0f)
            {
                MainGameScene.DisableDragGuide();
            }
        }
    }
}
