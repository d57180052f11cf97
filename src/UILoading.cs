/*
 * Pulses a Text's alpha. Each frame the Timer is advanced by one and alpha is read from its count
 * ratio; whenever it reports reaching zero, the direction flag flips and the timer restarts, so
 * alpha alternates between GetCountRatio and GetCountRatioMinus.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    public class UILoading : MonoBehaviour
    {
        private Text ui_text_;
        private float alpha_ = 0.0f;
        Color color = Color.white;
        private Timer timer_ = new Timer(60.0f, 1);
        bool is_minus_ = true;

        private void Start()
        {
            ui_text_ = GetComponent<Text>();
            // Starting from the text's own color means only its alpha is ever changed.
            color = ui_text_.color;
            timer_.Restart();
        }

        private void Update()
        {
            timer_.Update(1);
            if (timer_.is_now_zero)
            {
                is_minus_ = !is_minus_;
                timer_.Restart();
            }
            if (is_minus_)
            {
                alpha_ = timer_.GetCountRatio();
            }
            else
            {
                alpha_ = timer_.GetCountRatioMinus();
            }
            color.a = alpha_;
            ui_text_.color = color;
        }
    }
}
