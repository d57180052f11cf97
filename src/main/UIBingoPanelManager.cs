/*
 * Awards a 10000 bonus when the same entity ID is destroyed enough times in a row to fill every
 * panel; a different ID restarts the row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
    public class UIBingoPanelManager : MonoBehaviour
    {
        [SerializeField]
        private UIBingoPanel[] panels_;

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // The inspector-set panels are kept and trimmed to the mission count.
            System.Array.Resize(ref panels_, Mathf.Min(panels_.Length, MainGameScene.Rule.mission_count_max_));
            for (int i = 0; i < panels_.Length; i++)
            {
                panels_[i].Clear();
            }
        }

        /// <summary>
        /// エンティティ破壊時
        /// </summary>
        /// <param name="entity"></param>
        public void DestroyEntity(MainEntity entity)
        {
            var is_bingo = true;

            // With three panels and ID 5 destroyed three times, panels 0, 1 and 2 fill in turn and
            // the last fill scores. If ID 7 follows two 5s, panel 0 holds another ID, so all
            // panels clear and 7 goes into panel 0. With zero panels the loop never runs, so every
            // call scores.
            for (int i = 0; i < panels_.Length; i++)
            {
                if (panels_[i].target_id_ == entity.ID)
                {
                    continue;
                }
                is_bingo = false;

                if (panels_[i].target_id_ == uint.MaxValue)
                {
                    panels_[i].SetSprite(entity);
                    if (i == panels_.Length - 1) // 残りすべて一致で消せた場合
                    {
                        is_bingo = true;
                    }
                    break;
                }
                else
                {
                    // 消して最初に入れる
                    ClearSprites();
                    panels_[0].SetSprite(entity);
                    break;
                }
            }

            if (is_bingo)
            {
                MainGameScene.Score.Add(10000, MainScore.ScoreType.None);
                ClearSprites();
            }
        }

        /// <summary>
        /// パネルを掃除する
        /// </summary>
        private void ClearSprites()
        {
            for (int i = 0; i < panels_.Length; i++)
            {
                panels_[i].Clear();
            }
        }
    }
}
