using UnityEngine;

namespace app
{
	/// <summary>
	/// The title screen's UI state machine (EnumTitleStateMachine), as TitleScene drives it.
	/// </summary>
	[RequireComponent(typeof(UIStateMachine))]
	public class UIStateMachineTitle : MonoBehaviour
	{
		//UI制御.
		UIStateMachine state_machine_;
		public UIStateMachine StateMachine
		{
			get { return state_machine_; }
		}

		void Awake()
		{
			state_machine_ = GetComponent<UIStateMachine>();
		}

		/// <summary>
		/// Starts at Default, the title itself.
		/// </summary>
		public void Initialize()
		{
			state_machine_.Initialize<EnumTitleStateMachine>((int)EnumTitleStateMachine.Default);
			GameManager.ActiveStateMachine = state_machine_;
			ChangeState(EnumTitleStateMachine.Default, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeState(EnumTitleStateMachine state, UIStateMachine.RequestType type)
		{
			state_machine_.ChangeRequest(type, (int)state);
		}

		public void ChangeStatePop()
		{
			// Pop ignores the state key, so 0 is passed.
			state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop, 0);
		}

		/// <summary>
		/// Back to the title, dropping whatever was stacked.
		/// </summary>
		public void ChangeStateDefault()
		{
			ChangeState(EnumTitleStateMachine.Default, UIStateMachine.RequestType.OverWrite);
		}

		/// <summary>
		/// The quit dialog over the title; the back key pops it.
		/// </summary>
		public void ChangeStateGameExit(bool is_show = true)
		{
			ChangeState(EnumTitleStateMachine.GameExit, is_show ? UIStateMachine.RequestType.Stack : UIStateMachine.RequestType.Pop);
		}

		/// <summary>
		/// The policy dialog over the title; the back key pops it.
		/// </summary>
		public void ChangeStatePolicyDialog(bool is_show = true)
		{
			ChangeState(EnumTitleStateMachine.PolicyDialog, is_show ? UIStateMachine.RequestType.Stack : UIStateMachine.RequestType.Pop);
		}

		/// <summary>
		/// Waiting for the user support server: overwrites, so the back key has nothing to pop
		/// meanwhile.
		/// </summary>
		public void ChangeStateSupportConnection()
		{
			ChangeState(EnumTitleStateMachine.SupportConnecting, UIStateMachine.RequestType.OverWrite);
		}

		/// <summary>
		/// The support id came back; the back key returns to Default.
		/// </summary>
		public void ChangeStateSupportConnectComp()
		{
			ChangeState(EnumTitleStateMachine.SupportConnectComp, UIStateMachine.RequestType.OverWrite);
		}

		/// <summary>
		/// The support request failed or timed out; the back key returns to Default.
		/// </summary>
		public void ChangeStateSupportConnectFailed()
		{
			ChangeState(EnumTitleStateMachine.SupportConnectFailed, UIStateMachine.RequestType.OverWrite);
		}
	}
}
