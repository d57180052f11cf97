namespace app
{
	/// <summary>
	/// The 14 part regions, in the order of CharaCreatePartsParam's tables (TABS_TO_REGION, the
	/// price label tables), CharaCreateUtil.REGION_TO_HASH and the 14-entry PartsCount and
	/// Parts_&lt;region&gt; data; the lower-cased name is the resource name.
	/// </summary>
	public enum CharaCreatePartsRegion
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
		/// The region count, 14.
		/// </summary>
		Max,
		/// <summary>
		/// The body region seen as the head picker: its part 0 splits into one icon per head type
		/// (UICharaCreatePartsSelectPanel); declared after Body so the value keeps the name Body.
		/// </summary>
		Head = Body,
	}
}
