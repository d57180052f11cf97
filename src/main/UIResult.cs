/*
 * Declares the result-screen kinds, with None sharing Max's value, and holds a reference to the
 * continue panel.
 */
using UnityEngine;

namespace app.main
{
	public class UIResult : MonoBehaviour
	{
		public enum ResultType
		{
			Continue,
			Win,
			Lose,
			LoginShot,
			DiamondShop,
			LifeShop,
			Review,
			ReviewEnd,
			StageInfo,
			Max,
		
			None = Max,
		}
	
		[SerializeField]
		UIContinue continue_;

		public void
		Open()
		{
		}

		public void 
		Close()
		{
		
		}
	}
}
