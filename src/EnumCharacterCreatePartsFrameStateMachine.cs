namespace app
{
	/// <summary>
	/// States of the UI state machine; UIStateMachine fires the trigger "<Member>Trigger".
	/// Numbered from 1, because key 0 means "nothing open" to UIStateMachine.
	/// </summary>
	public enum EnumCharacterCreatePartsFrameStateMachine
	{
		Body = 1,
		Eye = 2,
		EyeBrow = 3,
		Nose = 4,
		Decoration1 = 5,
		Hair = 6,
		Mouth = 7,
		Decoration2 = 8,
		Decoration3 = 9,
		PartsShop = 10,
		Decoration4 = 11,
		Clothes = 12,
		HairFront = 13,
		HairParts = 14,
		Decoration0 = 15,
		/// <summary>
		/// Max comes after the last state and matches none; it marks "not set".
		/// </summary>
		Max = 16,
	}
}
