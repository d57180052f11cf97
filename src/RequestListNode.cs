/*
 * Row for a request list, holding its name label, toggle, icon and the user and request it stands
 * for; it has no behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app {
	public class RequestListNode : MonoBehaviour
	{
	    public Text NameText;
	    public Toggle Toggle;
	    public Image IconImage;

	    public NetworkManager.UserInfo UserInfo;
	    public NetworkManager.RequestInfo RequestInfo;

		#region Unity Method
		void Start()
		{
		}
		#endregion
	}
}
