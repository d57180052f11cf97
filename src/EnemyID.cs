namespace app
{
	/// <summary>
	/// Enemy ids; SaveDataManager uses the name of moleA as its key string.
	/// </summary>
	public enum EnemyID
	{
		moleA = 0,
	}
}
