namespace app
{
	/// <summary>
	/// States of the UI state machine; UIStateMachine fires the trigger "<Member>Trigger".
	/// Numbered from 1, because key 0 means "nothing open" to UIStateMachine.
	/// </summary>
	public enum EnumCharacterCreatePartsSelectController
	{
		PartsController = 1,
		Default = 2,
		/// <summary>
		/// Max comes after the last state and matches none; it marks "not set".
		/// </summary>
		Max = 3,
	}
}
