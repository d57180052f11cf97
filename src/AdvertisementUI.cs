/*
 * Holds the inspector-assigned button and images for an ad play control, and switches the control
 * between a clickable white state and a gray disabled state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
	public class AdvertisementUI : MonoBehaviour
	{
		[SerializeField]
		private NumberText number_price_;
		[SerializeField]
		private Button button_play_;
		[SerializeField]
		private Image image_icon_;
		[SerializeField]
		private Image image_bg_;
		[SerializeField]
		private Image image_plus_;

		private bool is_active = false;

		/// <summary>
		/// Enabling whitens the icon and background and makes the button clickable; disabling grays
		/// both and blocks clicks, and the result is kept in is_active.
		/// </summary>
		private void SetActive(bool enable)
		{
			button_play_.interactable = enable;
			if (enable) {
				image_icon_.color = Color.white;
				image_bg_.color = Color.white;
			} else {
				image_icon_.color = Color.gray;
				image_bg_.color = Color.gray;
			}
			is_active = enable;
		}
		
		// Use this for initialization
		void Start ()
		{
		}
		// Update is called once per frame
		void Update ()
		{
		}
	}
}
