/*
 * Shows the current chain count while it is above one, and hides it after a period without new
 * chains. The timer advances only outside fever, so the display stays up through a fever. Each new
 * count above one updates the number, restarts the timer, and fires one of three Animator
 * triggers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
    public class ChainCount : MonoBehaviour
    {
        private static readonly int UNIQUE1_TRIGGER = Animator.StringToHash("Unique1Trigger");
        private static readonly int UNIQUE2_TRIGGER = Animator.StringToHash("Unique2Trigger");
        private static readonly int UNIQUE3_TRIGGER = Animator.StringToHash("Unique3Trigger");

        private Timer show_timer;
        private int show_count;
        [SerializeField]
        private GameObject visible_target_;
        [SerializeField]
        private NumberText chain_text_;
        private Animator anim_;

        private void Awake()
        {
            anim_ = GetComponent<Animator>();
        }

        private void Start()
        {
            show_timer = new Timer(MainGameSettings.Rule.chain_timer, 1.0f);
            show_timer.End();
        }

        private void Update()
        {
            if (!MainGameScene.Fever.is_fever)
            {
                show_timer.Update(1.0f);
            }

            // While the display is hidden, a running chain restarts the timer, so it shows again
            // in this frame.
            if (!visible_target_.activeSelf && MainGameScene.Chain.chain_count > 1)
            {
                show_timer.Restart();
            }

            if (!show_timer.is_zero)
            {
                if (show_count != MainGameScene.Chain.chain_count && MainGameScene.Chain.chain_count > 1)
                {
                    show_count = MainGameScene.Chain.chain_count;

                    chain_text_.Value = show_count;
                    show_timer.Restart();

                    // Counts 10 and 20 fire Unique2 and any count from 30 up fires Unique3; every
                    // other count, such as 25, fires Unique1.
                    if (show_count == 10 || show_count == 20)
                    {
                        anim_.SetTrigger(UNIQUE2_TRIGGER);
                    }
                    else if (show_count >= 30)
                    {
                        anim_.SetTrigger(UNIQUE3_TRIGGER);
                    }
                    else
                    {
                        anim_.SetTrigger(UNIQUE1_TRIGGER);
                    }
                }

                if (!visible_target_.activeSelf)
                {
                    visible_target_.SetActive(true);
                }
            }
            else
            {
                if (visible_target_.activeSelf)
                {
                    visible_target_.SetActive(false);
                }
                // Resetting the count makes the next chain count as a change even if it reaches
                // the same number.
                show_count = 0;
            }
        }
    }
}
