namespace app
{
	/// <summary>
	/// What a collider's layer (UnityLayerMasks) stands for.
	/// </summary>
	public static class LayerCheck
	{
		/// <summary>The player's puck, also while grown.</summary>
		public static bool IsPlayerPuck(int layer)
		{
			return layer == UnityLayerMasks.PlayerPuck || layer == UnityLayerMasks.GrowthPlayerPuck;
		}

		/// <summary>The field's walls and the block walls (barriers).</summary>
		public static bool IsWall(int layer)
		{
			return layer == UnityLayerMasks.FieldWall || layer == UnityLayerMasks.BlockWall;
		}

		public static bool IsEnemy(int layer)
		{
			return layer == UnityLayerMasks.Enemy;
		}

		public static bool IsGimmick(int layer)
		{
			return layer == UnityLayerMasks.Gimmick;
		}

		public static bool IsBlockWall(int layer)
		{
			return layer == UnityLayerMasks.BlockWall;
		}
	}
}
