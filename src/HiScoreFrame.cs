/*
 * Builds and refreshes the high-score list for one stage. Setup reuses row nodes stored in a
 * dictionary keyed by user id. MakeListNodes creates those rows, one for the local player and one
 * per app friend, and Setup then fills rank, score and user info from MakeRankng's results. When
 * not logged in, only the local row is shown, with the saved local high score. A static flag set
 * by the switch button can narrow the online list to the player's own row; OnSwitchScoreDisp flips
 * that flag and reruns Setup for the last stage index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace app
{
  public class HiScoreFrame : MonoBehaviour
  {
    //ノードプレハブ
    [SerializeField]
    private HighScoreUI node_prefab_ = null;
    [SerializeField]
    private RectTransform node_parent_ = null;

    [SerializeField]
    private UnityEngine.UI.Button disp_switch_btn_ = null;
    [SerializeField]
    private UnityEngine.UI.Image my_score_image_ = null;
    [SerializeField]
    private UnityEngine.UI.Image ranking_image_ = null;

    [SerializeField]
    private UnityEngine.UI.Scrollbar scroll_bar_ = null;
    private StageInfo stage_info_ui_ = null;

    private int stage_idx_ = -1;
    /// <summary>
    /// Static, so the my-score or ranking choice is shared by every frame and survives rebuilding
    /// the list.
    /// </summary>
    private static bool is_disp_my_score_ = false;


    /// <summary>
    /// Row nodes keyed by user id. Once logged in, the "me" key and the player's own user id point
    /// at the same node, so nodes are created once and reused on every Setup.
    /// </summary>
    private Dictionary<string, HighScoreUI> HighScoreNodes_ = new Dictionary<string, HighScoreUI>();
    public class RankingData
    {
      public int rank;
      public string userid;
      public uint hiscore;
    }


    /// <summary>
    /// Alpha for the image of the selected display mode; disable_color_ dims the other image.
    /// </summary>
    private static readonly Color enable_color_ = new Color(1f, 1f, 1f, 0.31f);
    private static readonly Color disable_color_ = new Color(1f, 1f, 1f, 0.137f);

    private void MakeListNodes()
    {
      // The local row is made on the first call; later offline calls hide it here, and Setup shows
      // it again if the stage qualifies.
      if (!HighScoreNodes_.ContainsKey("me"))
      {
        HighScoreUI node = Instantiate<HighScoreUI>(node_prefab_);
        HighScoreNodes_["me"] = node;
        node.transform.SetParent(node_parent_, false);
        node.gameObject.SetActive(true);
      }
      else if (!NetworkManager.LoggedIn)
      {
        HighScoreNodes_["me"].gameObject.SetActive(false);
      }

      if (NetworkManager.LoggedIn)
      {
        // Stores the local row under the real user id too, because MakeRankng yields entries keyed
        // by user id.
        HighScoreNodes_[NetworkManager.Me.UserId] = HighScoreNodes_["me"];
        foreach (var fri in NetworkManager.AppFriends.Keys)
        {
          string fri_uuid = NetworkManager.AppFriends[fri].UserId;
          if (!HighScoreNodes_.ContainsKey(fri_uuid))
          {
            HighScoreUI node = Instantiate<HighScoreUI>(node_prefab_);
            HighScoreNodes_[fri_uuid] = node;
            node.transform.SetParent(node_parent_, false);
            // Friend rows start hidden; Setup activates only those with a qualifying score and
            // user info.
            node.gameObject.SetActive(false);
          }
          else
          {
            HighScoreNodes_[fri_uuid].gameObject.SetActive(false);
          }
        }
      }
    }

    public void Setup(int stage_idx)
    {
      stage_idx_ = stage_idx;
      this.MakeListNodes();

      if (NetworkManager.LoggedIn)
      {
        if (disp_switch_btn_)
        {
          disp_switch_btn_.gameObject.SetActive(true);
          disp_switch_btn_.interactable = true;
          if (is_disp_my_score_)
          {
            my_score_image_.color = enable_color_;
            ranking_image_.color = disable_color_;
          }
          else
          {
            my_score_image_.color = disable_color_;
            ranking_image_.color = enable_color_;
          }
        }
        List<RankingData> ranking_datas = MakeRankng(stage_idx_);
        Util.Log("ranking_datas.Keys=" + ranking_datas.Count);
        // With no ranking data every row is hidden, including the local one.
        if (ranking_datas.Count <= 0)
        {
          foreach (var user_id in this.HighScoreNodes_.Keys)
          {
            HighScoreUI node = this.HighScoreNodes_[user_id];
            node.gameObject.SetActive(false);
          }
        }

        foreach (RankingData ranking_data in ranking_datas)
        {
          HighScoreUI node = this.HighScoreNodes_[ranking_data.userid];

          // ハイスコアがあるかどうか
          if (NetworkManager.PlayDatas[ranking_data.userid].CurrentStageIdx > stage_idx_)
          {
            // In my-score mode every other user's row is hidden.
            if (is_disp_my_score_ && ranking_data.userid != NetworkManager.Me.UserId)
            {
              node.gameObject.SetActive(false);
            }
            else
            {
              node.rank_.Value = ranking_data.rank;
              node.score_.Value = (int)ranking_data.hiscore;
              node.GetComponent<FacebookIcon>().IsPlayer = false;
              // Sibling index follows rank, so the layout lists rows in ranking order; tied users
              // get the same index value.
              node.transform.SetSiblingIndex(ranking_data.rank);
              if (ranking_data.userid == NetworkManager.Me.UserId)
              {
                node.GetComponent<FacebookIcon>().UserInfo = NetworkManager.Me;
              }
              else
              {
                node.GetComponent<FacebookIcon>().UserInfo = NetworkManager.AppFriends[ranking_data.userid];
              }
              // A row whose user info is null is not activated here.
              if (node.GetComponent<FacebookIcon>().UserInfo != null)
              {
                node.gameObject.SetActive(true);
              }
            }
          }
          else
          {
            node.gameObject.SetActive(false);
          }
        }
      }
      else
      {
        // Offline the switch button is hidden, since there is no ranking to switch to.
        if (disp_switch_btn_)
        {
          disp_switch_btn_.gameObject.SetActive(false);
        }
        HighScoreUI node = HighScoreNodes_["me"];
        // Offline the stage counts when its index is at most the saved current stage index, and
        // the row always shows rank 1 with the saved high score.
        if (stage_idx_ <= SaveDataManager.CurrentStageIdx)
        {
          node.rank_.Value = 1;
          node.score_.Value = (int)SaveDataManager.PlayData.GetHiScore(stage_idx_);
          node.GetComponent<FacebookIcon>().IsPlayer = true;
          node.gameObject.SetActive(true);
        }
        else
        {
          node.gameObject.SetActive(false);
        }
      }
      // Resets the scroll position after each rebuild.
      if (scroll_bar_ != null)
      {
        scroll_bar_.value = 0;
      }
    }

    /// <summary>
    /// ランキング作成
    /// </summary>
    public static List<RankingData> MakeRankng(int stage_idx)
    {
      // Collects one entry per user in PlayDatas with that user's high score for the stage,
      // including zero scores; rank is filled in after sorting.
      List<RankingData> ranking_datas = new List<RankingData>();
      foreach (var user_id in NetworkManager.PlayDatas.Keys)
      {
        uint hiscore = NetworkManager.PlayDatas[user_id].GetHiScore(stage_idx);
        RankingData data = new RankingData();
        data.userid = user_id;
        data.hiscore = hiscore;
        data.rank = 0;
        ranking_datas.Add(data);
      }
      ranking_datas.Sort((a, b) => { return (int)(b.hiscore - a.hiscore); });
      // Rank counts list positions, and a score equal to the one before it copies that entry's
      // rank; e.g. scores in order 500, 300, 300, 100 get ranks 1, 2, 2, 4.
      int rank = 1;
      for (int i=0; i<ranking_datas.Count; i++)
      {
        if ((i == 0)
          || ranking_datas[i - 1].hiscore != ranking_datas[i].hiscore)
        {
          ranking_datas[i].rank = rank;
        }
        else
        {
          ranking_datas[i].rank = ranking_datas[i - 1].rank;
        }
        rank++;
      }
      return ranking_datas;
    }

    /// <summary>
    /// Flips the static display mode and rebuilds for the stage from the last Setup; before any
    /// Setup, stage_idx_ is -1.
    /// </summary>
    public void OnSwitchScoreDisp()
    {
      is_disp_my_score_ = !is_disp_my_score_;
      this.Setup(stage_idx_);
    }
    /// <summary>
    /// Press and release are forwarded to the StageInfo parent found in Start; nothing happens when
    /// there is none.
    /// </summary>
    public void OnPointerDown()
    {
      if (stage_info_ui_ != null)
      {
        stage_info_ui_.OnButtonDownGameStart();
      }
    }

    public void OnPointerUp()
    {
      if (stage_info_ui_ != null)
      {
        stage_info_ui_.OnButtonUpGameStart();
      }
    }

    // Use this for initialization
    private void Start()
    {
      stage_info_ui_ = GetComponentInParent<StageInfo>();
    }
  }
}
