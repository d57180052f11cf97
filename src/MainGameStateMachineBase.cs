/*
 * Drives the UIStateMachine on the same GameObject through the main-game states of
 * EnumMainGameStateMachine. Awake fetches that component and checks the starting state set in the
 * inspector. Start then optionally calls Initialize, which sets up the machine and requests the
 * starting state. Every later transition turns a state into its int value, pairs it with a request
 * type (OverWrite, Stack, Pop or Pop2) and hands both to ChangeRequest. The many parameterless
 * methods fix both state and request type, so callers pass no arguments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace app
{
	public class MainGameStateMachineBase : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake and used by every other method. If the GameObject has no UIStateMachine it
		/// stays null, and Initialize and every ChangeState call then throw a
		/// NullReferenceException.
		/// </summary>
		private UIStateMachine state_machine_;

		/// <summary>
		/// When true, Start calls Initialize. When false, other code must call Initialize, and it
		/// must do so after Awake so that state_machine_ is already set.
		/// </summary>
		[SerializeField]
		[Tooltip("起動時に自動で初期化する")]
		private bool auto_initialize_;

		/// <summary>
		/// Defaults to Max, which Awake reports as unset, so each instance needs a real state
		/// chosen in the inspector.
		/// </summary>
		[Tooltip("初期の状態")]
		[SerializeField]
		private EnumMainGameStateMachine setup_state_ = EnumMainGameStateMachine.Max;

		/// <summary>
		/// Gives other code the same component these methods drive. It is null until Awake has run.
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
			// Collects every declared value of the enum so that setup_state_ can be checked
			// against them.
			Array values = Enum.GetValues(typeof(EnumMainGameStateMachine));
			// True only when setup_state_ equals a declared value. A value cast from an undeclared
			// integer falls to the else branch.
			if (Array.Exists<int>((int[])values, (int s) => s == (int)this.setup_state_))
			{
				// Max is a declared value but still counts as unset, so it gets the same error as
				// an undeclared one.
				if (this.setup_state_ == EnumMainGameStateMachine.Max)
				{
					Debug.LogError("状態遷移の初期値を設定して下さい。");
				}
			}
			else
			{
				// Only logs. Start and Initialize still go ahead with the same value afterwards.
				Debug.LogError("状態遷移の初期値を設定して下さい。");
			}
		}

		/// <summary>
		/// Runs after Awake, so state_machine_ is already fetched when auto-initializing.
		/// </summary>
		private void Start()
		{
			if (this.auto_initialize_)
			{
				this.Initialize();
			}
		}

		/// <summary>
		/// Works in two steps on the same starting state: it sets up the machine with the state's
		/// int value, then issues an OverWrite request for it.
		/// </summary>
		public void Initialize()
		{
			// This comes before the change request, so the machine is set up before it receives
			// its first request.
			this.state_machine_.Initialize<EnumMainGameStateMachine>((int)this.setup_state_);
			// Uses the same ChangeState path as every other transition, with OverWrite fixed.
			this.ChangeState(this.setup_state_, UIStateMachine.RequestType.OverWrite);
		}

		/// <summary>
		/// Every named method below goes through here. The enum is cast to its int value before it
		/// is passed to ChangeRequest.
		/// </summary>
		public void ChangeState(EnumMainGameStateMachine state, UIStateMachine.RequestType type)
		{
			this.state_machine_.ChangeRequest(type, (int)state);
		}

		/// <summary>
		/// Takes a raw int and fixes OverWrite. The value is not checked against the enum here, so
		/// any int reaches ChangeRequest unchanged.
		/// </summary>
		public void ChangeState(int state)
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.OverWrite, state);
		}

		/// <summary>
		/// Same as the int overload above, but issues a Stack request.
		/// </summary>
		public void ChangeStateStack(int state)
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Stack, state);
		}

		/// <summary>
		/// The pop requests take no target state here, so 0 fills the state argument.
		/// </summary>
		public void ChangeStatePop()
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop, 0);
		}

		/// <summary>
		/// Differs from ChangeStatePop only in the request type passed to ChangeRequest.
		/// </summary>
		public void ChangeStatePop2()
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop2, 0);
		}

		/// <summary>
		/// Each pair from here on fixes one state. The Stack method issues a Stack request and the
		/// OverWrite method issues an OverWrite request, both through ChangeState.
		/// </summary>
		public void ChangeStateDefaultStack()
		{
			this.ChangeState(EnumMainGameStateMachine.Default, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateDefaultOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.Default, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateResultWinStack()
		{
			this.ChangeState(EnumMainGameStateMachine.ResultWin, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateResultWinOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.ResultWin, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateResultLoseStack()
		{
			this.ChangeState(EnumMainGameStateMachine.ResultLose, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateResultLoseOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.ResultLose, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateContinueStack()
		{
			this.ChangeState(EnumMainGameStateMachine.Continue, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateContinueOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.Continue, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateResultLoginShotStack()
		{
			this.ChangeState(EnumMainGameStateMachine.ResultLoginShot, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateResultLoginShotOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.ResultLoginShot, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateLifeShopStack()
		{
			this.ChangeState(EnumMainGameStateMachine.LifeShop, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateLifeShopOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.LifeShop, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateGiveUpStack()
		{
			this.ChangeState(EnumMainGameStateMachine.GiveUp, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateGiveUpOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.GiveUp, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateCharaReleaseStack()
		{
			this.ChangeState(EnumMainGameStateMachine.CharaRelease, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateCharaReleaseOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.CharaRelease, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateTutorialStack()
		{
			this.ChangeState(EnumMainGameStateMachine.Tutorial, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateTutorialOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.Tutorial, UIStateMachine.RequestType.OverWrite);
		}

		/// <summary>
		/// As with the other pairs, the current state is not checked here before the request is
		/// issued.
		/// </summary>
		public void ChangeStatePauseMenuStack()
		{
			this.ChangeState(EnumMainGameStateMachine.PauseMenu, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStatePauseMenuOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.PauseMenu, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateStageInfoStack()
		{
			this.ChangeState(EnumMainGameStateMachine.StageInfo, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateStageInfoOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.StageInfo, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateDiamondShopStack()
		{
			this.ChangeState(EnumMainGameStateMachine.DiamondShop, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateDiamondShopOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.DiamondShop, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateFriendInviteStack()
		{
			this.ChangeState(EnumMainGameStateMachine.FriendInvite, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateFriendInviteOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.FriendInvite, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateReviewStack()
		{
			this.ChangeState(EnumMainGameStateMachine.Review, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateReviewOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.Review, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateLifeRequestStack()
		{
			this.ChangeState(EnumMainGameStateMachine.LifeRequest, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateLifeRequestOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.LifeRequest, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateLifeInviteStack()
		{
			this.ChangeState(EnumMainGameStateMachine.LifeInvite, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateLifeInviteOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.LifeInvite, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateFacebookPostingStack()
		{
			this.ChangeState(EnumMainGameStateMachine.FacebookPosting, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateFacebookPostingOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.FacebookPosting, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateDiamondConfrimStack()
		{
			this.ChangeState(EnumMainGameStateMachine.DiamondConfrim, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateDiamondConfrimOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.DiamondConfrim, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateTutorialDragGuideStack()
		{
			this.ChangeState(EnumMainGameStateMachine.TutorialDragGuide, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateTutorialDragGuideOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.TutorialDragGuide, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateDiamondBuyConfrimStack()
		{
			this.ChangeState(EnumMainGameStateMachine.DiamondBuyConfrim, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateDiamondBuyConfrimOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.DiamondBuyConfrim, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateRewordFailedStack()
		{
			this.ChangeState(EnumMainGameStateMachine.RewordFailed, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateRewordFailedOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.RewordFailed, UIStateMachine.RequestType.OverWrite);
		}

		/// <summary>
		/// Error states use the same two request types as the others, and nothing in this class
		/// treats them differently.
		/// </summary>
		public void ChangeStateNetworkConnectErrorStack()
		{
			this.ChangeState(EnumMainGameStateMachine.NetworkConnectError, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateNetworkConnectErrorOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.NetworkConnectError, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateDiamondBuyAppSwitchErrorStack()
		{
			this.ChangeState(EnumMainGameStateMachine.DiamondBuyAppSwitchError, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateDiamondBuyAppSwitchErrorOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.DiamondBuyAppSwitchError, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateRescueStack()
		{
			this.ChangeState(EnumMainGameStateMachine.Rescue, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateRescueOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.Rescue, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateSettlementStack()
		{
			this.ChangeState(EnumMainGameStateMachine.Settlement, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateSettlementOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.Settlement, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateTransactionStack()
		{
			this.ChangeState(EnumMainGameStateMachine.Transaction, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateTransactionOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.Transaction, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateRescueSetupStack()
		{
			this.ChangeState(EnumMainGameStateMachine.RescueSetup, UIStateMachine.RequestType.Stack);
		}

		/// <summary>
		/// Last pair. A state added to the enum can already be reached through the int overloads,
		/// but it needs its own pair to be reachable without arguments.
		/// </summary>
		public void ChangeStateRescueSetupOverWrite()
		{
			this.ChangeState(EnumMainGameStateMachine.RescueSetup, UIStateMachine.RequestType.OverWrite);
		}
	}
}
