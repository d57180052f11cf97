namespace app
{
	/// <summary>
	/// The 14 part tabs: CharaCreatePartsParam.parts holds one entry a tab (8 bytes each in the
	/// 120-byte format), and TABS_TO_REGION maps each tab to its region.
	/// </summary>
	public enum CharaCreatePartsTabs
	{
		Body = 0,
		Hair,
		Hair_Front,
		Hair_Parts,
		Eye,
		EyeBrow,
		Nose,
		Mouth,
		Clothes,
		Decoration1,
		Decoration2,
		Decoration3,
		Decoration4,
		Decoration0,
		/// <summary>
		/// The tab count, 14.
		/// </summary>
		Max,
	}
}
