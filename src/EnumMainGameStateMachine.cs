namespace app
{
	/// <summary>
	/// States of the UI state machine; UIStateMachine fires the trigger "<Member>Trigger".
	/// The large values are the keys MainGameScene.PressBackButton compares ActiveTargetKey with;
	/// the other states are numbered from 1, because key 0 means "nothing open" to UIStateMachine.
	/// </summary>
	public enum EnumMainGameStateMachine
	{
		Default = 1,
		ResultWin = 2,
		ResultLose = 3,
		Continue = 52412145,
		ResultLoginShot = 4,
		LifeShop = 5,
		GiveUp = 22796635,
		CharaRelease = 6,
		Tutorial = 203855915,
		PauseMenu = 7,
		StageInfo = 8,
		DiamondShop = 9,
		FriendInvite = 10,
		Review = 11,
		LifeRequest = 12,
		LifeInvite = 13,
		FacebookPosting = 14,
		DiamondConfrim = 112492577,
		TutorialDragGuide = 15,
		DiamondBuyConfrim = 16,
		RewordFailed = 17,
		NetworkConnectError = 18,
		DiamondBuyAppSwitchError = 19,
		Rescue = 20,
		Settlement = 21,
		Transaction = 22,
		RescueSetup = 23,
		/// <summary>
		/// Max is 27, the state count, and matches no state; it marks "not set".
		/// </summary>
		Max = 27,
	}
}
