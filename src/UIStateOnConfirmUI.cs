/*
 * Animator state behaviour that shows a confirmation dialog when its state is entered. It first
 * freezes the owning UIStateMachine's pending request, then opens a dialog chosen by type from the
 * game canvas. The dialog carries the animator's GameObject back to the callbacks. Confirming
 * resumes the animator and finishes the request through OnState. Cancelling resumes it and either
 * finishes the request anyway (decide_force) or cancels it, which pops back. A price label adds a
 * formatted price to the message.
 */
using UnityEngine;


namespace app
{
    /// <summary>
    /// UIStateMachineでConfrimationUIを表示する
    /// </summary>
    [RequireComponent(typeof(UIState))]
    public class UIStateOnConfirmUI : StateMachineBehaviour
    {
        public enum ConfirmType
        {
            NoButton,
            OneButton,
            TwoButton,
            AdButton,
            BuyCoin,
            BuyDiamond,
            ImageOneButton,
        }


        [SerializeField]
        [Tooltip("表示するConfirmUIの種類")]
        private ConfirmType type = ConfirmType.NoButton;
        [Tooltip("×で閉じてもYESボタンと同じ扱いにする")]
        [SerializeField]
        private bool decide_force = false;

        [Tooltip("メッセージ本文のラベル")]
        [SerializeField]
        private string msg_label = string.Empty;
        [SerializeField]
        [Tooltip("YESボタン")]
        private string yes_label = "MSG_UI_COM_YES";
        [SerializeField]
        [Tooltip("NOボタン")]
        private string no_label = "MSG_UI_COM_NO";

        [Tooltip("メッセージ本文に使用する値段ラベル")]
        [SerializeField]
        private string price_label = string.Empty;


        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Pausing first matters: OnState ignores arrival while the request is paused, so the
            // target UI opens only after the dialog is answered.
            animator.GetComponent<UIStateMachine>().PauseRequest(true);
            OpenConfirmUI(animator);
        }

        private void OpenConfirmUI(Animator animator)
        {
            ConfrimationUI ui = null;

            switch (type)
            {
                case ConfirmType.AdButton:
                    ui = GameManager.GameCanvas_.ConfirmAdUI;
                    break;
                case ConfirmType.BuyCoin:
                    // BuyCoin and BuyDiamond share the same price dialog.
                    ui = GameManager.GameCanvas_.ConfirmPriceUI;
                    break;
                case ConfirmType.BuyDiamond:
                    ui = GameManager.GameCanvas_.ConfirmPriceUI;
                    break;
                case ConfirmType.NoButton:
                    ui = GameManager.GameCanvas_.ConfirmNoButtonUI;
                    break;
                case ConfirmType.OneButton:
                    ui = GameManager.GameCanvas_.ConfirmCommonUI;
                    break;
                case ConfirmType.TwoButton:
                    ui = GameManager.GameCanvas_.ConfirmTwoButtonUI;
                    break;
                case ConfirmType.ImageOneButton:
                    ui = GameManager.GameCanvas_.ConfirmImageOneButtonUI;
                    break;
            }
            // The callbacks receive only the dialog, so this stored object is how they find the
            // UIStateMachine to resume.
            ui.TemporaryGameObject = animator.gameObject;
            ui.Open((target) =>
            {
                Decide(target);

            }, (target) =>
            {
                Cancel(target);

            }, msg_label, yes_label, no_label, true, false);

            if (!string.IsNullOrEmpty(price_label))
            {
                // The label is turned into a numeric price id; if a price is found, the message
                // text for msg_label is formatted with its value as {0}, so "Buy for {0}?" with
                // value 100 becomes "Buy for 100?". Otherwise the message set by Open stays.
                var info = PriceManager.GetPriceInfo(Util.StringToUInt32(price_label));
                if (info != null)
                {
                    string msg = string.Format(TextManager.GetText(msg_label), info.Value);
                    ui.message_text_.SetMessage(msg);
                }
            }
        }

        private void Decide(ConfrimationUI ui)
        {
            var state_machine = ui.TemporaryGameObject.GetComponent<UIStateMachine>();
            state_machine.PauseRequest(false);
            // Passes the hash of the layer 0 state the animator is in now; OnState opens whatever
            // request is pending.
            state_machine.OnState(state_machine.GetAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash);
            GameManager.GameCanvas_.ConfirmCommonUI.TemporaryGameObject = null;
        }

        private void Cancel(ConfrimationUI ui)
        {
            var state_machine = ui.TemporaryGameObject.GetComponent<UIStateMachine>();
            state_machine.PauseRequest(false);
            if (decide_force)
            {
                state_machine.OnState(state_machine.GetAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash);
            }
            else
            {
                // CancelRequest drops the pending request and issues a Pop back to the previous
                // screen.
                state_machine.CancelRequest(state_machine.GetAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash);
            }
            GameManager.GameCanvas_.ConfirmCommonUI.TemporaryGameObject = null;
        }
    }
}
