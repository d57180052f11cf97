/*
 * Drives the UIStateMachine on the same GameObject through the EnumRescueStateMachine states,
 * using the same setup path as RescueStateMachineBase. Each named transition method takes a bool
 * and issues its Stack or OverWrite request only when the bool is true. This lets a caller pass an
 * on/off value straight through without the off side causing a transition. The int-taking methods
 * and the pop methods are not gated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace app
{
	public class RescueStateMachineBaseToggle : MonoBehaviour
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
			// Only a declared enum value passes this check. Anything else is logged below.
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
			// Initialize is not gated by a bool and always issues this OverWrite request.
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

		public void ChangeStatePop()
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop, 0);
		}

		public void ChangeStatePop2()
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop2, 0);
		}

		/// <summary>
		/// For example, calling with false then true issues a single Stack request for Photo.
		/// </summary>
		public void ChangeStatePhotoStack(bool enable)
		{
			// A false value returns without touching the state machine. Nothing is stored between
			// calls.
			if (enable)
			{
				this.ChangeState(EnumRescueStateMachine.Photo, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStatePhotoOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumRescueStateMachine.Photo, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateRewardCoinStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumRescueStateMachine.RewardCoin, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateRewardCoinOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumRescueStateMachine.RewardCoin, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateFinishStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumRescueStateMachine.Finish, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateFinishOverWrite(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumRescueStateMachine.Finish, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void ChangeStateRewardPartsStack(bool enable)
		{
			if (enable)
			{
				this.ChangeState(EnumRescueStateMachine.RewardParts, UIStateMachine.RequestType.Stack);
			}
		}

		public void ChangeStateRewardPartsOverWrite(bool enable)
		{
			if (enable)
			{
				// Last gated method. Other enum states are reachable only through the ungated int
				// overloads.
				this.ChangeState(EnumRescueStateMachine.RewardParts, UIStateMachine.RequestType.OverWrite);
			}
		}
	}
}
