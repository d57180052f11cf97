namespace app
{
	/// <summary>
	/// States of the UI state machine; UIStateMachine fires the trigger "<Member>Trigger".
	/// The large values are the keys CharaCreateScene.PressBackButton compares ActiveTargetKey with;
	/// the other states are numbered from 1, because key 0 means "nothing open" to UIStateMachine.
	/// </summary>
	public enum EnumCharacterCreateStateMachine
	{
		Setup = 1,
		CharaCreate = 7055686,
		Complete = 2,
		NameInput = 3,
		DiamondShop = 4,
		NameSelect = 5,
		PartsShop = 60105132,
		BuyColorConfirm = 212484492,
		BuyEvent = 6,
		/// <summary>
		/// Max is 9, the state count, and matches no state; it marks "not set".
		/// </summary>
		Max = 9,
	}
}
