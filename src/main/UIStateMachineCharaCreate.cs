/*
 * Drives character creation through the sibling UIStateMachine: Awake caches it, Initialize makes
 * it the game-wide active machine and queues Setup, and the helpers forward overwrite, stack or
 * pop requests.
 */
using UnityEngine;
using System.Collections;
using app.main;

namespace app.main
{
	/// <summary>
	/// キャラ作成
	/// </summary>
	[RequireComponent(typeof(UIStateMachine))]
	public class UIStateMachineCharaCreate : MonoBehaviour
	{
		/// <summary>
		/// 状態遷移用Component
		/// </summary>
		UIStateMachine state_machine_;
		
		/// <summary>
		/// ステートマシン参照
		/// </summary>
		public UIStateMachine StateMachine
		{
			get { return state_machine_; }
		}
		
		private void Awake ()
		{
			
			// Every method below goes through this field, so it is null until Awake has run.
			state_machine_ = GetComponent<UIStateMachine> ();
		}
		
		private void Start ()
		{
		}
		
		/// <summary>
		/// 初期化処理
		/// </summary>
		public void Initialize ()
		{
			GameManager.ActiveStateMachine = state_machine_;
			
			// Prepares the machine for the enum's states before the first request, which
			// overwrites the current state with Setup.
			state_machine_.Initialize<EnumCharacterCreateStateMachine> ((int)EnumCharacterCreateStateMachine.Setup);
			ChangeState (EnumCharacterCreateStateMachine.Setup, UIStateMachine.RequestType.OverWrite);
		}
		
		public void ChangeState (EnumCharacterCreateStateMachine state, UIStateMachine.RequestType type)
		{
			state_machine_.ChangeRequest (type, (int)state);
		}
		
		/// <summary>
		/// The uint is cast to int unchecked, so values above int.MaxValue become negative state
		/// numbers.
		/// </summary>
		public void ChangeState (uint state)
		{
			state_machine_.ChangeRequest (UIStateMachine.RequestType.OverWrite, (int)state);
		}
		public void ChangeStateStack (uint state)
		{
			state_machine_.ChangeRequest (UIStateMachine.RequestType.Stack, (int)state);
		}
		
		public void ChangeStatePop ()
		{
			state_machine_.ChangeRequest (UIStateMachine.RequestType.Pop, 0);
		}
		public void ChangeStatePop2 ()
		{
			state_machine_.ChangeRequest (UIStateMachine.RequestType.Pop2, 0);
		}
	}
}
