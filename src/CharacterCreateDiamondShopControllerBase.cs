/*
 * Wraps the UIStateMachine on the same GameObject so a diamond shop screen can move among its
 * Shop, Transaction and Settlement states. Awake caches the machine and checks the starting state
 * set in the inspector. Initialize registers the enum with the machine and requests that state; it
 * runs from Start when auto_initialize_ is on, or is called by other code. Every transition method
 * ends in ChangeRequest with one of the request types OverWrite, Stack, Pop or Pop2.
 */
namespace app
{
	public class CharacterCreateDiamondShopControllerBase : UnityEngine.MonoBehaviour
	{
		public UIStateMachine StateMachine { get { return state_machine_; } }
		private UIStateMachine state_machine_;
		[global::TooltipAttribute("起動時に自動で初期化する")]
		[UnityEngine.SerializeField]
		private bool auto_initialize_ = false;
		/// <summary>
		/// Defaults to Max, which Awake reports as an error, so a real state has to be chosen in
		/// the inspector before Initialize uses it.
		/// </summary>
		[global::TooltipAttribute("初期の状態")]
		[UnityEngine.SerializeField]
		private EnumCharacterCreateDiamondShopController setup_state_ = EnumCharacterCreateDiamondShopController.Max;

		/// <summary>
		/// Logs an error when setup_state_ is not a defined enum value or is still Max. It only
		/// logs, so Initialize would still pass the bad value on.
		/// </summary>
		private void Awake()
		{
			this.state_machine_ = base.GetComponent<UIStateMachine>();
			int[] enum_value = System.Enum.GetValues(typeof(EnumCharacterCreateDiamondShopController)) as int[];
			if (System.Array.Exists(enum_value, s => s == (int)this.setup_state_))
			{
				if (this.setup_state_ == EnumCharacterCreateDiamondShopController.Max)
				{
					UnityEngine.Debug.LogError("状態遷移の初期値を設定して下さい。");
				}
			}
			else
			{
				UnityEngine.Debug.LogError("状態遷移の初期値を設定して下さい。");
			}
		}

		private void Start()
		{
			if (auto_initialize_ == true)
			{
				this.Initialize();
			}
		}

		/// <summary>
		/// Needs Awake to have run first, because it reads state_machine_. The first state is
		/// requested with OverWrite.
		/// </summary>
		public void Initialize()
		{
			this.state_machine_.Initialize<EnumCharacterCreateDiamondShopController>((int)this.setup_state_);
			this.ChangeState(this.setup_state_, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeState(EnumCharacterCreateDiamondShopController state, UIStateMachine.RequestType type)
		{
			this.state_machine_.ChangeRequest(type, (int)state);
		}
		/// <summary>
		/// This int overload always uses OverWrite; ChangeStateStack is the Stack counterpart.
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
			// No state is named here; the state argument is fixed at 0.
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop, 0);
		}

		public void ChangeStatePop2()
		{
			this.state_machine_.ChangeRequest(UIStateMachine.RequestType.Pop2, 0);
		}

//>>> Auto Generate Start

		public void ChangeStateShopStack()
		{
			ChangeState(EnumCharacterCreateDiamondShopController.Shop, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateShopOverWrite()
		{
			ChangeState(EnumCharacterCreateDiamondShopController.Shop, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateTransactionStack()
		{
			ChangeState(EnumCharacterCreateDiamondShopController.Transaction, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateTransactionOverWrite()
		{
			ChangeState(EnumCharacterCreateDiamondShopController.Transaction, UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeStateSettlementStack()
		{
			ChangeState(EnumCharacterCreateDiamondShopController.Settlement, UIStateMachine.RequestType.Stack);
		}

		public void ChangeStateSettlementOverWrite()
		{
			ChangeState(EnumCharacterCreateDiamondShopController.Settlement, UIStateMachine.RequestType.OverWrite);
		}
//<<< Auto Generate End
	}
}
