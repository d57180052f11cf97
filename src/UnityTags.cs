/*
 * Holds tag name strings for comparison against GameObject tags, and IsGroundTag treats three of
 * those tags as ground.
 */
using UnityEngine;

namespace app
{
	public static class UnityTags
	{
		public const string Player			= "Player";
		public const string Enemy			= "Enemy";
		public const string Ground			= "Ground";
		public const string GroundTouch		= "GroundTouch";
		public const string GroundPlayer	= "GroundPlayer";
		public const string WallSide		= "WallSide";
		public const string WallInside		= "WallInside";
		public const string WallMallet		= "WallMallet";
		public const string EnemyBase		= "EnemyBase";
		
		public static bool IsGroundTag( string tag )
		{
			// Exact, case-sensitive string match; null or any other tag returns false.
			return tag == Ground ||
			       tag == GroundTouch ||
			       tag == GroundPlayer;
		}
	}
}
