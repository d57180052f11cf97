/*
 * Keeps one TutorialParam per tutorial type in the inspector array tutorials_ and runs each
 * tutorial's life cycle through a singleton set in Awake, which the static wrappers forward to.
 * Show finds the entry by type, instantiates the Tutorial prefab under a parent, initializes it
 * with the entry's pages and subscribes TutorialEndEvent. ShowPackage merges the pages of several
 * types into one temporary TutorialParam held in active_package_param_. When a panel ends,
 * TutorialEndEvent sets the save-data flag, marks the param ended, destroys the panel, raises
 * end_event_ and clears any package. Each frame, Update shows entries whose panel is inactive once
 * start_wait_timer_ reaches zero, and hides ended ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace app
{
  public class TutorialManager : MonoBehaviour
  {
    [System.Serializable]
    public class TutorialParam
    {
      /// <summary>
      /// Matched by GetTutorialMenuIndex_, where the first entry with an equal value wins.
      /// </summary>
      [SerializeField]
      public int menu_index;
      /// <summary>
      /// Fallback title passed to Tutorial.Initialize. In a package it is copied onto every page
      /// from this entry.
      /// </summary>
      [SerializeField]
      public string title_tag;
      [SerializeField]
      public string sub_title_tag;

      /*!
        対象リスト
       */
      [Serializable]
      public class TargetParam
      {
        [SerializeField]
        public Sprite sprite;     //!<  画像リスト
        [SerializeField]
        public string text_tag;   //!<  本文リスト
        /// <summary>
        /// string.Empty means the page uses the param-level tag; Tutorial compares against
        /// string.Empty to decide.
        /// </summary>
        public string title_tag = string.Empty;
        //!<  タイトルリスト、指定されない場合は初期化時に設定したイトルを使用する
        public string sub_title_tag = string.Empty;
        //!<  サブタイトルリスト。指定されない場合は初期化時に設定したサブタイトを使用する
      };

      [SerializeField]
      public Tutorials type = Tutorials.None;   //!<  チュートリアルタイプ
      [SerializeField]
      public List<TargetParam> target_params = new List<TargetParam>();   //!<  対象

      /// <summary>
      /// Null until LoadTutorial creates the panel, and set back to null by TutorialEndEvent after
      /// the panel is destroyed. LoadTutorial creates a panel only while this is null.
      /// </summary>
      [HideInInspector]
      public Tutorial game_obj;           //!<  本体

      /// <summary>
      /// Cleared by Show_ and set by TutorialEndEvent. Update hides a live panel once this is true,
      /// and IsActive counts only entries where it is false.
      /// </summary>
      [HideInInspector]
      public bool is_end;               //!<  終了
    };

    //!<  表示タイプ
    public enum ShowType
    {
      Default,    //!< 通常
      Menu,       //!< メニューから開いた場合
    }

    [SerializeField]
    public TutorialParam[] tutorials_ = new TutorialParam[(int)Tutorials.Max];  //!<  全データ

    [SerializeField]
    [Tooltip("Tutorialコンポーネントを所持したプレハブを指定")]
    private GameObject base_tutorial_prefab_;               //!<  チュートリアルのひな形

    [SerializeField]
    [Tooltip("選択中ページへの〇画像プレハブ")]
    private GameObject ui_page_cube_;                             //!<  選択中ページへの〇画像プレハブ
    [SerializeField]
    [Tooltip("チュートリアル画像表示前のウェイト")]
    public Timer start_wait_timer_ = new Timer(60, 1.0f);       //!<  チュートリアル画像表示前のウェイト   

    /// <summary>
    /// Non-null only while a package panel is shown. TutorialEndEvent uses it in preference to a
    /// lookup by type and then clears it.
    /// </summary>
    private TutorialParam active_package_param_ = null;      //!<  まとめて表示中のチュートリアルデータ
    /// <summary>
    /// Assigned in Awake, so the static members work only after this component has woken; a later
    /// Awake replaces it.
    /// </summary>
    public static TutorialManager instance_ = null;           //!<  唯一のインスタンス

    public delegate void EndEvent(TutorialParam target_tutorial);               //!<  終了イベントのデリゲート
    public event EndEvent end_event_;                                           //!<  終了イベント

    /// <summary>
    /// Only logs. The calling static method still goes on to use instance_.
    /// </summary>
    public static void CheckInstance()
    {
      if (instance_ == null)
      {
        Util.LogError("TutorialManagerインスタンスは未生成です。");
      }
    }

    /*!
      ページキューブのプレハブアクセサ

      @return プレハブのゲームオブジェクト
     */
    public static GameObject PageCubePrefab
    {
      // Reads instance_ without CheckInstance.
      get { return instance_.ui_page_cube_; }
    }

    /*!
      終了イベント登録

      @param ev 終了イベントのデリゲート
     */
    public static void AddEndEvent(EndEvent ev)
    {
      CheckInstance();
      instance_.end_event_ += ev;
    }

    /*!
      終了イベント削除

      @param ev 終了イベントのデリゲート
     */
    public static void RemoveEndEvent(EndEvent ev)
    {
      CheckInstance();
      instance_.end_event_ -= ev;
    }

    /*!
     * 初期化準備.
     */
    public void Awake()
    {
      if (base_tutorial_prefab_ == null)
      {
        Util.LogError("チュートリアル用のGameObjectを指定して下さい");
      }
      instance_ = this;
    }

    /*!
     * リセット.
     */
    public void Reset_()
    {
      // Hides each existing panel, clears its ended state and rewinds it to page 0; the panels
      // stay instantiated.
      foreach (var item in tutorials_)
      {
        // Uses UnityEngine.Object's bool conversion, which is false both for null and for a
        // destroyed object.
        if (item.game_obj)
        {
          item.game_obj.Hide();
        }
        item.is_end = false;
        if (item.game_obj)
        {
          item.game_obj.ClearTutorialCount();
        }
      }
    }

    /*!
     * リセット.
     */
    public static void Reset()
    {
      instance_.Reset_();
    }

    /*!
     * アップデート.
     */
    void Update()
    {
      //!<  実体が作られてなければ飛ばす
      for (int index = 0; index < tutorials_.Length; ++index)
      {
        var item = tutorials_[index];
        // Skips an entry with no screen, so entries after it are still processed this frame.
        if (item.game_obj == false)
        {
          continue;
        }

        // A panel made inactive, for example by Reset_, is shown again once the shared start wait
        // timer reaches zero.
        if (item.game_obj.gameObject.activeSelf == false)
        {
          start_wait_timer_.Update(Util.update_frame);

          if (start_wait_timer_.is_zero)
          {
            item.game_obj.Show();
          }
        }

        // An entry marked ended whose panel is still active is hidden here.
        if (item.game_obj.gameObject.activeSelf == true && item.is_end == true)
        {
          item.game_obj.Hide();
        }
      }
    }

    /*!
      表示

      @param  tutorial  チュートリアルの識別
      @param  parent    表示先
      @return チュートリアルを表示可能
     */
    private bool Show_(Tutorials tutorial, Transform parent, bool show_force, ShowType type = ShowType.Default)
    {
      // Unless forced, a tutorial whose save flag is already set is skipped and false is returned.
      if (show_force == false && SaveDataManager.instance_.IsTutorialFlag((int)tutorial) == true)
      {
        return false;
      }

      // Returns the existing entry without re-creating it when its panel is alive; null means no
      // entry has that type.
      TutorialParam param = LoadTutorial(tutorial, parent, type);
      if (param == null)
      {
        // ないパターン
        return false;
      }

      param.is_end = false;
      // Restarts the shared start wait that Update uses before re-showing hidden panels.
      start_wait_timer_.Restart();
      return true;
    }

    public static bool Show(Tutorials tutorial, Transform parent, bool show_force = false, ShowType type = ShowType.Default)
    {
      CheckInstance();
      return instance_.Show_(tutorial, parent, show_force, type);
    }

    private bool ShowPackage_(Tutorials[] tutorials, Transform parent, bool force)
    {
      // An empty array returns false. Only the first type's save flag is checked: for {A, B} with
      // A already flagged, nothing is shown even if B is unflagged.
      if (tutorials.Length <= 0)
      {
        return false;
      }

      if (force == false && SaveDataManager.instance_.IsTutorialFlag((int)tutorials[0]) == true)
      {
        return false;
      }

      // The package param lives outside tutorials_, so Update, Reset_, IsActive and EndForce_,
      // which loop over tutorials_, never see the package panel.
      active_package_param_ = new TutorialParam();

      active_package_param_.is_end = false;
      active_package_param_.target_params = new List<TutorialParam.TargetParam>();
      active_package_param_.menu_index = 0;

      // The package takes the first requested type. That value becomes the panel's tutorial_type,
      // which TutorialEndEvent flags when the panel ends.
      active_package_param_.type = tutorials[0];

      // The outer loop runs over tutorials_, so pages follow the entries' order in tutorials_, not
      // the argument order. With tutorials_ as [B, A] and a request of {A, B}, B's pages come
      // first.
      foreach (var item in tutorials_)
      {
        for (int index = 0; index < tutorials.Length; ++index)
        {
          if (item.type != tutorials[index])
          {
            // 違うパターン
            continue;
          }

          if (item.type == Tutorials.None)
          {
            Util.LogError("タイプ:Noneのチュートリアルは作成できません");
          }

          if (item.target_params.Count <= 0)
          {
            Util.LogError("チュートリアル用のテクスチャを指定して下さい");
          }

          foreach (var it2 in item.target_params)
          {
            var param = new TutorialParam.TargetParam();
            param.sprite = it2.sprite;
            param.text_tag = it2.text_tag;
            // Each page takes its entry's title tags, so the header changes as paging crosses from
            // one entry's pages to the next; the source pages' own title tags are not copied.
            param.title_tag = item.title_tag;
            param.sub_title_tag = item.sub_title_tag;
            active_package_param_.target_params.Add(param);
          }

          // Each matched type is flagged in save data as soon as the package is built, before its
          // pages are viewed.
          SaveDataManager.instance_.SetTutorialFlag((int)tutorials[index]);
        }
      }

      GameObject obj = Instantiate<GameObject>(base_tutorial_prefab_);
      active_package_param_.game_obj = obj.GetComponent<Tutorial>();
      active_package_param_.game_obj.Initialize(
      active_package_param_.target_params, active_package_param_.title_tag,
      active_package_param_.sub_title_tag, ShowType.Default);

      active_package_param_.game_obj.end_event += new Tutorial.TutorialEndEvent(TutorialEndEvent);
      active_package_param_.game_obj.transform.SetParent(parent, false);
      active_package_param_.game_obj.tutorial_type = active_package_param_.type;

      // Shown at once; the start wait timer is not used for packages.
      active_package_param_.game_obj.Show();

      return true;
    }

    public static bool ShowPackage(Tutorials[] tutorials, Transform parent, bool force)
    {
      CheckInstance();
      return instance_.ShowPackage_(tutorials, parent, force);
    }

    /*!
      チュートリアル種別が終了ステータスかどうか

      @param  tutorial  チュートリアル種別
      @return ステータス
     */
    public bool IsEnd_(Tutorials tutorial)
    {
      // A type with no entry counts as ended.
      TutorialParam param = GetTutorial_(tutorial);
      if (param == null)
      {
        return true;
      }

      return param.is_end;
    }

    public bool IsEndSaveData_(Tutorials tutorial)
    {
      return SaveDataManager.instance_.IsTutorialFlag((int)tutorial);
    }

    public static bool IsEnd(Tutorials tutorial)
    {
      CheckInstance();
      return instance_.IsEnd_(tutorial);
    }

    public static bool IsEndSaveData(Tutorials tutorial)
    {
      CheckInstance();
      return instance_.IsEndSaveData_(tutorial);
    }

    /*!
      強制終了
     */
    public void EndForce_()
    {
      // Ends only the first entry that is live, active and not yet ended, then returns.
      foreach (var item in tutorials_)
      {
        if (item == null)
        {
          continue;
        }

        if (item.is_end)
        {
          continue;
        }

        if (item.game_obj == false)
        {
          continue;
        }

        if (item.game_obj.gameObject.activeSelf == false)
        {
          continue;
        }

        // Goes through Tutorial.End, so TutorialEndEvent runs in the same call.
        item.game_obj.EndTutorialForce();
        return;
      }
    }

    public static void EndForce()
    {
      CheckInstance();
      instance_.EndForce_();
    }

    /*!
      チュートリアル終了ハンドラ

      @param  obj  チュートリアル実体
     */
    private void TutorialEndEvent(Tutorial obj)
    {
      // The flag is set from the panel's own type before any lookup, so it is written even when no
      // param is found below.
      SaveDataManager.instance_.SetTutorialFlag((int)obj.tutorial_type);

      TutorialParam param = null;

      // While a package is active, any panel that ends is attributed to the package param.
      if (active_package_param_ != null)
      {
        param = active_package_param_;
      }
      else
      {
        param = GetTutorial_(obj.tutorial_type);
      }

      if (param == null)
      {
        return;
      }

      param.is_end = true;

      // Unsubscribes before destroying, and nulls the reference so the next LoadTutorial creates a
      // fresh panel.
      param.game_obj.end_event -= TutorialEndEvent;
      GameObject.Destroy(param.game_obj.gameObject);
      param.game_obj = null;

      if (end_event_ != null)
      {
        // Listeners receive the param with is_end true and game_obj already null.
        end_event_(param);
      }

      active_package_param_ = null;
    }

    /*!
      チュートリアルデータ読み込み

      @param  type        チュートリアル種別
      @param  parent      読み込み後の親
      @param  show_type   表示タイプ
      @return データ
     */
    private TutorialParam LoadTutorial(Tutorials type, Transform parent, ShowType show_type)
    {
      // Only the first entry of the requested type is used.
      foreach (var item in tutorials_)
      {
        if (item.type != type)
        {
          // 違うパターン
          continue;
        }

        if (item.game_obj == null)
        {
          if (item.type == Tutorials.None)
          {
            Util.LogError("タイプ:Noneのチュートリアルは作成できません");
          }

          if (item.target_params.Count <= 0)
          {
            Util.LogError("チュートリアル用のテクスチャを指定して下さい");
          }

          GameObject obj = Instantiate<GameObject>(base_tutorial_prefab_);
          item.game_obj = obj.GetComponent<Tutorial>();
          // Initialize runs before SetParent, so the 155-unit lift happens while unparented. With
          // worldPositionStays false, the lifted position becomes the local position under parent.
          item.game_obj.Initialize(item.target_params, item.title_tag, item.sub_title_tag, show_type);

          item.game_obj.end_event += new Tutorial.TutorialEndEvent(TutorialEndEvent);
          item.game_obj.transform.SetParent(parent, false);
          // Assigned after Initialize; TutorialEndEvent reads it to choose the save flag and the
          // entry.
          item.game_obj.tutorial_type = item.type;

          item.game_obj.Show();
        }

        return item;
      }

      return null;
    }

    /*!
      チュートリアルデータ取得

      @param  type  チュートリアル種別
      @return データ
     */
    public TutorialParam GetTutorial_(Tutorials type)
    {
      // Returns the first entry whose type matches, or null when none does.
      foreach (var item in tutorials_)
      {
        if (item.type == type)
        {
          return item;
        }
      }

      return null;
    }

    public static TutorialParam GetTutorial(Tutorials type)
    {
      // Reads instance_ without CheckInstance.
      return instance_.GetTutorial_(type);
    }

    /*!
      いずれかのチュートリアルを表示中かどうか
     */
    public static bool IsActive()
    {
      // True if any entry has a live panel that is not ended; a package panel is not counted.
      foreach (var item in instance_.tutorials_)
      {
        if (item.game_obj)
        {
          if (item.is_end == false)
          {
            return true;
          }
        }
      }

      return false;
    }

    /*!
      チュートリアルデータ取得 メニューインデックス番号から

      @param  index  メニューインデックス番号
      @return データ
     */
    public TutorialParam GetTutorialMenuIndex_(int index)
    {
      // menu_index defaults to 0, so an index of 0 also matches entries that never set it; the
      // first match wins.
      foreach (var item in tutorials_)
      {
        if (item.menu_index == index)
        {
          return item;
        }
      }

      return null;
    }

    public static TutorialParam GetTutorialMenuIndex(int index)
    {
      return instance_.GetTutorialMenuIndex_(index);
    }
  }
}
