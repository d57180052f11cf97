namespace app
{
	/// <summary>
	/// Boost items, in the order of BoostItem's BOOST_ORDER and GameParameter's
	/// BOOST_ITEM_PRICE_LABELS; the value indexes the per-item arrays and bit i of the play log.
	/// </summary>
	public enum BoostItemID
	{
		LifeUp = 0,
		ScorePlus,
		Barricade,
		CatchablePack,
		SpeedUp,
		SpeedDown,
		FeverPlus,
		Drop,
		/// <summary>
		/// The item count; the code names it both NUM and num.
		/// </summary>
		NUM,
		num = NUM,
	}
}
