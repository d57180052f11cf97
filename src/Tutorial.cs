/*
 * Shows a paged tutorial panel. Initialize takes the page list and fallback title and subtitle
 * tags, then shows page 0. NextTutorial and PrevTutorial move tutorial_count through the pages,
 * swapping the sprite and the texts looked up through TextManager. One timer gates paging: every
 * page change restarts it, and both methods ignore input until it reports zero. Going past the
 * last page calls End, which sets is_end and raises end_event with this instance so the owner can
 * react.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace app
{
  [System.Serializable]
  public class Tutorial : MonoBehaviour
  {
    /// <summary>
    /// Used both as the timer's construction value and on the restart in Initialize, so paging
    /// input is held off longer when the panel first appears than between pages, which use 15.
    /// </summary>
    private const int ENABLE_TIMER_FRAME_INITIALIZE = 50;
    private const int ENABLE_TIMER_FRAME_CHANGE_PAGE = 15;

    /// <summary>
    /// Gates NextTutorial and PrevTutorial: both return early until is_zero is true, and Update
    /// ticks it only while is_active.
    /// </summary>
    [SerializeField]
    private Timer button_enable_timer_ = new Timer(ENABLE_TIMER_FRAME_INITIALIZE, 1.0f);

    /// <summary>
    /// The pages in display order. tutorial_count indexes this list, and index 0 is shown by
    /// Initialize.
    /// </summary>
    private List<TutorialManager.TutorialParam.TargetParam> target_params;      //!<  表示パラメータ

    public delegate void TutorialEndEvent(Tutorial obj);
    /// <summary>
    /// Raised by End with this instance. TutorialManager subscribes its TutorialEndEvent here to
    /// set the save flag and destroy the panel.
    /// </summary>
    public event TutorialEndEvent end_event;

    public Tutorials tutorial_type { get; set; }    //!< このチュートリアルのタイプ
    public bool is_end { get; set; }                //!< このチュートリアルは終了しているか？
    /// <summary>
    /// Zero-based index of the page shown. NextTutorial can push it to target_params.Count, which
    /// is the case that triggers End.
    /// </summary>
    private int tutorial_count;                     //!< 現在のティーチャリアルページ

    [SerializeField]
    [Tooltip("画像への参照")]
    private Image ui_image_;
    [SerializeField]
    [Tooltip("タイトルへの参照")]
    private Text ui_title_text_;
    [SerializeField]
    [Tooltip("サブタイトルへの参照")]
    private Text ui_subtitle_text_;
    [SerializeField]
    [Tooltip("本文への参照")]
    private Text ui_body_text_;
    [SerializeField]
    [Tooltip("ページキューブ枠への参照")]
    private RectTransform page_cube_root_;
    [SerializeField]
    [Tooltip("前へ ボタン")]
    private Button ui_prev_button_;
    [SerializeField]
    [Tooltip("次へ ボタン")]
    private Button ui_next_button_;
    [SerializeField]
    [Tooltip("閉じる ボタン")]
    private Button ui_close_button_;
    private List<Image> page_cube_list_ = new List<Image>();

    /*!
      初期化

      @param  target_params  	    対象データ
      @param  title_text        　タイトルテキストたぐ
      @param  subtitle_text       サブタイトル用タグ
     */
    public void Initialize(List<TutorialManager.TutorialParam.TargetParam> target_params,
      string title_text, string subtitle_text,
      TutorialManager.ShowType type)
    {
      // Must be stored before UpdateNextPrevButtonEnable runs below, because that method reads
      // show_type_ to decide whether the close button follows the next button.
      show_type_ = type;

      // The caller's list is kept by reference and must hold at least one page, because index 0 is
      // read right below.
      this.target_params = target_params;

      //!<  ページの一番目のデータを反映
      ui_image_.sprite = this.target_params[0].sprite;
      ui_body_text_.text = TextManager.GetText(this.target_params[0].text_tag);
      // A page-level tag that is not string.Empty wins; otherwise the title passed by the caller
      // is used.
      if (this.target_params[0].title_tag != string.Empty)
      {
        ui_title_text_.text = TextManager.GetText(this.target_params[0].title_tag);
      }
      else
      {
        ui_title_text_.text = TextManager.GetText(title_text);
      }
      if (this.target_params[0].sub_title_tag != string.Empty)
      {
        ui_subtitle_text_.text = TextManager.GetText(this.target_params[0].sub_title_tag);
      }
      else
      {
        ui_subtitle_text_.text = TextManager.GetText(subtitle_text);
      }

      bool left_header_text_active = false;
      // The title and subtitle are visible only in Menu mode; Default mode hides both.
      left_header_text_active = (type == TutorialManager.ShowType.Menu) ? true : false;

      // The close button starts visible; in Default mode UpdateNextPrevButtonEnable below hides it
      // again unless page 0 is also the last page.
      ui_close_button_.gameObject.SetActive(true);
      ui_title_text_.gameObject.SetActive(left_header_text_active);
      ui_subtitle_text_.gameObject.SetActive(left_header_text_active);

      // タイトル、サブのタイトルが存在しない場合は上部に持ち上げる.
      if (left_header_text_active == false)
      {
        // Adds 155 to the current y, so the lift is relative to wherever the instance sits when
        // Initialize runs.
        Vector3 pos = transform.position;
        pos.y += 155.0f;
        transform.position = pos;
      }
      // Relies on tutorial_count still being 0, the field default on a freshly instantiated panel.
      UpdateNextPrevButtonEnable();

      //!< Nextボタンが反応する時間を設定
      button_enable_timer_.Restart(ENABLE_TIMER_FRAME_INITIALIZE);

      UpdatePageCube();
    }

    // Use this for initialization
    void Start()
    {
      Util.Log("チュートリアル開始: " + this.tutorial_type.ToString());
    }

    void Awake()
    {
      if (ui_image_ == null)
      {
        Util.LogError("チュートリアルのひな形に画像への参照を設定して下さい");
      }

      if (ui_title_text_ == null)
      {
        Util.LogError("チュートリアルのひな形にタイトルへの参照を設定して下さい");
      }

      if (ui_subtitle_text_ == null)
      {
        Util.LogError("チュートリアルのひな形にサブタイトルへの参照を設定して下さい");
      }

      if (ui_body_text_ == null)
      {
        Util.LogError("チュートリアルのひな形に本文への参照を設定して下さい");
      }

      if (ui_prev_button_ == null)
      {
        Util.LogError("チュートリアルのひな形に「前へ」ボタンへの参照を設定して下さい");
      }

      if (ui_next_button_ == null)
      {
        Util.LogError("チュートリアルのひな形に「次へ」ボタンへの参照を設定して下さい");
      }

      button_enable_timer_.nocalc_time_frame = true;
    }

    //!<  一度だけ破棄する時
    void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update()
    {
      //!<  この間は次ページの遷移を受け付けない
      if (button_enable_timer_.is_active)
      {
        // Advances the gate by Util.update_frame per frame until the timer stops reporting active.
        button_enable_timer_.Update(Util.update_frame);
      }

      // Escape goes back one page and is subject to the same timer gate and first-page check as
      // the on-screen button.
      if (Input.GetKeyDown(KeyCode.Escape) == true)
      {
        PrevTutorial();
      }
    }

    /*!
      表示
     */
    public void Show()
    {
      gameObject.SetActive(true);
      // Clears is_end so that a panel shown again reports not ended.
      is_end = false;
    }

    /*!
      非表示
     */
    public void Hide()
    {
      gameObject.SetActive(false);
    }

    /*!
      次のチュートリアルへ
     */
    public void NextTutorial()
    {
      // Ignores the press while the gate timer has not reached zero, so rapid taps cannot skip
      // pages.
      if (button_enable_timer_.is_zero == false)
      {
        return;
      }

      // Incremented before the bounds check. With 3 pages, a press on index 2 makes it 3, which is
      // not below Count, so End is called and the count stays at 3.
      tutorial_count++;

      if (tutorial_count < target_params.Count)
      {
        ui_image_.sprite = target_params[tutorial_count].sprite;
        ui_body_text_.text = TextManager.GetText(target_params[tutorial_count].text_tag);

        // Unlike Initialize, an empty page tag keeps the previous title text instead of restoring
        // the caller's fallback.
        if (target_params[tutorial_count].title_tag != string.Empty)
        {
          ui_title_text_.text = TextManager.GetText(target_params[tutorial_count].title_tag);
        }
        if (target_params[tutorial_count].sub_title_tag != string.Empty)
        {
          ui_subtitle_text_.text = TextManager.GetText(target_params[tutorial_count].sub_title_tag);
        }

        UpdateNextPrevButtonEnable();
      }
      else
      {
        End();
      }

      // Plays the tap sound only if it is not already playing, so overlapping taps do not stack
      // it.
      if (!SoundManager.IsPlayingSE(SEDef.Tag.SE_UI_TAP))
      {
        SoundManager.PlaySE(SEDef.Tag.SE_UI_TAP);
      }
      // Runs on both branches, so the gate is restarted even after End.
      UpdatePageCube();
      button_enable_timer_.Restart(ENABLE_TIMER_FRAME_CHANGE_PAGE);
    }

    /*!
      前のチュートリアルへ
     */
    public void PrevTutorial()
    {
      if (button_enable_timer_.is_zero == false)
      {
        return;
      }

      // On the first page it returns before the count or the timer is touched.
      if (tutorial_count <= 0)
      {
        return;
      }

      tutorial_count--;
      if (tutorial_count >= 0)
      {
        ui_image_.sprite = target_params[tutorial_count].sprite;
        ui_body_text_.text = TextManager.GetText(target_params[tutorial_count].text_tag);

        UpdateNextPrevButtonEnable();
      }
      UpdatePageCube();
      button_enable_timer_.Restart(ENABLE_TIMER_FRAME_CHANGE_PAGE);
    }

    /*!
      表示種別
     */
    private TutorialManager.ShowType show_type_;

    /*!
      前へ・次へ・閉じるボタンの表示を切り替える
     */
    private void UpdateNextPrevButtonEnable()
    {
      if (tutorial_count <= 0)
      {
        ui_prev_button_.gameObject.SetActive(false);
      }
      else
      {
        ui_prev_button_.gameObject.SetActive(true);
      }

      // On the last page (index Count - 1, for example 2 of 3) the next button is hidden. In
      // Default mode the close button takes its place; in Menu mode the close button keeps the
      // visibility set in Initialize.
      if (tutorial_count == target_params.Count - 1)
      {
        ui_next_button_.gameObject.SetActive(false);
        if (show_type_ == TutorialManager.ShowType.Default)
        {
          ui_close_button_.gameObject.SetActive(true);
        }
      }
      else
      {
        ui_next_button_.gameObject.SetActive(true);
        if (show_type_ == TutorialManager.ShowType.Default)
        {
          ui_close_button_.gameObject.SetActive(false);
        }
      }
    }

    /*!
      カウントクリア
     */
    public void ClearTutorialCount()
    {
      // Rewinds to page 0 and reapplies its image and body text. TutorialManager.Reset_ calls this
      // after hiding the panel.
      tutorial_count = 0;
      ui_image_.sprite = target_params[tutorial_count].sprite;
      ui_body_text_.text = TextManager.GetText(target_params[tutorial_count].text_tag);
    }

    /// <summary>
    /// Lets TutorialManager.EndForce_ end a panel before its last page; it raises end_event exactly
    /// as finishing the pages does.
    /// </summary>
    public void EndTutorialForce()
    {
      End();
    }

    private void End()
    {
      is_end = true;
      // An event with no subscribers is null, so the check keeps End from throwing when nothing is
      // listening.
      if (end_event != null)
      {
        end_event(this);
      }
    }

    /*!
      位置更新
     */
    private void UpdatePageCube()
    {
    }
  }
}
