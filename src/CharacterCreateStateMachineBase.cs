/*
 * Switches the character-creation UIStateMachine on the same GameObject among its screens, with a
 * parameterless Stack and OverWrite request for each target state plus generic int, pop and pop2
 * requests. Awake fetches the component and logs an error when the serialized starting state is
 * Max or undeclared. Start calls Initialize only if auto-initialization is enabled; otherwise
 * another caller must do so after Awake and before any request. Initialize calls the machine's
 * Initialize with the enum type and starting value, then overwrites to that state.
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
	public class CharacterCreateStateMachineBase : MonoBehaviour {
		/// <summary>
		/// Set in Awake from GetComponent; each request method depends on it, so a UIStateMachine
		/// must be present on this GameObject.
		/// </summary>
		UIStateMachine		state_machine_ 		= null;
		
		[Tooltip("起動時に自動で初期化する")]
		[SerializeField]
		bool				auto_initialize_	= false;

		/// <summary>
		/// The default Max is treated as unset by Awake, yet Initialize would still pass it on if
		/// it is left unchanged.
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
			
			// An undeclared number fails this test and goes to the else branch; the declared Max
			// passes and is caught by the inner comparison, so both routes log the same message.
			if (Array.Exists(runEnums as int[], s => s == (int)this.setup_state_))
			{
				if(this.setup_state_ == EnumCharacterCreateStateMachine.Max)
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
			// Start runs after this object's Awake, so the reference is already assigned here.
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
			// Enum requests are converted to int here, the form ChangeRequest takes; the request
			// type is forwarded as given.
			this.state_machine_.ChangeRequest(type, (int)state);
		}


		/// <summary>
		/// 状態遷移のリクエスト.
		/// </summary>
		public void ChangeState(int state)
		{
			// Accepts any int without checking it against the enum, always as an OverWrite.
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
			// Pop takes no state from the caller; 0 is sent as the state argument.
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
		public void ChangeStateCharaCreateStack()
		{
			// Parameterless, so every call issues the request with no guard; the pairs below
			// follow the same shape for their own states.
			ChangeState(EnumCharacterCreateStateMachine.CharaCreate, UIStateMachine.RequestType.Stack);
		}
		
		public void ChangeStateCharaCreateOverWrite()
		{
			ChangeState(EnumCharacterCreateStateMachine.CharaCreate, UIStateMachine.RequestType.OverWrite);
		}

		//作成完了.
		public void ChangeStateCompleteStack()
		{
			ChangeState(EnumCharacterCreateStateMachine.Complete, UIStateMachine.RequestType.Stack);
		}
		
		public void ChangeStateCompleteOverWrite()
		{
			ChangeState(EnumCharacterCreateStateMachine.Complete, UIStateMachine.RequestType.OverWrite);
		}
		
		//名前入力.
		public void ChangeStateNameInputStack()
		{
			ChangeState(EnumCharacterCreateStateMachine.NameInput, UIStateMachine.RequestType.Stack);
		}
		
		public void ChangeStateNameInputOverWrite()
		{
			ChangeState(EnumCharacterCreateStateMachine.NameInput, UIStateMachine.RequestType.OverWrite);
		}
		
		//ダイヤモンドショップ.
		public void ChangeStateDiamondShopStack()
		{
			ChangeState(EnumCharacterCreateStateMachine.DiamondShop, UIStateMachine.RequestType.Stack);
		}
		
		public void ChangeStateDiamondShopOverWrite()
		{
			ChangeState(EnumCharacterCreateStateMachine.DiamondShop, UIStateMachine.RequestType.OverWrite);
		}

		//名前選択.
		public void ChangeStateNameSelectStack()
		{
			ChangeState(EnumCharacterCreateStateMachine.NameSelect, UIStateMachine.RequestType.Stack);
		}
		
		public void ChangeStateNameSelectOverWrite()
		{
			ChangeState(EnumCharacterCreateStateMachine.NameSelect, UIStateMachine.RequestType.OverWrite);
		}

		//パーツショップ.
		public void ChangeStatePartsShopStack()
		{
			ChangeState(EnumCharacterCreateStateMachine.PartsShop, UIStateMachine.RequestType.Stack);
		}
		
		public void ChangeStatePartsShopOverWrite()
		{
			ChangeState(EnumCharacterCreateStateMachine.PartsShop, UIStateMachine.RequestType.OverWrite);
		}

		//色購入確認.
		public void ChangeStateBuyColorConfirmStack()
		{
			ChangeState(EnumCharacterCreateStateMachine.BuyColorConfirm, UIStateMachine.RequestType.Stack);
		}
		
		public void ChangeStateBuyColorConfirmOverWrite()
		{
			ChangeState(EnumCharacterCreateStateMachine.BuyColorConfirm, UIStateMachine.RequestType.OverWrite);
		}

		//イベント購入.
		public void ChangeStateBuyEventStack()
		{
			ChangeState(EnumCharacterCreateStateMachine.BuyEvent, UIStateMachine.RequestType.Stack);
		}
		
		public void ChangeStateBuyEventOverWrite()
		{
			// Last of the pairs; like the others it only forwards a fixed state and request type,
			// so the method order in this class has no effect.
			ChangeState(EnumCharacterCreateStateMachine.BuyEvent, UIStateMachine.RequestType.OverWrite);
		}
	}
}
