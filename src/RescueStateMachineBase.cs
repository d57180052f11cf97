/*
 * Drives the UIStateMachine on the same GameObject through the EnumRescueStateMachine states. It
 * follows the same flow as the main-game version: Awake fetches and checks, Start optionally
 * initializes, and Initialize sets up the machine and requests the starting state. Every
 * transition becomes a ChangeRequest call with an int state and a request type. The named methods
 * cover four states: Photo, RewardCoin, Finish and RewardParts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace app
{
	public class RescueStateMachineBase : MonoBehaviour
	{
		private UIStateMachine state_machine_;

		[SerializeField]
		[Tooltip("起動時に自動で初期化する")]
		private bool auto_initialize_;

		[Tooltip("初期の状態")]
		[SerializeField]
		private EnumRescueStateMachine setup_state_ = EnumRescueStateMachine.Max;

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
			Array values = Enum.GetValues(typeof(EnumRescueStateMachine));
			// False for any value outside the declared enum members, which is logged in the else
			// branch.
			if (Array.Exists<int>((int[])values, (int s) => s == (int)this.setup_state_))
			{
				if (this.setup_state_ == EnumRescueStateMachine.Max)
				{
					Debug.LogError("状態遷移の初期値を設定して下さい。");
				}
			}
			else
			{
				Debug.LogError("状態遷移の初期値を設定して下さい。");
			}
		}

		private void Start()
		{
			if (this.auto_initialize_)
			{
				this.Initialize();
			}
		}

		public void Initialize()
		{
			this.state_machine_.Initialize<EnumRescueStateMachine>((int)this.setup_state_);
			// Requested with OverWrite right after the machine is set up with the same state's int
			// value.
			this.ChangeState(this.setup_state_, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeState(EnumRescueStateMachine state, UIStateMachine.RequestType type)
		{
			this.state_machine_.ChangeRequest(type, (int)state);
		}

		public void ChangeState(int state)
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.OverWrite, state);
		}

		public void ChangeStateStack(int state)
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Stack, state);
		}

		/// <summary>
		/// The pop requests take no state here, so 0 is passed.
		/// </summary>
		public void ChangeStatePop()
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop, 0);
		}

		public void ChangeStatePop2()
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop2, 0);
		}

		/// <summary>
		/// Each pair below fixes one state and issues either a Stack or an OverWrite request
		/// through ChangeState.
		/// </summary>
		public void ChangeStatePhotoStack()
		{
			this.ChangeState(EnumRescueStateMachine.Photo, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStatePhotoOverWrite()
		{
			this.ChangeState(EnumRescueStateMachine.Photo, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateRewardCoinStack()
		{
			this.ChangeState(EnumRescueStateMachine.RewardCoin, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateRewardCoinOverWrite()
		{
			this.ChangeState(EnumRescueStateMachine.RewardCoin, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateFinishStack()
		{
			this.ChangeState(EnumRescueStateMachine.Finish, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateFinishOverWrite()
		{
			this.ChangeState(EnumRescueStateMachine.Finish, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateRewardPartsStack()
		{
			this.ChangeState(EnumRescueStateMachine.RewardParts, UIStateMachine.RequestType.Stack);
		}

		/// <summary>
		/// Last pair. Any other enum state is reachable only through the int overloads.
		/// </summary>
		public void ChangeStateRewardPartsOverWrite()
		{
			this.ChangeState(EnumRescueStateMachine.RewardParts, UIStateMachine.RequestType.OverWrite);
		}
	}
}
