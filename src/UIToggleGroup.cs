/*
 * Keeps one button selected among all Buttons under the listed parents, by parenting a single
 * cursor instance to the chosen button and stretching it over that button. Start creates the
 * cursor, collects the buttons, wires each click to ChangeToggle, and places the cursor on the
 * default button. OnEnable can put the cursor back on the default button, but only after Start has
 * run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    public class UIToggleGroup : MonoBehaviour
    {
        [SerializeField]
        private GameObject cursor_resource_;
        [SerializeField]
        [Tooltip("複数指定しても1つのグループ扱いされる")]
        private RectTransform[] group_parent_;

        private Button[] childs_;

        private Button active_button_;
        private RectTransform cursor_instance_;

        [SerializeField]
        private Button default_active_button_;
        [SerializeField]
        private bool on_enable_reset_;

        private bool initialized_ = false;

        /// <summary>
        /// 初期化
        /// </summary>
        private void Start()
        {
            var instance = Instantiate(cursor_resource_);
            cursor_instance_ = instance.GetComponent<RectTransform>();
            cursor_instance_.SetParent(transform, false);
            cursor_instance_.gameObject.SetActive(false);

            int count = 0;
            // The first pass only counts buttons to size the array and the second fills it.
            // Inactive buttons are not collected, because GetComponentsInChildren is called
            // without includeInactive.
            for (int i = 0; i < group_parent_.Length; i++)
            {
                var childs = group_parent_[i].GetComponentsInChildren<Button>();
                count += childs.Length;
            }
            childs_ = new Button[count];

            count = 0;
            for (int i = 0; i < group_parent_.Length; i++)
            {
                var childs = group_parent_[i].GetComponentsInChildren<Button>();
                for (int j = 0; j < childs.Length; j++)
                {
                    childs_[count] = childs[j];
                    // The local copy gives each lambda its own button; capturing count would make
                    // every listener read its final value.
                    var btn = childs_[count];
                    childs_[count].onClick.AddListener(() =>
                    {
                        ChangeToggle(btn);
                    });
                    count++;
                }
            }

            initialized_ = true;

            ResetToggleButtonPosition();
        }

        /// <summary>
        /// 有効化
        /// </summary>
        private void OnEnable()
        {
            // OnEnable runs before Start on the first enable, when the cursor does not exist yet;
            // Start performs that first reset itself.
            if (!initialized_)
            {
                return;
            }
            if (!on_enable_reset_)
            {
                return;
            }

            //カーソルの位置をリセットする
            ResetToggleButtonPosition();
        }

        private void ResetToggleButtonPosition()
        {
            if (default_active_button_ == null)
            {
                // Without a default button, the cursor stays hidden until the first click.
                return;
            }
            active_button_ = default_active_button_;
            // Anchors spanning 0 to 1 make the cursor stretch with whichever button it is parented
            // to.
            cursor_instance_.anchorMin = Vector2.zero;
            cursor_instance_.anchorMax = Vector2.one;
            cursor_instance_.SetParent(active_button_.transform, false);
            cursor_instance_.gameObject.SetActive(true);
        }

        /// <summary>
        /// トグルを変更
        /// </summary>
        /// <param name="button"></param>
        private void ChangeToggle(Button button)
        {
            // Clicking the selected button again changes nothing.
            if (active_button_ == button)
            {
                return;
            }
            active_button_ = button;
            cursor_instance_.anchorMin = Vector2.zero;
            cursor_instance_.anchorMax = Vector2.one;
            cursor_instance_.transform.SetParent(active_button_.transform, false);
            cursor_instance_.gameObject.SetActive(true);
        }
    }
}
