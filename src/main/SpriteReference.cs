using UnityEngine;

namespace app
{
	/// <summary>
	/// An asset holding sprites indexed by PlayerID (the pucks' icons).
	/// </summary>
	public class SpriteReference : ScriptableObject
	{
		public Sprite[] sprites = new Sprite[0];
	}
}
