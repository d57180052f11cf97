/*
 * Opens the policy panel scrolled to the top, since verticalNormalizedPosition 1 is the top, and
 * stops any leftover scroll motion.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app {
	public class PolicyUI : UiBehaviour {

		#region variable

		[SerializeField]
		ScrollRect scroll_list_view_ = null;

		#endregion
		#region method
		public override void Open()
		{
			base.Open();
			scroll_list_view_.verticalNormalizedPosition = 1f;
			scroll_list_view_.velocity = Vector2.zero;
		}

		#region unity
		void Start()
		{

		}
		#endregion

		#endregion
	}
}
