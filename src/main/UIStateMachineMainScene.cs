/*
 * Wraps the sibling UI state machine for the main game scene, turning named screen requests into
 * overwrite, stack or pop requests keyed by EnumMainGameStateMachine values. Awake caches the
 * machine, and Start subscribes the open handler, which prepares some screens with the stage
 * number or score as they open. The menu, give-up and tutorial requests also toggle the menu bar,
 * blank panel and game pause. The other screen helpers only stack their state when shown and pop
 * it when hidden.
 */
using UnityEngine;
using System.Collections;

namespace app.main
{
	/// <summary>
	/// ***State用：シーン切り替えとか.
	/// </summary>
	[RequireComponent(typeof(UIStateMachine))]
	public class UIStateMachineMainScene : MonoBehaviour
	{
		//UI制御.
		UIStateMachine	state_machine_;
		public UIStateMachine StateMachine
		{
			get{
				return state_machine_;
			}
		}
	
		void
		Awake()
		{
			state_machine_ = GetComponent<UIStateMachine>();
		}

		void
		Start()
		{
			state_machine_.open_event_ += EventOpen;
			state_machine_.close_event_ += EventClose;
		}
	
		//-----------------------------------------------------

		public void
		Initialize()
		{
			// The machine starts with Tutorial as its initial key, and the overwrite request then
			// moves it to Default.
			state_machine_.Initialize<EnumMainGameStateMachine>((int)EnumMainGameStateMachine.Tutorial);
			ChangeState(EnumMainGameStateMachine.Default,UIStateMachine.RequestType.OverWrite);
		}

		public void ChangeState(EnumMainGameStateMachine state, UIStateMachine.RequestType type)
		{
			state_machine_.ChangeRequest (type, (int)state);
		}
		
		public void ChangeState(int state)
		{
			state_machine_.ChangeRequest (UIStateMachine.RequestType.OverWrite, state);
		}

		public void ChangeStateStack(int state)
		{
			state_machine_.ChangeRequest (UIStateMachine.RequestType.Stack, state);
		}

		public void ChangeStatePop()
		{
			state_machine_.ChangeRequest (UIStateMachine.RequestType.Pop, 0);
		}

		public void ChangeStatePop2()
		{
			state_machine_.ChangeRequest (UIStateMachine.RequestType.Pop2, 0);
		}


		
		public void EventOpen(GameObject target, int key)
		{
			if(target==null)
				return;
				
			if(key == (int)EnumMainGameStateMachine.Tutorial){
				target.SetActive (true);
			}
			else if(key == (int)EnumMainGameStateMachine.StageInfo){
				StageInfo info = target.GetComponent<StageInfo>();
				
				if(info){
					// The info screen receives play_stage_ plus one; for example, stage index 4 is
					// passed as 5.
					info.Setup(GameManager.GameParam.play_stage_+1);
				}
			}
			else if( key == (int)EnumMainGameStateMachine.FacebookPosting ) {
				Facebook_PostingUI posting_ui = target.GetComponent<Facebook_PostingUI>();
				if(posting_ui) {
					// The posting screen gets the same plus-one stage number, along with the
					// current score cast to uint.
					posting_ui.SetupHiScore(GameManager.GameParam.play_stage_+1, (uint)MainGameScene.Score.score );
				}
			}
		}
		
		public void EventClose(GameObject target, int key)
		{}

		//--------------------------------------

		public void
		ChangeStateMenu()
		{
			// Works as a toggle. If the menu bar is active and open, the blank panel is hidden,
			// the menu pause is lifted and Default is restored. Otherwise the blank panel is
			// shown, the game is paused for the menu and PauseMenu is set.
			if(MainGameScene.UIMng.MenuBar.gameObject.activeSelf==true && MainGameScene.UIMng.MenuBar.IsOpen){
				MainGameScene.UIMng.BlankPanel.SetActive (false);
				MainGameScene.PauseGame(MainGameScene.PauseState.Menu,false);
				ChangeState(EnumMainGameStateMachine.Default, UIStateMachine.RequestType.OverWrite);
			}
			else{
				MainGameScene.UIMng.BlankPanel.SetActive (true);
				MainGameScene.PauseGame(MainGameScene.PauseState.Menu,true);
				ChangeState(EnumMainGameStateMachine.PauseMenu, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void
		OpenStateMenu()
		{
			// Unlike ChangeStateMenu, this only opens the menu and does nothing while the menu bar
			// reports itself open.
			if(MainGameScene.UIMng.MenuBar.IsOpen==false){
				MainGameScene.UIMng.BlankPanel.SetActive (true);
				MainGameScene.PauseGame(MainGameScene.PauseState.Menu,true);
				ChangeState(EnumMainGameStateMachine.PauseMenu, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void
		ChangeStateGiveup(bool is_show=true)
		{
			// Showing give-up hides the menu bar and pauses with the GiveUp reason. Hiding it
			// shows the bar again and returns to PauseMenu by overwrite rather than by a pop.
			MainGameScene.UIMng.MenuBar.gameObject.SetActive (!is_show);

			MainGameScene.PauseGame(MainGameScene.PauseState.GiveUp,is_show);
			
			if(is_show)
			{
				ChangeState(EnumMainGameStateMachine.GiveUp, UIStateMachine.RequestType.OverWrite);
			}
			else
			{
				ChangeState(EnumMainGameStateMachine.PauseMenu, UIStateMachine.RequestType.OverWrite);
			}
		}

		public void
		ChangeStateTutorial(bool is_show=true)
		{
			// The menu bar and the TutorialMenu pause switch together with the tutorial, which is
			// stacked when shown and popped when hidden.
			MainGameScene.UIMng.MenuBar.gameObject.SetActive (!is_show);

			MainGameScene.PauseGame(MainGameScene.PauseState.TutorialMenu,is_show);

			ChangeState(EnumMainGameStateMachine.Tutorial, (is_show==true)?UIStateMachine.RequestType.Stack:UIStateMachine.RequestType.Pop);
		}

		public void
		ChangeStateLifeShop(bool is_show=true)
		{
			// This helper and those that follow only stack their state when shown and pop it when
			// hidden, without touching the pause or the menu bar.
			ChangeState(EnumMainGameStateMachine.LifeShop, (is_show==true)?UIStateMachine.RequestType.Stack:UIStateMachine.RequestType.Pop);
		}

		public void
		ChangeStateDiamondShop(bool is_show=true)
		{
			ChangeState(EnumMainGameStateMachine.DiamondShop, (is_show==true)?UIStateMachine.RequestType.Stack:UIStateMachine.RequestType.Pop);
		}
	
		public void
		ChangeStateStageInfo(bool is_show=true)
		{
			ChangeState(EnumMainGameStateMachine.StageInfo, (is_show==true)?UIStateMachine.RequestType.Stack:UIStateMachine.RequestType.Pop);
		}
	
		public void
		ChangeStateFriendInvite(bool is_show=true)
		{
			ChangeState(EnumMainGameStateMachine.FriendInvite, (is_show==true)?UIStateMachine.RequestType.Stack:UIStateMachine.RequestType.Pop);
		}

		public void
		ChangeStateFacebookPosting(bool is_show=true)
		{
			ChangeState(EnumMainGameStateMachine.FacebookPosting, (is_show==true)?UIStateMachine.RequestType.Stack:UIStateMachine.RequestType.Pop);
		}

		public void
		ChangeStateFacebookLifeRequest(bool is_show=true)
		{
			ChangeState(EnumMainGameStateMachine.LifeRequest, (is_show==true)?UIStateMachine.RequestType.Stack:UIStateMachine.RequestType.Pop);
		}
	
		public void
		ChangeStateSettlement(bool is_show=true)
		{
			ChangeState(EnumMainGameStateMachine.Settlement, (is_show==true)?UIStateMachine.RequestType.Stack:UIStateMachine.RequestType.Pop);			
		}
		
		public void
		ChangeStateTransaction(bool is_show=true)
		{
			ChangeState(EnumMainGameStateMachine.Transaction, (is_show==true)?UIStateMachine.RequestType.Stack:UIStateMachine.RequestType.Pop);			
		}

	}
}
