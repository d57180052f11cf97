/*
 * Switches UI screens through an Animator: a request sets a trigger named after an enum member
 * plus "Trigger", and the state callbacks LeaveState and OnState then close the current target
 * object and open the requested one. Targets are keyed by int, entered in the inspector as a list,
 * and copied into a dictionary on Awake. Initialize must run before any ChangeRequest, because it
 * builds the key-to-trigger table and sets the default key. A stack of left keys supports going
 * back with Pop and Pop2, PauseRequest and PauseState hold transitions, and events report opens,
 * closes and completed requests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace app
{
    /// <summary>
    /// Animatorを使ってUiの遷移を管理する
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class UIStateMachine : MonoBehaviour
    {

        /// <summary>
        /// Awake copies this list into targets_ and then empties it, so after Awake GetFakeDic(key)
        /// finds nothing and SetFakeDic changes nothing.
        /// </summary>
        [HideInInspector]
        public List<ValuePair> fake_dictionary_;
        /// <summary>
        /// The pending request; a req_key of 0 means nothing is pending, and Open clears it once
        /// the target has been opened.
        /// </summary>
        private RequestParam req_param_;

        private Dictionary<int, GameObject> targets_;
        /// <summary>
        /// 0 means no target is open; Close always leaves it at 0.
        /// </summary>
        private int active_target_key_;
        private int default_state_key_;
        /// <summary>
        /// Animator speed saved by PauseRequest(true) and restored by PauseRequest(false); it holds
        /// -1 while not paused.
        /// </summary>
        private float request_pause_spd_ = -1.0f;

        /// <summary>
        /// Maps each enum value to the hash of its Animator trigger name.
        /// </summary>
        private Dictionary<int, int> triggers_ = new Dictionary<int, int>();
        /// <summary>
        /// Keys that were left through Stack requests, read back by Pop and Pop2.
        /// </summary>
        private Stack<int> trans_stack_ = new Stack<int>();

        [HideInInspector]
        private Animator anim_;
        private Type type_;
        private bool initialized_ = false;
        /// <summary>
        /// Makes LeaveState close the current UI only once per request; ChangeRequest clears it and
        /// LeaveState sets it.
        /// </summary>
        private bool request_leaved_ = false;
        /// <summary>
        /// While true, ChangeRequest refuses new requests and OnState ignores arrival at a state.
        /// </summary>
        private bool request_pause_ = false;
        /// <summary>
        /// Key closed by PauseState(true) so it can be reopened; while it is nonzero, ChangeRequest
        /// refuses requests.
        /// </summary>
        private int pause_state_key_ = 0;

        //=================================================
        //イベント
        public delegate void OpenEvent(GameObject target, int key);
        public event OpenEvent open_event_;
        public delegate void CloseEvent(GameObject target, int key);
        public event CloseEvent close_event_;
        public delegate void RequestCompEvent();
        /// <summary>
        /// 「リクエストした状態になったら」呼ばれる(アニメーションの状態)
        /// </summary>
        public event RequestCompEvent request_comp_event_;
        //=================================================

        /// <summary>
        /// リクエストタイプ
        /// </summary>
        public enum RequestType
        {
            /// <summary>
            /// OverWrite clears the stack, Stack pushes the current key when it is left, Pop
            /// returns to the top key, and Pop2 discards the top key and returns to the one beneath
            /// it.
            /// </summary>
            OverWrite = 0,
            Stack = 1,
            Pop = 2,
            Pop2 = 3
        }

        /// <summary>
        /// ２次元配列がunityのインスペクタで編集できないため
        /// </summary>
        [System.Serializable]
        public class ValuePair
        {
            public int key;
            public GameObject refer;

            public ValuePair(int key, GameObject obj)
            {
                this.key = key;
                refer = obj;
            }
        };

        public struct RequestParam
        {
            public RequestType type;
            /// <summary>
            /// 次の遷移先
            /// </summary>
            public int req_key;

            /// <summary>
            /// データ削除
            /// </summary>
            public void Clear()
            {
                type = RequestType.OverWrite;
                req_key = 0;
            }

            /// <summary>
            /// パラメータが引数の値と同じか
            /// </summary>
            /// <param name="type"></param>
            /// <param name="req_key"></param>
            /// <returns></returns>
            public bool Equals(RequestType type, int req_key)
            {
                return ((this.type == type) && (this.req_key == req_key));
            }
        }

        /// <summary>
        /// インスペクタからアクセスする用
        /// </summary>
        /// <returns></returns>
        public List<ValuePair> GetFakeDic()
        {
            return fake_dictionary_;
        }

        /// <summary>
        /// key = ID, ref = BaseUIならいらない
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public ValuePair GetFakeDic(int key)
        {
            return fake_dictionary_.Find((s) =>
            {
                return s.key == key;
            });
        }

        /// <summary>
        /// key = ID, ref = BaseUIならいらない
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetFakeDic(int key, GameObject value)
        {
            ValuePair find = fake_dictionary_.Find((s) =>
            {
                return s.key == key;
            });
            if (find == null)
            {
                return;
            }
            find.refer = value;
        }

        public int ActiveTargetKey
        {
            get { return active_target_key_; }
        }

        /// <summary>
        /// My
        /// </summary>
        public Animator GetAnimator
        {
            get { return anim_; }
        }

        /// <summary>
        /// スタック数
        /// </summary>
        public int StackCount
        {
            get { return trans_stack_.Count; }
        }

        // --------------------------------------------
        /// <summary>
        /// 初期化
        /// ------------ここから--------------
        /// </summary>
        void Awake()
        {
            anim_ = GetComponent<Animator>();
            targets_ = new Dictionary<int, GameObject>();
            // Dictionary.Add throws on a duplicate key, so every key in the inspector list must be
            // distinct.
            foreach (var value in fake_dictionary_)
            {
                targets_.Add(value.key, value.refer);
            }
            fake_dictionary_.Clear();
            req_param_.Clear();
        }
        /// <summary>
        /// Start前のタイミングで呼ぶ
        /// </summary>
        /// <typeparam name="EnumType"></typeparam>
        /// <param name="default_state"></param>
        public void Initialize<EnumType>(int default_state)
            where EnumType : System.IComparable
        {
            type_ = typeof(EnumType);
            var names = Enum.GetNames(typeof(EnumType));
            var keys = Enum.GetValues(typeof(EnumType)) as int[];

            triggers_.Clear();
            for (int i = 0; i < names.Length; i++)
            {
                // Enum.GetNames and Enum.GetValues return entries in the same value order, so
                // names[i] belongs to keys[i]; a member Title with value 1 maps key 1 to the hash
                // of "TitleTrigger".
                triggers_.Add(keys[i], Animator.StringToHash(names[i] + "Trigger"));
            }
            trans_stack_.Clear();

            req_param_.Clear();

            default_state_key_ = default_state;
            active_target_key_ = default_state_key_;

            initialized_ = true;
        }
        /// <summary>
        /// 初期化
        /// ------------ここまで--------------
        /// </summary>


        /// <summary>
        /// UIを開く
        /// ------------ここから--------------
        /// </summary>
        /// <param name="key"></param>
        void Open(int key)
        {
            // An unregistered key throws KeyNotFoundException. A key whose target is null still
            // clears the request, fires open_event_ with a null object, and becomes the active
            // key.
            if (targets_[key] != null)
            {
                targets_[key].SetActive(true);
                var ui = targets_[key].GetComponent<UiBehaviour>();
                req_param_.Clear();
                if (ui)
                {
                    ui.Open();
                }
            }
            else
            {
                req_param_.Clear();
            }

            if (open_event_ != null)
            {
                open_event_(targets_[key], key);
            }
            active_target_key_ = key;
        }
        /// <summary>
        /// UIを開く
        /// ------------ここまで--------------
        /// </summary>


        /// <summary>
        /// UIを閉じる
        /// ------------ここから--------------
        /// </summary>
        void Close()
        {
            if (active_target_key_ != 0)
            {
                if (targets_[active_target_key_] != null)
                {
                    var ui = targets_[active_target_key_].GetComponent<UiBehaviour>();
                    // A target with a UiBehaviour stays active and only has its components turned
                    // off; a target without one is deactivated.
                    if (ui)
                    {
                        ui.Close();
                    }
                    else
                    {
                        targets_[active_target_key_].SetActive(false);
                    }
                }

                if (close_event_ != null)
                {
                    // Fires only when a target was open; with active key 0, Close just resets the
                    // key.
                    close_event_(targets_[active_target_key_], active_target_key_);
                }
            }
            active_target_key_ = 0;
        }
        /// <summary>
        /// UIを閉じる
        /// ------------ここまで--------------
        /// </summary>


        /// <summary>
        /// 状態が変わるリクエスト
        /// ------------ここから--------------
        /// </summary>

        /// <summary>
        /// 遷移するリクエスト
        /// </summary>
        /// <param name="type">スタックするか</param>
        /// <param name="key">遷移先</param>
        public void ChangeRequest(RequestType type, int key = 0)
        {
            // Rejects and logs when Initialize has not run, while PauseState holds a screen, or
            // while PauseRequest has frozen the animator.
            if (!initialized_)
            {
                Util.LogError("UIStateMachineが未初期化です");
                return;
            }
            if (pause_state_key_ != 0)
            {
                Util.LogError("ポーズ中のまま状態遷移のリクエストは受け付けられません");
                return;
            }
            if (request_pause_)
            {
                Util.LogError("リクエスト完了停止中のまま状態遷移のリクエストは受け付けられません");
                return;
            }

            //同じリクエストなら拒否
            if (req_param_.req_key != 0 && req_param_.type == type
                && (type == RequestType.Pop || type == RequestType.Pop2 || req_param_.req_key == key))
            {
                // Reached when a request is still pending with the same type; a repeated Pop or
                // Pop2 counts as the same whatever its key, while OverWrite and Stack must also
                // match the key. A pending Stack to 3 blocks another Stack to 3 but not a Stack to
                // 4.
                return;
            }

            //全てのトリガーを破棄
            foreach (var parameter in anim_.parameters)
            {
                // Animator triggers stay set until a transition consumes them, so a trigger left
                // from an earlier request could otherwise fire after this one.
                anim_.ResetTrigger(parameter.nameHash);
            }

            if (type == RequestType.Pop2)
            {
                // The key argument is ignored here. With a stack of [A, B] (B on top), B is
                // dropped and A is chosen; one entry is simply popped; an empty stack falls back
                // to the default key.
                if (trans_stack_.Count > 1)
                {
                    trans_stack_.Pop();
                    key = trans_stack_.Pop();
                }
                else if (trans_stack_.Count > 0)
                {
                    key = trans_stack_.Pop();
                }
                else
                {
                    key = default_state_key_;
                }
            }
            else if (type == RequestType.Pop)
            {
                if (trans_stack_.Count > 0)
                {
                    key = trans_stack_.Pop();
                }
                else
                {
                    key = default_state_key_;
                }
            }
            else if (type == RequestType.OverWrite)
            {
                //スタック破棄
                trans_stack_.Clear();
            }
            // For Stack nothing is pushed yet, because LeaveState pushes the key being left. A key
            // without an enum member throws KeyNotFoundException.
            anim_.SetTrigger(triggers_[key]);

            req_param_.req_key = key;
            req_param_.type = type;


            // Re-arms LeaveState so it closes the current UI once for this new request.
            request_leaved_ = false;
        }

        /// <summary>
        /// 状態から抜けて開いているUIを閉じる
        /// </summary>
        /// <param name="name_hash"></param>
        public void LeaveState(int name_hash)
        {
            // Does nothing for a request that has already left its state, or when no request is
            // pending.
            if (request_leaved_)
            {
                return;
            }
            if (req_param_.req_key == 0)
            {
                return;
            }

            if (req_param_.type == RequestType.Stack)
            {
                // Pushing the still-active key before Close resets it is what lets a later Pop
                // return to this screen.
                trans_stack_.Push(active_target_key_);
                Close();
            }
            else
            {
                Close();
            }

            request_leaved_ = true;
        }

        /// <summary>
        /// 状態へ来たらリクエストされたUIを開く
        /// </summary>
        /// <param name="name_hash"></param>
        public void OnState(int name_hash)
        {
            // OnState is ignored while PauseRequest holds the request; a confirmation dialog calls
            // it again after resuming.
            if (req_param_.req_key == 0)
            {
                return;
            }
            if (request_pause_)
            {
                return;
            }

            // If the animator arrived without LeaveState having been called, the old UI is closed
            // here first.
            if (!request_leaved_)
            {
                LeaveState(name_hash);
            }

            if (req_param_.type == RequestType.Stack)
            {
                Open(req_param_.req_key);
            }
            else
            {
                Open(req_param_.req_key);
            }

            // Open has already cleared req_param_ at this point, so a second OnState for the same
            // arrival returns early and the event fires once.
            if (request_comp_event_ != null)
            {
                request_comp_event_();
            }
        }

        /// <summary>
        /// リクエスト完了を一時停止する
        /// </summary>
        /// <param name="enabled"></param>
        public void PauseRequest(bool enabled)
        {
            request_pause_ = enabled;
            if (enabled)
            {
                // With speed 1, true saves 1 and sets 0, and false restores 1 and resets the saved
                // value to -1.
                request_pause_spd_ = anim_.speed;
                anim_.speed = 0.0f;
            }
            else
            {
                anim_.speed = request_pause_spd_;
                request_pause_spd_ = -1.0f;
            }
        }
        /// <summary>
        /// 遷移キャンセル
        /// </summary>
        /// <param name="name_hash"></param>
        public void CancelRequest(int name_hash)
        {
            // Clearing the pending request first keeps the duplicate check in ChangeRequest from
            // rejecting the Pop, which returns to the top stacked key or to the default key.
            req_param_.req_key = 0;
            req_param_.type = RequestType.OverWrite;
            ChangeRequest(RequestType.Pop, 0);
        }
        /// <summary>
        /// 状態遷移ストップ用
        /// </summary>
        /// <param name="enable"></param>
        public void PauseState(bool enable)
        {
            // Only the first true and the first false after it take effect. If no target is open,
            // the recorded key is 0, so nothing is paused.
            if (enable && pause_state_key_ == 0)
            {
                pause_state_key_ = active_target_key_;
                Close();
            }
            else if (!enable && pause_state_key_ != 0)
            {
                Open(pause_state_key_);
                pause_state_key_ = 0;
            }
        }
        /// <summary>
        /// 状態遷移のリクエスト
        /// ------------ここまで--------------
        /// </summary>

        /// <summary>
        /// ファイル名を返す
        /// </summary>
        /// <returns></returns>
        public string GetFileName()
        {
            var anim = GetComponent<Animator>();
            // The other name helpers build on the controller asset's name; a controller named
            // Title gives "EnumTitle", "TitleBase", "TitleBaseToggle" and "UITitle".
            return anim.runtimeAnimatorController.name;
        }

        /// <summary>
        /// EnumのファイルPath
        /// </summary>
        /// <returns></returns>
        public string GetEnumName()
        {
            return "Enum" + GetFileName();
        }

        /// <summary>
        /// BaseClassのファイルPath
        /// </summary>
        /// <returns></returns>
        public string GetBaseFileName()
        {
            return GetFileName() + "Base";
        }

        /// <summary>
        /// BaseClassのファイルPath
        /// </summary>
        /// <returns></returns>
        public string GetBaseToggleFileName()
        {
            return GetFileName() + "BaseToggle";
        }

        /// <summary>
        /// ファイル名を返す
        /// </summary>
        /// <returns></returns>
        public string GetComponentName()
        {
            return "UI" + GetFileName();
        }

    }
}
