using UnityEngine;

namespace app
{
	/// <summary>
	/// This is a UI screen with no behaviour of its own yet.
	/// </summary>
	public class CoinShopUI : UiBehaviour
	{
		// Use this for initialization
		void Start()
		{
		}
	}
}
