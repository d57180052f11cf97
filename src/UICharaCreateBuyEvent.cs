using UnityEngine;
using UnityEngine.UI;

namespace app
{
	/// <summary>
	/// The "bought" screen of character create: shows the picture of what was just bought (a part
	/// or a colour) in BaseImage, which the buyer sets before the BuyEvent state opens it.
	/// </summary>
	public class UICharaCreateBuyEvent : UiBehaviour
	{
		[SerializeField]
		private Image base_image_ = null;

		public Image BaseImage
		{
			get { return base_image_; }
		}
	}
}
