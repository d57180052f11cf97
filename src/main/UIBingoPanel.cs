/*
 * One bingo slot that shows an entity's sprite and remembers its ID, with uint.MaxValue marking
 * the slot as empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
    public class UIBingoPanel : MonoBehaviour
    {
        [SerializeField]
        private Image target_panel_;

        public uint target_id_ { get; private set; }

        private void Awake()
        {
            target_id_ = uint.MaxValue;
        }

        /// <summary>
        /// パネルにテキスチャを貼り付ける
        /// </summary>
        /// <param name="target"></param>
        public void SetSprite(MainEntity target)
        {
            var sprite = target.GetComponentInChildren<SpriteRenderer>();

            Sprite result = null;
            // An entity with no child SpriteRenderer leaves the panel with a null sprite, yet the
            // panel is still enabled and the ID is still recorded.
            if (sprite)
            {
                result = sprite.sprite;
            }
            target_panel_.sprite = result;
            target_panel_.enabled = true;
            target_id_ = target.ID;
        }

        /// <summary>
        /// パネルを掃除する
        /// </summary>
        public void Clear()
        {
            target_panel_.enabled = false;
            target_id_ = uint.MaxValue;
        }
    };
}
