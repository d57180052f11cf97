/*
 * Drives the UIStateMachine on the same GameObject through the parts-frame states, with one Stack
 * and one OverWrite handler per parts category, each taking a bool. Awake fetches the component
 * and checks the serialized starting state. Start calls Initialize only when auto-initialization
 * is on; otherwise another caller must invoke Initialize after Awake and before any request.
 * Initialize calls the machine's Initialize with the enum type and starting value, then requests
 * an OverWrite to that value. Every per-category handler funnels into ChangeState and acts only on
 * true.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace app
{
	/// <summary>
	/// キャラクター作成パーツフレームのステートマシン.
	/// </summary>
	public class CharacterCreatePartsFrameStateMachineBaseToggle : MonoBehaviour {
		/// <summary>
		/// Set only in Awake through GetComponent, so a UIStateMachine must sit on the same
		/// GameObject; each request method below goes through this reference.
		/// </summary>
		UIStateMachine		state_machine_ 		= null;
		
		/// <summary>
		/// When left false, Start skips Initialize and the caller owns that step.
		/// </summary>
		[Tooltip("起動時に自動で初期化する")]
		[SerializeField]
		bool				auto_initialize_	= false;

		/// <summary>
		/// Defaults to Max, which Awake reports as unset; Initialize passes this value to the
		/// machine and then requests it as the first OverWrite target.
		/// </summary>
		[SerializeField]
		[Tooltip("初期の状態")]
		EnumCharacterCreatePartsFrameStateMachine		setup_state_		= EnumCharacterCreatePartsFrameStateMachine.Max;

		/// <summary>
		/// Returns null until Awake has run.
		/// </summary>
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
			Array runEnums = Enum.GetValues (typeof(EnumCharacterCreatePartsFrameStateMachine));
			
			// Checks the stored value against every declared member; a number matching none of
			// them, e.g. one written by hand into serialized data, fails here and reaches the else
			// branch.
			if (Array.Exists(runEnums as int[], s => s == (int)this.setup_state_))
			{
				// Max is a declared member, so the untouched default passes the test above and
				// needs this separate comparison to be reported.
				if(this.setup_state_ == EnumCharacterCreatePartsFrameStateMachine.Max)
				{
					Debug.LogError("状態遷移の初期値を設定して下さい。");			
				}
			}
			else
			{
				// The check only logs; Awake continues, and a later Initialize still uses whatever
				// value is stored.
				Debug.LogError("状態遷移の初期値を設定して下さい。");			
			}
		}
		
		/// <summary>
		/// 初期化.
		/// </summary>
		void Start()
		{
			// Start follows this object's Awake, so the component reference is already set when
			// Initialize runs from here.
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
			this.state_machine_.Initialize<EnumCharacterCreatePartsFrameStateMachine>((int)setup_state_);
			
			//ゲームシーンの初期状態へ
			this.ChangeState(this.setup_state_, UIStateMachine.RequestType.OverWrite);
		}
		

		//==========================================//
		//				状態遷移リクエスト		    //
		//==========================================//
		/// <summary>
		/// 状態遷移のリクエスト.
		/// </summary>
		public void ChangeState(EnumCharacterCreatePartsFrameStateMachine state, UIStateMachine.RequestType type)
		{
			// Every enum-typed request ends here: the state becomes its int value, the form
			// ChangeRequest takes, and the request type from the caller is passed through
			// unchanged.
			this.state_machine_.ChangeRequest(type, (int)state);
		}


		/// <summary>
		/// 状態遷移のリクエスト.
		/// </summary>
		public void ChangeState(int state)
		{
			// The int is not checked against the enum here, so any number reaches the machine as
			// an OverWrite request.
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.OverWrite, state);
		}

		
		/// <summary>
		/// 状態遷移のリクエスト.
		/// </summary>
		public void ChangeStateStack(int state)
		{
			// Stack counterpart of the int overload, and it is not checked against the enum
			// either.
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Stack, state);
		}
		
		/// <summary>
		/// POPのリクエスト.
		/// </summary>
		public void ChangeStatePop()
		{
			// No target comes from the caller; 0 is sent as the state argument.
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop, 0);
		}
		
		/// <summary>
		/// POPのリクエスト２.
		/// </summary>
		public void ChangeStatePop2()
		{
			// Also sends 0; what distinguishes Pop2 from Pop is decided inside UIStateMachine.
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop2, 0);
		}


		//==========================================//
		//				状態遷移					//
		//==========================================//

		//体.
		public void ChangeStateBodyStack(bool enable)
		{
			// A false argument makes no request, so if both the on and off values of a bool event
			// reach this handler, only the switch to true causes a request.
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Body, UIStateMachine.RequestType.Stack);
			}
		}
		
		/// <summary>
		/// OverWrite twin of the handler above with the same true-only guard; each category below
		/// repeats this pair.
		/// </summary>
		public void ChangeStateBodyOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Body, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//目.
		public void ChangeStateEyeStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Eye, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateEyeOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Eye, UIStateMachine.RequestType.OverWrite);
			}
		}

		//眉.
		public void ChangeStateEyeBrowStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.EyeBrow, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateEyeBrowOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.EyeBrow, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//鼻.
		public void ChangeStateNoseStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Nose, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateNoseOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Nose, UIStateMachine.RequestType.OverWrite);
			}
		}

		//飾り1.
		public void ChangeStateDecoration1Stack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration1, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateDecoration1OverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration1, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//髪.
		public void ChangeStateHairStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Hair, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateHairOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Hair, UIStateMachine.RequestType.OverWrite);
			}
		}

		//口.
		public void ChangeStateMouthStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Mouth, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateMouthOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Mouth, UIStateMachine.RequestType.OverWrite);
			}
		}

		//飾り2.
		public void ChangeStateDecoration2Stack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration2, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateDecoration2OverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration2, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//飾り3.
		public void ChangeStateDecoration3Stack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration3, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateDecoration3OverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration3, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//パーツショップ.
		public void ChangeStatePartsShopStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.PartsShop, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStatePartsShopOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.PartsShop, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//飾り4.
		public void ChangeStateDecoration4Stack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration4, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateDecoration4OverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration4, UIStateMachine.RequestType.OverWrite);
			}
		}

		//服.
		public void ChangeStateClothesStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Clothes, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateClothesOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Clothes, UIStateMachine.RequestType.OverWrite);
			}
		}
		
		//髪前.
		public void ChangeStateHairFrontStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.HairFront, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateHairFrontOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.HairFront, UIStateMachine.RequestType.OverWrite);
			}
		}

		//髪部品.
		public void ChangeStateHairPartsStack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.HairParts, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateHairPartsOverWrite(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.HairParts, UIStateMachine.RequestType.OverWrite);
			}
		}

		//飾り0.
		public void ChangeStateDecoration0Stack(bool enable)
		{
			if(enable == true)
			{
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration0, UIStateMachine.RequestType.Stack);
			}
		}
		
		public void ChangeStateDecoration0OverWrite(bool enable)
		{
			if(enable == true)
			{
				// The handler order in this class has no effect; each one sends only its own fixed
				// state and request type.
				ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration0, UIStateMachine.RequestType.OverWrite);
			}
		}
	}
}
