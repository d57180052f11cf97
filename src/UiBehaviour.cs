/*
 * Base for UI screens that are shown and hidden by enabling and disabling their components rather
 * than their GameObject; UIStateMachine calls Open and Close on it. Open sets Enable, clears
 * NextUi, enables all Behaviours and Images below it, and raises open_event_. Close does the
 * reverse. Activate and Deactivate toggle the whole object instead.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    /// <summary>
    /// 状態遷移呼び出し用処理
    /// Openで有効
    /// Closeで無効
    /// </summary>
    public class UiBehaviour : MonoBehaviour
    {
        //=================================================
        //イベント
        public delegate void OpenEvent();
        public event OpenEvent open_event_;
        public delegate void CloseEvent();
        public event CloseEvent close_event_;
        //=================================================

        public bool Enable { get; protected set; }
        public virtual bool IsPauseMenu
        {
            get { return false; }
        }
        /// <summary>
        /// 次に開くUI
        /// </summary>
        public UiBehaviour NextUi { get; protected set; }
        /// <summary>
        /// 外部から閉じるリクエストを送る用
        /// OpenしてからこのフラグがONだったら直ぐにCloseを呼ぶ
        /// </summary>
        public bool ReqClose { get; set; }

        /// <summary>
        /// UIを開く
        /// </summary>
        public virtual void Open()
        {
            Enable = true;
            NextUi = null;
            // GetComponentsInChildren includes this object and finds only active children, so this
            // script itself is switched too; Close disables it, but its methods can still be
            // called.
            foreach (var ui in GetComponentsInChildren<Behaviour>())
            {
                ui.enabled = true;
            }
            foreach (var ui in GetComponentsInChildren<Image>())
            {
                ui.enabled = true;
            }
            if (open_event_ != null)
            {
                open_event_();
            }
            // A close requested before Open still lets the UI open and fire open_event_; then
            // Close runs at once and the flag is cleared.
            if (ReqClose)
            {
                Close();
                ReqClose = false;
            }
        }

        /// <summary>
        /// UIを閉じる
        /// </summary>
        public virtual void Close()
        {
            Enable = false;
            foreach (var ui in GetComponentsInChildren<Image>())
            {
                ui.enabled = false;
            }
            foreach (var ui in GetComponentsInChildren<Behaviour>())
            {
                ui.enabled = false;
            }
            if (close_event_ != null)
            {
                close_event_();
            }
        }

        /// <summary>
        /// このUIを表示する
        /// </summary>
        public void Activate()
        {
            gameObject.SetActive(true);
        }
        /// <summary>
        /// このUIを非表示にする
        /// </summary>
        public void Deactivate()
        {
            gameObject.SetActive(false);
        }
    }
}
