/*
 * Turns title-screen state values into change requests on a UIStateMachine found on the same
 * GameObject. Awake fetches the machine, and it only logs an error when setup_state_ is still the
 * Max sentinel. Initialize, called after Awake, sets the machine up for EnumTitleStateMachine with
 * setup_state_ and then requests an OverWrite to that state. Every other public method forwards
 * one ChangeRequest. The per-screen pairs differ only in request type: the Stack variant sends
 * Stack and the OverWrite variant sends OverWrite, and both send Pop when passed false, so one
 * method can open and close a screen.
 */
using System.Collections.Generic;
using System.Linq;

namespace app
{
	public class TitleStateMachineBase : UnityEngine.MonoBehaviour
	{
		//! StateMechine.
		private UIStateMachine state_machine_;
		//!スタート時の状態遷移.
		[UnityEngine.SerializeField]
		private EnumTitleStateMachine setup_state_ = EnumTitleStateMachine.Max;

		/// <summary>
		/// StateMechineを取得.
		/// </summary>
		public UIStateMachine StateMachine { get { return state_machine_; } }

		/// <summary>
		/// 開始処理.
		/// </summary>
		private void Awake()
		{
			// This is null when no UIStateMachine is attached, and every later call on
			// state_machine_ then throws.
			state_machine_ = GetComponent<UIStateMachine>();

			// Max marks an unset start state; the error is logged but Awake continues, so
			// Initialize would still run with Max.
			if (setup_state_ == EnumTitleStateMachine.Max)
			{
				UnityEngine.Debug.LogError("状態遷移の初期値を設定して下さい。");
			}
		}

		/// <summary>
		/// ステートマシンの初期化.
		/// </summary>
		public void Initialize()
		{
			// StateMachine型好きなので初期化する
			state_machine_.Initialize<EnumTitleStateMachine>((int)setup_state_);
			// 指定した遷移先に移動
			ChangeState(setup_state_, UIStateMachine.RequestType.OverWrite);
		}

		/// <summary>
		/// 状態遷移変更.
		/// </summary>
		public void ChangeState(EnumTitleStateMachine state, UIStateMachine.RequestType type)
		{
			// The machine works in ints, so the enum is cast; ChangeState(int) takes the number
			// directly and always overwrites.
			state_machine_.ChangeRequest(type, (int)state);
		}

		public void ChangeState(int state)
		{
			state_machine_.ChangeRequest(UIStateMachine.RequestType.OverWrite, state);
		}

		public void ChangeStateStack(int state)
		{
			// Same as ChangeState(int), but with a Stack request instead of OverWrite.
			state_machine_.ChangeRequest(UIStateMachine.RequestType.Stack, state);
		}

		public void ChangeStatePop()
		{
			// Pop and Pop2 requests pass 0 as the state number; only the request type differs
			// between the two.
			state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop, 0);
		}

		public void ChangeStatePop2()
		{
			state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop2, 0);
		}

		public void ChangeStateDefaultStack(bool is_enable = true)
		{
			// Example: ChangeStateDefaultStack(false) sends Pop with Default as the state, not a
			// Stack request.
			ChangeState(EnumTitleStateMachine.Default, is_enable ? UIStateMachine.RequestType.Stack : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateDefaultOverWrite(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.Default, is_enable ? UIStateMachine.RequestType.OverWrite : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStatePolicyDialogStack(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.PolicyDialog, is_enable ? UIStateMachine.RequestType.Stack : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStatePolicyDialogOverWrite(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.PolicyDialog, is_enable ? UIStateMachine.RequestType.OverWrite : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateErrorMsgStack(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.ErrorMsg, is_enable ? UIStateMachine.RequestType.Stack : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateErrorMsgOverWrite(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.ErrorMsg, is_enable ? UIStateMachine.RequestType.OverWrite : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateSupportMsgStack(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.SupportMsg, is_enable ? UIStateMachine.RequestType.Stack : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateSupportMsgOverWrite(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.SupportMsg, is_enable ? UIStateMachine.RequestType.OverWrite : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateSupportConnectingStack(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.SupportConnecting, is_enable ? UIStateMachine.RequestType.Stack : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateSupportConnectingOverWrite(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.SupportConnecting, is_enable ? UIStateMachine.RequestType.OverWrite : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateSupportConnectCompStack(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.SupportConnectComp, is_enable ? UIStateMachine.RequestType.Stack : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateSupportConnectCompOverWrite(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.SupportConnectComp, is_enable ? UIStateMachine.RequestType.OverWrite : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateGameExitStack(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.GameExit, is_enable ? UIStateMachine.RequestType.Stack : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateGameExitOverWrite(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.GameExit, is_enable ? UIStateMachine.RequestType.OverWrite : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateSupportConnectFailedStack(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.SupportConnectFailed, is_enable ? UIStateMachine.RequestType.Stack : UIStateMachine.RequestType.Pop);
		}

		public void ChangeStateSupportConnectFailedOverWrite(bool is_enable = true)
		{
			ChangeState(EnumTitleStateMachine.SupportConnectFailed, is_enable ? UIStateMachine.RequestType.OverWrite : UIStateMachine.RequestType.Pop);
		}
	}
}
