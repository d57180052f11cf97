/*
 * Turns this GameObject on or off in response to a UIStateMachine. An inspector list maps target
 * keys to an action on open or on close, and Awake splits it into two lookup tables. Open and
 * close events only record a pending action; the action is applied and cleared when the machine
 * reports that its request is complete. If several events arrive before completion, the action
 * earliest in the enum wins.
 */
using System.Collections.Generic;
using UnityEngine;

namespace app
{
    /// <summary>
    /// UIStateMachineの状態遷移を受け取ってこのゲームオブジェクトのアクティブ切り替えを行うリスナー
    /// </summary>
    public class UIStateMachineListener : MonoBehaviour
    {
        /// <summary>
        /// インスペクタに表示する用
        /// </summary>
        [System.Serializable]
        public class ChangeStateParam
        {
            public int label;
            public ChangeStateAction action;

            public ChangeStateParam(int label, ChangeStateAction action)
            {
                this.label = label;
                this.action = action;
            }
        }

        /// <summary>
        /// StateMachineのLabelがEnumで定義されていないので決め打ち
        /// </summary>
        public enum ChangeStateAction
        {
            /// <summary>
            /// Order matters: Request keeps the smaller value, so OpenActivate outranks every other
            /// action and None ranks last.
            /// </summary>
            OpenActivate,
            OpenDeactivate,
            CloseActivate,
            CloseDeactivate,
            None,
        }

        [Tooltip("StateMachineへの参照")]
        [SerializeField]
        private UIStateMachine state_machine_;
        [HideInInspector]
        public ChangeStateParam[] params_ = new ChangeStateParam[1];

        private Dictionary<int, ChangeStateAction> open_dictionary_ = new Dictionary<int, ChangeStateAction>();
        private Dictionary<int, ChangeStateAction> close_dictionary_ = new Dictionary<int, ChangeStateAction>();

        private ChangeStateAction request_ = ChangeStateAction.None;

        /// <summary>
        /// 監視しているStateMachineを返す
        /// </summary>
        public UIStateMachine StateMachine
        {
            get
            {
                return state_machine_;
            }
        }

        public ChangeStateParam[] Params
        {
            get { return params_; }
            set { params_ = value; }
        }

        private void Awake()
        {
            if (state_machine_ == null)
            {
                Util.LogError("監視するStateMachineが設定されていません。");
            }

            for (int i = 0; i < params_.Length; i++)
            {
                switch (params_[i].action)
                {
                    case ChangeStateAction.OpenActivate:
                    case ChangeStateAction.OpenDeactivate:
                        // Add throws on a repeated label within one table, so a label can appear
                        // at most once for open and once for close.
                        open_dictionary_.Add(params_[i].label, params_[i].action);
                        break;
                    case ChangeStateAction.CloseActivate:
                    case ChangeStateAction.CloseDeactivate:
                        close_dictionary_.Add(params_[i].label, params_[i].action);
                        break;
                    case ChangeStateAction.None:
                        // None entries are logged and go into neither table.
                        Util.LogError("StateMachineの設定が異常です。");
                        break;
                }
            }

            // The subscriptions last until OnDestroy, so events still arrive while this object is
            // deactivated and can turn it back on.
            state_machine_.open_event_ += OpenCallback;
            state_machine_.close_event_ += CloseCallback;
            state_machine_.request_comp_event_ += RequestCompCallback;
        }

        private void OnDestroy()
        {
            if (state_machine_ != null)
            {
                state_machine_.open_event_ -= OpenCallback;
                state_machine_.close_event_ -= CloseCallback;
                state_machine_.request_comp_event_ -= RequestCompCallback;
            }
        }

        /// <summary>
        /// Open時のイベント関数
        /// </summary>
        /// <param name="target"></param>
        /// <param name="key"></param>
        private void OpenCallback(GameObject target, int key)
        {
            ChangeStateAction action = ChangeStateAction.None;
            // Keys with no entry in the table leave the pending action unchanged.
            if (open_dictionary_.TryGetValue(key, out action))
            {
                Request(action);
            }
        }

        /// <summary>
        /// Close時のイベント関数
        /// </summary>
        /// <param name="target"></param>
        /// <param name="key"></param>
        private void CloseCallback(GameObject target, int key)
        {
            ChangeStateAction action = ChangeStateAction.None;
            if (close_dictionary_.TryGetValue(key, out action))
            {
                Request(action);
            }
        }

        private void RequestCompCallback()
        {
            switch (request_)
            {
                case ChangeStateAction.OpenActivate:
                case ChangeStateAction.CloseActivate:
                    // Checking activeSelf first skips SetActive calls that would not change
                    // anything.
                    if (!this.gameObject.activeSelf)
                    {
                        this.gameObject.SetActive(true);
                    }
                    break;
                case ChangeStateAction.OpenDeactivate:
                case ChangeStateAction.CloseDeactivate:
                    if (this.gameObject.activeSelf)
                    {
                        this.gameObject.SetActive(false);
                    }
                    break;
                case ChangeStateAction.None:
                    break;
                default:
                    break;
            }
            // Cleared so that the next request starts with no pending action.
            request_ = ChangeStateAction.None;
        }

        private void Request(ChangeStateAction act)
        {
            if (request_ == ChangeStateAction.None)
            {
                request_ = act;
            }
            else if (request_ > act)
            {
                request_ = act;
            }
        }
    }
}
