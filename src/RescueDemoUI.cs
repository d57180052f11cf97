/*
 * Runs the photo screen and reward flow for the rescue demo. It shows and hides the photo, frame
 * and finish buttons, and it enables or disables the camera controller. It raises events to
 * outside handlers at the points where a photo is saved, the reward starts or is set up, and the
 * scene finishes. Taking a photo is a coroutine that freezes Time.timeScale, hides the buttons,
 * raises save_photo_event_, plays a flash and then rebuilds the screen through Reset and
 * StartPhotoScene. Awake subscribes to the UIStateMachine on the same object, and it maps state
 * opens and closes to the reward and finish events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using app.main;

namespace app
{
	public class RescueDemoUI : MonoBehaviour {

		/// <summary>
		/// Assigned from outside. Every use is null-checked, so without it the UI still works but
		/// never locks or unlocks the camera.
		/// </summary>
		public RescueCameraController CameraController
		{
			get;
			set;
		}

		[SerializeField]
		private Button PhotoButton;

		[SerializeField]
		private Button FrameButton;

		[SerializeField]
		private Button FinishButton;

		[SerializeField]
		private GameObject PhotoFrame;

		[SerializeField]
		private Image PhotoFlash;

		[SerializeField]
		private Text RescueCharaName;

		[SerializeField]
		private Text RescueCharaFriendNameDescription;

		[SerializeField]
		private Text RescueCharaFriendName;

		[SerializeField]
		private Text RescueDate;
		
		/// <summary>
		/// These are the outward hooks. Each is raised only when it has subscribers, and nothing
		/// here depends on what the handlers do.
		/// </summary>
		public delegate void PhotoEvent();
		public event PhotoEvent save_photo_event_;

		public delegate void RewardStartEvent();
		public event RewardStartEvent reward_start_event_;

		public delegate void RewardSetupEvent(ConfrimationUI confrim_ui);
		public event RewardSetupEvent reward_setup_event_;

		public delegate void RewardEvent(ConfrimationUI confrim_ui);
		public event RewardEvent reward_event_;

		public delegate void FinishEvent();
		public event FinishEvent finish_event_;

		public void Show()
		{
			this.gameObject.SetActive(true);
		}

		public void Hide()
		{
			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// Hides the whole UI and every button, the frame and the flash. Because the frame is now
		/// inactive, the frame button label is reset to its inactive-state text.
		/// </summary>
		public void Reset()
		{
			this.Hide();
			PhotoButton.gameObject.SetActive(false);
			FrameButton.gameObject.SetActive(false);
			FinishButton.gameObject.SetActive(false);
			PhotoFrame.gameObject.SetActive(false);
			PhotoFlash.gameObject.SetActive(false);

			Text text = FrameButton.GetComponentInChildren<Text>();
			if(text){ text.text =  !PhotoFrame.gameObject.activeSelf ? "フレームON" : "フレームOFF"; }
		}
		
		public void StartPhotoScene()
		{
			this.Show();
			PhotoButton.gameObject.SetActive(true);
			FrameButton.gameObject.SetActive(true);
			FinishButton.gameObject.SetActive(true);
			PhotoFlash.gameObject.SetActive(false);

			if(CameraController)
			{ CameraController.Controllable = true; }
		}

		public void OnPhotoButton()
		{
			this.SavePhoto();
		}

		public void SavePhoto()
		{
			StartCoroutine( Coroutine_SavePhoto() );
		}

		public IEnumerator Coroutine_SavePhoto()
		{
			// Time.timeScale stays 0 until the end of the sequence, so every timed wait below goes
			// through Util.WaitForSecondsIgnoreTimeScale.
			Time.timeScale = 0;
			
			if(CameraController)
			{ CameraController.Controllable = false; }
			
			
			// Waits one frame before hiding the buttons, then waits three more frames before
			// raising the save event. This gives hidden buttons and stopped touch effects time to
			// leave the screen first.
			yield return null;
			PhotoButton.gameObject.SetActive(false);
			FrameButton.gameObject.SetActive(false);
			FinishButton.gameObject.SetActive(false);
			
			GameManager.GameCanvas_.StopTouchEffect();

			for(int i = 0; i < 3; ++i)
			{ yield return null; }
			
			if(save_photo_event_ != null)
			{ save_photo_event_(); }

			yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(2.0f));

			SoundManager.PlaySE(SEDef.Tag.SE_RSC_PICTUREGETMIX, false);
			{
				Color col = Color.white;
				PhotoFlash.gameObject.SetActive(true);
				// The i < 2.0f loop runs for i = 0 and 1, so the flash fades in over two frames at
				// alpha 0 and then 0.5. It is then forced to fully opaque.
				for(int i = 0; i < 2.0f; i++)
				{
					float alpha = i / 2.0f;
					col.a = alpha;
					PhotoFlash.color = col;
					yield return null;
				}
				
				PhotoFlash.color = Color.white;
				
				yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.1f));
				
				// Fades out over two frames at alpha 1.0 and then 0.5. Alpha is then set to 0
				// explicitly, because the loop never reaches it.
				for(int i = 0; i < 2.0f; i++)
				{
					float alpha = 1.0f - (i / 2.0f);
					col.a = alpha;
					PhotoFlash.color = col;
					yield return null;
				}
				
				col.a = 0;
				PhotoFlash.color = col;
			}

			yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(2.0f));
			
			// Reset also turns the photo frame off, so after each photo the frame toggle starts
			// from off again. StartPhotoScene brings back the buttons and camera control before
			// time resumes.
			this.Reset();
			this.StartPhotoScene();

			Time.timeScale = 1;
			
			yield break;
		}

		public void OnFrameButton()
		{
			// Toggles the frame first, so the label below reflects the new state.
			PhotoFrame.gameObject.SetActive(!PhotoFrame.gameObject.activeSelf);

			Text text = FrameButton.GetComponentInChildren<Text>();
			if(text){ text.text =  !PhotoFrame.gameObject.activeSelf ? "フレームON" : "フレームOFF"; }

			if(RescueDate)
			{
				RescueDate.gameObject.SetActive(true);
				// Stamps the current local date as yyyy-MM-dd each time the frame is toggled.
				RescueDate.text = System.DateTime.Now.ToString("yyyy-MM-dd");
			}

			// The friend labels start hidden and are shown only when the rescued character's
			// owner (FriendId) is found in AppFriends.
			RescueCharaFriendName.gameObject.SetActive(false);
			RescueCharaFriendNameDescription.gameObject.SetActive(false);

			// With no rescued character, the name label keeps its previous text and the friend
			// labels stay hidden.
			if(RescueManager.RescueCharaData != null)
			{
				if(RescueCharaName)
				{ RescueCharaName.text = CharaCreateUtil.GetCharaNameForIndex( RescueManager.RescueCharaData.Param.name_index ); }

				if(!string.IsNullOrEmpty( RescueManager.RescueCharaData.FriendId ) && NetworkManager.AppFriends.ContainsKey( RescueManager.RescueCharaData.FriendId ) && RescueCharaFriendName)
				{
					RescueCharaFriendName.text = NetworkManager.AppFriends[ RescueManager.RescueCharaData.FriendId ].Name;
					RescueCharaFriendName.gameObject.SetActive(true);

					if(RescueCharaFriendNameDescription)
					{
						RescueCharaFriendNameDescription.gameObject.SetActive(true);
					}
				}
			}
		}

		public void OnFinishButton()
		{
			if(reward_start_event_ != null)
			{ reward_start_event_(); }
		}

		/// <summary>
		/// The keys are state identifiers from UIStateMachine. Opening the RewardCoin state
		/// immediately overwrites it with Finish, whose open event ends the scene.
		/// </summary>
		private void OnStateOpen(GameObject target, int key)
		{
			UIStateMachine Usm = this.GetComponent<UIStateMachine>();
			// 各画面のステート名で分岐
			switch (key) {
			case (int)EnumRescueStateMachine.Photo:	break;


			case (int)EnumRescueStateMachine.RewardParts:
				// Hands the ConfrimationUI found on the opened screen to the setup handlers.
				if(reward_setup_event_ != null)
				{ reward_setup_event_( target.GetComponent<ConfrimationUI>() ); }
				break;


			case (int)EnumRescueStateMachine.RewardCoin:
				if(Usm)
				{
					Usm.ChangeRequest(UIStateMachine.RequestType.OverWrite, (int)EnumRescueStateMachine.Finish);
				}
				break;
				
			case (int)EnumRescueStateMachine.Finish:
				if(finish_event_ != null)
				{ finish_event_(); }
				break;
			}
		}
		
		private void OnStateClose(GameObject target, int key)
		{
			// 各画面のステート名で分岐

			switch (key) {
			case (int)EnumRescueStateMachine.Photo:	break;
			case (int)EnumRescueStateMachine.RewardCoin:
			case (int)EnumRescueStateMachine.RewardParts:
				// RewardCoin and RewardParts share this branch, so closing either screen raises
				// reward_event_ with that screen's ConfrimationUI.
				if(reward_event_ != null)
				{ reward_event_( target.GetComponent<ConfrimationUI>() ); }
				break;
			case (int)EnumRescueStateMachine.Finish:	break;

			default:							break;
			}
		}
		
		private void Awake()
		{
			UIStateMachine Usm = this.GetComponent<UIStateMachine>();
			if(Usm != null)
			{
				Usm.open_event_ += this.OnStateOpen;
				Usm.close_event_ += this.OnStateClose;
			}
		}
		
		/// <summary>
		/// Removes the same handlers Awake added, so the state machine holds no delegates to this
		/// component after it is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			UIStateMachine Usm = this.GetComponent<UIStateMachine>();
			if(Usm != null)
			{
				Usm.open_event_ -= this.OnStateOpen;
				Usm.close_event_ -= this.OnStateClose;
			}
		}
	}
}
