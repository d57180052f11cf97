namespace app
{
	/// <summary>
	/// States of the UI state machine; UIStateMachine fires the trigger "<Member>Trigger".
	/// Every value is a key that RescueDemoUI's open and close events switch on: the parts reward
	/// opens its dialog (set up with the part's picture), the coin reward goes straight on to Finish.
	/// </summary>
	public enum EnumRescueStateMachine
	{
		Photo = 226815674,
		RewardCoin = 105792233,
		Finish = 174881412,
		RewardParts = 212557709,
		/// <summary>
		/// Max is 4, the state count, and matches no state; it marks "not set".
		/// </summary>
		Max = 4,
	}
}
