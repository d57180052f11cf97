/*
 * Floating score label that drifts each frame and hides itself after a frame countdown. Awake
 * caches the NumberText and its starting scale, then hides the object. Show resets the countdown,
 * places the label, sets the number, scale and color, and activates it. LateUpdate, which Unity
 * calls only while the object is active, moves the label and deactivates it once the countdown
 * reaches zero.
 */
using UnityEngine;

namespace app
{
    public class HitScore : MonoBehaviour
    {
        [SerializeField]
        private int delete_timer = 30;
        [SerializeField]
        private float y_speed = 0.001f;

        private float timer;
        public float Timer { get { return timer; } }

        public float score { get; private set; }

        private NumberText ui_number_text_;
        private Transform transform_;

        private Vector3 default_scale_ = Vector3.one;

        private void Awake()
        {
            timer = delete_timer;
            transform_ = GetComponent<Transform>();
            ui_number_text_ = GetComponent<NumberText>();
            default_scale_ = ui_number_text_.transform.localScale;

            Hide();
        }

        private void LateUpdate()
        {
            if (y_speed != 0)
            {
                transform_.Translate(0, y_speed, 0);
            }

            if (timer <= 0)
            {
                Hide();
                return;
            }
            // The countdown is in frames, not seconds: with delete_timer 30, the label hides on
            // the 31st LateUpdate after Show.
            timer--;
        }

        public void Show(int score, float font_scale, Color font_color, Vector3 pos)
        {
            timer = delete_timer;
            transform_.position = pos;

            this.score = score;
            ui_number_text_.Value = score;

            var scale = default_scale_;
            // Only x and y are scaled, and always from the scale captured in Awake, so repeated
            // calls don't compound; (1,1,1) with font_scale 1.5 becomes (1.5,1.5,1).
            scale.x = default_scale_.x * font_scale;
            scale.y = default_scale_.y * font_scale;

            ui_number_text_.transform.localScale = scale;
            ui_number_text_.ChangeColor = font_color;

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

    }
}
