/*
 * Drives one stage button on the stage-select screen. Setup shows the stage number, three rank
 * stars and the rank-3 bonus diamond from save data, and decides whether the stage is open. An
 * open stage is interactable and gets the animator trigger for its rule type; any other stage is
 * disabled and grayed. OpenStageInfo passes the stored stage number to StageSelectScene.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    public class StageIcon : MonoBehaviour
    {
        public int stage_no_ { get; private set; }

        [SerializeField]
        private NumberText number_text_stage_no_;

        [SerializeField]
        private Image rank1_off_;
        [SerializeField]
        private Image rank1_on_;
        [SerializeField]
        private Image rank2_off_;
        [SerializeField]
        private Image rank2_on_;
        [SerializeField]
        private Image rank3_off_;
        [SerializeField]
        private Image rank3_on_;
        [SerializeField]
        private Image diamond_off_;
        [SerializeField]
        private Image diamond_on_;
        private Image StageType { get { return stage_type_; } }
        [SerializeField]
        private Image stage_type_;
        [SerializeField]
        private Button button_;

        /// <summary>
        /// stage_no is 1-based, and index is its 0-based form used for save data and stage
        /// parameters. keep_out forces the icon locked whatever the progress.
        /// </summary>
        public void Setup(int stage_no, bool keep_out,bool open_event=false)
        {
            int index = stage_no - 1;
            stage_no_ = stage_no;
            number_text_stage_no_.Value = stage_no_;

            uint rank = SaveDataManager.PlayData.GetRank(index);
            int open_index = SaveDataManager.CurrentStageIdx;

            if (open_event)
            {
                // open_event moves the open limit back one stage, and Mathf.Max keeps it at 0 or
                // above. With CurrentStageIdx 5, stages 1 to 6 are open normally but only 1 to 5
                // with open_event; with index 0, stage 1 is open either way.
                open_index = Mathf.Max(0,SaveDataManager.CurrentStageIdx-1);
            }

            // Each star shows its on or off image by rank; for example, rank 2 lights stars 1 and
            // 2 and leaves star 3 off.
            rank1_off_.gameObject.SetActive((rank < 1));
            rank1_on_.gameObject.SetActive((rank >= 1));
            rank2_off_.gameObject.SetActive((rank < 2));
            rank2_on_.gameObject.SetActive((rank >= 2));
            rank3_off_.gameObject.SetActive((rank < 3));
            rank3_on_.gameObject.SetActive((rank >= 3));

            bool is_rank3_bonus_savedata = SaveDataManager.PlayData.IsRank3BonusFlag( index );

            diamond_off_.gameObject.SetActive(!is_rank3_bonus_savedata);
            diamond_on_.gameObject.SetActive(is_rank3_bonus_savedata );

            // A stage is open when its number is at most open_index + 1 and keep_out is false.
            if (stage_no <= open_index + 1 && !keep_out)
            {
                button_.interactable = true;

                switch ( GameManager.instance_.GetStageParamRule( (uint)index ) )
                {
                    // Rule types not listed fall through to the EnemyDestroy trigger.
                    default:
                    case app.main.MainStageParam.RuleType.EnemyDestroy:
                        button_.GetComponent<Animator>().SetTrigger("state_Anihilation");
                        break;
                    case app.main.MainStageParam.RuleType.Time:
                        button_.GetComponent<Animator>().SetTrigger("state_TimeScoreAttack");
                        break;
                    case app.main.MainStageParam.RuleType.DestroyAndTime:
                        button_.GetComponent<Animator>().SetTrigger("state_TimeAnihilation");
                        break;
                }

                // The unearned-diamond image is white on open stages and gray on locked ones.
                diamond_off_.color = Color.white;
            }
            else
            {
                button_.interactable = false;
                button_.GetComponent<Animator>().SetBool("OpenBool", false);
                button_.GetComponent<Animator>().SetTrigger("Disabled");

                diamond_off_.color = Color.gray;
            }
        }

        public void OpenStageInfo()
        {
            StageSelectScene.instance_.OpenStageInfo(this.stage_no_);
        }

        public void OnDemoOpen()
        {
            SoundManager.PlaySE(SEDef.Tag.SE_HEARTGET, false);
        }

        // Start is called before the first frame update
        void Start()
        {
        }
    }
}
