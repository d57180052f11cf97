/*
 * Switches the UIStateMachine on the same GameObject between the parts-select states from
 * bool-valued calls: each handler issues a Stack or OverWrite request for PartsController or
 * Default only when its argument is true. Awake fetches the component and checks the serialized
 * starting state, and Initialize, run from Start only when auto-initialization is enabled, calls
 * the machine's Initialize and overwrites to that state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace app
{
	/// <summary>
	/// キャラクター作成パーツ選択切り替えのステートマシン.
	/// </summary>
	public class CharacterCreatePartsSelectControllerBaseToggle : MonoBehaviour {
		/// <summary>
		/// Null until Awake; Initialize and every request method read it.
		/// </summary>
		UIStateMachine		state_machine_ 		= null;
		
		[Tooltip("起動時に自動で初期化する")]
		[SerializeField]
		bool				auto_initialize_	= false;

		/// <summary>
		/// Left at Max, it triggers the Awake error, and Initialize would still pass Max to the
		/// machine.
		/// </summary>
		[SerializeField]
		[Tooltip("初期の状態")]
		EnumCharacterCreatePartsSelectController		setup_state_		= EnumCharacterCreatePartsSelectController.Max;


		public UIStateMachine StateMachine
		{
			get { return this.state_machine_; }
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		void Awake()
		{
			this.state_machine_		   = this.GetComponent<UIStateMachine>();
			
			//要素があるかチェック.
			Array runEnums = Enum.GetValues (typeof(EnumCharacterCreatePartsSelectController));
			
			// Catches two cases with one message: an undeclared number fails this test, and the
			// declared but unset Max passes it and is caught by the inner comparison.
			if (Array.Exists(runEnums as int[], s => s == (int)this.setup_state_))
			{
				if(this.setup_state_ == EnumCharacterCreatePartsSelectController.Max)
				{
					Debug.LogError("状態遷移の初期値を設定して下さい。");			
				}
			}
			else
			{
				Debug.LogError("状態遷移の初期値を設定して下さい。");			
			}
		}
		
		/// <summary>
		/// 初期化.
		/// </summary>
		void Start()
		{
			// When this is false, Initialize has to be called from elsewhere after Awake.
			if(this.auto_initialize_ == true)
			{
				this.Initialize();
			}
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		public void Initialize()
		{		
			//ステートマシン初期化.
			this.state_machine_.Initialize<EnumCharacterCreatePartsSelectController>((int)setup_state_);
			
			//ゲームシーンの初期状態へ
			this.ChangeState(this.setup_state_, UIStateMachine.RequestType.OverWrite);
		}
		

		//==========================================//
		//				状態遷移リクエスト		    //
		//==========================================//
		/// <summary>
		/// 状態遷移のリクエスト.
		/// </summary>
		public void ChangeState(EnumCharacterCreatePartsSelectController state, UIStateMachine.RequestType type)
		{
			this.state_machine_.ChangeRequest(type, (int)state);
		}


		/// <summary>
		/// 状態遷移のリクエスト.
		/// </summary>
		public void ChangeState(int state)
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.OverWrite, state);
		}

		
		/// <summary>
		/// 状態遷移のリクエスト.
		/// </summary>
		public void ChangeStateStack(int state)
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Stack, state);
		}
		
		/// <summary>
		/// POPのリクエスト.
		/// </summary>
		public void ChangeStatePop()
		{
			// No target state comes from the caller; 0 is sent as the state.
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop, 0);
		}
		
		/// <summary>
		/// POPのリクエスト２.
		/// </summary>
		public void ChangeStatePop2()
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop2, 0);
		}


		//==========================================//
		//				状態遷移					//
		//==========================================//
		//パーツ編集.
		public void ChangeStatePartsControllerStack(bool enable)
		{
			// A false argument does nothing, so only a change to true produces a transition
			// request.
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsSelectController.PartsController, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStatePartsControllerOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsSelectController.PartsController, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//デフォルト.
		public void ChangeStateDefaultStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsSelectController.Default, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateDefaultOverWrite(bool enable)
		{
			if(enable == true)
			{
				// Same true-only guard; with both Default handlers, a false value leaves the
				// current state untouched by this class.
				ChangeState(EnumCharacterCreatePartsSelectController.Default, UIStateMachine.RequestType.OverWrite);
			}
		}
	}
}
