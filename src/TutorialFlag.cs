namespace app
{
	/// <summary>
	/// Bits of the save data's tutorial flags; a tutorial sets the bit of its Tutorials value when
	/// it has been shown.
	/// </summary>
	public static class TutorialFlag
	{
		/// <summary>The character-create tutorial has been seen.</summary>
		public const int VIEW_CHARAMAKE = (int)Tutorials.CharaCreate;
	}
}
