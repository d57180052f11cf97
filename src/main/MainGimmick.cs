namespace app.main
{
	/// <summary>
	/// Local ids of the gimmicks that the main game spawns itself (fever fruit and the login bonus).
	/// </summary>
	public static class MainGimmick
	{
		/// <summary>
		/// A spawned gimmick's id is its base plus the index in the fever's random array, and the
		/// base bit tells fruit apart (Gimmick.FRUITS_LOCAL_ID, BONUS_STAGE_FRUITS_LOCAL_ID); the
		/// diamond is 1026 wherever it comes from, as CharaManager and GimmickReference count it.
		/// </summary>
		public enum LocalID : uint
		{
			LoginBonusFruitsBase = 1024,
			LoginBonusCoin = 1025,
			LoginBonusDiamond = 1026,
			Diamond = 1026,
			FruitsBase = 2048,
		}
	}
}
