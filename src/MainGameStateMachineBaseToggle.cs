/*
 * Drives the UIStateMachine on the same GameObject through the EnumMainGameStateMachine states.
 * Setup matches MainGameStateMachineBase: Awake fetches the component and checks the inspector's
 * starting state, and Start can call Initialize. The difference is in the named transition
 * methods, each of which takes a bool and issues its request only when that bool is true. A caller
 * can pass an on/off value straight through, and only the on side causes a transition. The
 * int-taking methods and the pop methods are not gated and always issue their request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace app
{
	public class MainGameStateMachineBaseToggle : MonoBehaviour
	{
		/// <summary>
		/// Fetched in Awake and used by every method. It stays null if no UIStateMachine is on the
		/// GameObject, and any call on it then throws a NullReferenceException.
		/// </summary>
		private UIStateMachine state_machine_;

		/// <summary>
		/// When true, Start runs Initialize. Otherwise Initialize must be called by other code
		/// after Awake has set state_machine_.
		/// </summary>
		[SerializeField]
		[Tooltip("起動時に自動で初期化する")]
		private bool auto_initialize_;

		/// <summary>
		/// Max is the default and is logged as unset in Awake, so each instance should choose a
		/// real state.
		/// </summary>
		[Tooltip("初期の状態")]
		[SerializeField]
		private EnumMainGameStateMachine setup_state_ = EnumMainGameStateMachine.Max;

		/// <summary>
		/// Returns the component these methods drive, or null before Awake.
		/// </summary>
		public UIStateMachine StateMachine
		{
			get
			{
				return this.state_machine_;
			}
		}

		private void Awake()
		{
			this.state_machine_ = base.GetComponent<UIStateMachine>();
			// All declared enum values, used only to check setup_state_.
			Array values = Enum.GetValues(typeof(EnumMainGameStateMachine));
			// Matches only when setup_state_ is one of the declared values. Anything else takes
			// the else branch and logs.
			if (Array.Exists<int>((int[])values, (int s) => s == (int)this.setup_state_))
			{
				// Max is declared, but it is treated as unset and gets the same message as an
				// undeclared value.
				if (this.setup_state_ == EnumMainGameStateMachine.Max)
				{
					Debug.LogError("状態遷移の初期値を設定して下さい。");
				}
			}
			else
			{
				// Logging is the only reaction. Initialize later still uses the value.
				Debug.LogError("状態遷移の初期値を設定して下さい。");
			}
		}

		/// <summary>
		/// Awake has already run by the time Start runs, so Initialize finds state_machine_ set.
		/// </summary>
		private void Start()
		{
			if (this.auto_initialize_)
			{
				this.Initialize();
			}
		}

		/// <summary>
		/// Sets up the machine with the starting state's number first, then requests that state
		/// with OverWrite. Neither step is gated by a bool.
		/// </summary>
		public void Initialize()
		{
			this.state_machine_.Initialize<EnumMainGameStateMachine>((int)this.setup_state_);
			this.ChangeState(this.setup_state_, UIStateMachine.RequestType.OverWrite);
		}

		/// <summary>
		/// Every gated method below ends here once its bool is true. The state is cast to int for
		/// ChangeRequest.
		/// </summary>
		public void ChangeState(EnumMainGameStateMachine state, UIStateMachine.RequestType type)
		{
			this.state_machine_.ChangeRequest(type, (int)state);
		}

		/// <summary>
		/// Ungated, with OverWrite fixed. The int is passed on without any check against the enum.
		/// </summary>
		public void ChangeState(int state)
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.OverWrite, state);
		}

		/// <summary>
		/// Ungated, with Stack fixed. It otherwise matches the int overload above.
		/// </summary>
		public void ChangeStateStack(int state)
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Stack, state);
		}

		/// <summary>
		/// Ungated. The pop requests carry no target here, so 0 is passed as the state.
		/// </summary>
		public void ChangeStatePop()
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop, 0);
		}

		/// <summary>
		/// Ungated as well. It differs from ChangeStatePop only in the request type.
		/// </summary>
		public void ChangeStatePop2()
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop2, 0);
		}

		/// <summary>
		/// When enable is false the call does nothing. For example, calling with true then false
		/// issues exactly one Stack request for Default.
		/// </summary>
		public void ChangeStateDefaultStack(bool enable)
		{
			// The only guard in these methods. A false value returns without reaching the state
			// machine, so nothing here undoes an earlier transition.
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Default, UIStateMachine.RequestType.Stack);
			}
		}

		/// <summary>
		/// Same gate as the Stack variant. Only the request type differs.
		/// </summary>
		public void ChangeStateDefaultOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Default, UIStateMachine.RequestType.OverWrite);
			}
		}

		/// <summary>
		/// Like every pair that follows, one method gates a Stack request and the other gates an
		/// OverWrite request, each for a single fixed state.
		/// </summary>
		public void ChangeStateResultWinStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.ResultWin, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateResultWinOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.ResultWin, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateResultLoseStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.ResultLose, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateResultLoseOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.ResultLose, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateContinueStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Continue, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateContinueOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Continue, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateResultLoginShotStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.ResultLoginShot, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateResultLoginShotOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.ResultLoginShot, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateLifeShopStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.LifeShop, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateLifeShopOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.LifeShop, UIStateMachine.RequestType.OverWrite);
			}
		}

		/// <summary>
		/// Calling twice with true issues two requests, because no check here prevents repeats.
		/// </summary>
		public void ChangeStateGiveUpStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.GiveUp, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateGiveUpOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.GiveUp, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateCharaReleaseStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.CharaRelease, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateCharaReleaseOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.CharaRelease, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateTutorialStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Tutorial, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateTutorialOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Tutorial, UIStateMachine.RequestType.OverWrite);
			}
		}

		/// <summary>
		/// Gated the same way as the others. A false value leaves the current state as it is.
		/// </summary>
		public void ChangeStatePauseMenuStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.PauseMenu, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStatePauseMenuOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.PauseMenu, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateStageInfoStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.StageInfo, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateStageInfoOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.StageInfo, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateDiamondShopStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.DiamondShop, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateDiamondShopOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.DiamondShop, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateFriendInviteStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.FriendInvite, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateFriendInviteOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.FriendInvite, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateReviewStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Review, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateReviewOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Review, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateLifeRequestStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.LifeRequest, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateLifeRequestOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.LifeRequest, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateLifeInviteStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.LifeInvite, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateLifeInviteOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.LifeInvite, UIStateMachine.RequestType.OverWrite);
			}
		}

		/// <summary>
		/// The bool is not stored, so each call is judged only on its own argument.
		/// </summary>
		public void ChangeStateFacebookPostingStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.FacebookPosting, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateFacebookPostingOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.FacebookPosting, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateDiamondConfrimStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.DiamondConfrim, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateDiamondConfrimOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.DiamondConfrim, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateTutorialDragGuideStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.TutorialDragGuide, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateTutorialDragGuideOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.TutorialDragGuide, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateDiamondBuyConfrimStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.DiamondBuyConfrim, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateDiamondBuyConfrimOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.DiamondBuyConfrim, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateRewordFailedStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.RewordFailed, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateRewordFailedOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.RewordFailed, UIStateMachine.RequestType.OverWrite);
			}
		}

		/// <summary>
		/// Error states follow the same gate and request types as every other state here.
		/// </summary>
		public void ChangeStateNetworkConnectErrorStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.NetworkConnectError, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateNetworkConnectErrorOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.NetworkConnectError, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateDiamondBuyAppSwitchErrorStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.DiamondBuyAppSwitchError, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateDiamondBuyAppSwitchErrorOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.DiamondBuyAppSwitchError, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateRescueStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Rescue, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateRescueOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Rescue, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateSettlementStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Settlement, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateSettlementOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Settlement, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateTransactionStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Transaction, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateTransactionOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.Transaction, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateRescueSetupStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.RescueSetup, UIStateMachine.RequestType.Stack);
			}
		}

		/// <summary>
		/// Last gated method. A new enum state can already be reached ungated through the int
		/// overloads, but it needs its own gated pair to be reachable this way.
		/// </summary>
		public void ChangeStateRescueSetupOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumMainGameStateMachine.RescueSetup, UIStateMachine.RequestType.OverWrite);
			}
		}
	}
}
