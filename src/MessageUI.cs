/*
 * Each frame, shows the new-message badge only while logged in and the network reports pending
 * message requests.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app {
	public class MessageUI : MonoBehaviour {
		#region variable

		[SerializeField]
		Image arrival_icon_ = null;
		#endregion

		#region method
		#region unity
		
		void Update()
		{
			if ( NetworkManager.LoggedIn ) {
				arrival_icon_.enabled = NetworkManager.ExistsMessageRequests();
			}
			else {
				arrival_icon_.enabled = false;
			}

		}
		#endregion
		#endregion
	}
}
