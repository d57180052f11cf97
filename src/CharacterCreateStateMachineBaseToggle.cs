/*
 * Switches the character-creation UIStateMachine on the same GameObject among its screens from
 * bool-valued calls: each handler requests a Stack or OverWrite to its fixed state only when given
 * true. Awake fetches the component and logs an error when the serialized starting state is Max or
 * undeclared. Start calls Initialize only if auto-initialization is enabled; otherwise another
 * caller must, after Awake and before any request. Initialize calls the machine's Initialize with
 * the enum type and starting value, then overwrites to that state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace app
{
	/// <summary>
	/// キャラクター作成系のステートマシン.
	/// </summary>
	public class CharacterCreateStateMachineBaseToggle : MonoBehaviour {
		/// <summary>
		/// Assigned once in Awake; Initialize, the property and every request method read it, so
		/// none of them may be used before Awake.
		/// </summary>
		UIStateMachine		state_machine_ 		= null;
		
		[Tooltip("起動時に自動で初期化する")]
		[SerializeField]
		bool				auto_initialize_	= false;

		/// <summary>
		/// Max by default; Awake reports that value as unset, and Initialize passes this value both
		/// to the machine's setup and as the first OverWrite target.
		/// </summary>
		[Tooltip("初期の状態")]
		[SerializeField]
		EnumCharacterCreateStateMachine		setup_state_		= EnumCharacterCreateStateMachine.Max;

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
			Array runEnums = Enum.GetValues (typeof(EnumCharacterCreateStateMachine));
			
			// An undeclared number fails this test; the declared but unset Max passes it and is
			// caught just below.
			if (Array.Exists(runEnums as int[], s => s == (int)this.setup_state_))
			{
				if(this.setup_state_ == EnumCharacterCreateStateMachine.Max)
				{
					Debug.LogError("状態遷移の初期値を設定して下さい。");			
				}
			}
			else
			{
				// Only a log; Awake goes on, and a later Initialize still uses the stored value.
				Debug.LogError("状態遷移の初期値を設定して下さい。");			
			}
		}
		
		/// <summary>
		/// 初期化.
		/// </summary>
		void Start()
		{
			// Runs after this object's Awake, so the reference is in place before Initialize uses
			// it.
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
			this.state_machine_.Initialize<EnumCharacterCreateStateMachine>((int)setup_state_);

			//ゲームシーンの初期状態へ
			this.ChangeState(this.setup_state_, UIStateMachine.RequestType.OverWrite);
		}
		

		//==========================================//
		//				状態遷移リクエスト		    //
		//==========================================//
		/// <summary>
		/// 状態遷移のリクエスト.
		/// </summary>
		public void ChangeState(EnumCharacterCreateStateMachine state, UIStateMachine.RequestType type)
		{
			// All bool handlers end here: the state becomes its int value for ChangeRequest, and
			// the request type is passed on unchanged.
			this.state_machine_.ChangeRequest(type, (int)state);
		}


		/// <summary>
		/// 状態遷移のリクエスト.
		/// </summary>
		public void ChangeState(int state)
		{
			// The int is not checked against the enum before being sent as an OverWrite.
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
			// Carries no target from the caller; 0 is sent as the state.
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

		//キャラクター作成.
		public void ChangeStateCharaCreateStack(bool enable)
		{
			// A false argument makes no request, so when a bool event fires for both on and off,
			// only the true call makes a request.
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.CharaCreate, UIStateMachine.RequestType.Stack);
			}
		}
		
		/// <summary>
		/// OverWrite twin of the handler above with the same guard; each state below repeats this
		/// pair.
		/// </summary>
		public void ChangeStateCharaCreateOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.CharaCreate, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//作成完了.
		public void ChangeStateCompleteStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.Complete, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateCompleteOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.Complete, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//名前入力.
		public void ChangeStateNameInputStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.NameInput, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateNameInputOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.NameInput, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//ダイヤモンドショップ.
		public void ChangeStateDiamondShopStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.DiamondShop, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateDiamondShopOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.DiamondShop, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//名前選択.
		public void ChangeStateNameSelectStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.NameSelect, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateNameSelectOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.NameSelect, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//パーツショップ.
		public void ChangeStatePartsShopStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.PartsShop, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStatePartsShopOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.PartsShop, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//色購入確認.
		public void ChangeStateBuyColorConfirmStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.BuyColorConfirm, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateBuyColorConfirmOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.BuyColorConfirm, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//イベント購入.
		public void ChangeStateBuyEventStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreateStateMachine.BuyEvent, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateBuyEventOverWrite(bool enable)
		{
			if(enable == true)
			{
				// Last pair; every handler forwards only its own fixed state and request type, so
				// their order in the class has no effect.
				ChangeState(EnumCharacterCreateStateMachine.BuyEvent, UIStateMachine.RequestType.OverWrite);
			}
		}
	}
}
