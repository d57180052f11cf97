/*
 * Drives the UIStateMachine on the same GameObject for a character-creation parts frame, with one
 * state per enum member such as Body, Eye, Hair, Clothes, the Decoration entries and PartsShop.
 * Awake caches the machine and validates setup_state_, Start optionally calls Initialize, and
 * Initialize registers EnumCharacterCreatePartsFrameStateMachine with the machine before
 * requesting the starting state. Every transition is passed to ChangeRequest as an int state plus
 * a request type, whether it comes from the enum or int overloads or from the generated per-state
 * wrappers.
 */
namespace app
{
	public class CharacterCreatePartsFrameStateMachineBase : UnityEngine.MonoBehaviour
	{
		public UIStateMachine StateMachine { get { return state_machine_; } }
		private UIStateMachine state_machine_;
		/// <summary>
		/// When true, Start calls Initialize; when false, Initialize has to be called from
		/// elsewhere.
		/// </summary>
		[UnityEngine.SerializeField]
		[global::Tooltip("起動時に自動で初期化する")]
		private bool auto_initialize_ = false;
		/// <summary>
		/// Max is the default and acts as the "unset" marker that Awake complains about, so one of
		/// the real states must be picked in the inspector.
		/// </summary>
		[UnityEngine.SerializeField]
		[global::Tooltip("初期の状態")]
		private EnumCharacterCreatePartsFrameStateMachine setup_state_ = EnumCharacterCreatePartsFrameStateMachine.Max;

		/// <summary>
		/// Logs the same error in two cases. One is a serialized number that matches no enum
		/// member, for example after the enum shrinks. The other is the untouched Max default. It
		/// does not correct the value.
		/// </summary>
		private void Awake()
		{
			this.state_machine_ = GetComponent<UIStateMachine>();
			int[] enum_value = System.Enum.GetValues(typeof(EnumCharacterCreatePartsFrameStateMachine)) as int[];
			if (System.Array.Exists(enum_value, s => s == (int)this.setup_state_))
			{
				if (this.setup_state_ == EnumCharacterCreatePartsFrameStateMachine.Max)
				{
					UnityEngine.Debug.LogError(@"状態遷移の初期値を設定して下さい。");
				}
			}
			else
			{
				UnityEngine.Debug.LogError(@"状態遷移の初期値を設定して下さい。");
			}
		}

		/// <summary>
		/// Start runs after the Awake calls of objects loaded with it, so state_machine_ is already
		/// cached when Initialize runs from here.
		/// </summary>
		private void Start()
		{
			if(auto_initialize_)
			{
				this.Initialize();
			}
		}

		/// <summary>
		/// Must follow Awake because it dereferences state_machine_. The enum type and the start
		/// value go to the machine before any change request is made.
		/// </summary>
		public void Initialize()
		{
			this.state_machine_.Initialize<EnumCharacterCreatePartsFrameStateMachine>((int)this.setup_state_);
			// The first request uses OverWrite, the same type the int overload below uses.
			this.ChangeState(this.setup_state_, UIStateMachine.RequestType.OverWrite);
		}

		/// <summary>
		/// Casts the enum to its int value, the form ChangeRequest takes.
		/// </summary>
		public void ChangeState(EnumCharacterCreatePartsFrameStateMachine state, UIStateMachine.RequestType type)
		{
			this.state_machine_.ChangeRequest(type, (int)state);
		}
		/// <summary>
		/// Accepts a raw state number; it is not checked against the enum here.
		/// </summary>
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
			// Pop and Pop2 name no state; the state argument is fixed at 0.
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop, 0);
		}

		public void ChangeStatePop2()
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop2, 0);
		}

//>>> Auto Generate Start
		public void ChangeStateBodyStack()
		{
			// Each generated pair differs only in request type, sending Stack or OverWrite for one
			// enum member, and neither method takes arguments.
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Body, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateBodyOverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Body, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateEyeStack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Eye, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateEyeOverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Eye, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateEyeBrowStack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.EyeBrow, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateEyeBrowOverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.EyeBrow, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateNoseStack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Nose, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateNoseOverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Nose, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateDecoration1Stack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration1, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateDecoration1OverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration1, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateHairStack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Hair, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateHairOverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Hair, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateMouthStack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Mouth, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateMouthOverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Mouth, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateDecoration2Stack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration2, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateDecoration2OverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration2, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateDecoration3Stack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration3, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateDecoration3OverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration3, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStatePartsShopStack()
		{
			// PartsShop is a state of the same machine and goes through the same ChangeState path
			// as the body-part states.
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.PartsShop, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStatePartsShopOverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.PartsShop, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateDecoration4Stack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration4, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateDecoration4OverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration4, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateClothesStack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Clothes, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateClothesOverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Clothes, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateHairFrontStack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.HairFront, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateHairFrontOverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.HairFront, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateHairPartsStack()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.HairParts, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateHairPartsOverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.HairParts, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateDecoration0Stack()
		{
			// Decoration0 gets the same Stack/OverWrite pair as the others; the wrappers add no
			// checks of their own.
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration0, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateDecoration0OverWrite()
		{
			ChangeState(EnumCharacterCreatePartsFrameStateMachine.Decoration0, UIStateMachine.RequestType.OverWrite);
		}
//<<< Auto Generate End
	}
}
