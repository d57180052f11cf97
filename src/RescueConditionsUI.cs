/*
 * Shows the rescue status panel while a rescue is active: either the in-progress menu with its
 * remaining time, or the waiting menu with its time and stage conditions and a force-appear
 * button. Setup picks which of the two menus is visible from RescueManager flags and then calls
 * Refresh. Update also calls Refresh every frame, so the texts, checkmarks and button follow
 * RescueManager without any further calls.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    public class RescueConditionsUI : MonoBehaviour
    {
        [SerializeField] GameObject rescueing_menu_ = null;
        [SerializeField] Text rescueing_menu_title_ = null;
        [SerializeField] Text rescueing_menu_time_ = null;

        [SerializeField] GameObject rescue_wait_menu_ = null;

        [SerializeField] Text rescue_wait_title_ = null;

        [SerializeField] Image rescue_wait_time_chk_on_ = null;
        [SerializeField] Image rescue_wait_time_chk_off_ = null;
        [SerializeField] Text rescue_wait_time_text_ = null;

        [SerializeField] Image rescue_wait_stage_chk_on_ = null;
        [SerializeField] Image rescue_wait_stage_chk_off_ = null;
        [SerializeField] Text rescue_wait_stage_caption_ = null;
        [SerializeField] Text rescue_wait_stage_num_text_ = null;
        [SerializeField] Button rescue_wait_force_apper_btn_ = null;

        /// <summary>
        /// Gates the force-appear button: while this is false, Refresh keeps the button
        /// non-interactable and gray. Setup resets it to false.
        /// </summary>
        bool can_use_diamond_ = false;

        /// <summary>
        /// Last AppareStageCount written to the stage-count text; starting at -1 makes the first
        /// Refresh write the text for any count other than -1.
        /// </summary>
        int old_rest_stage_count_ = -1;

        public void Setup()
        {
            can_use_diamond_ = false;

            // When no rescue is active, the whole object is hidden, so Refresh finds neither menu
            // active in the hierarchy and changes nothing.
            if (RescueManager.IsActiveRescue)
            {
                gameObject.SetActive(true);

                // Exactly one of the two menus is shown, chosen by HasRescue.
                rescueing_menu_.SetActive(RescueManager.HasRescue);

                rescue_wait_menu_.SetActive(!RescueManager.HasRescue);
            }
            else
            {
                gameObject.SetActive(false);
            }

            Refresh();
        }

        public void Refresh()
        {
            // activeInHierarchy is also false while this object itself is inactive, so nothing is
            // updated then.
            if(rescueing_menu_.activeInHierarchy )
            {
                rescueing_menu_time_.text = RescueManager.RestRescueTimeText;
            }

            if(rescue_wait_menu_.activeInHierarchy )
            {
                // Each on/off checkmark pair is set to opposite states: the on-check shows once
                // HasRestAppareTime is false, and the off-check shows while it is true.
                rescue_wait_time_chk_on_.gameObject.SetActive(!RescueManager.HasRestAppareTime);
                rescue_wait_time_chk_off_.gameObject.SetActive(RescueManager.HasRestAppareTime);
                rescue_wait_time_text_.text = RescueManager.RestAppearTimeText;

                rescue_wait_stage_chk_on_.gameObject.SetActive(!RescueManager.HasRestAppareStage);
                rescue_wait_stage_chk_off_.gameObject.SetActive(RescueManager.HasRestAppareStage);

                // The text is rebuilt only when the count changes, not on every frame; for
                // example, count 2 of 5 writes "2/5" once, and later frames at 2 skip the
                // formatting.
                if (old_rest_stage_count_ != RescueManager.AppareStageCount)
                {
                    rescue_wait_stage_num_text_.text = string.Format("{0}/{1}",RescueManager.AppareStageCount, RescueManager.AppareStageNum);

                    old_rest_stage_count_ = RescueManager.AppareStageCount;
                }

                // The button is enabled only when can_use_diamond_ is true and
                // CanRescueAppear(false) returns false; every other case disables it.
                if (can_use_diamond_ && !RescueManager.CanRescueAppear(false))
                {
                    // Changes are made only on a state transition, so the image color is set once
                    // rather than every frame.
                    if ( !rescue_wait_force_apper_btn_.interactable ) 
                    {
                        rescue_wait_force_apper_btn_.interactable = true;
                        // GetComponentInChildren checks the button's own GameObject first, so this
                        // can be the button's own Image.
                        Image image = rescue_wait_force_apper_btn_.GetComponentInChildren<Image>( );
                        image.color = Color.white;
                    }
                }
                else
                {
                    if ( rescue_wait_force_apper_btn_.interactable ) 
                    {
                        rescue_wait_force_apper_btn_.interactable = false;
                        Image image = rescue_wait_force_apper_btn_.GetComponentInChildren<Image>( );
                        image.color = Color.gray;
                    }
                }
            }
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        private void Update()
        {
            Refresh();
        }
    }
}
